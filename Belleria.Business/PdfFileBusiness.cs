/*
 * Implements IPdfFile by forwarding each request to the PDF data object obtained from FactoryData.
 * The requests are metadata reading, signing, the SignFI variant and detached signing. Every
 * argument is passed through as received, and the data layer's result is returned.
 */
namespace Belleria.Business
{
    using System.Text;
    using System.Utilities.Interfaces;
    using System.Windows.Forms;
    using Belleria.Data;
    using Belleria.Utilities.Entities;
    using Belleria.Utilities.Interfaces;

    public class PdfFileBusiness : IPdfFile, IFluentInterface
    {
        #region IPdfFile Members

        /// <summary>
        /// isSigned is filled by the data layer through the out parameter and reaches the caller
        /// directly.
        /// </summary>
        MetaData IPdfFile.GetMetadata(string systemFilePath, out bool isSigned)
        {
            return FactoryData.GetPdfFileData().GetMetadata(systemFilePath, out isSigned);
        }

        /// <summary>
        /// textBoxDebug is passed by ref, so the data layer may append to the caller's builder or
        /// replace it, and the caller sees the replacement.
        /// </summary>
        bool IPdfFile.Sign(string inputFile, string outputFile, DigitalCertificate digitalCertificate, DigitalSign digitalSign, MetaData metadata, ref StringBuilder textBoxDebug, int posicionX, int posicionY, string paginas, bool TimeStamping, bool nroCert)
        {
            return FactoryData.GetPdfFileData().Sign(inputFile, outputFile, digitalCertificate, digitalSign, metadata, ref textBoxDebug, posicionX, posicionY, paginas, TimeStamping, nroCert);
        }

        bool IPdfFile.SignFI(string inputFile, string outputFile, DigitalCertificate digitalCertificate, DigitalSign digitalSign, MetaData metadata, TextBox textBoxDebug, int posicionX, int posicionY, string paginas, bool TimeStamping)
        {
            return FactoryData.GetPdfFileData().SignFI(inputFile, outputFile, digitalCertificate, digitalSign, metadata, textBoxDebug, posicionX, posicionY, paginas, TimeStamping);
        }

        /// <summary>
        /// Returns nothing, so the outcome is visible only through the data layer's side effects,
        /// such as what it writes to textBoxDebug.
        /// </summary>
        void IPdfFile.FirmarDetached(string inputFile, DigitalCertificate digitalCertificate, TextBox textBoxDebug, bool TimeStamping)
        {
            FactoryData.GetPdfFileData().FirmarDetached(inputFile, digitalCertificate, textBoxDebug, TimeStamping);
        }

        #endregion IPdfFile Members
    }
}
