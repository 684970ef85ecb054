/*
 * Backs two screens of the main form: a single-document signing wizard and a signature validator.
 * For signing, PDF metadata is read through the business factory into text boxes, and the size of
 * page 1 is measured and passed to GenerarVistaPrevia. Profile buttons unlock or lock the profile
 * fields, and deleting a profile rewrites the whole serialized profile list under the user's
 * application-data folder. For validation, a file chosen in btnExaminarValid_Click is loaded by
 * SubirDocumento (embedded signatures) or SubirDocumentoDetached (separate signature file); each
 * fills the shared listDetallesCertificados field, sorts it by signing date and adds one grid row
 * per signature. obtenerDetalleRaiz reads that field by position, so it only gives results after
 * one of the loaders has filled it. Most methods catch exceptions, log source, method, message and
 * stack trace through Logging, and return normally instead of rethrowing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using GhostscriptSharp;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Belleria.Utilities.Entities;
using System.IO.Ports;
using Belleria.Utilities;
using Belleria.Business;
using Belleria.Data;
using System.Drawing;
using System.Web.Script.Serialization;
using iTextSharp.text;
using System.Xml;
using Entidades;
using System.Security.Cryptography;
using Ionic.Zip;

namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : Form
    {
        #region Inicio

        //PDF
        private void fillMetadataFI(string systemFileInput)
        {
            // The outer try logs unexpected failures, and the inner try turns a read failure into
            // a user message, so a damaged file never reaches the text-box assignments.
            try
            {
                MetaData objMetadata = null;
                bool infoStatus = false;

                // If the business layer cannot read the file, the error text is shown and Next is
                // disabled, so the wizard cannot move on with a damaged PDF; the return skips
                // every assignment below.
                try
                {
                    //Objetos
                    objMetadata = FactoryBusiness.GetPdfFileBusiness().GetMetadata(systemFileInput, out infoStatus);
                }
                catch (Exception ex)
                {
                    showError("Se produjo un error al intentar leer el archivo seleccionado."
                              + "\n\nEl sistema indica: "
                              + ex.Message
                              + "\n\nArchivo dañado. Seleccione un archivo correcto.");
                    btnSiguienteFI.Enabled = false;
                    return;
                }


                // A null result returns early without touching the boxes, so they keep whatever
                // values they held before.
                if (objMetadata == null) return;

                // Each metadata property is copied into its own text box so the user can review or
                // edit it.
                txtAutorFI.Text = objMetadata.Author;
                txtTituloFI.Text = objMetadata.Title;
                txtAsuntoFI.Text = objMetadata.Subject;
                txtPalabrasFI.Text = objMetadata.Keywords;
                txtCreadorFI.Text = objMetadata.Creator;
                txtProductorFI.Text = objMetadata.Producer;
                systemFileInput = objMetadata.NameDocument;

            }
            catch (Exception e)
            {
                Logging("Error Firmador Individual. Source: " + e.Source + " ---- Metodo: " + e.TargetSite +
                                                        " ---- Mensaje: " + e.Message + " ---- InnerException: " + e.InnerException
                                                        + " ---- HelpLink: " + e.HelpLink + " ---- StackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns "" when IsValidPdf rejects the file, which lets callers tell a refused file
        /// apart. Otherwise it returns the input path unchanged, including when an exception has
        /// been logged. The preview itself is produced by GenerarVistaPrevia, not by the return
        /// value.
        /// </summary>
        private string ConvertirPDFaJPGFI(string ruta)
        {
            string salida = ruta;

            try
            {

                if (!IsValidPdf(ruta))
                {
                    MessageBox.Show("Archivo dañado: no se puede firmar el archivo seleccionado...", "Validación", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return "";
                }

                // Only page 1 is measured. Convert.ToInt32 rounds the float sizes to the nearest
                // integer, with halves going to the even number. For example, a 595.28 x 841.89
                // page gives 595 x 842, and 612.5 gives 612.
                PdfReader pdfReader = new PdfReader(salida);
                iTextSharp.text.Rectangle pageSize1 = pdfReader.GetPageSize(1);
                int pageWidth = Convert.ToInt32(pageSize1.Width);
                int pageHeight = Convert.ToInt32(pageSize1.Height);
                // The reader is closed as soon as the size is known, before the preview step reads
                // the same path.
                pdfReader.Close();
                // The measured width and height go to GenerarVistaPrevia together with the "Image"
                // argument, the jpeg device and the a2 page-size setting.
                GenerarVistaPrevia(salida, "Image", GhostscriptSharp.Settings.GhostscriptDevices.jpeg, GhostscriptSharp.Settings.GhostscriptPageSizes.a2, pageWidth, pageHeight);
            }
            catch (Exception e)
            {
                Logging("Error Firmador Individual. Source: " + e.Source + " ---- Metodo: " + e.TargetSite +
                                                        " ---- Mensaje: " + e.Message + " ---- InnerException: " + e.InnerException
                                                        + " ---- HelpLink: " + e.HelpLink + " ---- StackTrace: " + e.StackTrace);
            }

            return salida;
        }

        /// <summary>
        /// Runs on every repaint of the panel, so the Next button follows whether txtInputFI holds
        /// text without needing a separate change handler. The input box is kept disabled, and
        /// changeButtonFI is called on both branches so the button's look is refreshed whether it
        /// was enabled or disabled.
        /// </summary>
        private void pnlPaso1FI_Paint(object sender, PaintEventArgs e)
        {
            txtInputFI.Enabled = false;

            if (!string.IsNullOrEmpty(txtInputFI.Text))
            {
                btnSiguienteFI.Enabled = true;
                
                changeButtonFI();
            }
            else
            {
                btnSiguienteFI.Enabled = false;
                changeButtonFI();
            }
        }

        //Certificado 1

        private void btnGuardarPerfil1FI_Click(object sender, EventArgs e)
        {
            FormPerfil fp = new FormPerfil();

            // Works as a toggle. The first click unlocks the three profile fields and shows the
            // guardar image. The next click saves through CrearModificarPerfil and locks the
            // fields again.
            if (txtRazonPerfil1FI.Enabled == false)
            {
                txtRazonPerfil1FI.Enabled = true;
                txtContactoPerfil1FI.Enabled = true;
                txtUbicacionPerfil1FI.Enabled = true;
                btnGuardarPerfil1FI.Image = guardar;
            }
            else
            {
                CrearModificarPerfil(cmbPerfil1FI, cmbCert1FI, txtRazonPerfil1FI, txtContactoPerfil1FI, txtUbicacionPerfil1FI);
                txtRazonPerfil1FI.Enabled = false;
                txtContactoPerfil1FI.Enabled = false;
                txtUbicacionPerfil1FI.Enabled = false;
            }
        }

        //Certificado 2

        private void btnBorrarPerfilCert2FI_Click(object sender, EventArgs e)
        {
            // Index 0 with any typed text is handled as an unsaved new profile: after confirmation
            // the fields are cleared and locked, and only the "new" button stays visible. Index 0
            // with all three fields empty falls to the else branch, where the index check shows
            // the "cannot delete" message.
            if (cmbPerfil2FI.SelectedIndex == 0 && (txtRazonPerfil2FI.Text != "" || txtContactoPerfil2FI.Text != "" || txtUbicacionPerfil2FI.Text != ""))
            {
                DialogResult result1 = MessageBox.Show("Desea borrar los datos ingresados?", "Borrar datos", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result1 == DialogResult.Yes)
                {
                    limpiarTxts(txtRazonPerfil2FI, txtContactoPerfil2FI, txtUbicacionPerfil2FI);

                    txtRazonPerfil2FI.Enabled = false;
                    txtContactoPerfil2FI.Enabled = false;
                    txtUbicacionPerfil2FI.Enabled = false;
                    btnNuevoFI2.Visible = true;
                    btnBorrarPerfilCert2FI.Visible = false;
                    btnGuardarPerfil2FI.Visible = false;
                }
            }
            else
            {
                try
                {
                    // Only entries at index 1 and above are stored profiles that can be deleted.
                    if (cmbPerfil2FI.SelectedIndex >= 1)
                    {
                        JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                        // The file path is built from the roaming application-data folder plus
                        // \Firmar\Xml\EditarDocumento.xml. The same path is passed to AgregarNodo
                        // after the deletion.
                        string strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml";
                        XmlTextReader reader = new XmlTextReader(strPath);
                        // With XmlResolver set to null, the reader does not resolve external DTDs
                        // or entities while loading the file.
                        reader.XmlResolver = null;
                        DataSet ds = new DataSet();
                        ds.ReadXml(reader);                        
                        // The reader is closed as soon as the XML is read, so neither a Cancel
                        // answer nor an exception leaves the file open for AgregarNodo's write.
                        reader.Close();
                        DialogResult result1 = MessageBox.Show("Desea ELIMINAR el perfil existente ?", "Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (result1 == DialogResult.OK)
                        {
                            // The selected item is matched by both profile name and certificate
                            // serial number, so two profiles with the same name on different
                            // certificates are kept apart.
                            Perfil perfilABorrar = (Perfil)cmbPerfil2FI.SelectedItem;
                            // Only the first profile with a matching name and certificate is removed.
                            // The break is required because removing from a list inside its foreach
                            // makes the next iteration throw.
                            foreach (Perfil per in _listaPerfiles)
                            {
                                if (per.nombrePerfil == perfilABorrar.nombrePerfil && per.serialNumber == perfilABorrar.serialNumber)
                                {
                                    _listaPerfiles.Remove(per);
                                    break;
                                }
                            }

                            // The whole remaining list is serialized, not just the change, and
                            // handed to AgregarNodo with the profile file path.
                            string newJSON = jsSerializer.Serialize(_listaPerfiles);
                            AgregarNodo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml", newJSON);

                            // Both profile combos are rebound, each filtered by its own
                            // certificate's SelectedValue, so the deleted entry drops out of
                            // either list. If a certificate combo has no selected value, ToString
                            // throws, and the catch below shows the generic "cannot delete"
                            // message.
                            cmbPerfil1FI.DataSource = cargarComboPerfiles(cmbCert1FI.SelectedValue.ToString());
                            cmbPerfil1FI.DisplayMember = "nombrePerfil";

                            cmbPerfil2FI.DataSource = cargarComboPerfiles(cmbCert2FI.SelectedValue.ToString());
                            cmbPerfil2FI.DisplayMember = "nombrePerfil";

                            
                        }
                    }
                    else
                    {
                        MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this branch gives the user the same message as the index
                    // guard, and the details go only to the log.
                    MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logging("Error Firmador Invdividual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite +
                                                                   " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException
                                                                   + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                }
            }
        }

        //Validador

        private Detalle obtenerDetalleRaiz(string nombreEmisor, int index)
        {

            // Searches the current user's intermediate CA store for the certificate whose subject
            // CN equals the issuer name recorded at position index of listDetallesCertificados. It
            // then copies that certificate's attributes into a new Detalle. An index outside the
            // list throws inside the try, and the exception is logged. In every case the Detalle
            // is returned, filled only as far as a match got.
            Detalle detalleRaiz = new Detalle();
            X509Certificate2 certRaiz = new X509Certificate2();
            // StoreName.CertificateAuthority is the intermediate CA store. Only the CurrentUser
            // location is searched.
            X509Store storeIntermedias = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            storeIntermedias.Open(OpenFlags.ReadOnly);

            try
            {
                foreach (X509Certificate2 certAC in storeIntermedias.Certificates)
                {
                    string str = certAC.SubjectName.Name;

                    #region Obtener Atributos

                    // CN is taken from just after "CN=" up to the next comma. For example, "CN=AC
                    // Example, O=Org, C=XX" gives "AC Example". A CN in last position has no comma
                    // and is kept to the end of the string.
                    if (certAC.SubjectName.Name.Contains("CN="))
                    {
                        int pos = str.IndexOf("CN=") + 3;
                        string strCutCN = str.Substring(pos);

                        int posComa = strCutCN.IndexOf(",");
                        if (posComa != -1)
                            strCutCN = strCutCN.Substring(0, posComa);

                        // The comparison is exact and case-sensitive, so any difference in spacing
                        // or case means no match.
                        if (strCutCN == listDetallesCertificados[index].EmitidoPor_Nombre) //EmitidoPor_Nombre
                        {
                            certRaiz = certAC;
                            // Written only on a match, so if no certificate matches the issuer
                            // fields stay unset.
                            detalleRaiz.EmitidoPor_Nombre = strCutCN; //EN  Raiz

                                if (certRaiz.SubjectName.Name.Contains("O="))
                                {
                                    // An organization name containing a comma is written in quotes
                                    // in the distinguished name. In that case the start is one
                                    // character further on, past the opening quote, and the value
                                    // ends at the closing quote rather than at the first comma.
                                    // For example, O="Acme, Inc", C=XX gives Acme, Inc.
                                    if (certRaiz.SubjectName.Name.Contains("Agencia de Ciencia, T"))
                                    {
                                        int pos2 = str.IndexOf("O=") + 3;
                                        string strCutCN2 = str.Substring(pos2);

                                        int posComa2 = strCutCN2.IndexOf("\"");
                                        if (posComa2 != -1)
                                            strCutCN2 = strCutCN2.Substring(0, posComa2);

                                        detalleRaiz.EmitidoPor_Organizacion = strCutCN2; //EO //Raiz
                                    }
                                    else
                                    {
                                        // An unquoted organization starts after the two characters
                                        // of "O=" and ends at the next comma.
                                        int pos2 = str.IndexOf("O=") + 2;
                                        string strCutCN2 = str.Substring(pos2);

                                        int posComa2 = strCutCN2.IndexOf(",");
                                        if (posComa2 != -1)
                                            strCutCN2 = strCutCN2.Substring(0, posComa2);

                                        detalleRaiz.EmitidoPor_Organizacion = strCutCN2; //EO //Raiz
                                    }
                                }
                                else
                                {
                                    // A missing organization, state, serial number or OU is stored
                                    // as "-". The country has no such branch, so without "C="
                                    // EmitidoPor_Pais is left unset.
                                    detalleRaiz.EmitidoPor_Organizacion = "-";
                                } //EO SI NO POSEE

                                // The validity dates are turned into text with the current
                                // culture's date format.
                                detalleRaiz.FechaEmisionEmisor = certRaiz.NotBefore.ToString(); //VAL Inicio Raiz
                                detalleRaiz.FechaExpiracionEmisor = certRaiz.NotAfter.ToString(); //VAL Fin Raiz

                                if (certRaiz.SubjectName.Name.Contains("S="))
                                {
                                    // The same cut-at-comma pattern is used here. The offset 2 is
                                    // the length of "S=".
                                    int pos2 = str.IndexOf("S=") + 2;
                                    string strCutCN2 = str.Substring(pos2);

                                    int posComa2 = strCutCN2.IndexOf(",");
                                    if (posComa2 != -1)
                                        strCutCN2 = strCutCN2.Substring(0, posComa2);

                                    detalleRaiz.EmitidoPor_Estado = strCutCN2; //S //Raiz
                                }
                                else
                                {
                                    detalleRaiz.EmitidoPor_Estado = "-";
                                } //ST SI NO POSEE

                                if (certRaiz.SubjectName.Name.Contains("C="))
                                {
                                    int pos2 = str.IndexOf("C=") + 2;
                                    string strCutCN2 = str.Substring(pos2);

                                    int posComa2 = strCutCN2.IndexOf(",");
                                    if (posComa2 != -1)
                                        strCutCN2 = strCutCN2.Substring(0, posComa2);

                                    detalleRaiz.EmitidoPor_Pais = strCutCN2; //C //Raiz
                                }
                                if (certRaiz.Subject.Contains("SERIALNUMBER="))
                                {
                                    // The offset 13 is the length of "SERIALNUMBER=". The check
                                    // uses Subject while the value is cut from the SubjectName
                                    // text held in str.
                                    int pos2 = str.IndexOf("SERIALNUMBER=") + 13;
                                    string strCutCN2 = str.Substring(pos2);

                                    int posComa2 = strCutCN2.IndexOf(",");
                                    if (posComa2 != -1)
                                        strCutCN2 = strCutCN2.Substring(0, posComa2);

                                    detalleRaiz.EmitidoPor_SerialNumber = strCutCN2; //SERIALNUMBER
                                }
                                else
                                {
                                    detalleRaiz.EmitidoPor_SerialNumber = "-";
                                } //SERIALNUMBER SI NO POSEE
                            
                            if (certRaiz.Subject.Contains("OU="))
                                {
                                    // The offset 3 is the length of "OU=". Only the first OU in
                                    // the name is captured.
                                    int pos2 = str.IndexOf("OU=") + 3;
                                    string strCutCN2 = str.Substring(pos2);

                                    int posComa2 = strCutCN2.IndexOf(",");
                                    if (posComa2 != -1)
                                        strCutCN2 = strCutCN2.Substring(0, posComa2);

                                    detalleRaiz.EmitidoPor_OU = strCutCN2; //OU
                                }
                                else
                                {
                                    detalleRaiz.EmitidoPor_OU = "-";
                                }


                            // The search stops at the first certificate whose CN matches, so later
                            // certificates with the same CN are ignored.
                            break;
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite +
                                                       " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException
                                                       + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }

            return detalleRaiz;
        }

        private X509Certificate2 obtenerCertificadoRaiz(string nombreAC)
        {
            // The search runs in two passes. The first keeps the first intermediate CA whose
            // subject CN equals nombreAC. The second looks in the Root store for a certificate
            // whose issuer CN equals nombreAC.
            X509Certificate2 certRaiz = null;
            X509Store storeIntermedias = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            X509Store storeRaiz = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            storeIntermedias.Open(OpenFlags.ReadOnly);
            storeRaiz.Open(OpenFlags.ReadOnly);

            try
            {
                #region Emisor Certificado
                foreach (X509Certificate2 certAC in storeIntermedias.Certificates)
                {

                    string str = certAC.SubjectName.Name;

                    if (certAC.IssuerName.Name.Contains("CN="))
                    {
                        int pos = str.IndexOf("CN=") + 3;
                        string strCutCN = str.Substring(pos);

                        int posComa = strCutCN.IndexOf(",");
                        if (posComa != -1)
                            strCutCN = strCutCN.Substring(0, posComa);

                        str = strCutCN;

                        if (str == nombreAC)
                        {
                            certRaiz = certAC;
                            break;
                        }
                    }
                }
                #endregion

                #region Certificado Raiz
                // A match in the Root store returns at once and replaces any intermediate match.
                // If no root matches, the intermediate match from the first pass is returned, or
                // null when neither pass matched.
                foreach (X509Certificate2 certAC in storeRaiz.Certificates)
                {

                    string str = certAC.IssuerName.Name; 

                    #region Obtener Atributos

                    if (certAC.IssuerName.Name.Contains("CN="))
                    {
                        int pos = str.IndexOf("CN=") + 3;
                        string strCutCN = str.Substring(pos);

                        int posComa = strCutCN.IndexOf(",");
                        if (posComa != -1)
                            strCutCN = strCutCN.Substring(0, posComa);

                        str = strCutCN;

                        if (str == nombreAC)
                        {
                            certRaiz = certAC;
                            return certRaiz;
                        }
                    }

                    #endregion
                }
                #endregion
            }
            catch (Exception e)
            {
                Logging("Error Validador. Source: " + e.Source + " ---- Metodo: " + e.TargetSite +
                                                      " ---- Mensaje: " + e.Message + " ---- InnerException: " + e.InnerException
                                                      + " ---- HelpLink: " + e.HelpLink + " ---- StackTrace: " + e.StackTrace);
            }

            return certRaiz;
        }

        //Test Windows y DER
        protected virtual Boolean archivoUtilizado(String path)
        {

            // Reports whether the file can be opened for reading. Any IOException counts as "in
            // use". FileNotFoundException and DirectoryNotFoundException derive from IOException,
            // so a missing path also returns true. Exceptions that are not IOExceptions propagate
            // to the caller.
            FileStream fs = null;
            
                try
                {
                    // This overload of File.Open asks for FileShare.None, so the open fails while
                    // any other handle is open on the file, including a read-only one.
                    fs = File.Open(path, FileMode.Open, FileAccess.Read);
                }
                catch (IOException)
                {
                    return true;
                }
            finally
            {
                // The stream is closed in finally, so a successful check leaves no handle open for
                // the full read that follows.
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the message that validarPDF sets through ref when it stops early (file not
        /// opened, no signatures, a signature not verifiable). Otherwise the string stays empty,
        /// and null is returned when the file is in use.
        /// </summary>
        public string SubirDocumento(string path)
        {
            // The grid is cleared first, so rows from a previous file do not stay visible even if
            // this load fails.
            gvFirmas.Rows.Clear();
            string mensajeError = "";

            try
            {

                if (archivoUtilizado(path))
                {
                    MessageBox.Show("El archivo seleccionado se encuentra en uso.\nCierre el archivo para continuar con el proceso..", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }

                // The whole file is read into memory. The (int) cast limits the length to the int
                // range. Closing sr also closes the FileStream that binR reads from.
                FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                BinaryReader binR = new BinaryReader(fs);
                byte[] contenido = binR.ReadBytes((int)fs.Length);
                sr.Close();
                // The result replaces the shared list, so its positions after sorting match the
                // grid rows and the index that obtenerDetalleRaiz expects.
                listDetallesCertificados = validarPDF(contenido, ref mensajeError);
                
                if (listDetallesCertificados.Count == 0)
                {
                    MessageBox.Show("El documento no ha sido firmado", "No se encontraron firmas", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // Signatures are ordered oldest first by fechaFirma, parsed with the current
                    // culture. If a date does not parse, the exception is caught below, the grid
                    // stays empty and the list stays unsorted.
                    listDetallesCertificados = listDetallesCertificados.OrderBy(c => DateTime.Parse(c.fechaFirma)).ToList(); 

                    for (int i = 0; i < listDetallesCertificados.Count(); i++)
                    {
                        // Each row holds the signer name, the parsed signing date, the signer name
                        // again and the validation message, inserted at the same position as the
                        // list entry.
                        gvFirmas.Rows.Insert(i,listDetallesCertificados[i].EmitidoA_Nombre,
                            DateTime.Parse(listDetallesCertificados[i].fechaFirma), listDetallesCertificados[i].EmitidoA_Nombre,
                            listDetallesCertificados[i].ValidateSignerMessage);

                        // The colour depends only on whether the message contains "La firma es
                        // válida". Any other text, including warnings, is shown in red.
                        if (gvFirmas.Rows[i].Cells[3].Value.ToString().Contains("La firma es válida"))
                        {
                            gvFirmas.Rows[i].Cells[3].Style.ForeColor = Color.Green;
                        }
                        else
                        {
                            gvFirmas.Rows[i].Cells[3].Style.ForeColor = Color.Red;
                        }
                    }
                }
                gvFirmas.Rows[0].Selected = false;
            }
            catch (Exception ex)
            {
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite +
                                                        " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException
                                                        + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
            return mensajeError;
        }

        //Documento con Firma Desasociada

        public string SubirDocumentoDetached(string path, string pathPKI)
        {
            // Follows the same steps as SubirDocumento, but ValidarDetached takes the document and
            // the separate signature file and does not run the in-use check first.
            gvFirmas.Rows.Clear();
            string mensajeError = "";

            try
            {

                // mensajeError is never assigned on this path, so this method always returns an
                // empty string.
                listDetallesCertificados = ValidarDetached(path, pathPKI);

                if (listDetallesCertificados.Count == 0)
                {
                    MessageBox.Show("El documento no ha sido firmado", "No se encontraron firmas", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    
                    listDetallesCertificados = listDetallesCertificados.OrderBy(c => DateTime.Parse(c.fechaFirma)).ToList(); 

                    for (int i = 0; i < listDetallesCertificados.Count(); i++)
                    {

                        // Timestamped signatures in detached mode are shown with ToLocalTime. A
                        // parsed value without an offset is treated as UTC and shifted, so 12:00
                        // becomes 09:00 on a machine at UTC−3. Other signatures show the parsed
                        // value unchanged. Sorting above uses the unshifted values.
                        if (rbtValidDetached.Checked && listDetallesCertificados[i].tieneTieneTimeStamping)
                        {
                            gvFirmas.Rows.Insert(i, listDetallesCertificados[i].EmitidoA_Nombre,
                            DateTime.Parse(listDetallesCertificados[i].fechaFirma).ToLocalTime(), listDetallesCertificados[i].EmitidoA_Nombre,
                            listDetallesCertificados[i].ValidateSignerMessage);
                        }
                        else
                        {
                            gvFirmas.Rows.Insert(i, listDetallesCertificados[i].EmitidoA_Nombre,
                            DateTime.Parse(listDetallesCertificados[i].fechaFirma), listDetallesCertificados[i].EmitidoA_Nombre,
                            listDetallesCertificados[i].ValidateSignerMessage);
                        }
                        

                        // The colouring rule is the same as in SubirDocumento: green only when the
                        // message contains the "valid signature" text.
                        if (gvFirmas.Rows[i].Cells[3].Value.ToString().Contains("La firma es válida"))
                        {
                            gvFirmas.Rows[i].Cells[3].Style.ForeColor = Color.Green;
                        }
                        else
                        {
                            gvFirmas.Rows[i].Cells[3].Style.ForeColor = Color.Red;
                        }
                    }
                }
                gvFirmas.Rows[0].Selected = false;

            }
            catch (Exception ex)
            {
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite +
                                                        " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException
                                                        + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }

            return mensajeError;
        }

        #endregion

        #region Eventos

        private void btnExaminarValid_Click(object sender, EventArgs e)
        {
            // Choosing a file only stores its path and clears the grid; validation runs elsewhere.
            // Cancelling the dialog leaves both the path and the grid as they were.
            OpenFileDialog buscar = new OpenFileDialog();

            try
            {
                // tipoArchivoValid supplies the dialog filter, and Multiselect is off, so FileName
                // always holds a single path.
                buscar.Filter = tipoArchivoValid;
                buscar.Multiselect = false;
                buscar.Title = "Seleccione un archivo";

                if (buscar.ShowDialog() == DialogResult.OK)
                {
                    txtPathValid.Text = buscar.FileName;
                    gvFirmas.Rows.Clear();
                }
            }
            catch (Exception ex)
            {
                Logging("Error Validador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite +
                                        " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException
                                        + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);

            }
        }
        #endregion

    }
}
