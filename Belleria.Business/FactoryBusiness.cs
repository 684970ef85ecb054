/*
 * Supplies the business objects behind the IDigitalCertificate and IPdfFile interfaces, creating a
 * new instance on every call.
 */
using Belleria.Utilities.Interfaces;

namespace Belleria.Business
{
    public static class FactoryBusiness
    {
        public static IDigitalCertificate GetDigitalCertificateBusiness()
        {
            return new DigitalCertificateBusiness();
        }

        public static IPdfFile GetPdfFileBusiness()
        {
            return new PdfFileBusiness();
        }

    }
}
