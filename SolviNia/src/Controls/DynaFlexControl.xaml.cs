using SolviNia.Controls.DynaFlex;
using SolviNia.DynaFlex;
using ModernWpf.Controls;
using System.Windows.Controls;
using Page = ModernWpf.Controls.Page;
using Frame = ModernWpf.Controls.Frame;

namespace SolviNia.Controls
{
    /// <summary>
    /// Interaction logic for DynaFlexControl.xaml
    /// </summary>
    public partial class DynaFlexControl : Page
    {
        public DynaFlexControl()
        {
            InitializeComponent();

            tabControl.Items.Add(CreateNewTab(0, "Key Configuration"));
            tabControl.Items.Add(CreateNewTab(1, "EMV Configuration"));
            tabControl.Items.Add(CreateNewTab(2, "Device Configuration"));

            this.DataContext = new DynaFlexModel();
        }

        ~DynaFlexControl()
        {
        }

        TabItem CreateNewTab(int index, string tabName)
        {
            TabItem newTI = new TabItem();
            newTI.Header = tabName;
            Frame newFrame = new Frame();

            //On resizing TabItem, resize the frame item. -18 allows TabItem to take up more space
            newFrame.Navigated += (s, e) =>
            {
                ((System.Windows.FrameworkElement)newFrame.Content).Margin = new System.Windows.Thickness(-18, 0, -18, 0);
                // A frame does not pass its data context on to its page: bind the page to this control's.
                ((System.Windows.FrameworkElement)newFrame.Content).SetBinding(DataContextProperty, new System.Windows.Data.Binding(nameof(DataContext)) { Source = this });
            };

            switch (index % 3)
            {
                //Load Corresponding Pages to Tabs
                case 0:
                    newFrame.Navigate(typeof(DynaFlexKeyInjectionPage));
                    break;
                case 1:
                    newFrame.Navigate(typeof(DynaFlexEMVConfigurationPage));
                    break;
                case 2:
                    newFrame.Navigate(typeof(DynaFlexFirmwareUpdate));
                    break;
            }
            newTI.Content = newFrame;
            return newTI;
        }
    }
}
