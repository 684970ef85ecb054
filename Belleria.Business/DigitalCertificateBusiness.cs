/*
 * Exposes the certificate list through IDigitalCertificate by handing each request to the data
 * layer object that FactoryData supplies.
 */
namespace Belleria.Business
{
    using System.Collections.Generic;
    using System.Utilities.Interfaces;
    using Belleria.Data;
    using Belleria.Utilities.Entities;
    using Belleria.Utilities.Interfaces;

    public class DigitalCertificateBusiness : IDigitalCertificate, IFluentInterface
    {
        #region IDigitalCertificate Members

        /// <summary>
        /// Returns the data layer's list as it comes back.
        /// </summary>
        List<DigitalCertificate> IDigitalCertificate.GetAllDigitalCertificates()
        {
            return FactoryData.GetDigitalCertificateData().GetAllDigitalCertificates();
        }

        #endregion
    }
}
