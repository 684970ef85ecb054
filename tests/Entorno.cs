/*
 * Shared helpers for the tests. They find test certificates by common name, either through the
 * business layer or in the current user's personal store, and create a new, uniquely named folder
 * under HOME on each call. They also write small PDFs with chosen page sizes, read signature
 * fields and run the server control script with the PKI folder. Parallel runs are turned off for
 * the whole assembly, so tests that share the certificate store, the HOME folder and the servers
 * run one after another.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Belleria.Business;
using Belleria.Utilities.Entities;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Datos de la ejecución: la PKI de stubs/pki.sh instalada en el HOME de la prueba (PKI_DIR)
/// y los servidores de stubs/servers.sh.
/// </summary>
public static class Entorno
{
    public static string Pki => Environment.GetEnvironmentVariable("PKI_DIR");

    /// <summary>
    /// First throws when no certificate has this name, so a missing test certificate fails the test
    /// at once.
    /// </summary>
    public static DigitalCertificate Certificado(string cn) =>
        FactoryBusiness.GetDigitalCertificateBusiness().GetAllDigitalCertificates().First(c => c.Name == cn);

    public static X509Certificate2 X509(string cn)
    {
        var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        // Matches on the simple name, the CN, of each certificate in the store.
        return store.Certificates.Cast<X509Certificate2>().First(c => c.GetNameInfo(X509NameType.SimpleName, false) == cn);
    }

    public static string Carpeta()
    {
        // A new GUID for every call keeps files written by different calls, or by different tests,
        // from colliding.
        string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "firmas-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Un PDF con una página por tamaño de paginas (por omisión, una A4), de título "Titulo original" y autor "Autor original".</summary>
    public static string Pdf(string carpeta, string nombre = "documento.pdf", params Rectangle[] paginas)
    {
        string ruta = Path.Combine(carpeta, nombre);
        using (var fs = new FileStream(ruta, FileMode.Create))
        {
            // The first size sets the opening page, and each later size is applied before NewPage
            // so that it takes effect on the next page; with no sizes given, one A4 page is
            // written.
            var doc = new Document(paginas.FirstOrDefault() ?? PageSize.A4);
            PdfWriter.GetInstance(doc, fs);
            doc.AddTitle("Titulo original");
            doc.AddAuthor("Autor original");
            doc.Open();
            doc.Add(new Paragraph("Documento de prueba"));
            foreach (Rectangle pagina in paginas.Skip(1))
            {
                doc.SetPageSize(pagina);
                doc.NewPage();
                doc.Add(new Paragraph("Documento de prueba"));
            }
            doc.Close();
        }
        return ruta;
    }

    public static AcroFields Firmas(string pdf) => new PdfReader(pdf).AcroFields;

    /// <summary>
    /// Runs bash with the script path, the command and the PKI folder as arguments, then waits for
    /// the script to finish.
    /// </summary>
    public static void Servidor(string orden) =>
        System.Diagnostics.Process.Start("bash", Path.Combine(Environment.GetEnvironmentVariable("REPO_DIR"), "stubs", "servers.sh") + " " + orden + " " + Pki).WaitForExit();
}
