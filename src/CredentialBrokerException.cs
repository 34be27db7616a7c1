using System;

namespace AutoMate.Communications.CredentialBroker.Client
{
    /// <summary>
    /// An exception caused by the CredentialBroker.
    /// </summary>
    public class CredentialBrokerException : Exception
    {
        /// <summary>
        /// Constructs a new Exception with the given message and inner exception.
        /// </summary>
        public CredentialBrokerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructs a new Exception with the given message.
        /// </summary>
        public CredentialBrokerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructs a new Exception with default values.
        /// </summary>
        public CredentialBrokerException()
        {
        }
    }
}
