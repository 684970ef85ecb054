/*
 * xUnit tests for certificate revocation checking and for PDF signing when the timestamp service
 * is down. Most tests call ServiceEstadoCertificado.ValidarEstadoCer and assert its code: 1 for a
 * revoked certificate, 2 for a good one and 3 for an error. They change shared outside state: test
 * servers through Entorno.Servidor, files in the PKI folder, CurrentUser certificate stores, a CRL
 * cache folder and Singleton.Instance.respuesta. Each test restores that state in a finally block
 * so later tests start from the normal setup.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Belleria.Business;
using Belleria.Data;
using Belleria.Utilities;
using Belleria.Utilities.Entities;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Xunit;

public class RevocacionTests
{
    [Fact]
    public void SinOcspLaCrlDetectaElRevocado()
    {
        // Stopping the OCSP responder forces the check to fall back to the CRL, and the finally
        // block starts it again.
        Entorno.Servidor("stop-ocsp");
        try
        {
            var servicio = new ServiceEstadoCertificado();
            Assert.Equal(1, servicio.ValidarEstadoCer(Entorno.X509("Firmante Revocado")));
            Assert.Equal(2, servicio.ValidarEstadoCer(Entorno.X509("Firmante Prueba")));
        }
        finally
        {
            Entorno.Servidor("start");
        }
    }

    [Fact]
    public void LaCrlSeBuscaEnCadaPuntoDeDistribucion()
    {
        // El certificado revocado emitido de nuevo por la intermedia con un primer punto de distribución LDAP antes del HTTP.
        var revocado = DotNetUtilities.FromX509Certificate(Entorno.X509("Firmante Revocado"));
        // The intermediate's private key signs the rebuilt certificate, so its issuer signature
        // still verifies against the intermediate.
        var clave = (AsymmetricKeyParameter)new PemReader(File.OpenText(Path.Combine(Entorno.Pki, "inter.key"))).ReadObject();
        var http = CrlDistPoint.GetInstance(X509ExtensionUtilities.FromExtensionValue(revocado.GetExtensionValue(X509Extensions.CrlDistributionPoints))).GetDistributionPoints()[0];
        // This localhost LDAP point comes first, so the check has to move past it to the HTTP
        // point to find the CRL.
        var ldap = new DistributionPoint(new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, "ldap://127.0.0.1/cn=Intermedia"))), null, null);
        var gen = new X509V3CertificateGenerator();
        // Keeping the serial number and issuer means the intermediate's CRL still lists this
        // certificate as revoked.
        gen.SetSerialNumber(revocado.SerialNumber);
        gen.SetIssuerDN(revocado.IssuerDN);
        gen.SetSubjectDN(revocado.SubjectDN);
        gen.SetNotBefore(revocado.NotBefore);
        gen.SetNotAfter(revocado.NotAfter);
        gen.SetPublicKey(revocado.GetPublicKey());
        gen.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { ldap, http }));
        var cert = DotNetUtilities.ToX509Certificate(gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", clave)));

        // 1 means the revocation was found through the second distribution point.
        Assert.Equal(1, new ServiceCRLCertificado().CheqRevocamientoCert(cert));
    }

    [Fact]
    public void SinEmisorEsError()
    {
        // Checking the root certificate itself is expected to give the error code 3.
        var raiz = new X509Certificate2(Path.Combine(Entorno.Pki, "root.cer"));
        Assert.Equal(3, new ServiceEstadoCertificado().ValidarEstadoCer(raiz));
    }

    [Fact]
    public void ConLaRaizSinConfianzaEsError()
    {
        var raiz = new X509Certificate2(Path.Combine(Entorno.Pki, "root.cer"));
        // Moving the root from the trusted Root store into the intermediate store keeps it
        // available for chain building but leaves it untrusted.
        var confianza = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        var intermedias = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
        confianza.Open(OpenFlags.ReadWrite);
        intermedias.Open(OpenFlags.ReadWrite);
        confianza.Remove(raiz);
        intermedias.Add(raiz);
        try
        {
            Assert.Equal(3, new ServiceEstadoCertificado().ValidarEstadoCer(Entorno.X509("Firmante Prueba")));
        }
        finally
        {
            // The finally block undoes the move in reverse order, so the root is trusted again.
            intermedias.Remove(raiz);
            confianza.Add(raiz);
        }
    }

    [Fact]
    public void LaIntermediaSeCompruebaEnLaCrlDeLaRaiz()
    {
        // Local CRL cache; deleting it forces the service to download the CRL again.
        string cache = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Firmar", "CRL");
        var servicio = new ServiceEstadoCertificado();
        // Backs up the root CRL and index, revokes the intermediate and writes a new root CRL in
        // DER form.
        Pki("cp crl/root.crl root.crl.bak && cp root/index.txt root.index.bak && openssl ca -config openssl.cnf -name root_ca -revoke inter.crt && openssl ca -config openssl.cnf -name root_ca -gencrl | openssl crl -outform DER -out crl/root.crl");
        try
        {
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
            Assert.Equal(1, servicio.ValidarEstadoCer(Entorno.X509("Firmante Prueba")));
            // With the CRL server stopped and the cache cleared, the root CRL can't be fetched, so
            // the expected result turns to the error code.
            Entorno.Servidor("stop-crl");
            Directory.Delete(cache, true);
            Assert.Equal(3, servicio.ValidarEstadoCer(Entorno.X509("Firmante Prueba")));
        }
        finally
        {
            // Puts back the backed-up CRL and index, which brings back the intermediate's
            // unrevoked state.
            Pki("mv root.crl.bak crl/root.crl && mv root.index.bak root/index.txt");
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
            Entorno.Servidor("start");
        }
    }

    /// <summary>
    /// Runs the command through bash inside $PKI_DIR, hides stderr and waits for it to end. The
    /// exit code isn't checked.
    /// </summary>
    static void Pki(string orden) =>
        System.Diagnostics.Process.Start("bash", "-c \"cd $PKI_DIR && (" + orden + ") 2>/dev/null\"").WaitForExit();

    [Fact]
    public void SinTsaYConLaHoraLocalAceptadaFirmaSinToken()
    {
        Entorno.Servidor("stop-tsa");
        // The flag is set only for this test and reset in finally, so later tests don't inherit
        // it.
        Singleton.Instance.respuesta = true;
        try
        {
            string destino = Entorno.Carpeta();
            var debug = new StringBuilder();
            FactoryBusiness.GetPdfFileBusiness().Sign(Entorno.Pdf(Entorno.Carpeta()), destino, Entorno.Certificado("Firmante Prueba"),
                new DigitalSign("", "", "", false, ""), new MetaData(), ref debug, 0, 0, "Sólo en la primera página", true, false);
            string salida = Path.Combine(destino, "documento.pdf");
            Assert.True(File.Exists(salida), debug.ToString());
            // A null token means the signature was made without a timestamp attribute.
            Assert.Null(Token(salida));
        }
        finally
        {
            Singleton.Instance.respuesta = false;
            Entorno.Servidor("start");
        }
    }

    /// <summary>
    /// Reads the /Contents bytes of the PDF's only signature, parses them as CMS and returns the
    /// unsigned timestamp token attribute or null. Single throws if there is more than one
    /// signature or signer.
    /// </summary>
    static Org.BouncyCastle.Asn1.Cms.Attribute Token(string pdf)
    {
        var campos = Entorno.Firmas(pdf);
        byte[] contenido = campos.GetSignatureDictionary(campos.GetSignatureNames().Single()).GetAsString(PdfName.Contents).GetOriginalBytes();
        SignerInformation firmante = new CmsSignedData(contenido).GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
        return firmante.UnsignedAttributes?[PkcsObjectIdentifiers.IdAASignatureTimeStampToken];
    }
}
