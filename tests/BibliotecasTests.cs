using System.IO;
using System.Text;
using Belleria.Business;
using Belleria.Utilities.Entities;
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

        bool ok = FactoryBusiness.GetPdfFileBusiness().Sign(falso, Entorno.Carpeta(), Entorno.Certificado("Firmante Prueba"),
            new DigitalSign("", "", "", false, ""), new MetaData(), ref debug, 0, 0, "Sólo en la primera página", false, false);

        Assert.False(ok);
        Assert.Contains("Error en la firma del documento", debug.ToString());
    }
}
