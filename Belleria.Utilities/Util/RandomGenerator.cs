using System.Security.Cryptography;
using System.Text;

namespace Util
{
    /// <summary>
    /// Genera claves aleatorias para el encriptador.
    /// </summary>
    public class RandomGenerator
    {
        private const string Caracteres = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Devuelve una cadena aleatoria de la longitud indicada.
        /// </summary>
        public string GetRandom(int longitud)
        {
            var bytes = new byte[longitud];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            var clave = new StringBuilder(longitud);
            foreach (byte b in bytes)
                clave.Append(Caracteres[b % Caracteres.Length]);
            return clave.ToString();
        }
    }
}
