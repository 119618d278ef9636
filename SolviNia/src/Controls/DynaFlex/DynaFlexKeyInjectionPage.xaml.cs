using ModernWpf.Controls;

namespace SolviNia.Controls.DynaFlex
{
    /// <summary>
    /// Interaction logic for DynaFlexKeyInjectionPage.xaml
    /// </summary>
    public partial class DynaFlexKeyInjectionPage : Page
    {
        public DynaFlexKeyInjectionPage()
        {
            InitializeComponent();
        }
    }
}
