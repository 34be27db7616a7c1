namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// The http protocol that a webserver is using; its name is the Url's scheme.
    /// </summary>
    public enum HttpProtocol
    {
        http,
        https
    }
}
