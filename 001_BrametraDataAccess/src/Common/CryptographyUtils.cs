using System.Security.Cryptography;
using System.Text;

namespace Brametra.DataAccess.Common
{
    public static class CryptographyUtils
    {
        /// <summary>
        /// SHA-256 of the UTF-8 text as 64 lower-case hex digits.
        /// </summary>
        public static string GetHashSha256(string text)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // A null text throws. The fixed UTF-8 encoding and lower-case hex mean equal texts
                // always give equal strings.
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
