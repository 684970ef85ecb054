/*
 * Decides whether an X.509 certificate is revoked, valid or in error by building its issuer chain
 * and querying OCSP and CRL services for each link. ValidarEstadoCer calls ValidarRevocamientoCer,
 * which gets the chain from obtenerCadenaConfianza. That method climbs issuers one at a time
 * through GetIssuerX509orBouncy and GetIssuer, which use the .NET X509Chain. Certificates move
 * between the .NET and BouncyCastle types through their DER encodings. Results are the integer
 * codes 1, 2 and 3.
 */
using System;
using System.Collections.Generic;
using Belleria.Data;
using Belleria.Utilities;
using Belleria.Utilities.Entities;
using Belleria.Utilities.Interfaces;


namespace Belleria.Business
{
	
	
	public class ServiceEstadoCertificado 
		
	{
		/// <summary>
		/// Both checkers are created by the constructor and may be swapped through the properties.
		/// A null OCSP service makes every non-null certificate end in the catch of
		/// ValidarEstadoCer with 3.
		/// </summary>
		private ServiceOCSPCertificado _serviceOcsp;
        private ServiceCRLCertificado _serviceCrl;

		/// <summary>
		/// Returned for a null certificate, a missing chain or an exception. It equals
		/// EstadoCertificado.Error, so callers get the same 3 for all of these.
		/// </summary>
		private const int FirmaInvalida = 3;

		private static class EstadoCertificado
		{
			public const int Revocado = 1;
			public const int Valido = 2;
			public const int Error = 3;
		}

		#region Propiedades

		public ServiceOCSPCertificado serviceOcsp
		{
			get { return _serviceOcsp; }
			set { _serviceOcsp = value; }
		}

        public ServiceCRLCertificado serviceCrl
		{
			get { return _serviceCrl; }
			set { _serviceCrl = value; }
		}
		#endregion Propiedades

		public ServiceEstadoCertificado()
		{
			serviceOcsp = new ServiceOCSPCertificado();
			serviceCrl = new ServiceCRLCertificado();
		}

		/// <summary>
		/// Returns 1 for revoked, 2 for valid or 3. The switch passes 1, 2 and 3 through and folds
		/// any other code into 3. When fechaFirma is given, an OCSP revoked answer is handed to the
		/// CRL check together with that date.
		/// </summary>
		public int ValidarEstadoCer(System.Security.Cryptography.X509Certificates.X509Certificate2 certificadoValidador, DateTime? fechaFirma = null)
		{
			int ret = EstadoCertificado.Valido;

			try
			{
				if (certificadoValidador == null)
				{
					return ret = FirmaInvalida;
				}
				else
				{
                    ret = ValidarRevocamientoCer(certificadoValidador, fechaFirma);
                    switch (ret)
					{
						case EstadoCertificado.Revocado:
							ret = EstadoCertificado.Revocado;
							break;

						case EstadoCertificado.Valido:
							ret = EstadoCertificado.Valido;

							break;

						case EstadoCertificado.Error:
							ret = EstadoCertificado.Error;

							break;

						default:
							ret = EstadoCertificado.Error;

							break;
					}
				}
			}
			catch (Exception)
			{
				ret = FirmaInvalida;
				return ret;
			}

			return ret;
		}
       
