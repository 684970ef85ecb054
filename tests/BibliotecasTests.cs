using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Windows.Forms;
using Belleria.Business;
using Belleria.Data;
using Belleria.Utilities.Entities;
using Util;
using Xunit;

public class BibliotecasTests
{
    const string Firmante = "Firmante Prueba";

    [Fact]
    public void ListaElCertificadoInstaladoConSuHuella()
    {
        var lista = FactoryBusiness.GetDigitalCertificateBusiness().GetAllDigitalCertificates();
        Assert.Contains(lista, c => c.Name == Firmante && c.Thumbprint == Entorno.X509(Firmante).Thumbprint);
    }

    [Fact]
    public void FirmaEnLoteConFirmaVisibleEnLaPrimeraPagina()
    {
        string origen = Entorno.Carpeta(), destino = Entorno.Carpeta();
        string pdf = Entorno.Pdf(origen);
        var negocio = FactoryBusiness.GetPdfFileBusiness();
        negocio.GetMetadata(pdf, out bool firmadoAntes);
        var debug = new StringBuilder();

        bool ok = negocio.Sign(pdf, destino, Entorno.Certificado(Firmante), new DigitalSign("Razón", "Contacto", "Lugar", true, ""),
            new MetaData(), ref debug, 10, 10, "Sólo en la primera página", false, false);

        string salida = Path.Combine(destino, "documento.pdf");
        Assert.True(ok, debug.ToString());
        Assert.False(firmadoAntes);
        negocio.GetMetadata(salida, out bool firmadoDespues);
        Assert.True(firmadoDespues);
        var campos = Entorno.Firmas(salida);
        string nombre = campos.GetSignatureNames().Single();
        var pk = campos.VerifySignature(nombre);
        Assert.True(pk.Verify());
        Assert.Contains("CN=" + Firmante, pk.SigningCertificate.SubjectDN.ToString());
        Assert.Equal(1, campos.GetFieldPositions(nombre)[0]);
    }

    [Fact]
    public void FirmadorIndividualEscribeEnSuTextBox()
    {
        string carpeta = Entorno.Carpeta();
        string pdf = Entorno.Pdf(carpeta), salida = Path.Combine(carpeta, "firmado.pdf");
        var caja = new TextBox();

        bool ok = FactoryBusiness.GetPdfFileBusiness().SignFI(pdf, salida, Entorno.Certificado(Firmante),
            new DigitalSign("Razón", "", "Lugar", true, ""), new MetaData(), caja, 50, 50, "Sólo en la última página", false);

        Assert.True(ok, caja.Text);
        Assert.Contains("firmado correctamente", caja.Text);
        var campos = Entorno.Firmas(salida);
        Assert.True(campos.VerifySignature(campos.GetSignatureNames().Single()).Verify());
    }

    [Fact]
    public void FirmaDetachedEscribePkiJuntoAlArchivo()
    {
        string carpeta = Entorno.Carpeta();
        string archivo = Path.Combine(carpeta, "datos.txt");
        File.WriteAllText(archivo, "contenido a firmar");

        FactoryBusiness.GetPdfFileBusiness().FirmarDetached(archivo, Entorno.Certificado(Firmante), new TextBox(), false);

        string pki = Path.Combine(carpeta, "datos.txt." + Firmante + ".pki");
        Assert.True(File.Exists(pki));
        var cms = new SignedCms(new ContentInfo(File.ReadAllBytes(archivo)), true);
        cms.Decode(Convert.FromBase64String(File.ReadAllText(pki)));
        cms.CheckSignature(true);
        Assert.Equal(Entorno.X509(Firmante).Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
    }

    [Fact]
    public void EncriptaYDesencriptaConElCertificado()
    {
        var cert = Entorno.X509(Firmante);
        byte[] original = Encoding.UTF8.GetBytes("documento confidencial");
        string clave = new RandomGenerator().GetRandom(10);

        string claveEncriptada = new CriptoUtilAES().EncriptaAsimetrica(clave, cert);
        byte[] encriptado = new CriptoUtilAES(clave).EncriptarAES(original);
        string claveRecuperada = new CriptoUtilAES().DesencriptaAsimetrica(claveEncriptada, cert);

        Assert.NotEqual(original, encriptado);
        Assert.Equal(original, new CriptoUtilAES(claveRecuperada).DesencriptarAES(encriptado));
    }

    [Fact]
    public void PdfIlegibleNoSeFirmaYDiceElMotivo()
    {
        string carpeta = Entorno.Carpeta();
        string falso = Path.Combine(carpeta, "roto.pdf");
        File.WriteAllText(falso, "esto no es un PDF");
        var debug = new StringBuilder();

        bool ok = FactoryBusiness.GetPdfFileBusiness().Sign(falso, Entorno.Carpeta(), Entorno.Certificado(Firmante),
            new DigitalSign("", "", "", false, ""), new MetaData(), ref debug, 0, 0, "Sólo en la primera página", false, false);

        Assert.False(ok);
        Assert.Contains("Error en la firma del documento", debug.ToString());
    }

    [Fact]
    public void HuellaQueNoEstaEnElAlmacenNoFirma()
    {
        Assert.Null(DigitalCertificateManager.GetCertificateByThumbprint("0000000000000000000000000000000000000000"));
        var debug = new StringBuilder();
        var ajeno = new DigitalCertificate("01", "CN=Nadie", "0000000000000000000000000000000000000000");

        bool ok = FactoryBusiness.GetPdfFileBusiness().Sign(Entorno.Pdf(Entorno.Carpeta()), Entorno.Carpeta(), ajeno,
            new DigitalSign("", "", "", false, ""), new MetaData(), ref debug, 0, 0, "Sólo en la primera página", false, false);

        Assert.False(ok);
        Assert.Contains("Error en la firma del documento", debug.ToString());
    }

    [Fact]
    public void SinServidorDeSelladoNoHayToken()
    {
        Assert.Null(Belleria.Data.X509Utils.X509Utils.GetTimestampToken("http://127.0.0.1:1/", null, null, new byte[20]));
    }
}
