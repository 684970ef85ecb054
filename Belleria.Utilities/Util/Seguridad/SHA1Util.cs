/*
 * Static SHA-1 and SHA-256 helpers over byte arrays, returning either raw hash bytes or uppercase
 * hex text.
 */
using System;
using System.Security.Cryptography;

namespace Util.Seguridad
{
    public class SHA1Util
    {
        public static string getHashSHA1Hexa(byte[] documento)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] hash = sha1.ComputeHash(documento);
            string hexa = "";
           


            foreach (byte b in hash)
                hexa += b.ToString("x2");
            // Hex is built lowercase and then uppercased, so 0x0A becomes 0A and a SHA-1 hash
            // yields 40 characters.
            hexa = hexa.ToUpper();

            return hexa;
        }

        public static byte[] getHashBytes(byte[] documento)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            return sha1.ComputeHash(documento);
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest; its hex form comes from passing it to getHexaString.
        /// </summary>
        public static byte[] getHashSHA256Bytes(byte[] documento)
        {
            SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            return sha256.ComputeHash(documento);
        }

        /// <summary>
        /// Formats any byte array the same way as getHashSHA1Hexa; an empty array gives an empty
        /// string.
        /// </summary>
        public static string getHexaString(byte[] hashBytes)
        {
            string hexa = "";
          

            foreach (byte b in hashBytes)            
                hexa += b.ToString("x2");
            hexa = hexa.ToUpper();

            return hexa;
        }
    }
}
