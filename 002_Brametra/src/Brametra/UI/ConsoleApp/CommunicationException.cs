using System;

namespace Brametra.UI.ConsoleApp
{
    /// <summary>
    /// Carries a message and an optional inner exception, like the base Exception.
    /// </summary>
    class CommunicationException : Exception
    {
        public CommunicationException()
        { }

        public CommunicationException(string message)
            : base(message)
        { }

        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
