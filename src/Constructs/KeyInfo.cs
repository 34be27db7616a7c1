using System.Collections.Generic;

namespace AutoMate.Constructs.v11.Constructs.CredentialsConnections
{
    /// <summary>
    /// The keys that a user can access.
    /// </summary>
    public class KeyInfo
    {
        /// <summary>
        /// The keys that the user can access.
        /// </summary>
        public List<string> Keys { get; set; }
    }
}
