using netDumbster.smtp;
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stand-in API server and the SMTP server that App.config points both clients at,
    /// started once for the whole run
    /// </summary>
    public class Servers : IDisposable
    {
        public const string Url = "http://127.0.0.1:5081/api/v1";
        public const string ApiKey = "test-key";

        private readonly ApiServer _api = new ApiServer("http://127.0.0.1:5081/", ApiKey, "test-secret");
        private readonly SimpleSmtpServer _smtp = SimpleSmtpServer.Start(2526);

        public Servers()
        {
            _api.Start();

            // Under Mono the first HttpUtility call starts System.Web's runtime, which swaps in a
            // web configuration system that finds nothing in a test AppDomain (a program's own
            // .exe.config is still read). The client configuration system is put back so that
            // App.config is read as in the user's program.
            HttpUtility.UrlEncode(" ");
            var manager = typeof(ConfigurationManager);
            var client = Activator.CreateInstance(manager.Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);
            manager.GetMethod("ChangeConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { client });
        }

        /// <summary>
        /// An API url on a loopback port that nothing listens on
        /// </summary>
        public static string ClosedUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/api/v1";
        }

        /// <summary>
        /// What read runs to while the config section class caches the empty section that a
        /// config file with no such section gives
        /// </summary>
        public static T WithoutSection<T>(Type section, Func<T> read)
        {
            var instance = section.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
            instance.SetValue(null, Activator.CreateInstance(section));
            try
            {
                return read();
            }
            finally
            {
                instance.SetValue(null, null);
            }
        }

        /// <summary>
        /// Whether a mail with this subject that names this url has arrived
        /// </summary>
        public bool Mailed(string subject, string url)
        {
            return _smtp.ReceivedEmail.Any(mail => mail.Subject == subject && mail.MessageParts.Any(part => part.BodyData.Contains(url)));
        }

        public void Dispose()
        {
            _api.Dispose();
            _smtp.Dispose();
        }
    }

    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<Servers>
    {
    }
}
