using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;

namespace Belleria.Data
{
    /// <summary>
    /// Acceso a los certificados del almacén personal del usuario actual.
    /// </summary>
    public static class DigitalCertificateManager
    {
        /// <summary>
        /// Devuelve el certificado del almacén personal (My) con esa huella digital, o null.
        /// </summary>
        public static X509Certificate2 GetCertificateByThumbprint(string thumbprint)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection encontrados = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            store.Close();
            return encontrados.Count > 0 ? encontrados[0] : null;
        }

        /// <summary>
        /// Devuelve la cadena del certificado firmante (el firmante primero) en formato BouncyCastle.
        /// </summary>
        public static Org.BouncyCastle.X509.X509Certificate[] GetCertificateChainByCertificate(X509Certificate2 certificate)
        {
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(certificate);

            var parser = new X509CertificateParser();
            var cadena = new List<Org.BouncyCastle.X509.X509Certificate>();
            foreach (X509ChainElement elemento in chain.ChainElements)
            {
                cadena.Add(parser.ReadCertificate(elemento.Certificate.RawData));
            }
            if (cadena.Count == 0)
            {
                cadena.Add(parser.ReadCertificate(certificate.RawData));
            }
            return cadena.ToArray();
        }
    }
}
