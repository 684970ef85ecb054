using System.Collections.Generic;
using Belleria.Utilities.Entities;
using System.Utilities.Interfaces;

namespace Belleria.Utilities.Interfaces
{
    /// <summary>
    /// Source of the certificates a user can pick for signing.
    /// </summary>
    public interface IDigitalCertificate : IFluentInterface
    {
        /// <summary>
        /// Get all digital certificates
        /// </summary>
        /// <returns>The list with all digital certificates</returns>
        List<DigitalCertificate> GetAllDigitalCertificates();
    }
}
