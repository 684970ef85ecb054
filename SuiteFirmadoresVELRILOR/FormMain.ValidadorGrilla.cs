/*
 * Supports the main form's signature-validation grid. It reads the signing time from a CMS
 * signature, looks up certificates in the current user's store, checks whether a file opens as a
 * PDF, and draws and handles the per-row view button. Clicking that button takes the row index,
 * reads the matching entry in listDetallesCertificados, fills the labels of the shared details
 * form fs, picks check, warning or cross icons by matching message text, and shows fs modally. The
 * grid rows and listDetallesCertificados must stay in the same order, since one index addresses
 * both. Several methods log failures through Logging instead of throwing, while the thumbprint
 * lookup returns null.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Belleria.Utilities;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using Belleria.Utilities.Entities;
using iTextSharp.text.pdf;
using Belleria.Business;
using System.Timers;
using Ionic.Zip;
using libDS = Org.BouncyCastle.Security;
using system = System;
using Ionic.Zlib;
using Org.BouncyCastle.Security;
using Microsoft.Win32;
using Entidades;

namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : Form
    {

        /// <summary>
        /// Returns the signing time of the first signer that carries the PKCS #9 signing-time
        /// attribute, converted to local time and formatted with the current culture; an empty
        /// string means no signer had it or reading failed.
        /// </summary>
        private String fechaFirmado(SignedCms sd)
        {
            // Stays empty unless the attribute is found, so callers get "" both when no signing
            // time exists and when an exception was logged.
            string fecha = string.Empty;
            try
            {
                foreach (SignerInfo si in sd.SignerInfos)
                {
                    foreach (CryptographicAttributeObject sattr in si.SignedAttributes)
                    {
                        // This OID is the PKCS #9 signingTime attribute; only signed attributes
                        // are searched, and the first match across all signers wins.
                        if (sattr.Oid.Value == "1.2.840.113549.1.9.5")
                        {
                            // Only the first value of the attribute is read, and the cast expects
                            // the framework to have decoded it as Pkcs9SigningTime.
                            Pkcs9SigningTime st = (Pkcs9SigningTime)sattr.Values[0];
                            fecha = st.SigningTime.ToLocalTime().ToString();
                            return fecha;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // All exception fields are joined into one log line; the method then falls through
                // and returns whatever fecha holds.
                Logging("Error fechaFirmado. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
            return fecha;

        }


        /// <summary>
        /// Opens the certificate viewer for the certificate in the current user's store whose
        /// serial number string matches exactly and which is valid at this moment.
        /// </summary>
        public void ElegirCertificado(string serialNumber)
        {
            try
            {
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collection = store.Certificates;
                // FindByTimeValid with DateTime.Now drops expired and not-yet-valid certificates;
                // the false argument keeps certificates whose chains do not validate.
                X509Certificate2Collection fcollection = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                // First throws when no certificate matches; that exception is only logged, so the
                // viewer is not opened in that case.
                X509Certificate2 x509 = fcollection.OfType<X509Certificate2>().Where(x => x.GetSerialNumberString() == serialNumber).First();
                X509Certificate2UI.DisplayCertificate(x509);
            }
            catch (Exception ex)
            {
                Logging("Error ElegirCertificado. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);                
            }
        }
        /// <summary>
        /// Looks up a certificate by thumbprint in the current user's store and returns the first
        /// match, or null when none matches or the store cannot be read.
        /// </summary>
        public X509Certificate2 obtenerCertificadoPorThumbprint(String thumbprint) {
            try
            {
                X509Store certStore = new X509Store(StoreLocation.CurrentUser);
                certStore.Open(OpenFlags.ReadOnly);
                var certs = certStore.Certificates.OfType<X509Certificate2>();
                // The comparison is ordinal and case-sensitive, and X509Certificate2.Thumbprint is
                // uppercase hex without spaces, so the argument must use that form to match.
                var certificados = certs.Where(c => c.Thumbprint == thumbprint).ToList();
                // An empty match list returns null instead of throwing.
                if (certificados == null || certificados.Count <= 0)
                {
                    return null;
                }
                else
                {
                    return certificados[0];
                }
            }
            catch (Exception)
            {
                // Any exception, such as failing to open the store, is reported as null, the same
                // as no match, and nothing is logged.
                return null;
            }
        }

   



        /// <summary>
        /// Method that validate the file is a valid pdf file
        /// </summary>
        /// <param name="filepath">The full path to the file to check</param>
        /// <returns>True if the file is valid</returns>
        private  bool IsValidPdf(string filepath)
        {
            // Starts true and flips only in the catch, so a file counts as valid exactly when
            // PdfReader can parse it.
            bool Ret = true;
            PdfReader reader = null;

            try
            {
                // Constructing the reader parses the file; it is closed right away because only
                // success or failure matters.
                reader = new PdfReader(filepath);
                reader.Close();
            }
            catch (Exception ex)
            {
                Ret = false;
                // Rejected files are logged as errors too, so every invalid file leaves a log
                // line.
                Logging("Error IsValidPdf. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }

            return Ret;
        }

        /// <summary>
        /// Custom-paints cells of the column named "Acción" and leaves header cells, which have
        /// negative indexes, to default painting.
        /// </summary>
        private void gvFirmas_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            //We want to modify the painting of our cell, the Paint events occur when the cell has focus 
            //and whenever the mouse enters/leaves a cell, so the formatting code has to be duplicated
            if (e.ColumnIndex >= 0 &&
                this.gvFirmas.Columns[e.ColumnIndex].Name == "Acción" && e.RowIndex >= 0)
            {
                //First, draw the cell normally, this saves us from having to draw the borders and stuff manually.
                e.Paint(e.CellBounds, DataGridViewPaintParts.All);

                //create a reference to button cell
                DataGridViewButtonCell buttonCell = gvFirmas.Rows[e.RowIndex].Cells["Acción"] as DataGridViewButtonCell;

                //Get the image from the resource file and convert it to an icon
                //We use an icon here instead of an image because it lets us specify the rendered size in the call to 
                //DrawIcon, if we did e.Graphics.DrawImage instead, we couldn't give it a rendered size.
                Icon icon = new Icon(Properties.Resources.eyeIco32, 24, 24);
                //Position our icon center, relative to the cell. We don't want it on the edge.
                e.Graphics.DrawIcon(icon, e.CellBounds.Left + 1, e.CellBounds.Top + 1);
                // With a 24x24 icon this makes the row 25 pixels high and the column 25 wide; it
                // runs on every paint of such a cell, so these sizes are reapplied each time.
                gvFirmas.Rows[e.RowIndex].Height = icon.Height + 1;
                gvFirmas.Columns[e.ColumnIndex].Width = icon.Width + 1;
                icon.Dispose();
                // Marking the event handled makes the grid skip its own painting, so the icon is
                // not drawn over.
                e.Handled = true;
            }
        }


        /// <summary>
        /// Runs for clicks on data cells of "Acción" and shows the details form for that row's
        /// signature.
        /// </summary>
        private void gvFirmas_CellClick(object sender, DataGridViewCellEventArgs e)
        {

            //if the read button is clicked
            if (e.ColumnIndex >= 0 && gvFirmas.Columns[e.ColumnIndex].Name == "Acción" && e.RowIndex >= 0)
            {
                try
                {
                    // CurrentRow, not e.RowIndex, supplies the index, and it indexes
                    // listDetallesCertificados directly, so grid rows must follow the same order
                    // as that list.
                    int indice = gvFirmas.CurrentRow.Index;

                    // fs is a field, so the same form is reused across clicks; each label is made
                    // visible and reassigned here so it does not keep values from a previous row.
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


                    // Both root lookups take the issuer name of the selected signer's certificate,
                    // and the root values are used only when both return non-null.
                    var detalleRaiz = obtenerDetalleRaiz(this.listDetallesCertificados[indice].EmitidoPor_Nombre, indice);

                    fs.lblValidoDesdeA.Visible = true;
                    fs.lblValidoHastaA.Visible = true;
                    fs.lblEmitidoASerialValid.Visible = true;

                    X509Certificate2 raiz = obtenerCertificadoRaiz(this.listDetallesCertificados[indice].EmitidoPor_Nombre);

                    if (detalleRaiz != null && raiz != null)
                    {                        

                        fs.lblEmitidoPorNombre.Text = detalleRaiz.EmitidoPor_Nombre;
                        fs.lblEmitidoOrgValid.Text = detalleRaiz.EmitidoA_Organizacion;
                        fs.lblEmitidoPorOU.Text = detalleRaiz.EmitidoPor_OU;
                        fs.lblEmitidoPor_SerialNumber.Text = detalleRaiz.EmitidoPor_SerialNumber;
                        // Issuer state comes from the signer's own details and falls back to the
                        // root's value only when it is empty.
                        fs.lblEmitidoEstadoValid.Text = this.listDetallesCertificados[indice].EmitidoPor_Estado;

                        if (this.listDetallesCertificados[indice].EmitidoPor_Estado == "")
                        {
                            fs.lblEmitidoEstadoValid.Text = detalleRaiz.EmitidoPor_Estado;
                        }

                        fs.lblEmitidoAPaisValid.Text = detalleRaiz.EmitidoPor_Pais;

                        fs.lblEmitidoSerialValid.Text = raiz.SerialNumber.ToString();
                        fs.lblEmitidoDesdeValid.Text = raiz.NotBefore.ToString();
                        fs.lblEmitidoHastaValid.Text = raiz.NotAfter.ToString();
                    }
                    else {

                        fs.lblEmitidoPorNombre.Text = this.listDetallesCertificados[indice].EmitidoPor_Nombre;
                        fs.lblEmitidoEstadoValid.Text = this.listDetallesCertificados[indice].EmitidoPor_Estado;
                        fs.lblEmitidoAPaisValid.Text = this.listDetallesCertificados[indice].EmitidoPor_Pais;
                        fs.lblEmitidoPorOU.Text = this.listDetallesCertificados[indice].EmitidoPor_OU;
                        fs.lblEmitidoPor_SerialNumber.Text = this.listDetallesCertificados[indice].EmitidoPor_SerialNumber;
                        // Without a root certificate there is no serial or validity range to show,
                        // so "-" fills those labels.
                        fs.lblEmitidoSerialValid.Text = "-";
                        fs.lblEmitidoDesdeValid.Text = "-";
                        fs.lblEmitidoHastaValid.Text = "-";

                    }

                    // Set after the branch, so the issuer organization shown is always the
                    // signer's own; both "" and a literal pair of quotes count as empty and become
                    // "-".
                    fs.lblEmitidoOrgValid.Text = this.listDetallesCertificados[indice].EmitidoPor_Organizacion;
                    if (fs.lblEmitidoOrgValid.Text == "" || fs.lblEmitidoOrgValid.Text == "\"\"")
                    {
                        fs.lblEmitidoOrgValid.Text = "-";
                    }
                    fs.lblEmitidoPaisValid.Text = this.listDetallesCertificados[indice].EmitidoPor_Pais;

                    fs.lblEmitidoANombreValid.Text = this.listDetallesCertificados[indice].EmitidoA_Nombre;
                    fs.lblEmitidoAOrganizacionValid.Text = this.listDetallesCertificados[indice].EmitidoA_Organizacion;
                    fs.lblCargo.Text = this.listDetallesCertificados[indice].EmitiadoA_Cargo;
                    fs.lblEmail.Text = this.listDetallesCertificados[indice].EmitiadoA_Email;
                    fs.lblEmitiadoASerialNumber.Text = this.listDetallesCertificados[indice].EmitiadoA_SerialNumber;
                    fs.lblEmitiadoAOU.Text = this.listDetallesCertificados[indice].EmitiadoA_OU;
                    fs.lblValidoDesdeA.Text = this.listDetallesCertificados[indice].FechaEmision;
                    fs.lblValidoHastaA.Text = this.listDetallesCertificados[indice].FechaExpiracion;
                    fs.lblEmitidoASerialValid.Text = this.listDetallesCertificados[indice].HashCert;
                    if (fs.lblEmitidoAOrganizacionValid.Text == "" || fs.lblEmitidoAOrganizacionValid.Text == "\"\"")
                    {
                        fs.lblEmitidoAOrganizacionValid.Text = "-";
                    }
                    fs.lblEmitidoAEstadoValid.Text = this.listDetallesCertificados[indice].EmitidoA_Estado;
                    if (fs.lblEmitidoAEstadoValid.Text == "")
                    {
                        fs.lblEmitidoAEstadoValid.Text = "-";
                    }
                    // Also assigned after the branch, so this label ends up with the subject's
                    // country regardless of the root value set earlier.
                    fs.lblEmitidoAPaisValid.Text = this.listDetallesCertificados[indice].EmitidoA_Pais;

                    // Detached validation with a timestamp converts the parsed date to local time,
                    // while other cases show it as parsed; DateTime.Parse throws on an empty or
                    // unparsable fechaFirma, which lands in the catch, and fs is then not shown.
                    if (this.rbtValidDetached.Checked && this.listDetallesCertificados[indice].tieneTieneTimeStamping)
                    {
                        fs.lblFechaFirmaValid.Text = DateTime.Parse(this.listDetallesCertificados[indice].fechaFirma).ToLocalTime().ToString();
                    }
                    else {
                        fs.lblFechaFirmaValid.Text = DateTime.Parse(this.listDetallesCertificados[indice].fechaFirma).ToString();
                    }

                    // The raw fechaFirma string is shown unchanged next to the formatted one.
                    fs.lblFechaUTC.Text = this.listDetallesCertificados[indice].fechaFirma;


                    fs.lblCadenaConfianzaValid.Text = this.listDetallesCertificados[indice].mensajeConfianzaRaiz;
                    // An empty trust message means no valid chain: iconValidezFirma gets a warning
                    // and the label gets a fixed text, which the chain-icon check below then
                    // matches.
                    if (fs.lblCadenaConfianzaValid.Text == "")
                    {
                        fs.iconValidezFirma.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.warning32;
                        fs.iconValidezFirma.Visible = true;
                        fs.lblCadenaConfianzaValid.Text = "El certificado no posee una cadena de confianza válida";
                    }
                    else {
                        fs.iconValidezFirma.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.check32;
                        fs.iconValidezFirma.Visible = true;
                    }


                    // The icons here depend on substrings of message texts built elsewhere, so
                    // changing those texts changes which icon appears.
                    fs.lblCambiosDocValid.Text = this.listDetallesCertificados[indice].HashMensaje;
                    if (fs.lblCambiosDocValid.Text.Contains("No hubo cambios"))
                    {
                        fs.iconCambiosDoc.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.check32;
                        fs.iconCambiosDoc.Visible = true;
                    }
                    else
                    {
                        fs.iconCambiosDoc.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.cruz32;
                        fs.iconCambiosDoc.Visible = true;
                    }

                    fs.lblValidezFimaValid.Text = this.listDetallesCertificados[indice].ValidateSignerMessage;
                    // Order matters: this cross replaces the check or warning chosen from the
                    // trust message, and a revoked CRL state below can set it again.
                    if (fs.lblValidezFimaValid.Text.Contains("no es válida"))
                    {
                        fs.iconValidezFirma.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.cruz32;
                    }

                    // Matches both the default text set above and an unverified intermediate-chain
                    // message, giving a cross; any other text gets a check.
                    if (fs.lblCadenaConfianzaValid.Text.Contains("El certificado no posee") || fs.lblCadenaConfianzaValid.Text.Contains("confianza intermedia no verificada"))
                    {

                        fs.iconCadenaConfianza.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.cruz32;
                        fs.iconCadenaConfianza.Visible = true;
                    }
                    else
                    {
                        fs.iconCadenaConfianza.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.check32;
                        fs.iconCadenaConfianza.Visible = true;
                    }


                    // txtResultado carries this row's timestamp message.
                    fs.txtResultado.Text = this.listDetallesCertificados[indice].MensageTimeStamping;

                    //Validacion estado CRL
                    fs.lblEstadoCRL.Visible = true;
                    // Only estadoCRL Revocado overrides the signature result and marks the signature
                    // invalid. Every other value just shows the CRL message.
                    switch (this.listDetallesCertificados[indice].estadoCRL)
                    {
                        case ValidacionCertificado.Revocado:

                            fs.lblEstadoCRL.Text = this.listDetallesCertificados[indice].mensajeCRL;

                            fs.iconValidezFirma.Image = global::SuiteFirmadoresVELRILOR.Properties.Resources.cruz32;
                            fs.lblValidezFimaValid.Text = "La firma no es válida";
                            break;
                        case ValidacionCertificado.Correcto:
                            fs.lblEstadoCRL.Text = this.listDetallesCertificados[indice].mensajeCRL;

                            break;
                        case ValidacionCertificado.Error:

                            fs.lblEstadoCRL.Text = this.listDetallesCertificados[indice].mensajeCRL;

                            break;
                        default:
                            fs.lblEstadoCRL.Text = this.listDetallesCertificados[indice].mensajeCRL;

                            break;
                    }

                    // ShowDialog blocks until the details form is closed; an exception anywhere
                    // above skips it and is only logged.
                    fs.ShowDialog();

                }
                catch (Exception ex)
                {
                    Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Refills this combo with certificates only while its first entry is selected, so clicking
        /// a combo that already holds a chosen certificate keeps the choice.
        /// </summary>
        private void cmbCert1FI_Click(object sender, EventArgs e)
        {
            if (cmbCert1FI.SelectedIndex == 0)
            {
                fillComboBoxesCertificados(cmbCert1FI);
            }
        }

        /// <summary>
        /// Same rule as the first combo, applied to the second certificate combo.
        /// </summary>
        private void cmbCert2FI_Click(object sender, EventArgs e)
        {
            if (cmbCert2FI.SelectedIndex == 0)
            {
                fillComboBoxesCertificados(cmbCert2FI);
            }
        }

        /// <summary>
        /// Refills with certificates only while the first entry is selected, keeping any
        /// certificate already chosen.
        /// </summary>
        private void comboBoxCertificates1_Click(object sender, EventArgs e)
        {
            if (comboBoxCertificates1.SelectedIndex == 0)
            {
                fillComboBoxesCertificados(comboBoxCertificates1);
            }
        }

        /// <summary>
        /// Same first-entry rule as the other certificate combos.
        /// </summary>
        private void comboBoxCertificate2_Click(object sender, EventArgs e)
        {
            if (comboBoxCertificate2.SelectedIndex == 0)
            {
                fillComboBoxesCertificados(comboBoxCertificate2);
            }
        }
    }
}
