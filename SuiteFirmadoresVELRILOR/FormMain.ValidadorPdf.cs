/*
 * Checks the digital signatures inside a PDF and builds one Detalle record for each signature it
 * gets through, for display in the form. validarPDF opens the bytes with iTextSharp and checks
 * each signature's integrity. It picks the signer certificate with ordenarVectorCert and calls
 * compareCertificate against the current user's intermediate and root stores to judge the trust
 * chain. It then copies issuer and subject name fields, the timestamp, the revocation status and
 * expiry into the record. Records are collected in a list that is sorted by signing date before it
 * is returned, so an error partway still returns the records built so far. The file also holds the
 * edit/save toggle for the second signing profile's text fields.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections.Generic;
using Belleria.Business;
using Belleria.Data;
using GhostscriptSharp;
using iTextSharp.text.pdf;
using Ionic.Zip;
using ServicePointManager = System.Net.ServicePointManager;
using System.Drawing;
using Entidades;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;
using System.Security.Cryptography;
using SuiteFirmadoresVELRILOR.Properties;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;

namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : Form
    {

        /// <summary>
        /// Returns the records sorted by signing date. errorMensaje is set only on the early exits:
        /// a file that cannot be opened, a file with no signatures, or a signature that cannot be
        /// read. Each of these returns the list as built so far. Other exceptions are logged, and
        /// the partial list is still sorted and returned without a message.
        /// </summary>
        private List<Detalle> validarPDF(byte[] contenido, ref String errorMensaje)
        {
            List<Detalle> lDetalle = new List<Detalle>();
            try
            {
                PdfReader reader;
                try
                {
                    // Any exception from opening the bytes becomes a user message and an empty
                    // list, so the caller gets a message rather than an exception.
                    reader = new PdfReader(contenido);
                }
                catch (Exception e)
                {
                    errorMensaje = "El documento no se puede abrir para validar.";
                    return lDetalle;
                }
                AcroFields fields = reader.AcroFields;

                // Carries the integrity and revocation outcome of the current signature into the
                // final verdict. It is reassigned at the integrity check for each signature, so
                // one signature's failure does not carry into the next.
                bool firmasV = true;

                // Holds the certificate chosen for the current signature. It is reassigned inside
                // the signature loop by the certificate loop below.
                X509Certificate2 cert = new X509Certificate2();



                // A document without signature fields yields an empty list plus a message. This
                // lets the caller tell "no signatures" apart from a failed validation.
                if (fields.GetSignatureNames().Count==0)
                {
                    errorMensaje = "El documento no posee firmas.";
                    return lDetalle;
                }

                int i = fields.GetSignatureNames().Count;
                // Each named signature field produces one Detalle. Any signature that cannot be
                // read ends the whole loop and returns the earlier records.
                foreach (String name in fields.GetSignatureNames())
                {
                    Detalle detalle = new Detalle();
                    PdfPkcs7 pk = fields.VerifySignature(name);
                    try
                    {
                        pk = fields.VerifySignature(name);
                    }
                    catch
                    {
                        // A failure here abandons the remaining signatures, and the message
                        // replaces any earlier errorMensaje value.
                        errorMensaje = "No se puede verificar firma.";
                        return lDetalle;
                    }
                    string[] arrMensageInt;
                    var mensage = string.Empty;
                    // Verify recomputes the digest over the signed byte ranges and compares it
                    // with the signed value. A false result means the covered bytes no longer
                    // match what was signed.
                    if (pk.Verify())
                    {
                        firmasV = true;
                        mensage = "0|No hubo cambios en el documento desde que se firmó";
                    }
                    else
                    {
                        mensage = "-1|La firma es inválida, el documento se modificó después de su firma.";
                        firmasV = false;
                    }
                    // Messages are stored as "code|text", and a leading "0" means success. For
                    // example, "0|No hubo cambios..." splits into ["0", "No hubo cambios..."] and
                    // gives type 0. The "-1|..." form gives type 1 and marks the whole record
                    // invalid.
                    arrMensageInt = mensage.Split('|');
                    if (mensage.StartsWith("0"))
                    {
                        detalle.HashMensaje = arrMensageInt[1];
                        detalle.HashTipoMensaje = 0;
                    }
                    else
                    {
                        detalle.HashMensaje = arrMensageInt[1];
                        detalle.HashTipoMensaje = 1;
                        detalle.ValidacionNoValida = true;
                    }

                    // The signing date is kept as a string in the current culture's format. It is
                    // parsed back with DateTime.Parse for the revocation check, the expiry check
                    // and the final sort, so those parses depend on the same culture as this
                    // ToString.
                    detalle.fechaFirma = pk.SignDate.ToString();

                    // ordenarVectorCert puts the longest validity period first, and the loop keeps
                    // the last element, the one with the shortest validity, as the signer
                    // certificate. For example, certificates valid 7300, 3650 and 730 days end in
                    // that order, and cert becomes the 730-day one.
                    Org.BouncyCastle.X509.X509Certificate[] certs =
                        ordenarVectorCert(pk.Certificates);

                    foreach (Org.BouncyCastle.X509.X509Certificate certi in certs)
                    {
                        cert = new X509Certificate2(certi.GetEncoded());
                    }




                    // The issuer's CN value is cut from just after "CN=" up to the next comma, or
                    // to the end if there is none. For example, "CN=Example CA, O=Org" gives
                    // "Example CA". The result is the name used to find the intermediate authority
                    // below.
                    string IssuerName = cert.IssuerName.Name;

                    if (IssuerName.Contains("CN="))
                    {
                        int index = IssuerName.IndexOf("CN=") + 3;
                        string EmitidoPor_Nombre = IssuerName.Substring(index);
                        int indexfin = EmitidoPor_Nombre.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoPor_Nombre =
                                EmitidoPor_Nombre.Substring(0, indexfin);
                        detalle.EmitidoPor_Nombre = EmitidoPor_Nombre;
                    }
                    X509Certificate2 autoridadIntermedia = null;


                    // Candidate intermediate authorities come from the current user's Intermediate
                    // Certification Authorities store, opened read-only.
                    X509Store store = new X509Store(StoreName.CertificateAuthority,
                                                    StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);

                    String mensajeConfianza = String.Empty;

                    bool certCorrecto = false;

                    // Shortcut for issuers whose CN contains "ENCODE": only a store certificate
                    // with this fixed thumbprint is tried. If compareCertificate accepts it, both
                    // trust levels are marked verified without looking at the root store.
                    if (detalle.EmitidoPor_Nombre.Contains("ENCODE"))
                    {
                        foreach (X509Certificate2 certificate2 in store.Certificates)
                        {
                            if (certificate2.Thumbprint.ToUpper() == "57ABE2D59CA7CF3C0DE828AB488A5468C97CB7F4" &&
                                compareCertificate(certificate2, cert, "Intermedio: " + detalle.EmitidoPor_Nombre.ToUpper(), ref mensajeConfianza))
                            {
                                detalle.tieneConfianzaIntermedia = true;
                                detalle.mensajeConfianzaIntermedia = "Cadena de confianza intermedia verificada.";
                                detalle.tieneConfianzaRaiz = true;
                                detalle.mensajeConfianzaRaiz = "Cadena de confianza raíz verificada.";
                                certCorrecto = true;
                                break;
                            }
                            
                        }
                    }
                    // General path, also taken when the shortcut found no match. Every CA-store
                    // certificate whose upper-cased subject contains the issuer CN is tried as the
                    // intermediate authority.
                    if (!certCorrecto)
                    {
                        foreach (X509Certificate2 certificate2 in store.Certificates)
                        {
                            string certinfoOiginal = certificate2.Subject.ToString().ToUpper();
                            if (certinfoOiginal.Contains(detalle.EmitidoPor_Nombre.ToUpper()))
                            {

                                autoridadIntermedia = certificate2;
                                // compareCertificate builds a chain for the signer certificate
                                // with this candidate as an extra certificate. It succeeds only if
                                // the candidate ends up in the built chain.
                                if (
                                    compareCertificate(autoridadIntermedia,
                                                       cert, "Intermedio: "+detalle.EmitidoPor_Nombre.ToUpper(), ref mensajeConfianza))
                                {
                                    X509Certificate2 autoridadRaiz = null;

                                    // Once an intermediate is accepted, the current user's Trusted
                                    // Root store is searched for a certificate that the
                                    // intermediate chains to.
                                    X509Store store2 =
                                        new X509Store(StoreName.Root,
                                                      StoreLocation.CurrentUser);

                                    store2.Open(OpenFlags.ReadOnly);
                                    var certinfoOiginalT = autoridadIntermedia.Subject.ToString().ToUpper();

                                    if (IssuerName.Contains("CN="))
                                    {
                                        int index = IssuerName.IndexOf("CN=") + 3;
                                        string EmitidoPor_Nombre = IssuerName.Substring(index);
                                        int indexfin = EmitidoPor_Nombre.IndexOf(",");
                                        if (indexfin != -1)
                                            EmitidoPor_Nombre =
                                                EmitidoPor_Nombre.Substring(0, indexfin);
                                        certinfoOiginalT = EmitidoPor_Nombre;
                                    }
                                    foreach (X509Certificate2 certificate2T in
                                        store2.Certificates)
                                    {
                                        var certinfoOiginal2 =
                                            certificate2T.Subject.ToString().
                                                ToUpper();

                                        // Cuts the candidate root's CN out of its own upper-cased
                                        // subject, using the same up-to-the-comma rule as the
                                        // issuer parsing.
                                        var certinfoOiginal2CN = string.Empty;
                                        if (certinfoOiginal2.Contains("CN="))
                                        {
                                            int index = certinfoOiginal2.IndexOf("CN=") + 3;
                                            string EmitidoPor_Nombre = certinfoOiginal2.Substring(index);
                                            int indexfin = EmitidoPor_Nombre.IndexOf(",");
                                            if (indexfin != -1)
                                                EmitidoPor_Nombre =
                                                    EmitidoPor_Nombre.Substring(0, indexfin);
                                            certinfoOiginal2CN = EmitidoPor_Nombre;
                                        }

                                        // The CN was taken from this same subject string, and an
                                        // empty CN is contained in any string. So this test passes
                                        // for each root-store certificate, and each one is tried
                                        // in turn.
                                        if (certinfoOiginal2.Contains(certinfoOiginal2CN))
                                        {
                                            autoridadRaiz = certificate2T;

                                            // A root is accepted when the intermediate's chain
                                            // reaches it. mensajeConfianza then holds
                                            // compareCertificate's "verificada" text, which
                                            // becomes the root message.
                                            if (
                                                compareCertificate(autoridadRaiz,
                                                                   autoridadIntermedia, "Raiz: "+ certinfoOiginal2CN.ToUpper(), ref mensajeConfianza))
                                            {

                                                detalle.tieneConfianzaIntermedia = true;
                                                detalle.mensajeConfianzaIntermedia =
                                                    "Cadena de confianza intermedia verificada";
                                                detalle.tieneConfianzaRaiz = true;
                                                detalle.ValidacionNoValida = false;
                                                detalle.mensajeConfianzaRaiz = mensajeConfianza;

                                                // Leaves only the root loop. The check after the
                                                // intermediate branch then ends the intermediate
                                                // loop, because both flags are now set.
                                                break;
                                            }
                                            else
                                            {
                                                // A rejected root marks the record invalid, but the
                                                // loop goes on. A later root that passes overwrites
                                                // these values. If none passes, the last candidate's
                                                // failure message stays.
                                                detalle.tieneConfianzaIntermedia = true;
                                                detalle.mensajeConfianzaIntermedia =
                                                    "Cadena de confianza intermedia verificada";
                                                detalle.tieneConfianzaRaiz = false;
                                                detalle.ValidacionNoValida = true;
                                                detalle.mensajeConfianzaRaiz = mensajeConfianza;

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A candidate intermediate that fails compareCertificate marks
                                    // both levels untrusted and shows the cross icon on the trust
                                    // indicator. A later matching candidate that passes overwrites
                                    // these flags and messages.
                                    detalle.tieneConfianzaIntermedia = false;
                                    detalle.mensajeConfianzaIntermedia =
                                        "Cadena de confianza raiz no verificada";
                                    detalle.tieneConfianzaRaiz = false;
                                    detalle.ValidacionNoValida = true;
                                    detalle.mensajeConfianzaRaiz =
                                        "Cadena de confianza intermedia no verificada";
                                    fs.iconCadenaConfianza.Image = Resources.cruz32;
                                    fs.iconCadenaConfianza.Visible = true;
                                }
                            }
                            // Stops trying intermediates once both levels are trusted. Otherwise
                            // the next store certificate with a matching subject is tried.
                            if (detalle.tieneConfianzaIntermedia &&
                                detalle.tieneConfianzaRaiz)
                            {
                                break;
                            }
                        }
                    }







                    // TimeStampToken is set only when the signature embeds a timestamp token. The
                    // null-conditional on Tsa adds empty text when the token names no authority.
                    var selloDeTiempo = pk.TimeStampToken;

                    if (selloDeTiempo != null)
                    {
                        detalle.tieneTieneTimeStamping = true;
                        var mensajeSello =
                            "La firma incluye una marca de hora incrustada. " +
                            "Marca de hora: " + pk.SignDate + ". " +
                            System.Environment.NewLine +
                            " Información: " + selloDeTiempo.TimeStampInfo.Tsa?.Name;
                        detalle.MensageTimeStamping = mensajeSello;
                    }
                    else
                    {
                        detalle.tieneTieneTimeStamping = false;
                        detalle.MensageTimeStamping =
                            "La hora de la firma procede del reloj del " +
                            "equipo del firmante";
                    }


                    // Issuer fields are cut from after "KEY=" up to the next comma. A missing
                    // organization, state or country becomes an empty string, while a missing
                    // serial number or OU becomes "-".
                    if (IssuerName.Contains("O="))
                    {
                        // When the issuer DN contains this organization text, the value starts
                        // three characters after "O=", skipping an opening double quote. It is cut
                        // at the next double quote instead of a comma, because that name itself
                        // contains a comma and is written quoted in the DN.
                        if (IssuerName.Contains("Agencia de Ciencia, T"))
                        {
                            int index = IssuerName.IndexOf("O=") + 3;
                            string EmitidoPor_Organizacion = IssuerName.Substring(index);
                            int indexfin = EmitidoPor_Organizacion.IndexOf("\"");
                            if (indexfin != -1)
                                EmitidoPor_Organizacion =
                                    EmitidoPor_Organizacion.Substring(0, indexfin);
                            detalle.EmitidoPor_Organizacion = EmitidoPor_Organizacion;
                        }
                        else
                        {
                            int index = IssuerName.IndexOf("O=") + 2;
                            string EmitidoPor_Organizacion = IssuerName.Substring(index);
                            int indexfin = EmitidoPor_Organizacion.IndexOf(",");
                            if (indexfin != -1)
                                EmitidoPor_Organizacion =
                                    EmitidoPor_Organizacion.Substring(0, indexfin);
                            detalle.EmitidoPor_Organizacion = EmitidoPor_Organizacion;
                        }
                    }
                    else
                    {
                        detalle.EmitidoPor_Organizacion = string.Empty;
                    }

                    if (IssuerName.Contains("S="))
                    {
                        int index = IssuerName.IndexOf("S=") + 2;
                        string EmitidoPor_Estado = IssuerName.Substring(index);
                        int indexfin = EmitidoPor_Estado.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoPor_Estado = EmitidoPor_Estado.Substring(0, indexfin);
                        detalle.EmitidoPor_Estado = EmitidoPor_Estado;
                    }
                    else
                    {
                        detalle.EmitidoPor_Estado = string.Empty;
                    }



                    if (IssuerName.Contains("C="))
                    {
                        int index = IssuerName.IndexOf("C=") + 2;
                        string EmitidoPor_Pais = IssuerName.Substring(index);
                        int indexfin = EmitidoPor_Pais.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoPor_Pais = EmitidoPor_Pais.Substring(0, indexfin);
                        detalle.EmitidoPor_Pais = EmitidoPor_Pais;
                    }
                    else
                    {
                        detalle.EmitidoPor_Pais = string.Empty;
                    }

                    if (IssuerName.Contains("SERIALNUMBER="))
                    {
                        int index = IssuerName.IndexOf("SERIALNUMBER=") + 13;
                        string EmitidoPor_SerialNumber = IssuerName.Substring(index);
                        int indexfin = EmitidoPor_SerialNumber.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoPor_SerialNumber =
                                EmitidoPor_SerialNumber.Substring(0, indexfin);
                        detalle.EmitidoPor_SerialNumber = EmitidoPor_SerialNumber;
                    }
                    else
                    {
                        detalle.EmitidoPor_SerialNumber = "-";
                    }

                    if (IssuerName.Contains("OU="))
                    {
                        int index = IssuerName.IndexOf("OU=") + 3;
                        string EmitidoPor_OU = IssuerName.Substring(index);
                        int indexfin = EmitidoPor_OU.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoPor_OU = EmitidoPor_OU.Substring(0, indexfin);
                        detalle.EmitidoPor_OU = EmitidoPor_OU;
                    }
                    else
                    {
                        detalle.EmitidoPor_OU = "-";
                    }

                    //EMITIDO A

                    string SubjectName = cert.SubjectName.Name;

                    // Subject fields use the same cut-at-comma extraction. EmitidoA_Nombre is left
                    // unset when the subject has no CN. Missing state, T, email, serial number or
                    // OU become "-", and missing organization or country become empty strings.
                    if (SubjectName.Contains("CN="))
                    {
                        int index = SubjectName.IndexOf("CN=") + 3;
                        string EmitiadoA_Nombre = SubjectName.Substring(index);
                        int indexfin = EmitiadoA_Nombre.IndexOf(",");
                        if (indexfin != -1)
                            EmitiadoA_Nombre = EmitiadoA_Nombre.Substring(0, indexfin);
                        detalle.EmitidoA_Nombre = EmitiadoA_Nombre;
                    }

                    if (SubjectName.Contains("O="))
                    {
                        int index = SubjectName.IndexOf("O=") + 2;
                        string EmitidoA_Organizacion = SubjectName.Substring(index);
                        int indexfin = EmitidoA_Organizacion.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoA_Organizacion =
                                EmitidoA_Organizacion.Substring(0, indexfin);
                        detalle.EmitidoA_Organizacion = EmitidoA_Organizacion;
                    }
                    else
                    {
                        detalle.EmitidoA_Organizacion = string.Empty;
                    }

                    if (SubjectName.Contains("C="))
                    {
                        int index = SubjectName.IndexOf("C=") + 2;
                        string EmitidoA_Pais = SubjectName.Substring(index);
                        int indexfin = EmitidoA_Pais.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoA_Pais = EmitidoA_Pais.Substring(0, indexfin);
                        detalle.EmitidoA_Pais = EmitidoA_Pais;
                    }
                    else
                    {
                        detalle.EmitidoA_Pais = string.Empty;
                    }

                    if (SubjectName.Contains("S="))
                    {
                        int index = SubjectName.IndexOf("S=") + 2;
                        string EmitidoA_Estado = SubjectName.Substring(index);
                        int indexfin = EmitidoA_Estado.IndexOf(",");
                        if (indexfin != -1)
                            EmitidoA_Estado = EmitidoA_Estado.Substring(0, indexfin);
                        detalle.EmitidoA_Estado = EmitidoA_Estado;
                    }
                    else
                    {
                        detalle.EmitidoA_Estado = "-";
                    }

                    if (SubjectName.Contains("T="))
                    {
                        int index = SubjectName.IndexOf("T=") + 2;
                        string EmitiadoA_Cargo = SubjectName.Substring(index);
                        int indexfin = EmitiadoA_Cargo.IndexOf(",");
                        if (indexfin != -1)
                            EmitiadoA_Cargo = EmitiadoA_Cargo.Substring(0, indexfin);
                        detalle.EmitiadoA_Cargo = EmitiadoA_Cargo;
                    }
                    else
                    {
                        detalle.EmitiadoA_Cargo = "-";
                    }

                    if (SubjectName.Contains("E="))
                    {
                        int index = SubjectName.IndexOf("E=") + 2;
                        string EmitiadoA_Email = SubjectName.Substring(index);
                        int indexfin = EmitiadoA_Email.IndexOf(",");
                        if (indexfin != -1)
                            EmitiadoA_Email = EmitiadoA_Email.Substring(0, indexfin);
                        detalle.EmitiadoA_Email = EmitiadoA_Email;
                    }
                    else
                    {
                        detalle.EmitiadoA_Email = "-";
                    }

                    if (SubjectName.Contains("SERIALNUMBER="))
                    {
                        int index = SubjectName.IndexOf("SERIALNUMBER=") + 13;
                        string EmitiadoA_SerialNumber = SubjectName.Substring(index);
                        int indexfin = EmitiadoA_SerialNumber.IndexOf(",");
                        if (indexfin != -1)
                            EmitiadoA_SerialNumber =
                                EmitiadoA_SerialNumber.Substring(0, indexfin);
                        detalle.EmitiadoA_SerialNumber = EmitiadoA_SerialNumber;
                    }
                    else
                    {
                        detalle.EmitiadoA_SerialNumber = "-";
                    }

                    if (SubjectName.Contains("OU="))
                    {
                        int index = SubjectName.IndexOf("OU=") + 3;
                        string EmitiadoA_OU = SubjectName.Substring(index);
                        int indexfin = EmitiadoA_OU.IndexOf(",");
                        if (indexfin != -1)
                            EmitiadoA_OU = EmitiadoA_OU.Substring(0, indexfin);
                        detalle.EmitiadoA_OU = EmitiadoA_OU;
                    }
                    else
                    {
                        detalle.EmitiadoA_OU = "-";
                    }

                    // Validity dates are kept as strings in the current culture's format.
                    // FechaExpiracion is parsed back below for the expiry check, and HashCert
                    // takes the certificate serial number as a hex string.
                    detalle.FechaEmision = cert.GetEffectiveDateString();
                    detalle.FechaExpiracion = cert.GetExpirationDateString();
                    detalle.HashCert = cert.SerialNumber;

                    // Revocation is checked against the signing time, not the current time. The
                    // result only fills estadoCRL and mensajeCRL, plus clearing firmasV when the
                    // certificate was revoked. Error and unknown results do not block a valid
                    // verdict.
                    var resultado =
                        serviceEstadoCertificado.
                            ValidarEstadoCer(cert, DateTime.Parse(detalle.fechaFirma));

                    string[] arrMensageInt2;
                    var mensage2 = string.Empty;

                    switch (resultado)
                    {
                        case ValidacionCertificado.Revocado:
                            mensage2 = "-1|La firma no es válida";
                            detalle.estadoCRL = ValidacionCertificado.Revocado;
                            detalle.mensajeCRL =
                                "El certificado se encontraba revocado al " +
                                "momento de efectuar la firma.";
                            firmasV = false;
                            break;
                        case ValidacionCertificado.Correcto:
                            mensage2 = "0|La firma es válida";
                            detalle.estadoCRL = ValidacionCertificado.Correcto;
                            detalle.mensajeCRL =
                                "Certificado válido al momento de efectuar la firma.";
                            break;
                        case ValidacionCertificado.Error:
                            mensage2 = "0|La firma es válida";
                            detalle.estadoCRL = ValidacionCertificado.Error;
                            detalle.mensajeCRL =
                                "No se pudo validar la revocación del certificado.";
                            break;
                        default:
                            mensage2 = "0|La firma es válida";
                            detalle.mensajeCRL =
                                "No se pudo validar la revocación del certificado.";
                            break;
                    }

                    // Final verdict: valid only when the integrity check passed, the certificate
                    // was not revoked, and both trust levels were verified. Both branches
                    // overwrite mensage2, so the switch above affects the verdict only through
                    // firmasV.
                    if (firmasV)
                    {
                        if (!detalle.tieneConfianzaIntermedia ||
                            !detalle.tieneConfianzaRaiz)
                            mensage2 = "-1|La firma no es válida.";
                        else
                            mensage2 = "0|La firma es válida";
                    }
                    else
                    {
                        mensage2 = "-1|La firma no es válida";
                    }


                    // Same "code|text" convention as the integrity message: a leading "0" gives
                    // type 0, and anything else gives type 1 and marks the record invalid.
                    arrMensageInt2 = mensage2.Split('|');
                    if (mensage2.StartsWith("0"))
                    {
                        detalle.ValidateSignerMessage = arrMensageInt2[1];
                        detalle.TipoValidateSignerMessage = 0;

                    }
                    else
                    {
                        detalle.ValidateSignerMessage = arrMensageInt2[1];
                        detalle.TipoValidateSignerMessage = 1;
                        detalle.ValidacionNoValida = true;

                    }
                    // Expiry is judged against the current clock. An expired certificate always
                    // marks the record invalid. The verdict text is changed only if the signing
                    // date itself falls after expiry; a signature made before expiry keeps its
                    // verdict message.
                    if (DateTime.Now > DateTime.Parse(detalle.FechaExpiracion))
                    {
                        detalle.CertificadoCaducadoMensaje = "Certificado Caducado";
                        detalle.ValidacionNoValida = true;
                        if (DateTime.Parse(detalle.fechaFirma) >
                            DateTime.Parse(detalle.FechaExpiracion))
                        {
                            detalle.ValidateSignerMessage = "La firma no es válida";
                            detalle.TipoValidateSignerMessage = 1;
                            detalle.ValidacionNoValida = true;
                        }
                    }

                    lDetalle.Add(detalle);
                }
            }
            catch (Exception e)
            {
                // Unexpected errors are logged with full exception details. errorMensaje is not
                // set, and the records already added are still returned below.
                Logging("Error Validador. Source: " + e.Source + " ---- Metodo: "
                        + e.TargetSite + " ---- Mensaje: " + e.Message +
                        " ---- InnerException: " + e.InnerException +
                        " ---- HelpLink: " + e.HelpLink + " ---- StackTrace: " +
                        e.StackTrace);
            }




            // Orders the records oldest signature first by parsing each stored signing-date
            // string.
            lDetalle = lDetalle.OrderBy(m => DateTime.Parse(m.fechaFirma)).ToList();
            return lDetalle;
        }



        /// <summary>
        /// Returns true only when a chain built for certificateToValidate succeeds and contains
        /// authority by thumbprint. mensaje receives a Spanish message tagged with nivel, either
        /// "verificada" or "no completó", which callers copy into the record.
        /// </summary>
        private bool compareCertificate(X509Certificate2 authority,
                                        X509Certificate2 certificateToValidate, string nivel, ref string mensaje)
        {
            bool retorno = true;
            try
            {
                X509Chain customChain = new X509Chain();

                // Revocation checking is off and unknown root authorities are allowed. This keeps
                // the outcome to whether the chain links through the given authority at the
                // current time.
                customChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                customChain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                customChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                customChain.ChainPolicy.VerificationTime = DateTime.Now;
                customChain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 0);

                // Putting authority in ExtraStore lets Build use it as an issuer even when the
                // system stores would not supply it.
                customChain.ChainPolicy.ExtraStore.Add(authority);



                bool chainIsValid = customChain.Build(certificateToValidate);
                // A failed Build leaves retorno false. The thumbprint check below still runs and
                // may write the "verificada" message while the method returns false.
                if (!chainIsValid)
                {
                    string[] errors =
                        customChain.ChainStatus.Select(
                            x =>
                            String.Format("{0} ({1})", x.StatusInformation.Trim(), x.Status)).
                            ToArray();
                    string certificateErrorsString = "Unknown errors.";
                    if (errors != null && errors.Length > 0)
                    {
                        certificateErrorsString = String.Join(", ", errors);
                    }
                    mensaje = "Cadena de confianza no completó a la autoridad " + nivel + " ";
                    retorno = false;
                }
                // Build can succeed with AllowUnknownCertificateAuthority along a path that does
                // not include the candidate. Checking the chain elements for its thumbprint
                // confirms the candidate actually sits in the chain.
                var autoridadEnCadena =
                    customChain.ChainElements.Cast<X509ChainElement>().
                        Any(a => a.Certificate.Thumbprint == authority.Thumbprint);
                if (!autoridadEnCadena)
                {
                    mensaje = "Cadena de confianza no completó a la autoridad " + nivel;
                    retorno = false;
                }
                else
                {
                    mensaje = "Cadena de confianza " + nivel + " verificada";
                }
            }
            catch (Exception e)
            {
                Logging("Error Validador. Source: " + e.Source + " ---- Metodo: "
                        + e.TargetSite + " ---- Mensaje: " + e.Message +
                        " ---- InnerException: " + e.InnerException +
                        " ---- HelpLink: " + e.HelpLink + " ---- StackTrace: " +
                        e.StackTrace);
                // Any exception during the chain build is logged and counts as "not verified" for
                // this level.
                mensaje = "Cadena de confianza no completó a la autoridad " + nivel;
                retorno = false;
            }
            return retorno;
        }


        /// <summary>
        /// Orders certificates by validity length in whole days, longest first, using an in-place
        /// exchange sort. certst is the same array as certs, so the caller's array is reordered
        /// too. For example, [730, 7300, 3650] days: i=0 swaps in 7300, giving [7300, 730, 3650];
        /// i=1 swaps 3650 ahead of 730, giving [7300, 3650, 730].
        /// </summary>
        private Org.BouncyCastle.X509.X509Certificate[] ordenarVectorCert(
    Org.BouncyCastle.X509.X509Certificate[] certs
    )
        {
            // A single certificate is returned unchanged without running the sort.
            if (certs.Length == 1) return certs;

            Org.BouncyCastle.X509.X509Certificate[] certst = certs;

            try
            {
                for (int i = 0; i <= certst.Length - 2; i++)
                {
                    for (int j = i + 1; j <= certst.Length - 1; j++)
                    {
                        var diasVigenciaC1 =
                            certst[i].NotAfter.Subtract(certst[i].NotBefore).Days;
                        var diasVigenciaC2 =
                            certst[j].NotAfter.Subtract(certst[j].NotBefore).Days;
                        // Swaps whenever a later certificate has a strictly longer validity
                        // period, so the longest-lived one ends up at position i after each inner
                        // pass.
                        if (diasVigenciaC2 > diasVigenciaC1)
                        {
                            Org.BouncyCastle.X509.X509Certificate temp = certst[i];
                            certst[i] = certst[j];
                            certst[j] = temp;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure during the sort is logged, and the array is returned in whatever order
                // it had reached.
                Logging("Error Validador. Source: " + e.Source + " ---- Metodo: "
                        + e.TargetSite + " ---- Mensaje: " + e.Message +
                        " ---- InnerException: " + e.InnerException +
                        " ---- HelpLink: " + e.HelpLink + " ---- StackTrace: " +
                        e.StackTrace);
            }

            return certst;
        }

        /// <summary>
        /// Botón para guardar los datos del perfil 2
        /// </summary>
        private void btnGuardarPerfil2FI_Click(object sender, EventArgs e)
        {

            // The button toggles between two modes. When the fields are disabled, the first click
            // enables the three text fields and shows the save image. The next click saves the
            // profile and disables the fields again.
            if (txtRazonPerfil2FI.Enabled == false)
            {
                txtRazonPerfil2FI.Enabled = true;
                txtContactoPerfil2FI.Enabled = true;
                txtUbicacionPerfil2FI.Enabled = true;

                btnGuardarPerfil2FI.Image = guardar;
            }
            else
            {
                // Passes the second profile's selection, certificate combo and the three text
                // boxes to the shared create-or-update routine. The fields are disabled once it
                // returns.
                CrearModificarPerfil(cmbPerfil2FI, cmbCert2FI, txtRazonPerfil2FI, txtContactoPerfil2FI, txtUbicacionPerfil2FI);
                txtRazonPerfil2FI.Enabled = false;
                txtContactoPerfil2FI.Enabled = false;
                txtUbicacionPerfil2FI.Enabled = false;
            }
        }

    }
}
