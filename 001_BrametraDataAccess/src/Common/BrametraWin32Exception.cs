using System;
using System.Reflection;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Wraps a status code returned by a native component; the text is built each time Message is
    /// read.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BrametraWin32Exception : BrametraException
    {
        /// <summary>
        /// The system code a native component returns for a damaged file.
        /// </summary>
        private const int ERROR_FILE_CORRUPT = 1392;

        private uint result_;

        public BrametraWin32Exception(uint result)
        {
            result_ = result;
        }

        /// <summary>
        /// The native status code as it was returned.
        /// </summary>
        public new int ErrorCode
        {
            get
            {
                return (int)result_;
            }
        }

        public override string Message
        {
            get
            {
                // Codes with bit 0x20000000 clear are system codes and get the Windows message
                // text for that number appended.
                if (IsApplicationError())
                {
                    return string.Format("Error {0} occured.", result_);
                }
                return string.Format("Error {0} occured: {1}", result_, new System.ComponentModel.Win32Exception((int)result_).Message);
            }
        }

        /// <summary>
        /// Bit 29 set marks an application-defined code, which has no system message.
        /// </summary>
        public bool IsApplicationError()
        {
            return (result_ & 0x20000000) != 0;
        }

        /// <summary>
        /// True when the code says the file itself is damaged.
        /// </summary>
        public bool IsInvalidPST()
        {
            return !IsApplicationError() && ErrorCode == ERROR_FILE_CORRUPT;
        }
    }
}
