/*
 * Requests an RFC 3161 timestamp over HTTP. It builds a request for a SHA-1 hash, posts it, parses
 * and checks the reply, and returns the encoded token. Every failure path ends in null, so callers
 * only need to test for null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;

namespace Belleria.Data.X509Utils
{
    public static class X509Utils
    {
        /// <summary>
        /// Solicita una marca de tiempo RFC 3161 para el hash SHA-1 dado.
        /// Devuelve el token DER, o null si el servidor no responde o la rechaza.
        /// </summary>
        public static byte[] GetTimestampToken(string url, string user, string password, byte[] hash)
        {
            try
            {
                var generador = new TimeStampRequestGenerator();
                generador.SetCertReq(true);
                // The nonce is the current local tick count. Validate later checks that the reply
                // carries it back, which ties the reply to this request.
                TimeStampRequest solicitud = generador.Generate(TspAlgorithms.Sha1, hash, BigInteger.ValueOf(DateTime.Now.Ticks));
                byte[] datos = solicitud.GetEncoded();

                var webRequest = (HttpWebRequest)WebRequest.Create(url);
                // Five seconds, in milliseconds. A timeout throws and reaches the catch.
                webRequest.Timeout = 5000;
                webRequest.Method = "POST";
                webRequest.ContentType = "application/timestamp-query";
                webRequest.ContentLength = datos.Length;
                if (!string.IsNullOrEmpty(user))
                {
                    // Basic authentication: user "a" with password "b" is sent as "Basic YTpi",
                    // the Base64 of "a:b". An empty or null user sends no header.
                    webRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                }
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(datos, 0, datos.Length);
                }

                var respuestaBytes = new MemoryStream();
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                {
                    stream.CopyTo(respuestaBytes);
                }

                var respuesta = new TimeStampResponse(respuestaBytes.ToArray());
                // Throws if the reply does not match the request, for instance a different hash or
                // nonce.
                respuesta.Validate(solicitud);
                // A rejected request can come back without a token, which is also reported as
                // null.
                if (respuesta.TimeStampToken == null)
                    return null;
                return respuesta.TimeStampToken.GetEncoded();
            }
            catch (Exception)
            {
                // Network, HTTP, parsing and validation errors all end here, and their cause is
                // not kept.
                return null;
            }
        }
    }
}
