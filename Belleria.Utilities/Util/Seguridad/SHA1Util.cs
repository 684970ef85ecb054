using System;
using System.Security.Cryptography;

namespace Util.Seguridad
{
    public class SHA1Util
    {
        public static string passwordEncryptSHA(byte[] documento)
        {
            SHA1CryptoServiceProvider abc = new SHA1CryptoServiceProvider();
            byte[] sha = documento;
            sha = abc.ComputeHash(sha);
            string pass = "";
           


            foreach (byte b in sha)
                pass += b.ToString("x2");
            pass = pass.ToUpper();

            return pass;
        }

        public static byte[] getHashBytes(byte[] documento)
        {
            SHA1CryptoServiceProvider abc = new SHA1CryptoServiceProvider();
            byte[] sha = documento;
            sha = abc.ComputeHash(sha);
           

            return sha;
        }

        public static byte[] getHashSHA256Bytes(byte[] documento)
        {
            SHA256CryptoServiceProvider abc = new SHA256CryptoServiceProvider();
            byte[] sha = documento;
            sha = abc.ComputeHash(sha);

            return sha;
        }

        public static string getHexaString(byte[] hashBytes)
        {
            string pass = "";
          

            foreach (byte b in hashBytes)            
                pass += b.ToString("x2");
            pass = pass.ToUpper();

            return pass;
        }
    }
}
