using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Base exception for the layer, with an optional error code.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraException : Exception
    {
        public BrametraException()
            : base()
        {
        }
        public BrametraException(string message)
            : base(message)
        {
        }

        public BrametraException(string message, BrametraError errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public BrametraException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// An empty message gives way to the inner exception's message. Note that Exception itself
        /// supplies a default message when none is passed.
        /// </summary>
        public override string Message
        {
            get
            {
                var message = base.Message;
                return string.IsNullOrEmpty(message) && InnerException != null ? InnerException.Message : message;
            }
        }

        /// <summary>
        /// Null unless the constructor that takes an error code was used.
        /// </summary>
        public  BrametraError? ErrorCode { get; set; }
    }
}
