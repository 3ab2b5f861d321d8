// Stands in for the Chilkat library's mailbox-name decoding, implemented on MailKit/MimeKit.
using System;
using System.Text;

namespace Chilkat
{
    /// <summary>
    /// Decodes IMAP modified UTF-7 mailbox names (RFC 3501 5.1.3), e.g. "Entw&APw-rfe" gives
    /// "Entwürfe" and "&-" gives "&".
    /// </summary>
    internal static class ModifiedUtf7
    {
        public static string Decode(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('&') == -1)
            {
                return text;
            }
            var sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c != '&')
                {
                    sb.Append(c);
                    ++i;
                    continue;
                }
                int end = text.IndexOf('-', i + 1);
                if (end == -1)
                {
                    // Not valid modified UTF-7: the rest is kept as it is.
                    sb.Append(text, i, text.Length - i);
                    break;
                }
                if (end == i + 1)
                {
                    sb.Append('&');
                }
                else
                {
                    string base64 = text.Substring(i + 1, end - i - 1).Replace(',', '/');
                    while (base64.Length % 4 != 0)
                    {
                        base64 += "=";
                    }
                    try
                    {
                        byte[] utf16 = Convert.FromBase64String(base64);
                        sb.Append(Encoding.BigEndianUnicode.GetString(utf16, 0, utf16.Length - utf16.Length % 2));
                    }
                    catch (FormatException)
                    {
                        sb.Append(text, i, end - i + 1);
                    }
                }
                i = end + 1;
            }
            return sb.ToString();
        }
    }
}
