/*
 * Drives the multi-signature tab of FormMain: it manages two certificate combos whose index 0 is a
 * placeholder, the optional second certificate, its profile combo, and whether the Next, Sign and
 * Back buttons are enabled. Every changeButton* method restyles its button from its current
 * Enabled value, so handlers call one right after changing Enabled. Certificate lists come from
 * FactoryBusiness. A combosEnCarga guard stops a refill from re-entering itself through the
 * SelectedIndexChanged events that rebinding raises. loadDocuments sorts the PDFs in the inputBox
 * folder into valid and corrupt lists, which feed the file grid and WaitForFile. Other helpers
 * render a first-page JPEG preview through Ghostscript and write a serialized profile list into an
 * XML file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belleria.Business;
using Belleria.Utilities.Entities;
using System.Xml;
using GhostscriptSharp;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Drawing;
using System.Collections.Concurrent;



namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : Form
    {
        #region Eventos

        /// <summary>
        /// Cambio de Perfil en el perfil Nro2
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboPerfil2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The handler works in three steps: it sets the profile-2 controls for the current
            // selection, works out again whether Next is enabled, and copies the chosen profile's
            // values into the fields. Any exception is only logged, never shown to the user.
            try
            {
                // Index 0 of the profile combo is the placeholder entry and -1 is no selection.
                // Any index above 0 is a saved profile, which is shown read-only with its edit
                // and delete buttons visible.
                if (comboPerfil2.SelectedIndex > 0)
                {
                    // For a saved profile the save button shows the pencil image and the three
                    // text boxes are locked, so the stored values can't be typed over directly.
                    this.btnGuardarPerfil2.Image = this.lapiz;
                    this.btnGuardarPerfil2.Visible = true;
                    this.btnBorrarPerfil2.Visible = true;
                    btnBorrarPerfil2.Enabled = true;
                    txtRazonCert2.Enabled = false;
                    txtContactoCert2.Enabled = false;
                    txtUbicacionCert2.Enabled = false;
                    btnBorrarPerfil2.Enabled = true;
                    btnNuevoMF2.Visible = false;
                    // SelectedItem is cast straight to Perfil here, and the tooltip shows the
                    // profile's name.
                    Perfil perfil = (Perfil)comboPerfil2.SelectedItem;             
                    toolTip1.SetToolTip(comboPerfil2, perfil.nombrePerfil); 
                }
                else
                {
                    // With the placeholder or no selection, the fields are cleared and locked. The
                    // new-profile (+) button is the only action left visible, which matches the
                    // tooltip text set below.
                    limpiarTxts(txtRazonCert2, txtContactoCert2, txtUbicacionCert2);
                    txtRazonCert2.Enabled = false;
                    txtContactoCert2.Enabled = false;
                    txtUbicacionCert2.Enabled = false;
                    btnBorrarPerfil2.Enabled = false;
                    btnGuardarPerfil2.Visible = false;
                    btnBorrarPerfil2.Visible = false;
                    btnBorrarPerfil2.Enabled = false;
                    btnNuevoMF2.Visible = true;
                    toolTip1.SetToolTip(comboPerfil2, "Haga click en el botón (+) para crear un nuevo perfil");
                }


               // With only one certificate, Next is enabled only when certificate combo 1 has a
               // real certificate (index above 0).
               if (chk2Cert.Checked==false)
                {

                    if (comboBoxCertificates1.SelectedIndex > 0)
                    {
                        btnSiguiente.Enabled = true;
                        changeButtonMF();
                    }
                    else
                    {
                        btnSiguiente.Enabled = false;
                        changeButtonMF();
                    }
                }
                else
                { 
                // When the second certificate is enabled, both combos must hold a real
                // certificate. For example, combo 1 at index 2 and combo 2 at index 0 leaves Next
                // disabled.
                if (comboBoxCertificates1.SelectedIndex > 0 && comboBoxCertificate2.SelectedIndex > 0)
                {
                    btnSiguiente.Enabled = true;
                    changeButtonMF();
                }
                else
                {
                    btnSiguiente.Enabled = false;
                    changeButtonMF();
                }
                }
                // The cast is wrapped in its own try so that an item that is not a Perfil leaves
                // perfil2 null. The copy step is then skipped, and the outer handler never sees
                // the error.
                Perfil perfil2 = null;
                try
                {
                    perfil2 = (Perfil)comboPerfil2.SelectedItem;
                }
                catch (Exception ex) { }
                // "(Nuevo Perfil)" is recognized by its name as the new-profile entry. Any other
                // profile with a name has its values loaded into the form.
                if (perfil2 != null && perfil2.nombrePerfil != null && perfil2.nombrePerfil != "(Nuevo Perfil)")
                {

                    // Assigning SelectedValue selects the certificate whose Thumbprint, the
                    // combo's ValueMember, equals the profile's serialNumber. A change of index
                    // this causes raises comboBoxCertificate2_SelectedIndexChanged, so ResetCombo
                    // is cleared before it.
                    ResetCombo = false;
                    this.comboBoxCertificate2.SelectedValue = perfil2.serialNumber;
                    this.txtRazonCert2.Text = perfil2.razon;
                    this.txtUbicacionCert2.Text = perfil2.ubicacion;
                    this.txtContactoCert2.Text = perfil2.contacto;
                    // These form-level fields take the chosen profile's serial number and image.
                    // The new-profile branch below leaves them as they were.
                    this.Probadora = true;
                    this.NumeroCertificado = perfil2.serialNumber;
                    this.ImagenPerfil = perfil2.imagen;

                }
                else if (perfil2 != null && perfil2.nombrePerfil == "(Nuevo Perfil)")
                {
                    // The new-profile entry clears the three fields but leaves them disabled, as
                    // the first step set them.
                    this.txtRazonCert2.Text = string.Empty;
                    this.txtUbicacionCert2.Text = string.Empty;
                    this.txtContactoCert2.Text = string.Empty;

                }


            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);

            }
        }

        /// <summary>
        /// Cuando activan el checkbox Activar perfil 2, este evento habilita y desabilita campos del tab mula firmas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chk2Cert_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chk2Cert.Checked)
                {
                    // Checking the box shows the second-certificate controls. gpPerfil2 stays
                    // hidden until a real certificate is picked in combo 2.
                    btnCertificateMF2.Visible = true;
                    comboBoxCertificate2.Visible = true;
                    lblCertificado2.Visible = true;

                    // Next needs a real certificate (index above 0) in both combos.
                    if (comboBoxCertificate2.SelectedIndex > 0 && comboBoxCertificates1.SelectedIndex > 0)
                    {
                        btnSiguiente.Enabled = true;
                        changeButtonMF();
                    }
                    else
                    {
                        btnSiguiente.Enabled = false;
                        changeButtonMF();
                    }
                }
                else
                {
                    // Unchecking hides the second-certificate controls, puts combo 2 back on its
                    // placeholder and leaves profile combo 2 with no selection. Each index change
                    // raises that combo's own handler.
                    btnCertificateMF2.Visible = false;
                    gpPerfil2.Visible = false;
                    comboBoxCertificate2.Visible = false;
                    // This reset comes before Next is worked out below. comboBoxCertificate2's
                    // handler disables Next for any index under 1, and the lines that follow must
                    // be able to turn it back on.
                    comboBoxCertificate2.SelectedIndex = 0;
                    lblCertificado2.Visible = false;
                    comboPerfil2.SelectedIndex = -1;

                    // Any index from 0 up enables Next here. Only index -1 reaches the else
                    // branch, which acts on btnSiguienteFI rather than btnSiguiente.
                    if (comboBoxCertificates1.SelectedIndex>=0)
                    {
                        btnSiguiente.Enabled = true;
                        changeButtonMF();
                    }
                    else if (comboBoxCertificate2.SelectedIndex <= 0 || comboBoxCertificates1.SelectedIndex <= 0)
                    {
                        btnSiguienteFI.Enabled = false;
                        changeButtonFI();
                    }
}
            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /*Cambio de imagen del boton siguiente del tabpage firmador independiente
         * cuando esed enabled o no */
        private void changeButtonFI()
        {
            // When disabled, the button gets a silver background, black text and no image. When
            // enabled, it gets the boton_siguiente image and white text. The look is not bound to
            // Enabled, so callers must call this after each change.
            if (!btnSiguienteFI.Enabled)
            {
                this.btnSiguienteFI.BackgroundImage = null;
                this.btnSiguienteFI.BackColor = System.Drawing.Color.Silver;
                this.btnSiguienteFI.ForeColor = System.Drawing.Color.Black;
            }

            else if (btnSiguienteFI.Enabled)
            {
                this.btnSiguienteFI.BackgroundImage = Properties.Resources.boton_siguiente;
                this.btnSiguienteFI.ForeColor = System.Drawing.Color.White;
            }
        }

        /*Cambio de imagen del boton firmar del tabppage firmador independiente cuando
         * este enabled o no */
        private void changeButtonFirmarFI()
        {
            // Same styling rule as changeButtonFI, applied to the independent-signer Sign button,
            // which also uses the boton_siguiente image.
            if (!btnFirmarFI.Enabled)
            {
                this.btnFirmarFI.BackgroundImage = null;
                this.btnFirmarFI.BackColor = System.Drawing.Color.Silver;
                this.btnFirmarFI.ForeColor = System.Drawing.Color.Black;
            }

            else if (btnFirmarFI.Enabled)
            {
                this.btnFirmarFI.BackgroundImage = Properties.Resources.boton_siguiente;
                this.btnFirmarFI.ForeColor = System.Drawing.Color.White;
            }
        }

        /*Metodo que compara el estado del boton atras y deacuerdo a eso le aplica el de enabled o disable*/
        private void changeButtonAtrasFI()
        {
            // The Back button is hidden rather than restyled when disabled, so its visibility
            // always follows Enabled after this call.
            if (!btnAtrasFI.Enabled)
            {               
                this.btnAtrasFI.Visible = false;
            }

            else if (btnAtrasFI.Enabled)
            {               
                this.btnAtrasFI.Visible = true;
            }
        }
        /*Metodo que compara el estado del boton atras y deacuerdo a eso le aplica el de enabled o disable*/
        private void changeButtonAtrasMF()
        {
            // Same rule as changeButtonAtrasFI, for the multi-signature tab's Back button.
            if (!btnAtras.Enabled)
            {
                this.btnAtras.Visible = false;
            }

            else if (btnAtras.Enabled)
            {
                this.btnAtras.Visible = true;
            }
        }

        /// <summary>
        /// Combobox de certificados para el perfil Nro1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxCertificates1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With index 0 (placeholder) or -1 (no selection), everything that depends on
            // certificate 1 is locked, and combo 2 is reset to its placeholder.
            try
            {
                if ((this.comboBoxCertificates1.SelectedIndex <= 0))
                {                    
                    this.btnSiguiente.Enabled = false;
                    changeButtonMF();
                    this.chk2Cert.Enabled = false;
                    this.gpPerfil1.Visible = false;
                    this.gpPerfil2.Visible = false;
                    this.btnCertificateMF2.Visible = false;
                    this.comboBoxCertificate2.Visible = false;
                    this.lblCertificado2.Visible = false;
                    this.comboBoxCertificate2.SelectedIndex = 0;
                }
                // Index 0 reloads the certificate list. Rebinding inside fillComboBoxCertificate1
                // can raise this handler again at index 0. The combosEnCarga guard makes that
                // nested call return at once, so each visit to the placeholder causes a single
                // reload.
                if (this.comboBoxCertificates1.SelectedIndex == 0)
                {
                    this.fillComboBoxCertificate1();
                    this.btnSiguiente.Enabled = false;
                }
                // Only a real certificate shows profile group 1, enables Next and makes the
                // second-certificate checkbox available.
                if ((this.comboBoxCertificates1.SelectedIndex >= 1))
                {
                    this.gpPerfil1.Visible = true;
                    this.btnSiguiente.Enabled = true;
                    this.chk2Cert.Enabled = false;
                    changeButtonMF();
                    this.btnCertificateMF1.Enabled = true;
                    this.btnCertificateMF1.Image = Properties.Resources.certificateIndigo64;
                    this.chk2Cert.Enabled = true;

                    // The selected item is a DigitalCertificate, and its Name becomes the tooltip.
                    DigitalCertificate digitalCertificate = (DigitalCertificate)this.comboBoxCertificates1.SelectedItem;
                    toolTip1.SetToolTip(comboBoxCertificates1, digitalCertificate.Name);
                }
                else
                {
                    // On the placeholder path, unchecking chk2Cert (if it was checked) runs
                    // chk2Cert_CheckedChanged, which hides the second-certificate controls. The
                    // return skips loading profiles.
                    toolTip1.SetToolTip(comboBoxCertificates1, "Sólo se muestran los certificados vigentes disponibles.");                                                 
                    this.btnCertificateMF1.Enabled = false;
                    this.btnCertificateMF1.Image = Properties.Resources.certificateGrey64;
                    this.chk2Cert.Enabled = false;
                    this.gpPerfil1.Visible = false;                  
                    this.chk2Cert.Checked = false;                   
                    this.btnSiguiente.Enabled = false;
                    changeButtonMF();
                    return;
                }

                // Profiles for combo 1 are looked up by the selected certificate's Thumbprint,
                // which is the ValueMember, and listed by their nombrePerfil.
                this.comboPerfil1.DataSource = this.cargarComboPerfiles(this.comboBoxCertificates1.SelectedValue.ToString());
                this.comboPerfil1.DisplayMember = "nombrePerfil";

                this.gpPerfil1.Visible = true;

            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);

            }
        }

        /*Cambio de imagen del boton siguiente del tabpage multifirma cuando este en
         * enabled o no */
        private void changeButtonMF()
        {
            // Same styling rule as changeButtonFI, applied to the multi-signature Next button.
            if (!btnSiguiente.Enabled)
            {
                this.btnSiguiente.BackColor = System.Drawing.Color.Silver;
                this.btnSiguiente.ForeColor = System.Drawing.Color.Black;
                this.btnSiguiente.BackgroundImage = null;
            }

            else if (btnSiguiente.Enabled)
            {
                this.btnSiguiente.BackgroundImage = Properties.Resources.boton_siguiente;
                this.btnSiguiente.ForeColor = System.Drawing.Color.White;
            }
        }

        /*Cambio de imagen del boton firmar del tabppage multifirma cuando
         * este enabled o no */
        private void changeButtonFirmarMF()
        {
            // Same styling rule, applied to the multi-signature Sign button, using the
            // boton_siguiente image.
            if (!btnFirmar.Enabled)
            {
                this.btnFirmar.BackColor = System.Drawing.Color.Silver;
                this.btnFirmar.ForeColor = System.Drawing.Color.Black;
                this.btnFirmar.BackgroundImage = null;
            }

            else if (btnFirmar.Enabled)
            {
                this.btnFirmar.BackgroundImage = Properties.Resources.boton_siguiente;
                this.btnFirmar.ForeColor = System.Drawing.Color.White;
            }
        }

        /// <summary>
        /// Combobox de certificados para el perfil Nro2
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxCertificate2_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {                
                // The chk2Cert.Checked condition limits only this first block. The else branch
                // below still disables Next for any index under 1, whether or not the box is
                // checked.
                if ((this.comboBoxCertificate2.SelectedIndex <= 0) && chk2Cert.Checked)
                {                   
                    this.btnSiguiente.Enabled = false;
                    changeButtonMF();
                    this.gpPerfil2.Visible = false;
                }
                // Index 0 reloads combo 2's list, with the same combosEnCarga guard against
                // re-entry as combo 1.
                if (this.comboBoxCertificate2.SelectedIndex == 0)
                {
                    this.fillComboBoxCertificate2();
                }
                // A real certificate in combo 2 enables Next on its own; combo 1 is not checked
                // again here.
                if ((this.comboBoxCertificate2.SelectedIndex >= 1))
                {                           
                    this.gpPerfil2.Visible = true;
                    btnSiguiente.Enabled = true;
                    changeButtonMF();
                    btnCertificateMF2.Enabled = true;
                    btnCertificateMF2.Image = Properties.Resources.certificateIndigo64;

                    DigitalCertificate digitalCertificate = (DigitalCertificate)this.comboBoxCertificate2.SelectedItem;
                    // Combo 2 uses toolTip2, whereas combo 1 uses toolTip1.
                    toolTip2.SetToolTip(comboBoxCertificate2, digitalCertificate.Name);
                }
                else
                {
                    toolTip2.SetToolTip(comboBoxCertificate2, "Sólo se muestran los certificados vigentes disponibles.");
                    this.gpPerfil2.Visible = false;
                    this.btnCertificateMF2.Enabled = false;
                    this.btnCertificateMF2.Image = Properties.Resources.certificateGrey64;
                    this.btnSiguiente.Enabled = false;
                    changeButtonMF();
                    return;
                }

                // Profiles for combo 2 are looked up by the selected certificate's Thumbprint, as
                // for combo 1.
                this.comboPerfil2.DataSource = this.cargarComboPerfiles(this.comboBoxCertificate2.SelectedValue.ToString());
                this.comboPerfil2.DisplayMember = "nombrePerfil";
                this.gpPerfil2.Visible = true;
            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);

            }
        }

        /*Metodo que busca certificados y los agrega en el combo del multifirmador*/
        private Boolean fillComboBoxCertificate1()
        {
            // If Add reports the combo as already present, a refill of this combo is already
            // running further up the call stack. The nested call then returns true and changes
            // nothing.
            if (!combosEnCarga.Add(this.comboBoxCertificates1))
                return true;
            try
            {
                List<DigitalCertificate> certificates = FactoryBusiness.GetDigitalCertificateBusiness().GetAllDigitalCertificates();
                // A null or empty store disables combo 1, hides the second-certificate checkbox
                // and shows a red notice. Returning false tells the caller no list was bound.
                if (certificates == null || (certificates != null && certificates.Count <= 0))
                {                    
                    this.chk2Cert.Visible = false;
                    this.comboBoxCertificates1.Enabled = false;
                    this.label1.ForeColor = System.Drawing.Color.Red;
                    this.label1.Text = "*No posee Certificados instalados para el usuario actual";
                    return false;
                }
                // A placeholder whose value is "-1" is put first. This is why every handler treats
                // index 0 as "no certificate".
                DigitalCertificate digitalCertificate = new DigitalCertificate("Seleccione un certificado...", "Seleccione un certificado...", "-1");
                certificates.Insert(0, digitalCertificate);
                // DataSource is cleared before Items.Clear because WinForms does not allow Items
                // to be changed while a DataSource is set.
                this.comboBoxCertificates1.DataSource = null;
                this.comboBoxCertificates1.Items.Clear();
                if (certificates != null && (certificates != null && certificates.Count > 0))
                {
                    this.comboBoxCertificates1.DataSource = certificates;
                    this.comboBoxCertificates1.DisplayMember = "Name";
                    // With Thumbprint as ValueMember, SelectedValue is the certificate's
                    // thumbprint. The profile lookup and the profile-to-certificate selection both
                    // rely on this.
                    this.comboBoxCertificates1.ValueMember = "Thumbprint";
                }
                return true;
            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                // The exception is logged and then rethrown. The combo handlers that call this
                // catch it and log it again.
                throw ex;
            }
            finally
            {
                // The finally block releases the guard on every exit, including early returns and
                // exceptions, so later refills are not blocked.
                combosEnCarga.Remove(this.comboBoxCertificates1);
            }
        }

        /*Metodo que busca certificados y llena el combo del perfil 2 au tab del multifirmador*/
        private Boolean fillComboBoxCertificate2()
        {
            // Same guard and placeholder as fillComboBoxCertificate1. An empty store here only
            // returns false and leaves the controls unchanged.
            if (!combosEnCarga.Add(this.comboBoxCertificate2))
                return true;
            try
            {
                List<DigitalCertificate> certificates = FactoryBusiness.GetDigitalCertificateBusiness().GetAllDigitalCertificates();
                if (certificates == null || (certificates != null && certificates.Count <= 0))
                {
                    return false;
                }
                DigitalCertificate digitalCertificate = new DigitalCertificate("Seleccione un certificado...", "Seleccione un certificado...", "-1");
                certificates.Insert(0, digitalCertificate);
                this.comboBoxCertificate2.DataSource = null;
                this.comboBoxCertificate2.Items.Clear();
                if (certificates != null && (certificates != null && certificates.Count > 0))
                {
                    this.comboBoxCertificate2.DataSource = certificates;
                    this.comboBoxCertificate2.DisplayMember = "Name";
                    this.comboBoxCertificate2.ValueMember = "Thumbprint";
                }
                return true;
            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }
            finally
            {
                combosEnCarga.Remove(this.comboBoxCertificate2);
            }
        }

        /// <summary>
        /// Limpia todos los campos de multifirmador
        /// </summary>
        private void LimpiarCamposMultiFirma()
        {
            //Limpia los datos del multipagSignature
            this.inputBox.Text = "";
            // Puts the tab back to its starting state: Back enabled and visible, Next disabled and
            // restyled, output browsing disabled, Sign hidden, and the contArch counter set to
            // zero.
            this.outputBox.Text = "";
            this.gvArchivos.Rows.Clear();
            btnAtras.Enabled = true;
            changeButtonAtrasMF();
            btnSiguiente.Enabled = false;
            changeButtonMF();
            this.textBoxResultDos.Text = "";
            buttonBrowseOutput.Enabled = false;
            this.btnFirmar.Visible = false;
            contArch = 0;
        }

        /// <summary>
        /// Maneja los msj de error
        /// </summary>
        /// <param name="message"></param>
        private void showError(string message)
        {
            // Shows the message with the application's product name as caption and an Asterisk
            // icon.
            MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }

        /// <summary>
        /// Obtiene los metadatos del pdf
        /// </summary>
        /// <returns></returns>
        private MetaData getMetadata()
        {
            // Builds a MetaData object from the six metadata text boxes, the input and output
            // paths, and the archivo field as the document name.
            return new MetaData
            {
                Author = authorBox.Text,
                Title = titleBox.Text,
                Subject = subjectBox.Text,
                Keywords = kwBox.Text,
                Creator = creatorBox.Text,
                Producer = prodBox.Text,
                PathIn = inputBox.Text,
                PathOut = outputBox.Text,
                NameDocument = archivo
            };
        }

        /// <summary>
        /// Llena los metadatos del pdf
        /// </summary>
        /// <param name="systemFileInput"></param>
        private void fillMetadata(string systemFileInput)
        {
            try
            {
                // A read error is shown to the user, and the method returns without touching the
                // boxes. A null result also leaves the boxes as they were. Other exceptions are
                // only logged.
                MetaData metaData = null;
                Boolean isPdf = false;
                try
                {
                    metaData = FactoryBusiness.GetPdfFileBusiness().GetMetadata(systemFileInput, out isPdf);
                }
                catch (Exception ex)
                {

                    this.showError("Se produjo un error al intentar leer el archivo seleccionado.\n\nEl sistema indica: " + ex.Message);
                    return;
                }
                if (metaData == null)
                    return;


                this.authorBox.Text = metaData.Author;
                this.titleBox.Text = metaData.Title;
                this.subjectBox.Text = metaData.Subject;
                this.kwBox.Text = metaData.Keywords;
                this.creatorBox.Text = metaData.Creator;
                this.prodBox.Text = metaData.Producer;
                systemFileInput = metaData.NameDocument;
            }
            catch (Exception ex)
            {
                this.Logging("Error al obtener METADATA Multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Abre una archivo seleccionado
        /// </summary>
        /// <param name="systemFileInput"></param>
        private void openFile(string systemFileInput)
        {
            try
            {
                // Starts a process with the selected path as FileName and no arguments. If this
                // fails, the error is only logged.
                Process p = new Process();
                p.StartInfo.FileName = systemFileInput;
                p.Start();
            }
            catch (Exception ex)
            {
                this.Logging("Error metodo openFile. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copia simple de archivos
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destinationFile"></param>
        private void simpleCopy(string sourceFile, string destinationFile)
        {
            try
            {
                // Copying with overwrite and then deleting the source acts as a move that replaces
                // the destination. If the copy throws, the source is kept. If the delete throws,
                // both files remain. Either way the error is only logged.
                File.Copy(sourceFile, destinationFile, true);
                File.Delete(sourceFile);
            }
            catch (Exception ex)
            {
                this.Logging("Error simpleCopy. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asigna valor a dos btn
        /// </summary>
        /// <param name="value"></param>
        private void EnableButtons(Boolean value)
        {
            // Only Enabled changes here. To make the look follow, call changeButtonMF and
            // changeButtonAtrasMF afterwards.
            this.btnSiguiente.Enabled = value;
            this.btnAtras.Enabled = value;
        }

        /// <summary>
        /// Metodo que verifica si hay documentos validos en la carpeta de origen y registra el proceso
        /// </summary>
        /// <param name="fullPath"></param>
        public Boolean WaitForFile(string fullPath)
        {
            // The loop runs at most once. If loadDocuments returns true, the loop breaks with
            // contador at 1; if it returns false, the method returns false at once. The reported
            // attempt count is therefore always 1, and fullPath appears only in the message.
            try
            {
                Int32 contador = 0;
                while (true)
                {
                    ++contador;
                    if (loadDocuments())
                        break;
                    else
                    {
                        return false;
                    }

                }

                // The timestamped line is built in showStringBuilder, appended to the box, and
                // then cleared so the next message starts empty. myStringBuilder is appended after
                // it and is not cleared here.
                this.textBoxResultDos.AppendText(showStringBuilder.Append("Procesando la firma digital en los documentos, ubicados en " + fullPath + " ,despues de los siguientes nro de intentos: " + contador + " .(" + System.DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine).ToString());
                showStringBuilder.Remove(0, showStringBuilder.Length);

                textBoxResultDos.AppendText(myStringBuilder.ToString());

            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);

            }
            return true;
        }

        /// <summary>
        /// Metodo que cuenta los caracteres del textbox de resultMulti
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        private Int32 CountTotalChars(string strInput)
        {
            // Counts the characters one by one, which gives the same number as strInput.Length. A
            // null input throws when the loop starts.
            Int32 count = 0;
            foreach (char c in strInput)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Metodo que muestra los archivos cargados en la grilla
        /// </summary>
        private void showDocumentsLisLoaded()
        {            
            try
            {       
                // The grid is rebuilt from scratch on each call. When valid files exist, every PDF
                // in files gets a row, including corrupt ones, and row i matches files[i].
                gvArchivos.Rows.Clear();
                if (this.loadDocuments() == true)
                {                       
                    for (int i = 0; i < files.Length; i++)
                    {
                        gvArchivos.Rows.Insert(i, new object[] { files[i].Name });
                        // Rows whose name appears in listaCorrupta get the cross image in column
                        // 1. loadDocuments clears only listaValida, so a name flagged in an
                        // earlier scan keeps its cross.
                        var list = listaCorrupta.Where(f => f.Name == files[i].Name).ToList();
                        if (list.Count>0)
                        {
                            this.gvArchivos.Rows[i].Cells[1].Value = Properties.Resources.cruz;
                        }
                    }
                }
                else
                {
                    // When no valid PDF is found, a single message row shows the source folder and
                    // Next is disabled.
                    this.gvArchivos.Rows.Insert(0, string.Format("Archivos no encontrados en la carpeta de origen : {0}", this.inputBox.Text));
                    btnSiguiente.Enabled = false;
                    changeButtonMF();
                }
            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clasifica la lista de archivos en validos e invalidos
        /// </summary>
        /// <returns></returns>
        private Boolean loadDocuments()
        {
            try
            {
                // listaValida is rebuilt on every call. The check below counts all files, not only
                // PDFs. A folder holding only .txt files passes it, but files then comes back
                // empty and the method returns false.
                this.listaValida.Clear();
                if (Directory.GetFiles(inputBox.Text).Length > 0)
                {
                    DirectoryInfo pickDir = new DirectoryInfo(inputBox.Text);
                    // The files field keeps every *.pdf found, valid or not, and
                    // showDocumentsLisLoaded lists it.
                    files = pickDir.GetFiles("*.pdf");
                    List<FileInfo> mismoNombre;

                    foreach (FileInfo item in files)
                    {
                        // A PDF that archivoUtilizado reports as in use, or that fails IsValidPdf,
                        // goes to listaCorrupta, once per file name.
                        if (archivoUtilizado(item.FullName) || !IsValidPdf(item.FullName))
                        {

                            var list = listaCorrupta.Where(f => f.Name == item.Name).ToList();

                            if (list.Count == 0)
                            {
                                this.listaCorrupta.Add(item);
                            }
                        }
                        else
                        {
                            // A file is added to listaValida only when no entry with the same Name
                            // is already there and the file still exists on disk.
                            mismoNombre = listaValida.Where(f => f.Name == item.Name).ToList();
                            if (!File.Exists(item.FullName))
                            {
                                mismoNombre.Remove(item);
                            }
                            if (mismoNombre.Count == 0)
                            {
                                if (File.Exists(item.FullName))
                                {
                                    this.listaValida.Add(item);
                                }
                                else
                                {
                                    this.listaValida.Remove(item);
                                }
                            }
                        }
                    }

                    // Returns true when at least one valid PDF was found.
                    if (this.listaValida.Count > 0)
                    {
                        return true;

                    }
                    return false;


                }
                else
                {
                   
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                // An empty or missing folder path makes Directory.GetFiles throw. The error is
                // logged and rethrown, and showDocumentsLisLoaded catches it.
                throw ex;
            }
        }

        /// <summary>
        /// Convierte pdfs a jpg 
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private String ConvertirPDFaJPG(List<FileInfo> list)
        {
            try
            {
                // Only the first file in the list is handled. An invalid first file gives null, a
                // valid one gives its path once the preview has been attempted, and an empty list
                // gives "".
                foreach (FileInfo file in list)
                {
                    if (!IsValidPdf(file.FullName))
                    {
                        return null;
                    }
                    PdfReader reader = new PdfReader(file.FullName);
                    // The first page's size in points becomes the qualityX/qualityY arguments.
                    // These are passed to GenerarVistaPrevia, which does not use them.
                    iTextSharp.text.Rectangle dimensiones = reader.GetPageSize(1);
                    int ancho = Convert.ToInt32(dimensiones.Width);
                    int alto = Convert.ToInt32(dimensiones.Height);
                    this.GenerarVistaPrevia(file.FullName, "Image", GhostscriptSharp.Settings.GhostscriptDevices.jpeg, GhostscriptSharp.Settings.GhostscriptPageSizes.a2, ancho, alto);
                    return file.FullName;

                }
                return "";
            }
            catch (Exception ex)
            {
                this.Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Genera el pdf
        /// </summary>
        /// <param name="rutaPdf"></param>
        /// <param name="p"></param>
        /// <param name="dispositivo"></param>
        /// <param name="PageFormat"></param>
        /// <param name="qualityX"></param>
        /// <param name="qualityY"></param>
        private void GenerarVistaPrevia(string rutaPdf, string p, GhostscriptSharp.Settings.GhostscriptDevices dispositivo, GhostscriptSharp.Settings.GhostscriptPageSizes PageFormat, int qualityX, int qualityY)
        {
            try
            {
                // Renders page 1 only, at 72 by 72 dpi, using the given device and page size.
                GhostscriptSettings ajustes = new GhostscriptSettings();

                ajustes.Device = dispositivo;

                GhostscriptSharp.Settings.GhostscriptPageSize tamanoPagina = new GhostscriptSharp.Settings.GhostscriptPageSize();
                tamanoPagina.Native = PageFormat;

                ajustes.Size = tamanoPagina;
                ajustes.Page.AllPages = false;
                ajustes.Page.Start = 1;
                ajustes.Page.End = 1;

                ajustes.Resolution = new Size(72, 72);
                String directorioDestino;
                // TempFd under USERPROFILE is created if it is missing. If it exists, it is
                // deleted with everything in it and created again, so each preview starts in an
                // empty folder. In both cases it is marked hidden.
                if (!System.IO.Directory.Exists(Environment.GetEnvironmentVariable("USERPROFILE").ToString() + "/TempFd"))
                {
                    System.IO.Directory.CreateDirectory(Environment.GetEnvironmentVariable("USERPROFILE").ToString() + "/TempFd");
                    directorioDestino = Environment.GetEnvironmentVariable("USERPROFILE").ToString() + "/TempFd";
                    File.SetAttributes(directorioDestino, File.GetAttributes(directorioDestino) | FileAttributes.Hidden);
                }
                else
                {
                    directorioDestino = Environment.GetEnvironmentVariable("USERPROFILE").ToString() + "/TempFd";
                    System.IO.Directory.Delete(directorioDestino, true);
                    System.IO.Directory.CreateDirectory(Environment.GetEnvironmentVariable("USERPROFILE").ToString() + "/TempFd");
                    directorioDestino = Environment.GetEnvironmentVariable("USERPROFILE").ToString() + "/TempFd";
                    File.SetAttributes(directorioDestino, File.GetAttributes(directorioDestino) | FileAttributes.Hidden);

                }

                // Ghostscript fills %d with the output page number. With only page 1 rendered, the
                // single file is Img_1.jpg, which is then marked hidden.
                GhostscriptWrapper.GenerateOutput(rutaPdf, directorioDestino + @"/Img_%d.jpg", ajustes);
                File.SetAttributes(directorioDestino + @"/Img_1.jpg", File.GetAttributes(directorioDestino + @"/Img_1.jpg") | FileAttributes.Hidden);
            }
            catch (Exception ex)
            {
                // Rendering errors are only logged, so ConvertirPDFaJPG still returns the file's
                // path when the preview failed.
                this.Logging("Error MultiFirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rectuperar las referencias externas
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        private void RecuperarReferenciasExternas(Int32 X, Int32 Y)
        {
            // Stores X as the external reference width and Y as the height, in form-level fields.
            ReferenciaExternaHeight = Y;
            ReferenciaExternaWidth = X;
        }

        /// <summary>
        /// Agrega perfiles al archivo xmlFile
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="valor"></param>
        private void AgregarNodo(string fileName, string valor)
        {
            try
            {
                // Loads the XML file, builds a Perfiles element holding the serialized list, saves
                // the file again, and only logs failures.
                XmlDocument documento = new XmlDocument();
                documento.Load(fileName);                
                XmlNode nodo = CrearNodoXml(valor, documento);                
                XmlNode raiz = documento.DocumentElement;
                // The root's last child is replaced rather than added to. For example, a root
                // ending in a Perfiles element holding "A" ends up with one holding the new value,
                // and the file does not grow. An empty root gets the node as its first child.
                if (raiz.LastChild != null)
                    raiz.ReplaceChild(nodo, raiz.LastChild);
                else
                    raiz.InsertAfter(nodo, raiz.LastChild);               
                documento.Save(fileName);
            }
            catch (Exception ex)
            {
                this.Logging("Error AgregarNodo. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Crea el nodo xml
        /// </summary>
        /// <param name="lista"></param>
        /// <param name="documento"></param>
        /// <returns></returns>
        private XmlNode CrearNodoXml(string lista, XmlDocument documento)
        {
            try
            {
                // The elements are created from documento because XmlDocument only accepts nodes
                // made by the same document. Setting InnerText escapes the serialized text as XML
                // character data.
                XmlElement nuevoNodo = documento.CreateElement("Perfiles");
                XmlElement listaSerializada = documento.CreateElement("listaSerializada");
                listaSerializada.InnerText = lista;
                nuevoNodo.AppendChild(listaSerializada);                
                return nuevoNodo;
            }
            catch (Exception ex)
            {
                this.Logging("Error CrearNodoXml. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }
        }
        #endregion
    }
}
