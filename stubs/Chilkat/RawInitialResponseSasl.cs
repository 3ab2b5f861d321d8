// Stands in for the Chilkat library's raw AUTHENTICATE command, implemented on MailKit/MimeKit.
using System.Net;
using System.Threading;
using MailKit.Security;

namespace Chilkat
{
    /// <summary>
    /// A SASL mechanism that sends a ready-made initial response, e.g. the XOAUTH2 string the
    /// caller already built. A second challenge (the server's error details) is answered with an
    /// empty response so the server can finish with its NO.
    /// </summary>
    internal class RawInitialResponseSasl : SaslMechanism
    {
        private readonly string mechanismName_;
        private readonly byte[] initialResponse_;
        private bool sent_;

        public RawInitialResponseSasl(string mechanismName, byte[] initialResponse)
            : base(new NetworkCredential())
        {
            mechanismName_ = mechanismName;
            initialResponse_ = initialResponse;
        }

        public override string MechanismName
        {
            get
            {
                return mechanismName_;
            }
        }

        public override bool SupportsInitialResponse
        {
            get
            {
                return true;
            }
        }

        protected override byte[] Challenge(byte[] token, int startIndex, int length, CancellationToken cancellationToken)
        {
            if (!sent_)
            {
                sent_ = true;
                IsAuthenticated = true;
                return initialResponse_;
            }
            return new byte[0];
        }
    }
}
