/*
 * Signs the user in by fetching the key list through RCServiceClient and, on success, opens the
 * reader configuration window in place of this one. The constructor fills the fields from the
 * saved login when saving is on. SignIn_Click gives the typed credential and the public choice to
 * RCServiceClient, uses the fetch to prove them, then saves the login or not as the checkbox says,
 * and makes the new window the application's main window before closing this one.
 */
using SolviNia.Common;
using SolviNia.Controls;
using System.Windows;

namespace SolviNia
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        // Made before signing in, so that its model hears the key list that signing in fetches.
        private readonly DynaFlexControl _dynaFlexControl = new DynaFlexControl();

        public LoginWindow()
        {
            InitializeComponent();
            cbSaveLogin.IsChecked = Util.ShouldSaveLogin;
            if (Util.ShouldSaveLogin)
            {
                var credential = Util.RSLoginCredential;
                tbCustomerCode.Text = credential.customerCode;
                tbUserName.Text = credential.userName;
                pbPassword.Password = credential.password;
            }
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            var credential = new RSCredential { customerCode = tbCustomerCode.Text, userName = tbUserName.Text, password = pbPassword.Password };
            RCServiceClient.CredentialToUse = credential;
            RCServiceClient.ShouldUsePublic = cbUsePublic.IsChecked == true;
            try
            {
                // A failed fetch shows the service's message and returns with the window still
                // open and nothing saved, though RCServiceClient keeps the credential and public
                // flag set above.
                RCServiceClient.getKeyList();
            }
            catch (RSException ex)
            {
                tbError.Text = ex.ErrorMessage;
                return;
            }
            Util.ShouldSaveLogin = cbSaveLogin.IsChecked == true;
            if (Util.ShouldSaveLogin)
                Util.RSLoginCredential = credential;

            var mainWindow = new Window { Title = "Reader Configuration", Width = 900, Height = 700, Content = _dynaFlexControl };
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
            Close();
        }
    }
}
