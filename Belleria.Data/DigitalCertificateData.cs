/*
 * Lists the current user's personal-store certificates that are within their validity period right
 * now, as DigitalCertificate entities holding serial number, subject and thumbprint.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Utilities.Interfaces;
using Belleria.Utilities.Entities;
using Belleria.Utilities.Interfaces;

namespace Belleria.Data
{
    /// <summary>
    /// Certificados vigentes del almacén personal (My) del usuario actual.
    /// </summary>
    public class DigitalCertificateData : IDigitalCertificate, IFluentInterface
    {
        /// <summary>
        /// Explicit implementation, so it is callable only through an IDigitalCertificate
        /// reference, such as the one FactoryData.GetDigitalCertificateData returns.
        /// </summary>
        List<DigitalCertificate> IDigitalCertificate.GetAllDigitalCertificates()
        {
            var certificados = new List<DigitalCertificate>();
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // The store is opened read-only. FindByTimeValid with validOnly false filters by date
            // only and does no chain check. When nothing matches, the result is an empty list.
            store.Open(OpenFlags.ReadOnly);
            // Sólo los certificados vigentes, como los busca FormMain.ElegirCertificado.
            foreach (X509Certificate2 cert in store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false))
            {
                // The thumbprint kept here is the value
                // DigitalCertificateManager.GetCertificateByThumbprint looks up.
                certificados.Add(new DigitalCertificate(cert.SerialNumber, cert.Subject, cert.Thumbprint));
            }
            store.Close();
            return certificados;
        }
    }
}
