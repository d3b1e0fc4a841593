/*
 * Builds AES stream wrappers for reading and writing the service's encrypted files and buffers.
 * Each method derives the same 128-bit key with PBKDF2 (Rfc2898DeriveBytes, 65536 iterations) from
 * identical password and salt arrays, sets ECB mode with PKCS7 padding, and wraps the given stream
 * for reading or writing. Data written through either getCryptStream overload can be read back by
 * getDecryptStream only while all three methods keep these parameters identical.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DravoTia.server
{
    public static class Cryptographics
    {
        public static CryptoStream getDecryptStream(FileStream fs)
        {
            var csp = new AesCryptoServiceProvider();

            // ECB takes no IV, so nothing besides the key has to be shared between writer and
            // reader.
            csp.Mode = CipherMode.ECB;
            csp.Padding = PaddingMode.PKCS7;

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pwd = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };

            var inst = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pwd), salt, 65536);
            // 16 bytes gives an AES-128 key.
            byte[] keyBytes = inst.GetBytes(16);
            csp.Key = keyBytes;

            return new CryptoStream(fs, csp.CreateDecryptor(), CryptoStreamMode.Read);
        }

        public static CryptoStream getCryptStream(FileStream fs)
        {
            var csp = new AesCryptoServiceProvider();

            csp.Mode = CipherMode.ECB;
            csp.Padding = PaddingMode.PKCS7;

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pwd = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };

            var inst = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pwd), salt, 65536);
            byte[] keyBytes = inst.GetBytes(16);
            csp.Key = keyBytes;

            return new CryptoStream(fs, csp.CreateEncryptor(), CryptoStreamMode.Write);
        }

        /// <summary>
        /// PrinterList.toStream uses this overload with a MemoryStream; a FileStream argument binds
        /// to the FileStream overload instead, which behaves the same.
        /// </summary>
        public static CryptoStream getCryptStream(Stream fs)
        {
            var csp = new AesCryptoServiceProvider();

            csp.Mode = CipherMode.ECB;
            csp.Padding = PaddingMode.PKCS7;

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pwd = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };

            var inst = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pwd), salt, 65536);
            byte[] keyBytes = inst.GetBytes(16);
            csp.Key = keyBytes;

            return new CryptoStream(fs, csp.CreateEncryptor(), CryptoStreamMode.Write);
        }
    }
}
