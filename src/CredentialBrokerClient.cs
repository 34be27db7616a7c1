using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AutoMate.Constructs.v11;
using AutoMate.Constructs.v11.Constructs.CredentialsConnections;
using AutoMate.Utilities.v11;
using Newtonsoft.Json;

namespace AutoMate.Communications.CredentialBroker.Client
{
    /// <summary>
    /// Communicates with the CredentialBroker Service and retrieves credentials.
    /// </summary>
    public class CredentialBrokerClient : ICredentialBrokerClient
    {
        public Configuration Configuration { get; }

        private const string GATEWAY = "Credentials";
        private const string APIKEY = "<API_KEY>";
        private const string PASSPHRASE = "<PASSPHRASE>";
        /// <summary>
        /// One HttpClient is reused by every call made on this instance.
        /// </summary>
        private readonly HttpClient m_Client;

        /// <summary>
        /// Constructs a new parameterless CredentialBrokerClient
        /// </summary>
        /// <remarks>
        /// All default values for the Configuration will be used.
        /// </remarks>
        public CredentialBrokerClient() : this(null) { }

        /// <summary>
        /// Constructs a new CredentialBrokerClient using the given Configuration
        /// </summary>
        /// <param name="configuration">The configuration that this client uses to connect.</param>
        public CredentialBrokerClient(Configuration configuration)
        {
            // Configuration must be assigned before InvokeCreateHttpClient runs, because that
            // method reads Configuration.Timeout.
            Configuration = configuration != null ? configuration : new Configuration();
            // The timeout is applied once here, so later changes to Configuration.Timeout do not
            // affect this client.
            m_Client = InvokeCreateHttpClient();
        }

        /// <summary>
        /// Returns the password for the given key.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="CredentialBrokerException"></exception>
        public async Task<string> GetPasswordAsync(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            Response<string> response;
            try
            {
                // The key becomes a path segment, giving for example
                // "CredentialBroker/Credentials/{key}/GetPassword".
                var request = new HttpRequestMessage(HttpMethod.Get, GetUrl(key + "/GetPassword"));
                SetAuthenticationHeader(request);

                // make the client call and parse the results.
                using (var reply = await m_Client.SendAsync(request))
                {
                    // A non-success status code throws here and is wrapped below, together with
                    // transport, timeout and JSON errors.
                    var json = await reply.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    response = JsonConvert.DeserializeObject<Response<string>>(json);
                }
            }
            catch (Exception e)
            {
                // Every failure inside the try surfaces as CredentialBrokerException, with the
                // original kept as the inner exception.
                throw new CredentialBrokerException("Unable to retrieve credential: " + e.Message, e);
            }

            // A null response, such as a body of "null", is rejected along with any status other
            // than Success. Info may be empty in the message.
            if (response?.Result != CredentialRequestStatus.Success)
            {
                throw new CredentialBrokerException("Unable to retrieve credential: " + response?.Info);
            }

            return response.Data;
        }

        /// <summary>
        /// Returns all keys that can be accessed for a given user.
        /// </summary>
        /// <param name="user">The user to fetch keys for</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="CredentialBrokerException"></exception>
        public async Task<Response<KeyInfo>> GetAllKeysAsync(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentNullException(nameof(user));
            }
            
            Response<KeyInfo> response;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, GetUrl(user + "/GetAllKeys"));
                SetAuthenticationHeader(request);

                // make the client call and parse the results.
                using (var reply = await m_Client.SendAsync(request))
                {
                    var keyInfoJson = await reply.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    response = JsonConvert.DeserializeObject<Response<KeyInfo>>(keyInfoJson);
                }
            }
            catch (Exception e)
            {
                throw new CredentialBrokerException("Unable to retrieve keys: " + e.Message, e);
            }

            // Only Error is rejected here, so other non-success statuses reach the caller to
            // inspect.
            if (response == null || response.Result == CredentialRequestStatus.Error)
            {
                throw new CredentialBrokerException("Unable to retrieve keys: " + response?.Info);
            }

            return response;
        }

        /// <summary>
        /// Gets the Url for this credential broker based on the configuration values.
        /// </summary>
        protected Uri GetUrl(string request)
        {
            var builder = new UriBuilder(Configuration.Scheme.ToString(),
                Configuration.Host,
                Configuration.Port,
                Configuration.ServiceName + "/" + GATEWAY + "/" + request);
            return builder.Uri;
        }

        /// <summary>
        /// Sets the authentication header of the given request, so that calls made at once don't share it.
        /// </summary>
        protected void SetAuthenticationHeader(HttpRequestMessage request)
        {
            // get a UTC timestamp of the current time on this computer and salt it.
            string timestamp = APIKEY + DateTime.UtcNow.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'Z'");
            // encrypt the timestamp with AES256 salt.
            var apiKeyEncrypted = StringManager.EncryptAES256Salted(timestamp, PASSPHRASE);

            // set the authentication header.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKeyEncrypted);
        }

        /// <summary>
        /// Creates the HttpClient that will be used to make calls to the web server.
        /// <remarks>
        /// This method is virtual so that subclasses of this client can create their own
        /// HttpClients.
        /// </remarks>
        /// </summary>
        /// <returns>A new HttpClient</returns>
        protected virtual HttpClient InvokeCreateHttpClient()
        {
            var client = new HttpClient
            {
                Timeout = TimeSpan.FromMilliseconds(Configuration.Timeout)
            };

            // This header is set on the defaults, so it is sent with every request.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return client;
        }
    }
}
