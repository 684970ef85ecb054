using Belleria.Utilities.Exceptions;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace Belleria.Utilities
{
    public class ServiceOCSPCertificado
    {
        // Cert Status
        public enum CertificateStatus
        {
            Good = 0,
            Revoked,
            Unknown
        }

        /// <summary>
        /// Validate cert via OCSP
        /// </summary>
        /// <param name="cert">certificate to validate</param>
        /// <param name="cacert">issuer certificate</param>
        /// <returns></returns>
        public ServiceOCSPCertificado.CertificateStatus ValidateOCSP(Org.BouncyCastle.X509.X509Certificate cert, Org.BouncyCastle.X509.X509Certificate cacert)
        {
            try
            {
                List<string> urlList = GetAuthorityInformationAccessOcspUrl(cert);

                
                if (urlList.Count == 0)
                    return CertificateStatus.Unknown;

                string url = urlList[0];                

                url = HttpUtility.UrlDecode(url);              

                OcspReq ocspRequest = GenerateOcspRequest(cacert, cert.SerialNumber);
                byte[] responseByte = PostData(url, ocspRequest.GetEncoded(), "application/ocsp-request", "application/ocsp-response");


                return ProcessOcspResponse(cert, cacert, responseByte);
            }
            catch(Exception)
            {
                return CertificateStatus.Unknown;
            }
        }

        /// <summary>
        /// Extracts value from a Certificate extension
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="oid"></param>
        /// <returns></returns>
        private static Asn1Object GetExtensionValue(Org.BouncyCastle.X509.X509Certificate cert, string oid)
        {
            //  If there's no cert, don't bother.
            if (cert == null)
                return null;

            //  Get the raw bytes of the object in the cert.
            byte[] bytes = cert.GetExtensionValue(new Org.BouncyCastle.Asn1.DerObjectIdentifier(oid)).GetOctets();
            if (bytes == null)
                return null;

            //  Convert into an Asn1bject.
            Asn1InputStream aIn = new Asn1InputStream(bytes);
            return aIn.ReadObject();
        }

        /// <summary>
        /// Extracts Ocsp URL from Authority Information Access (AIA)
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        private static List<string> GetAuthorityInformationAccessOcspUrl(Org.BouncyCastle.X509.X509Certificate cert)
        {
            //  List to store the result.
            List<string> ocspUrlList = new List<string>();


            try
            {
                //  Get the value of the AIA extension data.
                Asn1Object obj = GetExtensionValue(cert, X509Extensions.AuthorityInfoAccess.Id);
                if (obj == null)
                    return null;


                //  Convert the retrieved value into an Asn1Sequence, where
                //  we can enumerate and find whether OID 1.3.6.1.5.5.7.48.1
                //  (OCSP) is present. 
                //  Each of those has a Tag 6 (URI) with the actual OCSP url.
                Asn1Sequence s = (Asn1Sequence)obj;
                foreach (Asn1Sequence aiaList in s)
                {
                    DerObjectIdentifier oid = (DerObjectIdentifier)aiaList[0];
                    if (oid.Id.Equals(X509ObjectIdentifiers.OcspAccessMethod.Id))
                    {
                        //  Build and add a DERString of the GeneralName.
                        Asn1TaggedObject dr = (Asn1TaggedObject)aiaList[1];
                        GeneralName gn = GeneralName.GetInstance(dr);
                        ocspUrlList.Add(DerIA5String.GetInstance(gn.Name).GetString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing AIA.", ex);
            }

            //  Return the URL list.
            return ocspUrlList;
        }

        /// <summary>Generate Ocsp request
        /// 
        /// </summary>
        /// <param name="issuerCert">issuer certificate</param>
        /// <param name="serialNumber">certificate's serial number</param>
        /// <returns></returns>
        private OcspReq GenerateOcspRequest(Org.BouncyCastle.X509.X509Certificate issuerCert, Org.BouncyCastle.Math.BigInteger serialNumber)
        {
           

            //  Generate the id for the certificate we are looking for          
            
            OcspReqGenerator gen = new OcspReqGenerator();

            CertificateID id = new CertificateID(CertificateID.HashSha1, issuerCert, serialNumber);

            gen.AddRequest(id);

            //  Return the built request.
            return gen.Generate();
        }


        /// <summary>
        /// verify response from sever
        /// </summary>
        /// <param name="eeCert">certificate you requested for</param>
        /// <param name="issuerCert">issuer certificate</param>
        /// <param name="response">OCSP response</param>
        /// <returns></returns>
        private ServiceOCSPCertificado.CertificateStatus ProcessOcspResponse(Org.BouncyCastle.X509.X509Certificate eeCert, Org.BouncyCastle.X509.X509Certificate issuerCert, byte[] response)
        {
            
            

            OcspResp ocspResponse = new OcspResp(response);
            ServiceOCSPCertificado.CertificateStatus status = ServiceOCSPCertificado.CertificateStatus.Unknown;

            switch (ocspResponse.Status)
            {
                case OcspRespStatus.Successful:

                    // parse resp
                    BasicOcspResp resp = (BasicOcspResp)ocspResponse.GetResponseObject();

                    if (!VerifyResponseSignature(resp, issuerCert))
                        throw new Exception("OCSP response signature could not be verified.");

                    System.Console.WriteLine(resp.Responses.Length);
                    
                    // should be only 1 resp
                    if (resp.Responses.Length == 1)
                    {                        
                        SingleResp singleResp = resp.Responses[0];

                        // the response must be for the requested certificate and current (5 minutes of clock skew, as openssl)
                        if (!singleResp.GetCertID().Equals(new CertificateID(CertificateID.HashSha1, issuerCert, eeCert.SerialNumber))
                            || singleResp.ThisUpdate > DateTime.UtcNow.AddMinutes(5) || (singleResp.NextUpdate.HasValue && singleResp.NextUpdate.Value < DateTime.UtcNow.AddMinutes(-5)))
                            throw new Exception("OCSP response is not for the requested certificate or is not current.");

                        object objCertStatus = singleResp.GetCertStatus();


                        if (objCertStatus == null)
                            System.Console.WriteLine("Status is null ! ");

                        if (objCertStatus == null || objCertStatus == Org.BouncyCastle.Ocsp.CertificateStatus.Good)
                            status = CertificateStatus.Good;


                        else if (objCertStatus is Org.BouncyCastle.Ocsp.RevokedStatus)
                            status = CertificateStatus.Revoked;


                        else if (objCertStatus is Org.BouncyCastle.Ocsp.UnknownStatus)
                            status = CertificateStatus.Unknown;


                    }


                    break;

                default:
                    throw new Exception($"Unknow status '{ocspResponse.Status}'.");
            }

            return status;
        }

        /// <summary>
        /// Checks that the response is signed by the issuer or by an OCSP signing
        /// certificate issued by it.
        /// </summary>
        private static bool VerifyResponseSignature(BasicOcspResp resp, Org.BouncyCastle.X509.X509Certificate issuerCert)
        {
            try
            {
                if (resp.Verify(issuerCert.GetPublicKey()))
                    return true;
            }
            catch (Exception)
            {
            }

            Org.BouncyCastle.X509.X509Certificate[] certs = resp.GetCerts();
            if (certs == null)
                return false;

            foreach (Org.BouncyCastle.X509.X509Certificate responderCert in certs)
            {
                try
                {
                    responderCert.Verify(issuerCert.GetPublicKey());
                    responderCert.CheckValidity();

                    var eku = responderCert.GetExtendedKeyUsage();
                    if (eku == null)
                        continue;

                    bool ocspSigning = false;
                    foreach (object usage in eku)
                    {
                        if (KeyPurposeID.IdKPOcspSigning.Id.Equals(usage.ToString()))
                            ocspSigning = true;
                    }

                    if (ocspSigning && resp.Verify(responderCert.GetPublicKey()))
                        return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// send a POST request to the Ocsp Url and return the response
        /// </summary>
        /// <param name="url">Ocsp url</param>
        /// <param name="data">byte array to post</param>
        /// <param name="contentType">Content-Type in http header</param>
        /// <returns></returns>
        private byte[] PostData(string url, byte[] data, string contentType, string accept)
        {

            url = HttpUtility.UrlDecode(url);




            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // Importante!

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Timeout = 5000; // Para que no se quede colgado.
			webRequest.Method = "POST";
            webRequest.ContentType = contentType;
			webRequest.ContentLength = data.Length;
            webRequest.Accept = accept;
            Stream requestStream = webRequest.GetRequestStream();
            requestStream.Write(data, 0, data.Length);
            requestStream.Close();
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Stream stream = webResponse.GetResponseStream();
            byte[] responseBytes = ToByteArray(stream);
            stream.Close();
            return responseBytes;
        }

        /// <summary>
        /// convert a stream to a byte array
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private byte[] ToByteArray(Stream stream)
        {
            byte[] buffer = new byte[32768];
            MemoryStream ms = new MemoryStream();
            int read = 0;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }
            return ms.ToArray();
        }
    }
}
