/*
 * Code-behind of a ModernWpf page whose constructor only loads the layout declared in its XAML.
 */
using ModernWpf.Controls;

namespace SolviNia.Controls.DynaFlex
{
    /// <summary>
    /// Interaction logic for DynaFlexEMVConfigurationPage.xaml
    /// </summary>
    public partial class DynaFlexEMVConfigurationPage : Page
    {
        public DynaFlexEMVConfigurationPage()
        {
            InitializeComponent();
        }
    }
}
