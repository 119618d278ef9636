using ModernWpf.Controls;

namespace SolviNia.Controls.DynaFlex
{
    /// <summary>
    /// Interaction logic for DynaFlexFirmwareUpdate.xaml
    /// </summary>
    public partial class DynaFlexFirmwareUpdate : Page
    {
        public DynaFlexFirmwareUpdate()
        {
            InitializeComponent();
        }
    }
}
