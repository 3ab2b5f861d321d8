using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Text helpers shared by the data services and the copier.
    /// </summary>
    public static class StringUtils
    {
        private static readonly string[] sizeUnits_ = { "B", "KB", "MB", "GB", "TB", "PB" };

        private static readonly Regex characterReference_ = new Regex("&#(x[0-9a-fA-F]+|[0-9]+);", RegexOptions.Compiled);

        /// <summary>
        /// Byte count in the largest unit that keeps the number at 1 or more, e.g. 1610612736 gives
        /// "1.5 GB".
        /// </summary>
        public static string BytesToString(long byteCount)
        {
            double value = byteCount;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < sizeUnits_.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", value, sizeUnits_[unit]);
        }

        /// <summary>
        /// Text for a connection failure as shown to the user: the innermost exception names the
        /// network cause, e.g. "Connection error: No such host is known".
        /// </summary>
        public static string ExtractConnectionErrorDescription(Exception ex)
        {
            Exception e = ex;
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }
            string description = string.IsNullOrEmpty(e.Message) ? ex.Message : e.Message;
            return string.IsNullOrEmpty(description) ? "Connection error." : "Connection error: " + description;
        }

        /// <summary>
        /// The part after the last separator, e.g. "DOMAIN\user" with '\' gives "user"; a text
        /// without separator comes back whole.
        /// </summary>
        public static string GetLastPartOf(string text, char[] separators)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return text.Substring(text.LastIndexOfAny(separators) + 1);
        }

        /// <summary>
        /// Replaces the characters XML 1.0 cannot hold (control characters other than tab, line
        /// feed and carriage return, U+FFFE, U+FFFF), raw or written as character references, with
        /// a space. Surrogates are left as they are.
        /// </summary>
        public static string ReplaceInvalidXmlCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                sb.Append(IsValidXmlCharacter(c) ? c : ' ');
            }

            return characterReference_.Replace(sb.ToString(), m =>
            {
                string number = m.Groups[1].Value;
                long code;
                bool parsed = number[0] == 'x'
                    ? long.TryParse(number.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
                    : long.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out code);
                bool valid = parsed && (code == 0x9 || code == 0xA || code == 0xD
                    || (code >= 0x20 && code <= 0xD7FF) || (code >= 0xE000 && code <= 0xFFFD)
                    || (code >= 0x10000 && code <= 0x10FFFF));
                return valid ? m.Value : " ";
            });
        }

        private static bool IsValidXmlCharacter(char c)
        {
            return c == '\t' || c == '\n' || c == '\r' || (c >= ' ' && c != '\uFFFE' && c != '\uFFFF');
        }

        /// <summary>
        /// Encodes a mailbox name in IMAP modified UTF-7 (RFC 3501, 5.1.3): printable ASCII stands
        /// for itself except "&amp;", which becomes "&amp;-"; any other run of characters is
        /// written as "&amp;" + modified BASE64 of its UTF-16 + "-", e.g. "Entwürfe" gives
        /// "Entw&amp;APw-rfe".
        /// </summary>
        public static string UTF7Encode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '&')
                {
                    sb.Append("&-");
                    i++;
                }
                else if (c >= 0x20 && c <= 0x7E)
                {
                    sb.Append(c);
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && (text[i] < 0x20 || text[i] > 0x7E))
                    {
                        i++;
                    }
                    byte[] utf16 = Encoding.BigEndianUnicode.GetBytes(text.Substring(start, i - start));
                    string base64 = Convert.ToBase64String(utf16).TrimEnd('=').Replace('/', ',');
                    sb.Append('&').Append(base64).Append('-');
                }
            }
            return sb.ToString();
        }
    }
}
