using RestSharp;
using SolviNia.Common;
using System.Configuration;
using System.Windows;

namespace SolviNia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // A ServiceAddress in the program's config points the key service client elsewhere;
            // empty keeps the client's own address.
            var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            if (!string.IsNullOrEmpty(serviceAddress))
                RCServiceClient.client = new RestClient(serviceAddress);
            base.OnStartup(e);
            new LoginWindow().Show();
        }
    }
}
