namespace AutoMate.Constructs.v11.Constructs.CredentialsConnections
{
    /// <summary>
    /// The answer of the CredentialBroker Service to a request.
    /// </summary>
    public class Response<T>
    {
        /// <summary>
        /// Whether the request succeeded.
        /// </summary>
        public CredentialRequestStatus Result { get; set; }

        /// <summary>
        /// The service's message, such as why the request failed.
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        /// The requested data.
        /// </summary>
        public T Data { get; set; }
    }
}
