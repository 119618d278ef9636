using RestSharp;
using SolviNia.Common;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SolviNia.Tests
{
    /// <summary>
    /// Starts the key service stand-in on a free port and points RCServiceClient at it.
    /// </summary>
    public class KeyServiceFixture
    {
        public KeyServiceFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new Stubs.KeyService().Start(port);
            RCServiceClient.client = new RestClient("http://127.0.0.1:" + port);
        }

        public static void SignIn(string password = "reader-setup")
        {
            RCServiceClient.ShouldUsePublic = false;
            RCServiceClient.CredentialToUse = new RSCredential { customerCode = "C100", userName = "operator@mail.example", password = password };
        }
    }

    /// <summary>
    /// The tests that share RCServiceClient's static client, which run one after another.
    /// </summary>
    [CollectionDefinition("KeyService")]
    public class KeyServiceCollection : ICollectionFixture<KeyServiceFixture>
    {
    }
}
