using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The server certificate did not validate; the front end may accept it and retry.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraCertificatIsInvalidException : BrametraException
    {
        public BrametraCertificatIsInvalidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
