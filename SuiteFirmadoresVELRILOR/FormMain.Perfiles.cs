/*
 * Manages signing profiles (name, reason, contact, location, image and certificate serial) and
 * drives the controls of the individual-signing tab. All profiles for every certificate are kept
 * as one JSON array, stored as text inside an XML file under the roaming AppData folder.
 * cargarComboPerfiles reads that file, creating it with an empty root when it is missing. It
 * returns the profiles of one certificate behind a "(Nuevo Perfil)" placeholder, and it caches the
 * full list in _listaPerfiles. CrearModificarPerfil and the delete handler change that list, write
 * it back through AgregarNodo, and then reload the profile combos, which refreshes _listaPerfiles
 * again. The certificate, checkbox, radio-button and tab handlers show or hide controls and enable
 * the Next button from the current selections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Security;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.IO;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml;
using iTextSharp.text.xml.simpleparser;
using iTextSharp.text.exceptions;
using Belleria.Business;
using Belleria.Utilities;
using PdfDocument = iTextSharp.text.pdf.PdfDocument;
using TextBox = System.Windows.Forms.TextBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Image = System.Drawing.Image;
using Belleria.Utilities.Entities;
using System.Xml.Serialization;



namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : System.Windows.Forms.Form
    {
        #region Firmador Individual
        #region Firmador Individual Indigo

        /// <summary>
        /// Chooses between creating and editing by the profile combo's text. The placeholder opens
        /// FormPerfil to create a profile. Any other text asks for confirmation and then edits the
        /// matching stored entry. Unless an exception escapes, the profile combos of the visible
        /// tab are reloaded at the end, even when the dialog was cancelled or a field check failed.
        /// Exceptions from either branch's setup are logged, and the same generic message is shown.
        /// </summary>
        private void CrearModificarPerfil(ComboBox comboPerfil, ComboBox comboCertificado, TextBox razon, TextBox contacto, TextBox ubicacion)
        {

            try
            {
                #region Crear nuevo Perfil
                // This text must match the placeholder inserted by cargarComboPerfiles exactly,
                // including the capital P, or a new profile would be handled as an edit.
                if (comboPerfil.Text == "(Nuevo Perfil)")
                {
                    // A null SelectedValue makes ToString throw here; the outer catch then logs it
                    // and shows the generic message.
                    if (comboCertificado.SelectedValue.ToString() != null && comboCertificado.SelectedValue.ToString() != "")
                    {
                        // On the create path this method writes nothing itself; the reload at the
                        // end shows whatever the profile file holds once the dialog has closed.
                        FormPerfil perfil = new FormPerfil();
                        // Creating checks only the reason for text; contact and location may be
                        // empty here, unlike the edit path, which requires all three.
                        if (razon.Text.Trim() != "")
                        {
                            perfil.InformacionPerfil(comboCertificado.SelectedValue.ToString(), razon.Text, contacto.Text, ubicacion.Text);
                            // ShowDialog blocks until the dialog closes, so the combo reload below
                            // always sees the file as it is after the dialog finished.
                            perfil.ShowDialog();
                            perfil.Dispose();


                        }
                        else
                        {

                            MessageBox.Show("Error al cargar el perfil, verificar que todos los campos estén cargados.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Error al cargar el perfil, verificar que todos los campos estén cargados.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                #endregion
                else
                {
                    #region Modificar un perfil existente

                    // Editing replaces the stored JSON with a reserialized list; the match is by
                    // nombrePerfil and certificate, so when two profiles of the certificate share a
                    // name only the first one found is changed.
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    // This is the same roaming AppData path used by cargarComboPerfiles and the
                    // delete handler, so all three read and write one file.
                    string archivoPerfiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml";

                    XmlTextReader reader = new XmlTextReader(archivoPerfiles);
                    // With no resolver, the reader does not fetch any external DTD or entity that
                    // the file refers to.
                    reader.XmlResolver = null;

                    DataSet ds = new DataSet();
                    // DataSet.ReadXml infers its tables from the file; the JSON array is expected
                    // as the first column of the first row of the first table.
                    ds.ReadXml(reader);
                    // Closed at once, so a cancelled or failed edit leaves the file free.
                    reader.Close();
                    // si hay al menos un nodo, deserializa la string, y edita el perfil de las lista con ese nombre.
                    DialogResult confirmacion = MessageBox.Show("Desea modificar el perfil existente ?", "Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    // Cancelling skips the edit, but control still reaches the combo reload
                    // further down.
                    if (confirmacion == DialogResult.OK)
                    {
                        try
                        {
                            // Editing requires reason, contact and location all to be non-blank
                            // after trimming.
                            if (razon.Text.Trim() != "" && contacto.Text.Trim() != "" && ubicacion.Text.Trim() != "")
                            {
                                // SelectedItem is one of the Perfil objects returned by
                                // cargarComboPerfiles. Those objects are separate from the ones
                                // deserialized below, so only their name and serial are used, to
                                // find the stored entry.
                                Perfil perfilAModificar = (Perfil)comboPerfil.SelectedItem;
                                List<Belleria.Utilities.Entities.Perfil> lista;

                                // When the file has only the empty root, no table is inferred, so
                                // Tables[0] throws and the inner catch shows the generic message.
                                if (ds.Tables[0].Rows[0][0].ToString() != null)
                                {
                                    // The unfiltered list holds every certificate's profiles, so
                                    // writing it back keeps the profiles that belong to other
                                    // certificates.
                                    lista = js.Deserialize<List<Perfil>>(ds.Tables[0].Rows[0][0].ToString());
                                }
                                else
                                    lista = null;
                                
                                // The reader was already closed right after reading, so this
                                // second Close does nothing.
                                reader.Close();
                                if (lista != null)
                                {
                                    foreach (Perfil item in lista)
                                    {
                                        if (item.nombrePerfil == perfilAModificar.nombrePerfil && item.serialNumber == perfilAModificar.serialNumber)
                                        {
                                            // A fresh dialog is preloaded with the current text
                                            // boxes, the stored name and image path, and the edit
                                            // title, so the user starts from the existing values.
                                            FormPerfil perfil = new FormPerfil();

                                            perfil.lblCrearPerfil.Text = "Modificar Perfil";
                                            perfil.InformacionPerfil(comboCertificado.SelectedValue.ToString(), razon.Text, contacto.Text, ubicacion.Text);
                                            perfil.txtNombrePerfil.Text = item.nombrePerfil;

                                            perfil.txtFotoPerfil.Text = item.imagen;
                                            perfil.ShowDialog();
                                            perfil.Dispose();
                                            // After the dialog closes, the entry takes the text
                                            // boxes, the currently selected certificate, and the
                                            // name and image the dialog returns. An edit can
                                            // therefore move a profile to whichever certificate is
                                            // selected now.
                                            item.razon = razon.Text;
                                            item.serialNumber = comboCertificado.SelectedValue.ToString();
                                            item.contacto = contacto.Text;
                                            item.ubicacion = ubicacion.Text;
                                            item.imagen = perfil.RetornarImagenPerfil();
                                            item.nombrePerfil = perfil.RetornarNombrePerfil();

                                            break;
                                        }

                                    }

                                }

                                // The whole list is serialized, changed or not, and handed to
                                // AgregarNodo for the same file. The combo reload below then reads
                                // it back through cargarComboPerfiles.
                                string jsonString = js.Serialize(lista);
                                AgregarNodo((System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml"), jsonString);
                            }
                            else
                            {
                                MessageBox.Show("Error al cargar el perfil, verificar que todos los campos esten cargados", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error al cargar el perfil, verificar que todos los campos esten cargados", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    #endregion

                }
                // Tab index 1 reloads comboPerfil1 and comboPerfil2 from their own certificate
                // combos; tab index 0 reloads the two individual-signing profile combos. Any other
                // tab reloads nothing.
                if (tbMenu.SelectedIndex == 1)
                {

                    // A certificate combo without a selection has a null SelectedValue, which
                    // makes ToString throw; the outer catch then logs it and shows the message.
                    comboPerfil1.DataSource = cargarComboPerfiles(comboBoxCertificates1.SelectedValue.ToString());
                    comboPerfil1.DisplayMember = "nombrePerfil";

                    comboPerfil2.DataSource = cargarComboPerfiles(comboBoxCertificate2.SelectedValue.ToString());
                    comboPerfil2.DisplayMember = "nombrePerfil";

                }
                if (tbMenu.SelectedIndex == 0)
                {
                    cmbPerfil1FI.DataSource = cargarComboPerfiles(cmbCert1FI.SelectedValue.ToString());
                    cmbPerfil1FI.DisplayMember = "nombrePerfil";

                    cmbPerfil2FI.DataSource = cargarComboPerfiles(cmbCert2FI.SelectedValue.ToString());
                    cmbPerfil2FI.DisplayMember = "nombrePerfil";
                }
            }
            catch (Exception ex)
            {
                // The log line joins the source, method, message, inner exception, help link and
                // stack trace into one string.
                Logging("Error Crear/Modificar Perfil. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                MessageBox.Show("Error al cargar el perfil, verificar que todos los campos esten cargados", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Metodo que retorna la lista que se cargara en el combobox.
        /// </summary>
        public List<Belleria.Utilities.Entities.Perfil> cargarComboPerfiles(string certSelect)
        {
            try
            {
                string archivoPerfiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml";
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

                // On first use the file does not exist yet, so it is created before reading, and
                // an empty profile list loads without error.
                if (!File.Exists(archivoPerfiles))
                {
                    try
                    {
                        // Directory.CreateDirectory also creates missing parent folders, so both
                        // Firmar and Xml are made in one call.
                        if (!Directory.Exists(path + "\\\\Firmar\\Xml\\"))
                        {
                            Directory.CreateDirectory(path + "\\\\Firmar\\Xml\\");
                        }
                        // FileMode.CreateNew throws an IOException if the file already exists by
                        // now. That exception is not caught by the InvalidOperationException
                        // handler, so it reaches the outer catch and is rethrown.
                        using (var fs = new FileStream(archivoPerfiles, FileMode.CreateNew))
                        {
                            var nodo = new StringBuilder();
                            nodo.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                            nodo.AppendLine("<Editar>");
                            nodo.AppendLine("</Editar>");

                            // UTF8Encoding.GetBytes does not add a byte-order mark. The new file
                            // holds only the XML declaration and an empty Editar root, which is
                            // zero profiles.
                            byte[] info = new UTF8Encoding(true).GetBytes(nodo.ToString());
                            fs.Write(info, 0, info.Length);
                            fs.Flush();
                            fs.Close();
                        }

                    }
                    catch (InvalidOperationException) { }
                }
                // The resolver is disabled, as in the other readers of this file, before the
                // DataSet infers tables from it.
                XmlTextReader reader = new XmlTextReader(archivoPerfiles);
                reader.XmlResolver = null;
                DataSet ds = new DataSet();
                ds.ReadXml(reader);
                reader.Close();
                JavaScriptSerializer js = new JavaScriptSerializer();

                List<Perfil> lista;

                List<Perfil> listaPerfiles = new List<Perfil>();

                // An empty root yields no table, so lista becomes null and is later replaced by a
                // list that holds only the placeholder, while _listaPerfiles stays empty.
                if (ds.Tables.Count > 0)
                {
                    // The JSON is deserialized twice, once filtered for the combo and once in full
                    // for the cache. This gives two separate sets of objects, so changing a combo
                    // item does not change _listaPerfiles.
                    lista = js.Deserialize<List<Perfil>>(ds.Tables[0].Rows[0][0].ToString()).FindAll(x => x.serialNumber == certSelect);
                    listaPerfiles = js.Deserialize<List<Perfil>>(ds.Tables[0].Rows[0][0].ToString());
                }
                else
                    lista = null;
                if (lista == null)
                    lista = new List<Perfil>();
                // The placeholder is added only when no stored profile has exactly this name. If
                // one does, index 0 holds whichever matching profile came first.
                if (!lista.Exists(x => x.nombrePerfil == "(Nuevo Perfil)"))
                    lista.Insert(0, new Perfil("(Nuevo Perfil)"));

                // The cache is replaced on every call, so it reflects the file as of the most
                // recent load; the delete handler removes entries from it.
                _listaPerfiles = listaPerfiles;
                reader.Close();
                return lista;
            }
            catch (Exception ex)
            {
                Logging("Error cargar combo perfiles. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                // Rethrowing sends the failure to the calling handler's catch, which logs it
                // again.
                throw ex;
            }
        }
        //Firmador Individual 1er. Certificado
        private void btnNuevoFI1_Click(object sender, EventArgs e)
        {
            txtRazonPerfil1FI.Enabled = true;
            txtContactoPerfil1FI.Enabled = true;
            txtUbicacionPerfil1FI.Enabled = true;
            btnBorrarPerfilCert1FI.Visible = true;
            btnBorrarPerfilCert1FI.Enabled = true;
            btnGuardarPerfil1FI.Image = guardar;
            btnGuardarPerfil1FI.Visible = true;
            btnNuevoFI1.Visible = false;
        }
        //Firmador Individual 2do. Certificado
        private void btnNuevoFI2_Click(object sender, EventArgs e)
        {
            txtRazonPerfil2FI.Enabled = true;
            txtContactoPerfil2FI.Enabled = true;
            txtUbicacionPerfil2FI.Enabled = true;
            btnBorrarPerfilCert2FI.Visible = true;
            btnBorrarPerfilCert2FI.Enabled = true;
            btnGuardarPerfil2FI.Image = guardar;
            btnGuardarPerfil2FI.Visible = true;
            btnNuevoFI2.Visible = false;
        }

        /// <summary>
        /// Has two roles. With the placeholder selected and any field filled, it discards the
        /// unsaved input after a Yes, and a No leaves everything as it is. Otherwise it deletes the
        /// selected stored profile of the first certificate. The placeholder with all fields empty
        /// falls through to the "cannot delete" message.
        /// </summary>
        private void btnBorrarPerfilCert1FI_Click(object sender, EventArgs e)
        {
            if (cmbPerfil1FI.SelectedIndex == 0 && (txtRazonPerfil1FI.Text != "" || txtContactoPerfil1FI.Text != "" || txtUbicacionPerfil1FI.Text != ""))
            {
                DialogResult result = MessageBox.Show("Desea borrar los datos ingresados?", "Borrar datos", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result == DialogResult.Yes)
                {
                    // After clearing, the fields and buttons go back to the state they have when
                    // the placeholder is first chosen, with only the new-profile button showing.
                    limpiarTxts(txtRazonPerfil1FI, txtContactoPerfil1FI, txtUbicacionPerfil1FI);
                    txtRazonPerfil1FI.Enabled = false;
                    txtContactoPerfil1FI.Enabled = false;
                    txtUbicacionPerfil1FI.Enabled = false;
                    btnNuevoFI1.Visible = true;
                    btnBorrarPerfilCert1FI.Visible = false;
                    btnGuardarPerfil1FI.Visible = false;
                    return;
                }
                else
                    return;
            }

            try
            {
                // Index 0, the placeholder, and -1, no selection, cannot be deleted and get the
                // error message.
                if (cmbPerfil1FI.SelectedIndex >= 1)
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    string archivoPerfiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml";
                    XmlTextReader reader = new XmlTextReader(archivoPerfiles);
                    reader.XmlResolver = null;
                    DataSet ds = new DataSet();
                    ds.ReadXml(reader);
                    // Closed at once, so a cancelled or failed delete leaves the file free.
                    reader.Close();
                    DialogResult confirmacion = MessageBox.Show("Desea ELIMINAR el perfil existente ?", "Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (confirmacion == DialogResult.OK)
                    {

                        // SelectedItem comes from the filtered combo list, not from
                        // _listaPerfiles, so it is used only for its name and serial.
                        Perfil perfilABorrar = (Perfil)cmbPerfil1FI.SelectedItem;
                        // _listaPerfiles holds the profiles of every certificate, so the match is by
                        // name and certificate. Removing inside foreach is allowed here only because
                        // the loop breaks right after the removal, before the enumerator moves again.
                        foreach (var item in _listaPerfiles)
                        {
                            if (item.nombrePerfil == perfilABorrar.nombrePerfil && item.serialNumber == perfilABorrar.serialNumber)
                            {
                                _listaPerfiles.Remove(item);
                                break;
                            }
                        }
                        // Serializes the full cached list from the last cargarComboPerfiles call,
                        // so profiles of both certificates are written back and only the matched
                        // entry is gone.
                        string jsonString = js.Serialize(_listaPerfiles);
                        // The reader was already closed right after reading, so this second
                        // Close does nothing.
                        reader.Close();
                        // AgregarNodo receives the same file path, and the reloads below read the
                        // updated JSON from it.
                        AgregarNodo((System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml"), jsonString);
                        // Both profile combos are rebuilt. Each call reassigns _listaPerfiles from
                        // the same file, so the cache afterwards matches what was just written.
                        cmbPerfil1FI.DataSource = cargarComboPerfiles(cmbCert1FI.SelectedValue.ToString());
                        cmbPerfil1FI.DisplayMember = "nombrePerfil";
                        cmbPerfil2FI.DataSource = cargarComboPerfiles(cmbCert2FI.SelectedValue.ToString());
                        cmbPerfil2FI.DisplayMember = "nombrePerfil";
                    }
                }
                else
                {
                    MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logging("Error Firmador Individual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        //Firmador Individual: Muestra seleccion de Certificado 1.
        private void btnCertificateFI1_Click(object sender, EventArgs e)
        {



            try
            {
                // Index 0 is the prompt entry and -1 means nothing is selected; both stop with the
                // information message.
                if (!(cmbCert1FI.SelectedIndex > 0))
                {
               
                    MessageBox.Show("Debe seleccionar un certificado para visualizar...", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                DigitalCertificate _selectedCert = (DigitalCertificate)cmbCert1FI.SelectedItem;
                // The certificate's serial number is passed on to ElegirCertificado.
                ElegirCertificado(_selectedCert.SerialNumber);
            }
            catch (Exception ex)
            {
                Logging("Error Firmador Invididual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }
        //Firmador Individual: Muestra seleccion de Certificado 2.
        private void btnCertificateFI2_Click(object sender, EventArgs e)
        {
            try
            {
                // Applies the same prompt/no-selection check to the second certificate combo.
                if (!(cmbCert2FI.SelectedIndex > 0))
                {
               
                    MessageBox.Show("Debe seleccionar un certificado para visualizar...", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                DigitalCertificate _selectedCert = (DigitalCertificate)cmbCert2FI.SelectedItem;
                ElegirCertificado(_selectedCert.SerialNumber);
            }
            catch (Exception ex)
            {
                Logging("Error Firmador Individual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switching to any-file signing sets the dialog filter to all files, so a file of any type
        /// can be picked. It clears the chosen file, disables Next until a new file is browsed, and
        /// shows DebugBox.
        /// </summary>
        private void rbtDetached_CheckedChanged(object sender, EventArgs e)
        {
            if (rbtDetached.Checked)
            {
                // tipoArchivo is the filter string that btnBrowseInputFI_Click passes to the open
                // dialog.
                tipoArchivo = "All files (*.*)|*.*";
                txtInputFI.Text = "";
                btnSiguienteFI.Enabled = false;
                changeButtonFI();
                btnBrowseInputFI.Enabled = true;
                btnBrowseInputFI.ForeColor = Color.White;
                btnBrowseInputFI.BackgroundImage = SuiteFirmadoresVELRILOR.Properties.Resources.boton_siguiente;
                DebugBox.Visible = true;
            }
        }

        /// <summary>
        /// Switching to PDF signing limits the browse filter to .pdf files, clears the chosen file
        /// and disables Next until a new file is picked.
        /// </summary>
        private void rbtPDF_CheckedChanged(object sender, EventArgs e)
        {
            if (rbtPDF.Checked)
            {
                tipoArchivo = "Archivos PDF *.pdf|*.pdf";
                txtInputFI.Text = "";
                btnBrowseInputFI.Enabled = true;
                btnBrowseInputFI.ForeColor = Color.White;
                btnBrowseInputFI.BackgroundImage = SuiteFirmadoresVELRILOR.Properties.Resources.boton_siguiente;
                btnSiguienteFI.Enabled = false;
                changeButtonFI();
            }
        }

        


        /// <summary>
        /// Opens a file dialog with the filter set by the radio-button handlers. Picking a file
        /// enables Next and shows its path; a cancelled dialog changes nothing.
        /// </summary>
        private void btnBrowseInputFI_Click(object sender, EventArgs e)
        {
            
           
            
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = tipoArchivo; 
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Seleccione un archivo";
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                    return;
                btnSiguienteFI.Enabled = true;
                changeButtonFI();

                string originalPdf = openFileDialog.FileName;
                txtInputFI.Text = originalPdf;
                // Only files ending in ".pdf", in any case, get their metadata read.
                if (Path.GetExtension(txtInputFI.Text).ToLower() == ".pdf")
                {
                    // fillMetadataFI is handed the chosen PDF's path; in any-file mode, files with
                    // other extensions skip this step.
                    fillMetadataFI(originalPdf); 
                }
                
            }
            catch (Exception ex)
            {
                Logging("Error Firmador Individual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }


        }

        /// <summary>
        /// The setup runs at most once: after the first switch to the individual-signing tab,
        /// loadFirmador stays true and later switches do nothing here. It shows only the step-1
        /// panel, fills both certificate combos and hides the back button.
        /// </summary>
        private void tbMenu_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!loadFirmador)
            {
                if (tbMenu.SelectedIndex == 0) //Firmador Individual
                {
                    pnlPaso1FI.Visible = true;
                    pnlPaso2FI.Visible = false;
                    pnlPaso3FI.Visible = false;
                    pnlPaso4FI.Visible = false;
                    fillComboBoxesCertificados(cmbCert1FI);
                    groupBox5.Visible = false;
                    loadFirmador = true;
                    fillComboBoxesCertificados(cmbCert2FI);
                    btnAtrasFI.Visible = false;
                    changeButtonFI();
                }

            }
        }

        /// <summary>
        /// Next is enabled only when every visible certificate combo holds a real certificate
        /// (index 1 or more). For example, with the box checked, certificate 1 at index 2 and
        /// certificate 2 at index 0, Next stays disabled.
        /// </summary>
        private void chk2CertFI_CheckedChanged(object sender, EventArgs e)
        {

            try
            {
                if (chk2CertFI.Checked)
                {
                    cmbCert2FI.Visible = true;
                    lblCertificado2FI.Visible = true;
                    btnCertificateFI2.Visible = true;
                    if (cmbCert1FI.SelectedIndex == 0 || cmbCert1FI.SelectedIndex == -1 || cmbCert2FI.SelectedIndex == 0 || cmbCert2FI.SelectedIndex == -1)
                    {
                        btnSiguienteFI.Enabled = false;
                        changeButtonFI();
                    }
                    else
                    {
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                    }

                }
                else
                {
                    cmbCert2FI.Visible = false;
                    // Resetting to the prompt entry raises cmbCert2FI_SelectedIndexChanged
                    // whenever the index actually changes, which refills that combo.
                    cmbCert2FI.SelectedIndex = 0;
                    btnCertificateFI2.Visible = false;
                    lblCertificado2FI.Visible = false;
                    // Index -1 clears the second profile selection so that no profile from a
                    // hidden certificate stays chosen.
                    cmbPerfil2FI.SelectedIndex = -1; 

                    gpPerfilCert2FI.Visible = false;
                    if (cmbCert1FI.SelectedIndex == 0 || cmbCert1FI.SelectedIndex == -1)
                    {
                        btnSiguienteFI.Enabled = false;
                        changeButtonFI();
                    }
                    else
                    {
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                    }
                }

            } catch (Exception ex)
            {
                Logging("Error Firmador Individual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            } 
        }

        /// <summary>
        /// Index 1 or more unlocks the first certificate's view button, the second-certificate
        /// checkbox, the profile group and Next. Any other index locks them again. After that,
        /// profiles are loaded for the selected serial only when SelectedValue is a plain value
        /// rather than a certificate object or the prompt value.
        /// </summary>
        private void cmbCert1FI_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Choosing the prompt entry refills the certificate list before the rest of the
                // handler runs.
                if (cmbCert1FI.SelectedIndex == 0)
                {
                    fillComboBoxesCertificados(cmbCert1FI);
                }
                if (cmbCert1FI.SelectedIndex >= 1)
                {
                    btnCertificateFI1.Enabled = true;
                    chk2CertFI.Enabled = true;
                    btnCertificateFI1.Image = SuiteFirmadoresVELRILOR.Properties.Resources.certificateIndigo64;
                    DigitalCertificate _selectedCert = (DigitalCertificate)cmbCert1FI.SelectedItem;
                    toolTip1.SetToolTip(cmbCert1FI, _selectedCert.Name);
                    groupBox5.Visible = true;
                    btnSiguienteFI.Enabled = true;
                    changeButtonFI();
                }
                else
                {
                    toolTip1.SetToolTip(cmbCert1FI, "Sólo se muestran los certificados vigentes disponibles.");
                    chk2CertFI.Enabled = false;
                    btnCertificateFI1.Enabled = false;
                    // Unchecking runs chk2CertFI_CheckedChanged, which hides the
                    // second-certificate controls and resets cmbCert2FI to its prompt entry.
                    chk2CertFI.Checked = false;
                    btnCertificateFI1.Image = SuiteFirmadoresVELRILOR.Properties.Resources.certificateGrey64;
                    groupBox5.Visible = false;
                    btnSiguienteFI.Enabled = false;
                    changeButtonFI();
                }

                // With no selection SelectedValue is null, so GetType throws below; the catch only
                // logs it.
                object selectCert = cmbCert1FI.SelectedValue;

                // IF the selectedValue is a Certificate object not the select a propety warning text
                if (selectCert.GetType().Name == "DigitalCertificate")
                {
                    return;
                }
                // "-1" is the value of the "Seleccione un certificado..." prompt entry.
                if (selectCert == "-1")
                {
                    groupBox5.Visible = false;
                    btnSiguienteFI.Enabled = false;
                    changeButtonFI();
                    return;
                }


                // cargarComboPerfiles filters on serialNumber, so the value passed here is
                // compared with each stored profile's certificate serial.
                cmbPerfil1FI.DataSource = cargarComboPerfiles(cmbCert1FI.SelectedValue.ToString());
                cmbPerfil1FI.DisplayMember = "nombrePerfil";

                groupBox5.Visible = true;

            }
            catch (Exception ex)
            {
                Logging("Error Firmador Individual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors the first certificate handler for the second combo, but a non-certificate index
        /// here does not disable Next by itself. Next is disabled below only when the prompt value
        /// is selected while the two-certificate box is checked.
        /// </summary>
        private void cmbCert2FI_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbCert2FI.SelectedIndex == 0)
                {
                    fillComboBoxesCertificados(cmbCert2FI);
                }
                if (cmbCert2FI.SelectedIndex >= 1)
                {
                    btnCertificateFI2.Enabled = true;
                    btnCertificateFI2.Image = SuiteFirmadoresVELRILOR.Properties.Resources.certificateIndigo64;
                    DigitalCertificate _selectedCert = (DigitalCertificate)cmbCert2FI.SelectedItem;
                    toolTip1.SetToolTip(cmbCert2FI, _selectedCert.Name);
                    btnSiguienteFI.Enabled = true;
                    changeButtonFI();
                }
                else
                {
                    toolTip1.SetToolTip(cmbCert2FI, "Sólo se muestran los certificados vigentes disponibles.");
                    btnCertificateFI2.Image = SuiteFirmadoresVELRILOR.Properties.Resources.certificateGrey64;
                    btnCertificateFI2.Enabled = false;
                }

                object selectCert = cmbCert2FI.SelectedValue;

                // IF the selectedValue is a Certificate object not the select a propety warning text
                if (selectCert.GetType().Name == "DigitalCertificate")
                {
                    return;
                }
                // "-1" is the value of the "Seleccione un certificado..." prompt entry.
                if (selectCert == "-1")
                {
                    if (chk2CertFI.Checked)
                    {
                        btnSiguienteFI.Enabled = false;
                        changeButtonFI();
                    }
                    gpPerfilCert2FI.Visible = false;
                    return;
                }

                // Loads the second certificate's profiles the same way and shows their group.
                cmbPerfil2FI.DataSource = cargarComboPerfiles(cmbCert2FI.SelectedValue.ToString());
                cmbPerfil2FI.DisplayMember = "nombrePerfil";
                gpPerfilCert2FI.Visible = true;

            }
            catch (Exception ex)
            {
                Logging("Error Firmador Individual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// For a stored profile (index other than 0), it locks the fields and shows delete plus the
        /// pencil-image save button. It also copies the profile's values into the fields and into
        /// the signing state. For the placeholder, it clears and locks the fields, shows the
        /// new-profile button, and points perfilVacio at the selected certificate.
        /// </summary>
        private void cmbPerfil1FI_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Perfil perfilSeleccionado;

                if (cmbPerfil1FI.SelectedIndex != 0)
                {
                    btnBorrarPerfilCert1FI.Visible = true;
                    btnBorrarPerfilCert1FI.Enabled = true;

                    btnGuardarPerfil1FI.Image = lapiz;
                    btnGuardarPerfil1FI.Visible = true;
                    txtRazonPerfil1FI.Enabled = false;
                    txtContactoPerfil1FI.Enabled = false;
                    txtUbicacionPerfil1FI.Enabled = false;
                    btnBorrarPerfilCert1FI.Enabled = true;
                    btnNuevoFI1.Visible = false;

                    // At index -1 SelectedItem is null, so reading nombrePerfil throws; the outer
                    // catch logs it and the fields keep their previous contents.
                    perfilSeleccionado = (Perfil)cmbPerfil1FI.SelectedItem;
                    toolTip1.SetToolTip(cmbPerfil1FI, perfilSeleccionado.nombrePerfil);

                }
                else
                {
                    limpiarTxts(txtRazonPerfil1FI, txtContactoPerfil1FI, txtUbicacionPerfil1FI);
                    txtRazonPerfil1FI.Enabled = false;
                    txtContactoPerfil1FI.Enabled = false;
                    txtUbicacionPerfil1FI.Enabled = false;
                    btnBorrarPerfilCert1FI.Visible = false;
                    btnBorrarPerfilCert1FI.Enabled = false;
                    btnGuardarPerfil1FI.Visible = false;
                    btnNuevoFI1.Visible = true;

                    DigitalCertificate _selectedCert = (DigitalCertificate)cmbCert1FI.SelectedItem;
                    // perfilVacio is one shared object, overwritten with the current certificate's
                    // serial and name each time the placeholder is chosen.
                    perfilVacio.serialNumber = _selectedCert.SerialNumber;
                    perfilVacio.nombrePerfil = _selectedCert.Name;
                    perfilSeleccionado = perfilVacio;
                    toolTip1.SetToolTip(cmbPerfil1FI, "Haga click en el botón (+) para crear un nuevo perfil");
                }


                Perfil perfil = null;
                // Errors in this inner block are only logged, so the profile copy below can still
                // run.
                try
                {
                    if(cmbPerfil1FI.SelectedIndex==0)
                    {
                        DigitalCertificate _selectedCert = (DigitalCertificate)cmbCert1FI.SelectedItem;
                        perfilVacio.serialNumber = _selectedCert.SerialNumber;
                        perfilVacio.nombrePerfil = _selectedCert.Name;
                        perfilSeleccionado = perfilVacio;
                    }
                    else
                    {
                        perfil = (Perfil)cmbPerfil1FI.SelectedItem;
                    }
                    
                }
                catch(Exception ex1)
                {
                    Logging("Error Firmador Individual. Source: " + ex1.Source + " ---- Metodo: " + ex1.TargetSite + " ---- Mensaje: " + ex1.Message + " ---- InnerException: " + ex1.InnerException + " ---- HelpLink: " + ex1.HelpLink + " ---- StackTrace: " + ex1.StackTrace);

                }
                // perfil stays null for the placeholder at index 0. This text also uses a lowercase
                // "p" while the placeholder is "(Nuevo Perfil)", and the comparison is
                // case-sensitive, so the second branch never runs for the placeholder.
                if (perfil != null && perfil.nombrePerfil!=null && perfil.nombrePerfil!="(Nuevo perfil)")
                {
                    ResetCombo = false;
                    // The list was filtered by this certificate, so the serial normally matches
                    // the current selection already and the certificate combo does not change.
                    cmbCert1FI.SelectedValue = perfil.serialNumber;
                    txtRazonPerfil1FI.Text = perfil.razon;
                    txtUbicacionPerfil1FI.Text = perfil.ubicacion;
                    txtContactoPerfil1FI.Text = perfil.contacto;
                    // ProbadoraFI, NumeroCertificadoFI and ImagenPerfilFI carry the chosen profile's
                    // certificate and image into the later signing steps.
                    ProbadoraFI = true;
                    // The chosen profile's certificate serial and image are kept in these fields
                    // for the signing steps that follow.
                    NumeroCertificadoFI = perfil.serialNumber;
                    ImagenPerfilFI = perfil.imagen;
                }
                else if(perfil != null && perfil.nombrePerfil== "(Nuevo perfil)")
                {
                    DigitalCertificate _selectedCert = (DigitalCertificate)cmbCert1FI.SelectedItem;
                    perfilVacio.serialNumber = _selectedCert.SerialNumber;
                    perfilVacio.nombrePerfil = _selectedCert.Name;
                    perfilSeleccionado = perfilVacio;
                    perfil = perfilVacio;
                }

            }
            catch (Exception ex)
            {
                Logging("Error Firmador Individual. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        #endregion
        #endregion
    }
}
