using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using AutoMate.Communications.CredentialBroker.Client;
using AutoMate.Constructs.v11;
using CredentialBrokerService;
using Xunit;

namespace CredentialBroker.Client.Tests
{
    /// <summary>
    /// The client against the stand-in service, started on a free loopback port with the sample store.
    /// </summary>
    public class CredentialBrokerClientTests : IDisposable
    {
        private readonly Service m_Service;
        private readonly CredentialBrokerClient m_Client;

        public CredentialBrokerClientTests()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped so
            // that the service's HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            m_Service = new Service(port, Path.Combine(AppContext.BaseDirectory, "store.json"));
            m_Client = new CredentialBrokerClient(new Configuration("127.0.0.1", port));
        }

        public void Dispose() => m_Service.Dispose();

        [Fact]
        public async Task GetPasswordAsync_ReturnsStoredPasswordAndFailsOtherwise()
        {
            Assert.Equal("m41l-s3cret", await m_Client.GetPasswordAsync("mail"));
            var e = await Assert.ThrowsAsync<CredentialBrokerException>(() => m_Client.GetPasswordAsync("nokey"));
            Assert.Contains("'nokey'", e.Message);
            await Assert.ThrowsAsync<ArgumentNullException>(() => m_Client.GetPasswordAsync(""));
        }

        [Fact]
        public async Task GetAllKeysAsync_ReturnsTheUsersKeys()
        {
            Assert.Equal(new[] { "mail", "database" }, (await m_Client.GetAllKeysAsync("alice")).Data.Keys);
            Assert.Empty((await m_Client.GetAllKeysAsync("carol")).Data.Keys);
            await Assert.ThrowsAsync<ArgumentNullException>(() => m_Client.GetAllKeysAsync(""));
        }

        [Fact]
        public async Task NoServiceListening_ThrowsWithTheCause()
        {
            // With the listener closed the connection itself fails, and the client must wrap the
            // HttpRequestException as the inner exception.
            m_Service.Dispose();
            var e = await Assert.ThrowsAsync<CredentialBrokerException>(() => m_Client.GetAllKeysAsync("alice"));
            Assert.IsType<HttpRequestException>(e.InnerException);
        }

        [Fact]
        public void Configuration_FallsBackToDefaults()
        {
            // 70000 is outside the TCP port range 0 to 65535 and a timeout of 0 is not usable, so
            // both are expected to fall back to their defaults, while 443 is kept.
            var configuration = new Configuration("host", 70000) { Timeout = 0 };
            Assert.Equal(9720, configuration.Port);
            Assert.Equal(30000, configuration.Timeout);
            Assert.Equal(HttpProtocol.http, configuration.Scheme);
            Assert.Equal(443, new Configuration("host", 443).Port);
            Assert.Throws<ArgumentNullException>(() => new Configuration("", 9720));
        }

        [Fact]
        public void Request_GoesToTheConfiguredUrlWithAnApiKeyToken()
        {
            var client = new InspectedClient(new Configuration("host", 8443, HttpProtocol.https) { Timeout = 5000 });
            Assert.Equal("https://host:8443/CredentialBroker/Credentials/mail/GetPassword", client.Url("mail/GetPassword"));
            // Timeout is in milliseconds, so 5000 becomes five seconds on the HttpClient, which
            // the InvokeCreateHttpClient override must already have captured.
            Assert.Equal(TimeSpan.FromSeconds(5), client.Http.Timeout);

            var token = Service.DecryptAES256Salted(client.Token(), "<PASSPHRASE>");
            Assert.StartsWith("<API_KEY>", token);
            // The placeholder API key is 9 characters long, so the rest of the token is a UTC
            // timestamp; it must lie between now and one minute earlier.
            var time = DateTime.ParseExact(token.Substring(9), "yyyy'-'MM'-'dd HH':'mm':'ss'Z'", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal);
            Assert.InRange(DateTime.UtcNow - time, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Shows the Url and the authentication header that the client sends.
        /// </summary>
        private class InspectedClient : CredentialBrokerClient
        {
            public HttpClient Http;

            public InspectedClient(Configuration configuration) : base(configuration) { }

            public string Url(string request) => GetUrl(request).ToString();

            /// <summary>
            /// The base class fills the Authorization header of a blank request, and Parameter is
            /// the token after the "Bearer" scheme.
            /// </summary>
            public string Token()
            {
                var request = new HttpRequestMessage();
                SetAuthenticationHeader(request);
                return request.Headers.Authorization.Parameter;
            }

            protected override HttpClient InvokeCreateHttpClient() => Http = base.InvokeCreateHttpClient();
        }
    }
}
