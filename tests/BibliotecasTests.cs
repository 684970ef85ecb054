/*
 * Tests that call the PDF signing business layer directly, with no window involved. A file that is
 * not a PDF and a PDF with restricted permissions must both fail to sign: the first must log why,
 * and the second must still be on disk afterwards. A call with an empty page choice must put one
 * signature on each page, in both the single-document method and the batch method.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Belleria.Business;
using Belleria.Utilities.Entities;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

public class BibliotecasTests
{
    [Fact]
    public void PdfIlegibleNoSeFirmaYDiceElMotivo()
    {
        string carpeta = Entorno.Carpeta();
        string falso = Path.Combine(carpeta, "roto.pdf");
        File.WriteAllText(falso, "esto no es un PDF");
        var debug = new StringBuilder();

        // The boolean right after the page-choice text is the time-stamp switch, which is off
        // here, so no time-stamp server is involved.
        bool ok = FactoryBusiness.GetPdfFileBusiness().Sign(falso, Entorno.Carpeta(), Entorno.Certificado("Firmante Prueba"),
            new DigitalSign("", "", "", false, ""), new MetaData(), ref debug, 0, 0, "Sólo en la primera página", false, false);

        // Sign reports failure through its return value, and the reason goes into the debug
        // builder.
        Assert.False(ok);
        Assert.Contains("Error en la firma del documento", debug.ToString());
    }

    [Fact]
    public void SinPaginaElegidaFirmaCadaPaginaEnElLoteYEnElIndividual()
    {
        // Two A4 pages, so an empty page choice must give exactly one signature field on page 1
        // and one on page 2.
        string pdf = Entorno.Pdf(Entorno.Carpeta(), "paginas.pdf", PageSize.A4, PageSize.A4), destino = Entorno.Carpeta();
        string individual = Path.Combine(Entorno.Carpeta(), "individual.pdf");
        var firma = new DigitalSign("", "", "", true, "");
        Assert.True(FactoryBusiness.GetPdfFileBusiness().SignFI(pdf, individual, Entorno.Certificado("Firmante Prueba"),
            firma, new MetaData(), new TextBox(), 0, 0, "", false));
        var debug = new StringBuilder();
        Assert.True(FactoryBusiness.GetPdfFileBusiness().Sign(pdf, destino, Entorno.Certificado("Firmante Prueba"),
            firma, new MetaData(), ref debug, 0, 0, "", false, false), debug.ToString());

        foreach (string firmado in new[] { individual, Path.Combine(destino, "paginas.pdf") })
        {
            var campos = Entorno.Firmas(firmado);
            // GetFieldPositions puts the page number first, so sorting the first entry of each
            // signature must give exactly 1 and 2.
            Assert.Equal(new float[] { 1, 2 }, campos.GetSignatureNames().Select(n => campos.GetFieldPositions(n)[0]).OrderBy(n => n));
            Assert.All(campos.GetSignatureNames(), n => Assert.True(campos.VerifySignature(n).Verify()));
        }
    }

    [Fact]
    public void PdfConPermisosRestringidosNoSeFirmaYNoSeBorra()
    {
        string carpeta = Entorno.Carpeta(), pdf = Path.Combine(carpeta, "restringido.pdf");
        // A null user password with an owner password and only printing allowed gives a PDF that
        // opens for reading but has restricted permissions.
        using (var fs = new FileStream(pdf, FileMode.Create))
            PdfEncryptor.Encrypt(new PdfReader(Entorno.Pdf(carpeta)), fs, null, Encoding.ASCII.GetBytes("propietario"), PdfWriter.AllowPrinting, true);
        var debug = new StringBuilder();

        bool ok = FactoryBusiness.GetPdfFileBusiness().Sign(pdf, Entorno.Carpeta(), Entorno.Certificado("Firmante Prueba"),
            new DigitalSign("", "", "", false, ""), new MetaData(), ref debug, 0, 0, "Sólo en la primera página", false, false);

        Assert.False(ok);
        // The source must survive the failed attempt; if it is gone, the debug log becomes the
        // assertion message.
        Assert.True(File.Exists(pdf), debug.ToString());
    }
}