		/// <summary>
		/// valida que el certificado tenga cadena de confianza.
		/// </summary>
		private List<Org.BouncyCastle.X509.X509Certificate> obtenerCadenaConfianza(System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
		{
			// Holds the leaf first, then each issuer in turn, ending with the first certificate
			// whose issuer and subject names match.
			var secuenciaCadenaConfianza = new List<Org.BouncyCastle.X509.X509Certificate>();

			try
			{
                // A self-signed input or one whose chain fails to build has no issuer here, so the
                // whole chain is null.
                var certIssuer = GetIssuerX509orBouncy(cert);

				if (certIssuer == null)
					return null;

                var certActual = fromCertX509ToCertBouncy(cert);
                var certEmisor = fromCertX509ToCertBouncy(certIssuer);
				secuenciaCadenaConfianza.Add(certActual);
				secuenciaCadenaConfianza.Add(certEmisor);

				// For leaf, intermediate and root, the loop runs once and the list ends with three
				// entries.
				while (certEmisor.IssuerDN.ToString() != certEmisor.SubjectDN.ToString())
				{
					certActual = certEmisor;
					// If no issuer is found, the null passed to the conversion throws, and the
					// catch below returns null.
					certEmisor = fromCertX509ToCertBouncy(GetIssuerX509orBouncy(null,certActual));

					if    (certIssuer == null)
						return null;

					secuenciaCadenaConfianza.Add(certEmisor);
				}

				return secuenciaCadenaConfianza;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// valida el revocamiento del certificado (revocado,valido,error).
		/// </summary>
		private int ValidarRevocamientoCer(System.Security.Cryptography.X509Certificates.X509Certificate2 cert,DateTime? fechaFirma)
		{
			int resultado = EstadoCertificado.Valido;
			var secuenciaCadenaConfianza = obtenerCadenaConfianza(cert);

			if (secuenciaCadenaConfianza == null)
			{
				return resultado = FirmaInvalida;
			}
			else
			{
				int k;
			    
    			// Checks each certificate at k-1 against its issuer at k, from the root end down.
    			// With leaf, intermediate and root, k=2 checks the intermediate against the root
    			// and k=1 checks the leaf against the intermediate; the root itself is never
    			// queried.
    			for (k = secuenciaCadenaConfianza.Count -1; k > 0; k--)
				{
					switch (_serviceOcsp.ValidateOCSP(secuenciaCadenaConfianza[k - 1], secuenciaCadenaConfianza[k]))
					{
						case ServiceOCSPCertificado.CertificateStatus.Good:
							// A 3 from an earlier link is never overwritten by a later good
							// answer, while any revoked answer returns at once.
							if (resultado != EstadoCertificado.Error) resultado = EstadoCertificado.Valido;
							break;

						case ServiceOCSPCertificado.CertificateStatus.Revoked:
							// Without a signing date, an OCSP revocation is final; with one, the
							// CRL result for that date decides.
							if(fechaFirma == null)
							{
								return resultado = EstadoCertificado.Revocado;
							}
							else
							{
								switch(_serviceCrl.CheqRevocamientoCert(fromCertBouncyToCertX5092(secuenciaCadenaConfianza[k - 1]), fechaFirma))
								{
									case EstadoCertificado.Revocado: 
										return resultado = EstadoCertificado.Revocado;
									case EstadoCertificado.Valido: 
										if (resultado != EstadoCertificado.Error) resultado = EstadoCertificado.Valido;
										break;

									case EstadoCertificado.Error : 
										resultado = EstadoCertificado.Error;
										break;

									default: resultado = EstadoCertificado.Error;
										break;
								}
							}
							
							break;
						
						// An unknown or unexpected OCSP answer falls back to the CRL check for the
						// same certificate, mapped the same way.
						case ServiceOCSPCertificado.CertificateStatus.Unknown:
							switch (_serviceCrl.CheqRevocamientoCert(fromCertBouncyToCertX5092(secuenciaCadenaConfianza[k - 1]), fechaFirma))
							{
								case EstadoCertificado.Revocado:
									return resultado = EstadoCertificado.Revocado;
								case EstadoCertificado.Valido:
									if (resultado != EstadoCertificado.Error) resultado = EstadoCertificado.Valido;
									break;

								case EstadoCertificado.Error:
									resultado = EstadoCertificado.Error;
									break;

								default: resultado = EstadoCertificado.Error;
									break;
							}

							break;

						default:
							switch (_serviceCrl.CheqRevocamientoCert(fromCertBouncyToCertX5092(secuenciaCadenaConfianza[k - 1]), fechaFirma))
							{
								case EstadoCertificado.Revocado:
									return resultado = EstadoCertificado.Revocado;
								case EstadoCertificado.Valido:
									if (resultado != EstadoCertificado.Error) resultado = EstadoCertificado.Valido;

									break;

								case EstadoCertificado.Error:
									resultado = EstadoCertificado.Error;

									break;

								default:
									resultado = EstadoCertificado.Error;

									break;
							}

							break;
					}

				}


				// Reached only when no link was revoked: the result is 2 unless some link produced
				// 3.
				return resultado;
			}
		}


		private System.Security.Cryptography.X509Certificates.X509Certificate2 fromCertBouncyToCertX5092(Org.BouncyCastle.X509.X509Certificate certBouncy)
		{
            System.Security.Cryptography.X509Certificates.X509Certificate2 certX5092 = null;
			try
			{
				certX5092 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certBouncy.GetEncoded());

			}
			catch (Exception)
			{
				throw;
			}

			return certX5092;

		}

		private Org.BouncyCastle.X509.X509Certificate fromCertX509ToCertBouncy(System.Security.Cryptography.X509Certificates.X509Certificate2 certX5092)
		{
			Org.BouncyCastle.X509.X509Certificate  certBouncy = null;
			try
			{
				var certParser = new Org.BouncyCastle.X509.X509CertificateParser();
				// Exporting as X509ContentType.Cert yields the DER bytes that BouncyCastle parses.
				// A null input throws here, which obtenerCadenaConfianza turns into a null chain.
				certBouncy = certParser.ReadCertificate(certX5092.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert));
			}
			catch (Exception)
			{
				throw;
			}

			return certBouncy;

		}

		private System.Security.Cryptography.X509Certificates.X509Certificate2 GetIssuer(System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
		{
			try
			{

				var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
				// Revocation is left to the OCSP and CRL checks in this class, so the chain is
				// built only to find issuers.
				chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
				// la firma se valida también después del vencimiento del certificado
				chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreNotTimeValid;
				if (!chain.Build(cert))
					return null;



				System.Security.Cryptography.X509Certificates.X509Certificate2 Issuer = null;

				// Element 0 is the certificate itself and element 1 its issuer. A self-signed
				// certificate builds a one-element chain and gets null.
				if (chain.ChainElements.Count > 1)
				{
					Issuer = chain.ChainElements[1].Certificate;

				}
				else
				{
					return null;
				}

				chain.Reset();

				return Issuer;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Expects exactly one of the two forms. A BouncyCastle certificate is converted through
		/// DER first, and passing both or neither returns null.
		/// </summary>
		private System.Security.Cryptography.X509Certificates.X509Certificate2 GetIssuerX509orBouncy(System.Security.Cryptography.X509Certificates.X509Certificate2 certX509 = null, Org.BouncyCastle.X509.X509Certificate certBouncy = null)
		{
			if (certX509 == null && certBouncy != null)
			{
				certX509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certBouncy.GetEncoded());
				return GetIssuer(certX509);
			}

			if (certX509 != null && certBouncy == null)
			{
				return GetIssuer(certX509);
			}

			return null;

		}
	}
}
