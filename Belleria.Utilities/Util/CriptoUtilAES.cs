using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Util
{
    /// <summary>
    /// Encripta documentos con AES bajo una clave de texto, y la clave con el certificado (RSA).
    /// </summary>
    public class CriptoUtilAES
    {
        private readonly byte[] claveAes;

        public CriptoUtilAES()
        {
        }

        /// <summary>
        /// La clave AES de 256 bits se obtiene del SHA-256 de la clave de texto.
        /// </summary>
        public CriptoUtilAES(string clave)
        {
            using (var sha = SHA256.Create())
            {
                claveAes = sha.ComputeHash(Encoding.UTF8.GetBytes(clave));
            }
        }

        /// <summary>
        /// Devuelve el vector de inicialización seguido del contenido encriptado.
        /// </summary>
        public byte[] EncriptarAES(byte[] contenido)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = claveAes;
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(contenido, 0, contenido.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        public byte[] DesencriptarAES(byte[] contenido)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = claveAes;
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(contenido, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(contenido, iv.Length, contenido.Length - iv.Length);
                }
            }
        }

        /// <summary>
        /// Encripta el texto con la clave pública del certificado; devuelve Base64.
        /// </summary>
        public string EncriptaAsimetrica(string texto, X509Certificate2 certificado)
        {
            RSA rsa = certificado.GetRSAPublicKey();
            return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(texto), RSAEncryptionPadding.Pkcs1));
        }

        /// <summary>
        /// Desencripta con la clave privada del certificado el texto Base64 de EncriptaAsimetrica.
        /// </summary>
        public string DesencriptaAsimetrica(string textoEncriptado, X509Certificate2 certificado)
        {
            RSA rsa = certificado.GetRSAPrivateKey();
            return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(textoEncriptado), RSAEncryptionPadding.Pkcs1));
        }
    }
}
