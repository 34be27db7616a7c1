namespace AutoMate.Constructs.v11.Constructs.CredentialsConnections
{
    /// <summary>
    /// The outcome of a request to the CredentialBroker Service.
    /// </summary>
    public enum CredentialRequestStatus
    {
        Success,
        Error
    }
}
