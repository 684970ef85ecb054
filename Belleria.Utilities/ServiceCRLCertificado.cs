/*
 * Decides whether a certificate has been revoked by fetching the certificate revocation lists
 * named in it and looking for its serial number. CheqRevocamientoCert converts the certificate to
 * BouncyCastle, gets the list URLs from GetCRLURL, caches each list under the user's application
 * data folder in a file named by GetSHA1 of its URL, downloads it through the shared MyWebClient
 * when missing or past NextUpdate, and hands each file to CRLProc. Results are 1 revoked, 2 good
 * and 3 not checkable; a 1 from any list returns at once, otherwise the last list's result stands.
 */
using Belleria.Utilities.Utilities;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace Belleria.Utilities
{
    public class ServiceCRLCertificado


    {
        /// <summary>
        /// Shared client for every download; it times out after MyWebClient's default 5000 ms
        /// unless callers replace it.
        /// </summary>
        public MyWebClient myWebClient { get; set; }
        public ServiceCRLCertificado()
        {
            myWebClient = new MyWebClient();
        }


        /// <summary>
        /// 1: Revoke
        /// 2: Good
        /// 3: Con problemas de comprobacion
        /// </summary>
        /// <param name="cer"></param>
        /// <returns></returns>
        public int CheqRevocamientoCert(System.Security.Cryptography.X509Certificates.X509Certificate cer, DateTime? fechaFirma = null)
        {
            //1.- Revoked 
            //2.- Good
            //3.- No se ha podido comprobar CRL por problemas de conexión
            int retorno = 2;



            // With fechaFirma, a listed serial counts only if the signing time is after its
            // revocation date; without it, any listing counts as revoked.
            try
            {
               
                // ServicePointManager is process-wide, so this limits every later request in the
                // process to TLS 1.2, not just the downloads below.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // Importante!                                

                Org.BouncyCastle.X509.X509Certificate certBouncy = DotNetUtilities.FromX509Certificate(cer);
                
                var listaCRLurl = GetCRLURL(certBouncy);

                // No distribution point, or no HTTP URL containing CRL, gives 3 without any
                // network access.
                if (listaCRLurl == null || listaCRLurl.Count == 0)
                {
                    retorno = 3;
                    return retorno;
                }
                


                //Obtiene la ruta de Applicaions Data
                DirectoryInfo CRLFolder = System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Firmar\CRL");



                foreach (var url in listaCRLurl)
                {
                    string URLCRL = HttpUtility.UrlDecode(url); 

                    // The cache file name is the 40-character lowercase hex SHA-1 of the URL as
                    // written in the certificate, one stable file per distinct URL.
                    string nombreCRLFile = GetSHA1(url);

                    // The hex name has no wildcard characters, so the search pattern matches only
                    // that exact file and Length is 0 or 1.
                    string[] files = Directory.GetFiles(CRLFolder.FullName, nombreCRLFile);

                    if (files.Length == 0)
                    {
                        //Si no existe el CRL lo descarga
                        try
                        {
                            
                            myWebClient.DownloadFile(URLCRL, CRLFolder.FullName + @"\" + nombreCRLFile);
                        
                        }
                        catch (Exception ex)
                        {
                            // A failed download removes any partial file, records 3 and moves on,
                            // so a later list can still overwrite the 3 with 2.
                            File.Delete(CRLFolder.FullName + "//" + nombreCRLFile);
                            retorno = 3;
                            continue;
                            
                        }



                        if (fechaFirma.HasValue)
                        {
                            // 1 ends the whole check; 2 and 3 are stored and the loop goes on; any
                            // other value maps to 3.
                            switch (CRLProc(CRLFolder.FullName + "//" + nombreCRLFile, certBouncy, fechaFirma))
                            {
                                case 1:
                                    retorno = 1;
                                    return retorno;
                                    break;
                                case 2:
                                    retorno = 2;
                                    break;
                                case 3:
                                    retorno = 3;
                                    break;
                                default:
                                    retorno = 3;
                                    break;
                            }
                        }
                        else
                        {
                            switch (CRLProc(CRLFolder.FullName + "//" + nombreCRLFile, certBouncy))
                            {
                                case 1:
                                    retorno = 1;
                                    return retorno;
                                    break;
                                case 2:
                                    retorno = 2;
                                    break;
                                case 3:
                                    retorno = 3;
                                    break;
                                default:
                                    retorno = 3;
                                    break;
                            }
                        }
                       
                        
                    }
                    // files was read before any download, so a list fetched in the branch above is
                    // not processed a second time here.
                    if (files.Length > 0)
                    {                        
                        //Existe el CRL: si está vencido lo volvemos a descargar 

                        //Leemos el contenido del DER


                        


                        var crlParser = new Org.BouncyCastle.X509.X509CrlParser();
                        X509Crl x509CrlFile = crlParser.ReadCrl(File.ReadAllBytes(CRLFolder.FullName + "//" + nombreCRLFile));


                        // A cached list past its NextUpdate, compared in local time, is fetched
                        // again over the same file before being checked.
                        if (DateTime.Now > DateTime.Parse(x509CrlFile.NextUpdate.ToString()))
                        {



                            try
                            {

                                myWebClient.DownloadFile(URLCRL, CRLFolder.FullName + @"\" + nombreCRLFile);

                            }
                            catch (Exception ex)
                            {
                                // Unlike the first download, a failed refetch deletes the file and
                                // rethrows, so the outer catch returns 3 without trying the
                                // remaining URLs.
                                File.Delete(CRLFolder.FullName + "//" + nombreCRLFile);
                                throw ex;
                            }
                        }


                        
                        if (fechaFirma.HasValue)
                        {
                            switch (CRLProc(CRLFolder.FullName + "//" + nombreCRLFile, certBouncy, fechaFirma))
                            {
                                case 1:
                                    retorno = 1;
                                    return retorno;
                                    break;
                                case 2:
                                    retorno = 2;
                                    break;
                                case 3:
                                    retorno = 3;
                                    break;
                                default:
                                    retorno = 3;
                                    break;
                            }
                        }
                        else
                        {
                            switch (CRLProc(CRLFolder.FullName + "//" + nombreCRLFile, certBouncy))
                            {
                                case 1:
                                    retorno = 1;
                                    return retorno;
                                    break;
                                case 2:
                                    retorno = 2;
                                    break;
                                case 3:
                                    retorno = 3;
                                    break;
                                default:
                                    retorno = 3;
                                    break;
                            }
                        }

                    }

                }
                // Reached with no revocation found: 2 if the last list handled was good, 3 if it
                // failed.
                return retorno;


            }

            catch (Exception ex)
            {


                // Any exception, from conversion, parsing, file access or a refetch, reports 3.
                retorno = 3;
                return retorno;
            }

        }


        /// <summary>
        /// Reads the extension's raw octets and parses the first ASN.1 object in them, which is the
        /// extension's own structure; a null cert gives null.
        /// </summary>
        private static Org.BouncyCastle.Asn1.Asn1Object GetExtensionValue(Org.BouncyCastle.X509.X509Certificate cert, string oid)
        {
            //  If there's no cert, don't bother.
            if (cert == null)
                return null;

            //  Get the raw bytes of the object in the cert.
            byte[] bytes = cert.GetExtensionValue(new Org.BouncyCastle.Asn1.DerObjectIdentifier(oid)).GetOctets();
            if (bytes == null)
                return null;

            //  Convert into an Asn1bject.
            Org.BouncyCastle.Asn1.Asn1InputStream aIn = new Org.BouncyCastle.Asn1.Asn1InputStream(bytes);
            return aIn.ReadObject();
        }


        private List<string> GetCRLURL(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            try
            {
                var crlDistributionPointObject = GetExtensionValue(certificate, Org.BouncyCastle.Asn1.X509.X509Extensions.CrlDistributionPoints.Id);

                if (crlDistributionPointObject == null)
                    return null;

                CrlDistPoint crlDistributionPoint = CrlDistPoint.GetInstance(crlDistributionPointObject);

                DistributionPoint[] distributionPoints = crlDistributionPoint.GetDistributionPoints();

                List<string> crlUris = new List<string>();

                foreach (DistributionPoint distributionPoint in distributionPoints)
                {
                    DistributionPointName distributionPointName = distributionPoint.DistributionPointName;

                    if (DistributionPointName.FullName != distributionPointName.PointType)
                        continue;

                    GeneralNames generalNames = (GeneralNames)distributionPointName.Name;
                    GeneralName[] generalNamesArray = generalNames.GetNames();

                    foreach (GeneralName generalName in generalNamesArray)
                    {
                        if (generalName.TagNo != GeneralName.UniformResourceIdentifier)
                            continue;

                        // The URI is implicitly tagged, so false reads the IA5String directly from
                        // the tag.
                        DerIA5String derIA5String = DerIA5String.GetInstance((Asn1TaggedObject)generalName.ToAsn1Object(), false);
                        string crlUri = derIA5String.GetString();

                        if (crlUri.ToUpperInvariant().StartsWith("HTTP") || crlUri.ToUpperInvariant().StartsWith("HTTPS"))
                            if(crlUri.ToUpperInvariant().Contains("CRL"))
                                crlUris.Add(crlUri);
                    }
                }

                return crlUris;

            }
            catch (Exception ex)
            {
                // Parsing errors are rethrown, and the caller's catch turns them into 3.
                throw ex;
            }

            return null;
        }






        /// <summary>
        /// Checks one cached list: parses it, requires the same issuer DN as the certificate,
        /// verifies its signature with the issuer's key, rejects it when past NextUpdate, then
        /// scans entries by serial number. Returns 1 revoked, 2 good, or 3 when any step fails.
        /// </summary>
        private int CRLProc(string CRLFile, Org.BouncyCastle.X509.X509Certificate cert, DateTime? fechaFirma = null)
        {
            //1.- Revoked 
            //2.- Good
            //3.- No se ha podido comprobar CRL por problemas de conexión
            int intretorno = 2;

            try
            {
                DateTime NextCRLPublish = DateTime.Now;

                var crlParser = new Org.BouncyCastle.X509.X509CrlParser();
                X509Crl x509Crl = crlParser.ReadCrl(File.ReadAllBytes(CRLFile));
                NextCRLPublish = x509Crl.NextUpdate.Value;

                ISet<X509CrlEntry> revocados = x509Crl.GetRevokedCertificates();

                // A list from another issuer cannot speak for this certificate, so a DN string
                // mismatch gives 3.
                if (x509Crl.IssuerDN.ToString() == cert.IssuerDN.ToString())
                {
                    //La CRL debe estar firmada por el emisor del certificado (si no, Verify lanza la excepción)
                    X509Chain cadena = new X509Chain();
                    // NoCheck keeps chain building from doing its own revocation lookups; the
                    // chain is used only to find the issuer.
                    cadena.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    cadena.Build(new X509Certificate2(cert.GetEncoded()));
                    // Element 0 is the certificate itself and element 1 its issuer; with fewer
                    // than two elements the issuer was not found, so 3.
                    if (cadena.ChainElements.Count < 2)
                    {
                        intretorno = 3;
                        return intretorno;
                    }
                    // Verify throws on a bad signature, which the catch below turns into 3.
                    x509Crl.Verify(DotNetUtilities.FromX509Certificate(cadena.ChainElements[1].Certificate).GetPublicKey());

                    // An expired list gives 3 even right after downloading, as it cannot vouch for
                    // current status.
                    if (x509Crl.NextUpdate.Value < DateTime.Now)
                    {
                        intretorno = 3;
                        return intretorno;
                    }


                    if (revocados != null)
                    {
                        foreach (X509CrlEntry crlEntry in revocados)
                        {
                            // Serials are compared as decimal strings of their integer values.
                            string tempCRLSerialNumber = crlEntry.SerialNumber.ToString();

                            if (fechaFirma.HasValue)
                            {
                                // Example: an entry revoked on day 10 with signing on day 12 gives
                                // 1; signing on day 8 ignores the entry and the scan goes on.
                                if (tempCRLSerialNumber == cert.SerialNumber.ToString() && fechaFirma > crlEntry.RevocationDate)
                                {
                                    intretorno = 1; //El certificado está revocado.
                                    return intretorno;
                                }
                            }
                            else
                            {
                                if (tempCRLSerialNumber == cert.SerialNumber.ToString())
                                {
                                    intretorno = 1; //El certificado está revocado.
                                    return intretorno;
                                }
                            }

                        }
                    }


                }
                else
                {
                    intretorno = 3;
                    return intretorno;
                }
            }
            catch (Exception ex)
            {
                //Llega hasta aqui si no ha podido leer o verificar la CRL

                intretorno = 3;
            }

            // 2 only when the issuer matches, the list verifies and is current, and no entry
            // matched.
            return intretorno;
        }

        /// <summary>
        /// Lowercase hex SHA-1 of the text's bytes in Encoding.Default, used as a cache file name.
        /// </summary>
        private string GetSHA1(string texto)
        {
            SHA1 sha1 = System.Security.Cryptography.SHA1.Create();

            byte[] salida = System.Text.Encoding.Default.GetBytes(texto);
            byte[] hash = sha1.ComputeHash(salida);
            StringBuilder sb = new StringBuilder();

            // Each byte becomes two lowercase hex digits, so 0x0A gives 0a and 20 bytes give 40
            // characters.
            foreach (byte b in hash)
                sb.AppendFormat("{0:x2}", b);
            return sb.ToString();
        }


    }
}
