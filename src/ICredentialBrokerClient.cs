/*
 * Declares what CredentialBrokerClient implements: its connection settings and async password and
 * key lookups against the service.
 */
using System.Threading.Tasks;
using AutoMate.Constructs.v11.Constructs.CredentialsConnections;

namespace AutoMate.Communications.CredentialBroker.Client
{
    /// <summary>
    /// The interface for CredentialBrokerClient.
    /// </summary>
    public interface ICredentialBrokerClient
    {
        Configuration Configuration { get; }
        
        Task<string> GetPasswordAsync(string key);

        /// <summary>
        /// Yields the whole response, so callers can inspect its non-error status and info.
        /// </summary>
        Task<Response<KeyInfo>> GetAllKeysAsync(string user);
    }
}
