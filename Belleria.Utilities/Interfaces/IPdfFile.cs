using System;
using System.Text;
using Belleria.Utilities.Entities;
using System.Utilities.Interfaces;

namespace Belleria.Utilities.Interfaces
{
    /// <summary>
    /// The postion of digital sign
    /// </summary>
    [Flags]
    public enum PositionEnum
    {
        /// <summary>
        /// Values run 0 to 3 in declaration order: TopLeft 0, TopRight 1, BottomLeft 2, BottomRight
        /// 3.
        /// </summary>
        TopLeft = 0,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Signing contract. Sign reports progress into a StringBuilder passed by ref, while
    /// FirmarDetached and SignFI write to a Windows Forms TextBox, so only Sign can run without a
    /// form. GetMetadata returns the signed state through its out parameter alongside the metadata.
    /// </summary>
    public interface IPdfFile : IFluentInterface
    {
        /// <summary>
        /// Sign a pdf 
        /// </summary>       
        /// <param name="inputFile">A System file path of input file</param>
        /// <param name="digitalCertificate">A selected digitalCertificate</param>
        /// <param name="textBoxDebug">The debug console</param>   
        /// <param name="TimeStamping">True para aplicar TimeStamping</param>
        void FirmarDetached(string inputFile, DigitalCertificate digitalCertificate, System.Windows.Forms.TextBox textBoxDebug, bool TimeStamping);
    
        /// <summary>
        /// Sign a pdf
        /// </summary>
        /// <param name="inputFile">A System file path of input file</param>
        /// <param name="outputFile">A System file path of output file</param>
        /// <param name="digitalCertificate">A selected digitalCertificate</param>
        /// <param name="digitalSign">A digtial signature</param>
        /// <param name="metadata">The current metadata of file input</param>
        /// <param name="textBoxDebug">The debug console</param>
        /// <param name="posicionX">posicionX</param>
        /// <param name="posicionY">posicionY</param>
        /// <param name="paginas"> Pagina donde se insertara la imagen</param>
        /// <param name="TimeStamping">True para aplicar TimeStamping</param>
        /// <returns>True or false</returns>
        bool Sign(string inputFile, string outputFile, DigitalCertificate digitalCertificate, DigitalSign digitalSign, MetaData metadata, ref System.Text.StringBuilder textBoxDebug, int posicionX, int posicionY, string paginas, bool TimeStamping, bool nroCert);
        
        /// <summary>
        /// Sign FI
        /// </summary>
        bool SignFI(string inputFile, string outputFile, DigitalCertificate digitalCertificate, DigitalSign digitalSign, MetaData metadata, System.Windows.Forms.TextBox textBoxDebug, int posicionX, int posicionY, string paginas, bool TimeStamping);

        /// <summary>
        /// Get the meta data
        /// </summary>
        /// <param name="systemFilePath">A System file path</param>
        /// <returns>The meta data with all information</returns>
        MetaData GetMetadata(string systemFilePath, out bool isSigned);
    
    
    }
}
