/*
 * Validates a file against a detached CMS signature stored as Base64 text in a separate .pki file,
 * and shows the result per signer in a details dialog. Clicking validate checks the inputs and
 * hands the paths to SubirDocumentoDetached or SubirDocumento; ValidarDetached builds one Detalle
 * with integrity, trust-chain, time-stamp, revocation and expiry results plus issuer and subject
 * name fields. Double-clicking a grid row reads the matching entry of listDetallesCertificados and
 * copies it onto the labels and icons of the shared fs form before showing it modally. The two
 * radio handlers switch the screen between PDF and detached mode and clear the grid, so results
 * from one mode are not mixed with the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Cms;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Entidades;
using Org.BouncyCastle.Crypto;
using Belleria.Business;


namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain:  Form
    {       
        #region EVENTOS
        private void gvFirmas_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // The row index is used directly as an index into listDetallesCertificados, so
                // grid rows must stay in the same order as that list; CurrentCell gives the
                // selected row rather than the event's row.
                int indexFirma = gvFirmas.CurrentCell.RowIndex;
                fs.lblEmitidoOrgValid.Visible = true;
                fs.lblEmitidoEstadoValid.Visible = true;
                fs.lblEmitidoPaisValid.Visible = true;
                fs.lblEmitidoSerialValid.Visible = true;
                fs.lblEmitidoDesdeValid.Visible = true;
                fs.lblEmitidoHastaValid.Visible = true;
                fs.lblEmitidoANombreValid.Visible = true;
                fs.lblEmitidoAOrganizacionValid.Visible = true;
                fs.lblEmitidoAEstadoValid.Visible = true;
                fs.lblEmitidoAPaisValid.Visible = true;
                fs.lblFechaFirmaValid.Visible = true;
                fs.lblCadenaConfianzaValid.Visible = true;
                fs.lblCambiosDocValid.Visible = true;
                fs.lblValidezFimaValid.Visible = true;
                fs.txtResultado.Visible = true;
                // Root issuer details are looked up from the signer's issuer common name; together
                // with the certificate found below, both must be non-null for the root-based
                // branch to run, otherwise the signer's own issuer fields are shown instead.
                Detalle detalleRaiz = this.obtenerDetalleRaiz(listDetallesCertificados[indexFirma].EmitidoPor_Nombre, indexFirma);
                fs.lblValidoDesdeA.Visible = true;
                fs.lblValidoHastaA.Visible = true;
                fs.lblEmitidoASerialValid.Visible = true;
                X509Certificate2 cert = this.obtenerCertificadoRaiz(listDetallesCertificados[indexFirma].EmitidoPor_Nombre);
                if (detalleRaiz != null && cert != null)
                {
                    fs.lblEmitidoPorNombre.Text = detalleRaiz.EmitidoPor_Nombre;
                    fs.lblEmitidoOrgValid.Text = detalleRaiz.EmitidoA_Organizacion;
                    fs.lblEmitidoPorOU.Text = detalleRaiz.EmitidoPor_OU;
                    fs.lblEmitidoPor_SerialNumber.Text = detalleRaiz.EmitidoPor_SerialNumber;
                    // The state comes from the signer's issuer first and only falls back to the
                    // root's state when that is an empty string.
                    fs.lblEmitidoEstadoValid.Text = listDetallesCertificados[indexFirma].EmitidoPor_Estado;
                    if (listDetallesCertificados[indexFirma].EmitidoPor_Estado == "")
                    {
                        fs.lblEmitidoEstadoValid.Text = detalleRaiz.EmitidoPor_Estado;
                    }
                    fs.lblEmitidoAPaisValid.Text = detalleRaiz.EmitidoPor_Pais;
                    fs.lblEmitidoSerialValid.Text = cert.SerialNumber.ToString();
                    fs.lblEmitidoDesdeValid.Text = cert.NotBefore.ToString();
                    fs.lblEmitidoHastaValid.Text = cert.NotAfter.ToString();
                }
                else
                {
                    fs.lblEmitidoPorNombre.Text = listDetallesCertificados[indexFirma].EmitidoPor_Nombre;
                    fs.lblEmitidoAPaisValid.Text = listDetallesCertificados[indexFirma].EmitidoPor_Pais;
                    fs.lblEmitidoPorOU.Text = listDetallesCertificados[indexFirma].EmitidoPor_OU;
                    fs.lblEmitidoPor_SerialNumber.Text = listDetallesCertificados[indexFirma].EmitidoPor_SerialNumber;                    
                    // Without a root certificate there is no serial or validity period to show, so
                    // dashes are displayed instead.
                    fs.lblEmitidoSerialValid.Text = "-";
                    fs.lblEmitidoDesdeValid.Text = "-";
                    fs.lblEmitidoHastaValid.Text = "-";
                }
                
                // This replaces whatever organization the root branch wrote, so the issuer
                // organization always comes from the signer's Detalle; an empty value or a literal
                // pair of double quotes is shown as a dash.
                fs.lblEmitidoOrgValid.Text = listDetallesCertificados[indexFirma].EmitidoPor_Organizacion;
                if (fs.lblEmitidoOrgValid.Text == "" || fs.lblEmitidoOrgValid.Text=="\"\"")
                {
                    fs.lblEmitidoOrgValid.Text = "-";
                }
                if (fs.lblEmitidoEstadoValid.Text == "")
                {
                    fs.lblEmitidoEstadoValid.Text = "-";
                }
                fs.lblEmitidoPaisValid.Text = listDetallesCertificados[indexFirma].EmitidoPor_Pais;
                fs.lblEmitidoANombreValid.Text = listDetallesCertificados[indexFirma].EmitidoA_Nombre;
                fs.lblEmitidoAOrganizacionValid.Text = listDetallesCertificados[indexFirma].EmitidoA_Organizacion;
                fs.lblCargo.Text = listDetallesCertificados[indexFirma].EmitiadoA_Cargo;
                fs.lblEmail.Text = listDetallesCertificados[indexFirma].EmitiadoA_Email;
                fs.lblEmitiadoASerialNumber.Text = listDetallesCertificados[indexFirma].EmitiadoA_SerialNumber;
                fs.lblEmitiadoAOU.Text = listDetallesCertificados[indexFirma].EmitiadoA_OU;
                fs.lblValidoDesdeA.Text = listDetallesCertificados[indexFirma].FechaEmision;
                fs.lblValidoHastaA.Text = listDetallesCertificados[indexFirma].FechaExpiracion;
                fs.lblEmitidoASerialValid.Text = listDetallesCertificados[indexFirma].HashCert;
                if (fs.lblEmitidoAOrganizacionValid.Text == "" || fs.lblEmitidoAOrganizacionValid.Text == "\"\"")
                {
                    fs.lblEmitidoAOrganizacionValid.Text = "-";
                }
                fs.lblEmitidoAEstadoValid.Text = listDetallesCertificados[indexFirma].EmitidoA_Estado;
                if (fs.lblEmitidoAEstadoValid.Text == "")
                {
                    fs.lblEmitidoAEstadoValid.Text = "-";
                }
                // The subject's country is written into the label that received the issuer country
                // in both branches above, so the value shown there is the subject's.
                fs.lblEmitidoAPaisValid.Text = listDetallesCertificados[indexFirma].EmitidoA_Pais;

                // Only a time-stamped detached signature is converted with ToLocalTime; in every
                // other case the stored date text is parsed and shown as is, while the raw string
                // is shown separately as the UTC field.
                if (rbtValidDetached.Checked && listDetallesCertificados[indexFirma].tieneTieneTimeStamping)
                {
                    fs.lblFechaFirmaValid.Text = DateTime.Parse(listDetallesCertificados[indexFirma].fechaFirma).ToLocalTime().ToString();
                } else
                {
                    fs.lblFechaFirmaValid.Text = DateTime.Parse(listDetallesCertificados[indexFirma].fechaFirma).ToString();
                }
                
                fs.lblFechaUTC.Text = listDetallesCertificados[indexFirma].fechaFirma;
                fs.lblCadenaConfianzaValid.Text = listDetallesCertificados[indexFirma].mensajeConfianzaRaiz;
                // An empty root trust message means no chain was verified, so a warning icon and a
                // fixed message are shown; a non-empty message gets a check icon.
                if (fs.lblCadenaConfianzaValid.Text == "")
                {
                    fs.iconValidezFirma.Image = Properties.Resources.warning32;
                    fs.iconValidezFirma.Visible = true;
                    fs.lblCadenaConfianzaValid.Text = "El certificado no posee una cadena de confianza válida";
                } else
                {
                    fs.iconValidezFirma.Image = Properties.Resources.check32;
                    fs.iconValidezFirma.Visible = true;
                }
                fs.lblCambiosDocValid.Text = listDetallesCertificados[indexFirma].HashMensaje;
                // The icon depends only on the integrity text containing "No hubo cambios", which
                // is the success message ValidarDetached stores after CheckSignature passes.
                if (fs.lblCambiosDocValid.Text.Contains("No hubo cambios"))
                {
                    fs.iconCambiosDoc.Image = Properties.Resources.check32;
                    fs.iconCambiosDoc.Visible = true;                    
                }
                else
                {
                    fs.iconCambiosDoc.Image = Properties.Resources.cruz32;
                    fs.iconCambiosDoc.Visible = true;
                }
                fs.lblValidezFimaValid.Text = listDetallesCertificados[indexFirma].ValidateSignerMessage;
                // This check runs after the trust icon was set, so an invalid signature message
                // overrides the check or warning chosen above with a cross.
                if (fs.lblValidezFimaValid.Text.Contains("no es válida"))
                {
                    fs.iconValidezFirma.Image = Properties.Resources.cruz32;
                    fs.iconCadenaConfianza.Visible = true;
                }
                // Both the fallback message set above and the "intermedia no verificada" message
                // from ValidarDetached count as a failed chain; any other text shows a check.
                if (fs.lblCadenaConfianzaValid.Text.Contains("El certificado no posee") || fs.lblCadenaConfianzaValid.Text.Contains("confianza intermedia no verificada"))
                {
                    fs.iconCadenaConfianza.Image = Properties.Resources.cruz32;
                    fs.iconCadenaConfianza.Visible = true;
                }
                else
                {
                    fs.iconCadenaConfianza.Image = Properties.Resources.check32;
                    fs.iconCadenaConfianza.Visible = true;
                }
                fs.txtResultado.Text = listDetallesCertificados[indexFirma].MensageTimeStamping;
                // Validez de la firma
                fs.lblEstadoCRL.Visible = true;
                // Every case shows mensajeCRL, but only a revoked certificate also forces the
                // cross icon and the "no es válida" text, overriding earlier results.
                switch (listDetallesCertificados[indexFirma].estadoCRL)
                {
                    case ValidacionCertificado.Revocado:
                        fs.lblEstadoCRL.Text = listDetallesCertificados[indexFirma].mensajeCRL;
                        fs.iconValidezFirma.Image = Properties.Resources.cruz32;
                        fs.lblValidezFimaValid.Text = "La firma no es válida";
                        break;
                    case ValidacionCertificado.Correcto:
                        fs.lblEstadoCRL.Text = listDetallesCertificados[indexFirma].mensajeCRL;
                        break;
                    case ValidacionCertificado.Error:
                        fs.lblEstadoCRL.Text = listDetallesCertificados[indexFirma].mensajeCRL;
                        break;
                    default:
                        fs.lblEstadoCRL.Text = listDetallesCertificados[indexFirma].mensajeCRL;
                        break;
                }
                // The dialog is shown modally and reused, so labels keep values from the previous
                // row unless overwritten here.
                fs.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any exception, such as an index past the list or an unparsable date, is only
                // logged and the dialog is not shown.
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " +ex.TargetSite +" ---- Mensaje: " + ex.Message +" ---- InnerException: "+ex.InnerException+" ---- HelpLink: "+ex.HelpLink+" ---- StackTrace: "+ex.StackTrace+"");
            }
        }
        private void btnValidar_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;                
                // Detached mode needs both the document path and the .pki path; PDF mode needs
                // only the document path.
                if(rbtValidDetached.Checked)
                {
                    if (String.IsNullOrEmpty(txtPathValid.Text) || String.IsNullOrEmpty(txtPathPKIValid.Text))
                    {
                        System.Windows.Forms.MessageBox.Show("Ingrese todos los datos para continuar", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    this.SubirDocumentoDetached(txtPathValid.Text, txtPathPKIValid.Text);
                } else
                {
                    if (String.IsNullOrEmpty(txtPathValid.Text))
                    {
                        System.Windows.Forms.MessageBox.Show("Ingrese todos los datos para continuar", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    this.SubirDocumento(txtPathValid.Text);
                }                
                Cursor.Current = Cursors.Default;
            }
            catch(Exception ex)
            {
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace + "");
            }
        }
        /// <summary>
        /// Returns at most one Detalle: the loop over embedded certificates ends with a break after
        /// the first pass. On any exception it logs and returns whatever was collected, possibly an
        /// empty list.
        /// </summary>
        private List<Detalle> ValidarDetached(string pathDocumento, string pathPki)
        {
            List<Detalle> detalles = new List<Detalle>();        
            try
            {                
                byte[] content = null;
                bool coincide = false;
                string[] stringSeparators = new string[] { "|" };
                // The .pki file is read as text and decoded from Base64 below, so it must contain
                // Base64 only, not raw DER bytes.
                string pki = File.ReadAllText(pathPki);
                byte[] bytesDocumento = File.ReadAllBytes(pathDocumento);              
                System.Security.Cryptography.Pkcs.ContentInfo contenidoDocumento = new System.Security.Cryptography.Pkcs.ContentInfo(bytesDocumento);
                // Passing true marks the signature as detached, so Decode attaches the file bytes
                // as the signed content instead of expecting them inside the signature.
                SignedCms signedCms = new SignedCms(contenidoDocumento, true);
                signedCms.Decode(Convert.FromBase64String(pki));
                bool d = signedCms.Detached;
                signedCms.SignerInfos.ToString();
                signedCms.Certificates.ToString();
                X509Certificate2Collection certificados = signedCms.Certificates;
                // The decoded signature is re-encoded so the same bytes can feed the BouncyCastle
                // and iTextSharp parsers used further down.
                byte[] bytesFirma = signedCms.Encode();
                CmsSignedData datosFirmados = new CmsSignedData(bytesFirma);
                SignerInfoCollection signers = signedCms.SignerInfos;
                content = signedCms.ContentInfo.Content;
                Detalle detalle = new Detalle();   
                // Verificar firma
                string resultadomostrar;
                try
                {
                    // Passing true verifies only the signature over the content and skips
                    // certificate validation; any failure is treated as the document having
                    // changed. Chain trust is checked separately below.
                    signedCms.CheckSignature(true);
                    resultadomostrar = "0" + "|" + "No hubo cambios en el documento desde que se firmó";
                    coincide = true;
                }
                catch (Exception ex)
                {
                    resultadomostrar = "-1" + "|" + "La firma es inválida, el documento se modificó después de su firma.";
                    coincide = false;
                }
                // Results are carried as "code|message"; for example "0|No hubo cambios…" splits
                // into "0" and the message, and a leading 0 marks success while anything else sets
                // HashTipoMensaje to 1 and ValidacionNoValida.
                string[] strSplit = resultadomostrar.Split(stringSeparators, StringSplitOptions.None);
               
                if (resultadomostrar.StartsWith("0"))
                {
                    detalle.HashMensaje = strSplit[1];
                    detalle.HashTipoMensaje = 0;
                    
                } else
                {
                    detalle.HashMensaje = strSplit[1];
                    detalle.HashTipoMensaje = 1;
                    detalle.ValidacionNoValida = true;
                }


                foreach (X509Certificate2 rootCert in certificados)
                {                    
                    X509Certificate2 cert_ne = new X509Certificate2();
                    string cardName;
                    // With more than two embedded certificates the last one in the collection is
                    // used every pass; with two or fewer the current certificate is used. Its
                    // issuer name drives all the trust and issuer fields below.
                    if (certificados.Count > 2)
                    {
                        int posToken = certificados.Count - 1;
                        cert_ne = certificados[posToken];
                        cardName = cert_ne.IssuerName.Name;
                    } else
                    {
                        cert_ne = rootCert;
                        cardName = cert_ne.IssuerName.Name;
                    }
                    // The common name is cut out by offset: for "CN=Root CA, O=Org, C=AR" the
                    // start is 3, the rest is "Root CA, O=Org, C=AR", and cutting at the first
                    // comma leaves "Root CA". With no comma the whole remainder is kept.
                    if (cardName.Contains("CN="))
                    {
                        int start = cardName.IndexOf("CN=") + 3;
                        string final = cardName.Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        detalle.EmitidoPor_Nombre = final;
                    }
                    X509Certificate2 certIntermedio = null;                
                    // Intermediate certificates are looked up in the current user's
                    // CertificateAuthority store, opened read-only.
                    X509Store store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    string mensajeConfianza = string.Empty;
                    // Cadena de confianza raiz
                    bool encode = false;
                    // For issuers whose name contains "ENCODE", a store certificate matching one
                    // fixed thumbprint and passing compareCertificate sets both trust levels at
                    // once and skips the generic search below.
                    if (detalle.EmitidoPor_Nombre.Contains("ENCODE"))
                    {
                        foreach (X509Certificate2 item in store.Certificates)
                        {
                            string sujeto = item.Subject.ToString().ToUpper();
                            if (item.Thumbprint.ToUpper() == "57ABE2D59CA7CF3C0DE828AB488A5468C97CB7F4" &&
                                this.compareCertificate(item, cert_ne, "Intermedio: " + detalle.EmitidoPor_Nombre.ToUpper(), ref mensajeConfianza))
                            {
                                detalle.tieneConfianzaIntermedia = true;
                                detalle.mensajeConfianzaIntermedia = "Cadena de confianza intermedia verificada.";
                                detalle.tieneConfianzaRaiz = true;
                                detalle.mensajeConfianzaRaiz = "Cadena de confianza raíz verificada.";
                                encode = true;
                                break;
                            }
                        }
                    }
                                       
                    
                    if(!encode)
                    {                        
                        foreach (X509Certificate2 item in store.Certificates)
                        {
                            string sujeto = item.Subject.ToString().ToUpper();
                            // A store certificate is taken as the intermediate when its uppercased
                            // subject equals the uppercased full issuer name of the chosen
                            // certificate.
                            if (sujeto == cardName.ToUpper())
                            {
                                certIntermedio = item;
                                if (this.compareCertificate(certIntermedio, cert_ne, "Intermedio: " + detalle.EmitidoPor_Nombre.ToUpper(), ref mensajeConfianza))
                                {
                                    X509Certificate2 certRaiz = null;
                                    // The root is searched in the current user's Root store by
                                    // matching its subject to the intermediate's issuer;
                                    // compareCertificate's result and the message it writes
                                    // through ref decide the flags.
                                    X509Store storeRaiz = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                                    storeRaiz.Open(OpenFlags.ReadOnly);
                                    string cnEmisor = certIntermedio.Subject.ToString().ToUpper();
                                    if (cardName.Contains("CN="))
                                    {
                                        int start = cardName.IndexOf("CN=") + 3;
                                        string final = cardName.Substring(start);
                                        int end = final.IndexOf(",");
                                        if (end != -1)
                                            final = final.Substring(0, end);
                                        cnEmisor = final;
                                    }
                                    foreach (X509Certificate2 otro in storeRaiz.Certificates)
                                    {
                                        string subject = otro.Subject.ToString().ToUpper();
                                        string cn = string.Empty;
                                        if (subject.Contains("CN="))
                                        {
                                            int start = subject.IndexOf("CN=") + 3;
                                            string final = subject.Substring(start);
                                            int end = final.IndexOf(",");
                                            if (end != -1)
                                                final = final.Substring(0, end);
                                            cn = final;
                                        }
                                        // Every root candidate with a matching subject is checked
                                        // in turn; a success stops the search, while a failure
                                        // records the failed state and paints the cross on the
                                        // dialog's icon directly.
                                        if (subject == certIntermedio.Issuer.ToString().ToUpper())
                                        {
                                            certRaiz = otro;
                                            if (this.compareCertificate(certRaiz, certIntermedio, "Raiz: " + cn.ToUpper(), ref mensajeConfianza))
                                            {
                                                detalle.tieneConfianzaIntermedia = true;
                                                detalle.mensajeConfianzaIntermedia = "Cadena de confianza intermedia verificada";
                                                detalle.tieneConfianzaRaiz = true;
                                                detalle.ValidacionNoValida = false;
                                                detalle.mensajeConfianzaRaiz = mensajeConfianza;
                                                break;
                                            }
                                            else
                                            {
                                                detalle.tieneConfianzaIntermedia = false;
                                                detalle.mensajeConfianzaIntermedia = "Cadena de confianza intermedia verificada";
                                                detalle.tieneConfianzaRaiz = false;
                                                detalle.ValidacionNoValida = true;
                                                detalle.mensajeConfianzaRaiz = mensajeConfianza;
                                                fs.iconCadenaConfianza.Image = Properties.Resources.cruz32;
                                                fs.iconCadenaConfianza.Visible = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When the intermediate comparison fails, both trust flags are
                                    // cleared and the messages say the chain was not verified.
                                    detalle.tieneConfianzaIntermedia = false;
                                    detalle.mensajeConfianzaIntermedia = "Cadena de confianza raiz no verificada";
                                    detalle.tieneConfianzaRaiz = false;
                                    detalle.ValidacionNoValida = true;
                                    detalle.mensajeConfianzaRaiz = "Cadena de confianza intermedia no verificada";
                                    fs.iconCadenaConfianza.Image = Properties.Resources.cruz32;
                                    fs.iconCadenaConfianza.Visible = true;
                                }
                            }
                            // The store scan stops as soon as both trust flags are set; otherwise
                            // later subjects that match may still change the result.
                            if (detalle.tieneConfianzaIntermedia && detalle.tieneConfianzaRaiz)
                            {
                                break;
                            }
                        }
                    }
                    // iTextSharp's PKCS#7 parser is used on the same encoded bytes to reach the
                    // signing certificate's subject and any embedded time-stamp token.
                    PdfPkcs7 pdfPkcs7 = new PdfPkcs7(bytesFirma);
                    // Subject, validity and serial details below come from the first signer's
                    // certificate only.
                    X509Certificate2 cert = signedCms.SignerInfos[0].Certificate;
                    object signingCertificate = pdfPkcs7.SigningCertificate.SubjectDN;
                    string cn1 = "";
                    string cargo = "";

                    #region EMITIDO A
                    if (signingCertificate.ToString().Contains("CN="))
                    {
                        int start = signingCertificate.ToString().IndexOf("CN=") + 3;
                        string final = signingCertificate.ToString().Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        cn1 = final;
                    }
                    // The title field is cut from the signing certificate subject the same way as
                    // the common name, skipping the two characters of "T=".
                    if (signingCertificate.ToString().Contains("T="))
                    {
                        int start = signingCertificate.ToString().IndexOf("T=") + 2;
                        string final = signingCertificate.ToString().Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        cargo = final;
                    }
                    #endregion
                    Org.BouncyCastle.Tsp.TimeStampToken timeStampToken = pdfPkcs7.TimeStampToken;
                    // A new Detalle has no signing date, so the date is first taken from the CMS
                    // data through fechaFirmado; a time-stamp token then replaces it with its
                    // generation time.
                    if (detalle.fechaFirma == null)
                    {
                        detalle.fechaFirma = fechaFirmado(signedCms);
                    }
                    if (timeStampToken != null)
                    {
                        detalle.tieneTieneTimeStamping = true;
                        // The TSA name uses a null-conditional access, so a token without a TSA
                        // name gives an empty information part instead of an exception.
                        string mensajeTimeStamping = "La firma incluye una marca de hora incrustada. Marca de hora: " + pdfPkcs7.TimeStampToken.TimeStampInfo.GenTime + " " + Environment.NewLine + " "
                            + "Información: " + timeStampToken.TimeStampInfo.Tsa?.Name;
                        detalle.MensageTimeStamping = mensajeTimeStamping;
                        detalle.fechaFirma = pdfPkcs7.TimeStampToken.TimeStampInfo.GenTime.ToString();
                    } else 
                    {
                        detalle.tieneTieneTimeStamping = false;
                        detalle.MensageTimeStamping = "La hora de la firma procede del reloj del equipo del firmante";
                       
                    }
                    
                    #region EMITIDO POR
                    // Quoted organization values are handled apart: when the issuer name contains
                    // the literal checked next, the offset of 3 skips "O=" plus the opening quote
                    // and the value ends at the next quote, since the name itself contains a
                    // comma.
                    if (cardName.Contains("O="))
                    {
                        if (cardName.Contains("Agencia de Ciencia, T"))
                        {
                            int inicio = cardName.IndexOf("O=") + 3;
                            string final = cardName.Substring(inicio);
                            int fin = final.IndexOf("\"");
                            if (fin != -1)
                                final = final.Substring(0, fin);
                            detalle.EmitidoPor_Organizacion = final;
                        }
                        else
                        {
                            // Unquoted organizations skip the two characters of "O=" and end at
                            // the next comma; an issuer name without "O=" is shown as a dash.
                            int inicio = cardName.IndexOf("O=") + 2;
                            string final = cardName.Substring(inicio);
                            int fin = final.IndexOf(",");
                            if (fin != -1)
                                final = final.Substring(0, fin);
                            detalle.EmitidoPor_Organizacion = final;
                        }                        
                    } else 
                    {
                        detalle.EmitidoPor_Organizacion = "-";
                    }

                    // Missing state and country become empty strings, which the dialog later turns
                    // into dashes or root values.
                    if (cardName.Contains("S="))
                    {
                        int start = cardName.IndexOf("S=") + 2;
                        string final = cardName.Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        detalle.EmitidoPor_Estado = final;
                    } else 
                    {
                        detalle.EmitidoPor_Estado = string.Empty;
                    }

                    if (cardName.Contains("C="))
                    {
                        int start = cardName.IndexOf("C=") + 2;
                        string final = cardName.Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        detalle.EmitidoPor_Pais = final;
                    } else 
                    {
                        detalle.EmitidoPor_Pais = string.Empty;
                    }

                    if (cardName.Contains("SERIALNUMBER="))
                    {
                        // The offset 13 is the length of "SERIALNUMBER=", so the extracted value
                        // starts right after the equals sign.
                        int start = cardName.IndexOf("SERIALNUMBER=") + 13;
                        string final = cardName.Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        detalle.EmitidoPor_SerialNumber = final;
                    }
                    else
                    {
                        detalle.EmitidoPor_SerialNumber = "-";
                    }

                    if (cardName.Contains("OU="))
                    {
                        int start = cardName.IndexOf("OU=") + 3;
                        string final = cardName.Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        detalle.EmitidoPor_OU = final;
                    }
                    else
                    {
                        detalle.EmitidoPor_OU = "-";
                    }
                    #endregion

                    string cardName2 = string.Empty;
                    // All "EmitidoA" fields are parsed from the signer certificate's subject,
                    // while the "EmitidoPor" fields above come from the issuer name of the chosen
                    // chain certificate.
                    cardName2 = cert.SubjectName.Name;
                    
                    // Validity dates are stored as strings in the current culture and parsed back
                    // later for the expiry checks, so both steps rely on the same culture format.
                    detalle.FechaEmision = cert.NotBefore.ToString();
                    detalle.FechaExpiracion = cert.NotAfter.ToString();
                    // The serial number is stored in the HashCert field, and the dialog shows it
                    // as the subject serial.
                    detalle.HashCert = cert.SerialNumber;

                    if (cardName2.Contains("CN="))
                    {
                        int start = cardName2.IndexOf("CN=") + 3;
                        string final2 = cardName2.Substring(start);
                        int end = final2.IndexOf(",");
                        if (end != -1)
                            final2 = final2.Substring(0, end);
                        detalle.EmitidoA_Nombre = final2;
                    }
                    if (cardName2.Contains("O="))
                    {
                        int start = cardName2.IndexOf("O=") + 2;
                        string final3 = cardName2.Substring(start);
                        int end = final3.IndexOf(",");
                        if (end != -1)
                            final3 = final3.Substring(0, end);
                        detalle.EmitidoA_Organizacion = final3;
                    } else {
                        detalle.EmitidoA_Organizacion = string.Empty;
                    }
                    if (cardName2.Contains("C="))
                    {
                        int start = cardName2.IndexOf("C=") + 2;
                        string final4 = cardName2.Substring(start);
                        int end = final4.IndexOf(",");
                        if (end != -1)
                            final4 = final4.Substring(0, end);
                        detalle.EmitidoA_Pais = final4;
                    } else 
                    {
                        detalle.EmitidoA_Pais = string.Empty;
                    }

                    if (cardName2.Contains("S="))
                    {
                        int start = cardName2.IndexOf("S=") + 2;
                        string final4 = cardName2.Substring(start);
                        int end = final4.IndexOf(",");
                        if (end != -1)
                            final4 = final4.Substring(0, end);
                        detalle.EmitidoA_Estado = final4;
                    } else 
                    {
                        detalle.EmitidoA_Estado = string.Empty;
                    }

                    if (cardName2.Contains("T="))
                    {
                        int start = cardName2.IndexOf("T=") + 2;
                        string final5 = cardName2.Substring(start);
                        int end = final5.IndexOf(",");
                        if (end != -1)
                            final5 = final5.Substring(0, end);
                        detalle.EmitiadoA_Cargo = final5;
                    } else 
                    {
                        // Missing title, email, serial and unit are stored as dashes rather than
                        // empty strings, so the dialog shows them without further checks.
                        detalle.EmitiadoA_Cargo = "-";
                    }

                    if (cardName2.Contains("E="))
                    {
                        int start = cardName2.IndexOf("E=") + 2;
                        string final5 = cardName2.Substring(start);
                        int end = final5.IndexOf(",");
                        if (end != -1)
                            final5 = final5.Substring(0, end);
                        detalle.EmitiadoA_Email = final5;
                    } else 
                    {
                        detalle.EmitiadoA_Email = "-";
                    }                  

                    if (cardName2.Contains("SERIALNUMBER="))
                    {
                        int start = cardName2.IndexOf("SERIALNUMBER=") + 13;
                        string final = cardName2.Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        detalle.EmitiadoA_SerialNumber = final;
                    }
                    else
                    {
                        detalle.EmitiadoA_SerialNumber = "-";
                    }

                    if (cardName2.Contains("OU="))
                    {
                        int start = cardName2.IndexOf("OU=") + 3;
                        string final = cardName2.Substring(start);
                        int end = final.IndexOf(",");
                        if (end != -1)
                            final = final.Substring(0, end);
                        detalle.EmitiadoA_OU = final;
                    }
                    else
                    {
                        detalle.EmitiadoA_OU = "-";
                    }

                    string resultado;
                    // Revocation is checked for the signing date, not the current date. Only a
                    // revoked result clears coincide; an error or any other result keeps the
                    // signature valid and just records a message.
                    switch (serviceEstadoCertificado.ValidarEstadoCer(cert, DateTime.Parse(detalle.fechaFirma)))
                    {
                        case ValidacionCertificado.Revocado:
                            resultado = "-1" + "|" + "La firma no es válida";
                            detalle.estadoCRL = ValidacionCertificado.Revocado;
                            detalle.mensajeCRL = "El certificado se encontraba revocado al momento de efectuar la firma.";
                            coincide = false;
                            break;
                        case ValidacionCertificado.Correcto:
                            resultado = "0" + "|" + "La firma es válida";
                            detalle.estadoCRL = ValidacionCertificado.Correcto;
                            detalle.mensajeCRL = "Certificado válido al momento de efectuar la firma.";
                            break;
                        case ValidacionCertificado.Error:
                            resultado = "0" + "|" + "La firma es válida";
                            detalle.estadoCRL = ValidacionCertificado.Error;
                            detalle.mensajeCRL = "No se pudo validar la revocación del certificado.";
                            break;
                        default:
                            resultado = "0" + "|" + "La firma es válida";
                            // Unlike the named cases, the default branch leaves estadoCRL at
                            // whatever value the new Detalle started with.
                            detalle.mensajeCRL = "No se pudo validar la revocación del certificado.";
                            break;
                    }
                    // The final verdict is rebuilt from coincide, so the text chosen in the switch
                    // is replaced. For example, an intact document whose certificate was revoked
                    // at signing ends as "La firma no es válida" with type 1.
                    if(coincide)
                        resultado = "0" + "|" + "La firma es válida";
                    else
                        resultado = "-1" + "|" + "La firma no es válida";


                    strSplit = resultado.Split(stringSeparators, StringSplitOptions.None);
                    if (resultado.StartsWith("0"))
                    {
                        detalle.ValidateSignerMessage  = strSplit[1];
                        detalle.TipoValidateSignerMessage = 0;
                    }
                    else
                    {
                        detalle.ValidateSignerMessage = strSplit[1];
                        detalle.TipoValidateSignerMessage = 1;
                        detalle.ValidacionNoValida = true;
                    }
                    
                    // Expiry is compared to the current time; an expired certificate always marks
                    // the result as not valid, and if the signing date is also after expiry the
                    // signer message becomes invalid too. A signature made before expiry keeps its
                    // "válida" text.
                    if (DateTime.Now > DateTime.Parse(detalle.FechaExpiracion))
                    {
                        detalle.CertificadoCaducadoMensaje = "Certificado caducado";
                        detalle.ValidacionNoValida = true;
                        if (DateTime.Parse(detalle.fechaFirma) > DateTime.Parse(detalle.FechaExpiracion))
                        {
                            detalle.ValidateSignerMessage = "La firma no es válida";
                            detalle.TipoValidateSignerMessage = 1;
                            detalle.ValidacionNoValida = true;
                        }
                    }
                    string shaAcrobat = Util.Seguridad.SHA1Util.getHashSHA1Hexa(content);
                    // The single Detalle is added and the loop ends, so later certificates in the
                    // collection never produce entries.
                    detalles.Add(detalle);
                    break;                
                }
            }
            catch (Exception ex)
            {
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace + "");
            }
            return detalles;
        }
        private void rbtValidPDF_CheckedChanged(object sender, EventArgs e)
        {
            // PDF mode clears both paths, limits the picker to .pdf files, hides the .pki group
            // and moves the button beside the document field.
            if (rbtValidPDF.Checked)
            {
                txtPathPKIValid.Text = "";
                txtPathValid.Text = "";
                tipoArchivoValid = "Archivos PDF *.pdf|*.pdf";
                gpPKI.Visible = false;                
                gpPDF.Visible = true;
                lblSeleccionePDF.Text = "Seleccione PDF...";
                btnValidar.Visible = true;
                gvFirmas.Rows.Clear();
                btnValidar.Location = new System.Drawing.Point(455, 77);
            }
        }
        private void rbtValidDetached_CheckedChanged(object sender, EventArgs e)
        {
            // Detached mode accepts any file for the document, shows the .pki group and moves the
            // button past it; the grid is cleared so old results do not remain.
            if (rbtValidDetached.Checked)
            {
                txtPathPKIValid.Text = "";
                txtPathValid.Text = "";
                tipoArchivoValid = "All files (*.*)|*.*";
                gpPDF.Visible = true;                
                lblSeleccionePDF.Text = "Seleccione Archivo...";
                btnValidar.Visible = true;
                gpPKI.Visible = true;
                gvFirmas.Rows.Clear();
                btnValidar.Location = new System.Drawing.Point(877, 77);
            }
        }
        private void btnExaminarPKI_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dialogo = new OpenFileDialog();
                dialogo.Filter = "Archivos PKI *.pki|*.pki";
                // Several files may be picked, but FileName holds only the first selected one, so
                // only one .pki path is kept.
                dialogo.Multiselect = true;
                dialogo.Title = "Seleccione un archivo";
                if (dialogo.ShowDialog() == DialogResult.OK)
                {
                    txtPathPKIValid.Text = dialogo.FileName;
                }
            }
            catch (Exception ex)
            {
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace + "");
            }
        }
        #endregion
    }
}
