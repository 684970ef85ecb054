/*
 * Hands out the data-layer implementations behind IDigitalCertificate and IPdfFile, building a new
 * instance on each call.
 */
using Belleria.Utilities.Interfaces;

namespace Belleria.Data
{
    public static class FactoryData
    {
        public static IDigitalCertificate GetDigitalCertificateData()
        {
            return new DigitalCertificateData();
        }

        public static IPdfFile GetPdfFileData()
        {
            return new PdfFileData();
        }
    }
}
