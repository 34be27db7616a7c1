using AutoMate.Constructs.v11;

namespace AutoMate.Communications.CredentialBroker.Client
{
    /// <summary>
    /// Settings for client connecting to the CredentialBroker Service.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The fields keep whatever was assigned; the getters substitute defaults, so the setters
        /// never reject a value.
        /// </summary>
        private int port;
        private int timeout;

        /// <summary>
        /// Initializes a configuration for the CredentialBroker with all defaults.
        /// </summary>
        public Configuration()
        {
            Host = "0.0.0.0";
            Port = 9720;
            Scheme = HttpProtocol.http;
        }

        /// <summary>
        /// Initializes a configuration for the CredentialBroker with all provided values.
        /// </summary>
        /// <param name="host">The hostname or IP address of the machine that is running the CredentialBroker Service.</param>
        /// <param name="port">The port number that the CredentialBroker Service is listening on. If this is out of range, the default port will be used.</param>
        /// <param name="scheme">The http protocol that the webserver is using. Defaults to HTTP.</param>
        public Configuration(string host, int port, HttpProtocol scheme = HttpProtocol.http)
        {
            // An empty host is rejected as well as null, both reported as ArgumentNullException.
            if (string.IsNullOrEmpty(host))
            {
                throw new System.ArgumentNullException(nameof(host));
            }
            Host = host;
            Port = port;
            Scheme = scheme;
        }

        /// <summary>
        /// The hostname or IP address of the machine that is running the CredentialBroker Service.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// The http protocol that the webserver is using.
        /// </summary>
        public HttpProtocol Scheme { get; set; } = HttpProtocol.http;

        /// <summary>
        /// The port number that the CredentialBroker Service is listening on. Defaults to 9720.
        /// </summary>
        public int Port
        {
            // Values outside 1 to 65535 read back as 9720 instead of throwing. For example,
            // setting 70000 or 0 yields 9720.
            get => port >= 1 && port <= 65535 ? port : 9720;
            set => port = value;
        }

        /// <summary>
        /// The timeout of HttpClient calls in milliseconds. Must be positive.
        /// Defaults to 30000.
        /// </summary>
        public int Timeout
        {
            // Zero or negative values read back as 30000 milliseconds.
            get => timeout < 1 ? 30000 : timeout;
            set => timeout = value;
        }

        /// <summary>
        /// The service name
        /// </summary>
        public readonly string ServiceName = "CredentialBroker";
    }
}
