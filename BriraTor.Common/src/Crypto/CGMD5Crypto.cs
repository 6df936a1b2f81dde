/*
 * Hashes the password followed by the timestamp with MD5, using the caller's encoding, and returns
 * the 16-byte digest as 32 lowercase hex characters.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace BriraTor.Crypto
{
    public static class CGMD5Crypto
    {
        public static string Encrypt(string password, string timestamp, Encoding currentEncoding)
        {
            MD5CryptoServiceProvider MD5CryptoService = new MD5CryptoServiceProvider();
            byte[] byteToBeEncrypted = currentEncoding.GetBytes(password+timestamp);
            byte[] passwordEncrypted = MD5CryptoService.ComputeHash(byteToBeEncrypted);
            string result = BitConverter.ToString(passwordEncrypted);
            // BitConverter gives uppercase pairs joined by dashes, e.g. "A1-0F", which become
            // "a10f".
            string lowerCaseMD5 = result.Replace("-", "").ToLower();

            MD5CryptoService.Dispose();

            return lowerCaseMD5;
        }
    }
}
