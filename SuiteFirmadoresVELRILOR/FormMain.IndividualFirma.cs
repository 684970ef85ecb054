/*
 * Drives the individual signing wizard, whose four panels (pnlPaso1FI to pnlPaso4FI) are switched
 * by btnSiguienteFI_Click and btnAtrasFI_Click. Combo handlers load profiles for the second signer
 * and reset placement when the document type changes. The locate buttons store visible-signature
 * positions in posicionXFI/posicionYFI and posicionXCert2FI/posicionYCert2FI. The form fields
 * pdfVistaPreviaFI, perfilVacio and perfilVacio2 carry state between handlers. Step 2→3 checks
 * revocation and can render the preview that the locate buttons need. btnFirmarFI_Click then signs
 * with certificate 1 and, when asked, signs the same file again with certificate 2. Handler
 * exceptions are logged through Logging and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Belleria.Business;
using Belleria.Utilities.Entities;
using Belleria.Data;
using System.Diagnostics;
using Fd;
using Belleria.Utilities;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Belleria.Utilities;
using System.Web;
using iTextSharp.text;
using System.Drawing.Imaging;


namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : Form
    {

        /// <summary>
        /// Handles a change of the second signer's profile. Index 0 counts as "no saved profile":
        /// the fields are cleared, perfilVacio takes the serial number and name of the certificate
        /// selected in cmbCert2FI, and the method returns early. Any other index, including -1
        /// (nothing selected), locks the reason, contact and location fields and shows the edit and
        /// delete buttons. It then copies the chosen profile into those fields and into form state.
        /// </summary>
        private void cmbPerfil2FI_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only index 0 is excluded here, so a cleared combo (index -1) takes the "saved
                // profile" branch. The cast at the end then yields null and nothing is filled.
                if (cmbPerfil2FI.SelectedIndex != 0)
                {
                    btnBorrarPerfilCert2FI.Enabled = true;
                    btnBorrarPerfilCert2FI.Visible = true;
                    btnGuardarPerfil2FI.Image = lapiz;
                    btnGuardarPerfil2FI.Visible = true;
                    txtRazonPerfil2FI.Enabled = false;
                    txtContactoPerfil2FI.Enabled = false;
                    txtUbicacionPerfil2FI.Enabled = false;
                    btnBorrarPerfilCert2FI.Enabled = true;
                    btnNuevoFI2.Visible = false;
                    Perfil perfilSeleccionado = (Perfil)cmbPerfil2FI.SelectedItem;
                    toolTip1.SetToolTip(cmbPerfil2FI, perfilSeleccionado.nombrePerfil);
                }
                else
                {
                    limpiarTxts(txtRazonPerfil2FI, txtContactoPerfil2FI, txtUbicacionPerfil2FI);
                    txtRazonPerfil2FI.Enabled = false;
                    txtContactoPerfil2FI.Enabled = false;
                    txtUbicacionPerfil2FI.Enabled = false;
                    btnBorrarPerfilCert2FI.Enabled = false;
                    btnBorrarPerfilCert2FI.Visible = false;
                    btnGuardarPerfil2FI.Visible = false;
                    // The cast assumes cmbCert2FI holds DigitalCertificate items. If nothing is
                    // selected, certif is null, the next line throws, and the outer catch logs the
                    // error, leaving the earlier control changes in place.
                    DigitalCertificate certif = (DigitalCertificate)cmbCert2FI.SelectedItem;
                    // perfilVacio is a shared field. btnFirmarFI_Click also falls back to it for
                    // certificate 1 when cmbPerfil1FI is at index 0, so these values are visible
                    // there.
                    perfilVacio.serialNumber = certif.SerialNumber;
                    perfilVacio.nombrePerfil = certif.Name;
                    Perfil perfilSeleccionado = perfilVacio;
                    btnNuevoFI2.Visible = true;
                    toolTip1.SetToolTip(cmbPerfil2FI, "Haga click en el botón (+) para crear un nuevo perfil");
                    // Returning here skips the Next-button logic and the field filling below, so
                    // choosing index 0 never enables btnSiguienteFI from this handler.
                    return;
                }

                // Every branch of both conditions below enables btnSiguienteFI and calls
                // changeButtonFI, so any selection other than index 0 that reaches this point
                // leaves Next enabled.
                if (chk2CertFI.Checked == false)
                {
                    if (cmbPerfil2FI.SelectedIndex != 0 && cmbPerfil2FI.SelectedIndex != -1 && cmbPerfil1FI.SelectedIndex != 0 && cmbPerfil1FI.SelectedIndex != -1)
                    {
                        btnSiguienteFI.Enabled = true;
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
                    if (cmbPerfil2FI.SelectedIndex != 0 && cmbPerfil2FI.SelectedIndex != -1 && cmbPerfil1FI.SelectedIndex != 0 && cmbPerfil1FI.SelectedIndex != -1)
                    {
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                    }
                    else
                    {
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                    }
                }

                // The cast is wrapped in its own try so that a failure is logged and perfil2 stays
                // null. Both branches below are then skipped, but the Next-button changes above
                // are kept.
                Perfil perfil2 = null;
                try
                {
                    perfil2 = (Perfil)cmbPerfil2FI.SelectedItem;
                }
                catch (Exception err)
                {
                    Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
                }

                // Only a real profile fills the text fields, the certificate and ImagenPerfilFI. The
                // "(Nuevo Perfil)" entry is matched by its name.
                if (perfil2 != null && perfil2.nombrePerfil != null && !perfil2.nombrePerfil.Equals("(Nuevo Perfil)"))
                {
                    ResetCombo = false;
                    // cmbCert2FI is selected by value. When the combo was filled by
                    // fillComboBoxesCertificados its ValueMember is Thumbprint, so the profile's
                    // serialNumber is compared against certificate thumbprints.
                    cmbCert2FI.SelectedValue = perfil2.serialNumber;
                    txtRazonPerfil2FI.Text = perfil2.razon;
                    txtUbicacionPerfil2FI.Text = perfil2.ubicacion;
                    txtContactoPerfil2FI.Text = perfil2.contacto;
                    // These form fields record that a saved profile was loaded and hold its
                    // certificate number and image for code outside this handler.
                    ProbadoraFI = true;
                    NumeroCertificadoFI = perfil2.serialNumber;
                    ImagenPerfilFI = perfil2.imagen;
                }
                else if (perfil2 != null && perfil2.nombrePerfil == "(Nuevo Perfil)")
                {
                    perfil2 = perfilVacio;
                }
            }
            catch (Exception err)
            {
                // Exceptions are only logged, not shown, so a failure partway leaves the controls
                // in whatever state the earlier lines set.
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user place certificate 1's visible signature. The preview document must not be
        /// open elsewhere and must be a readable PDF. FormLocation is then opened modally on
        /// pdfVistaPreviaFI, and the chosen position is stored in posicionXFI/posicionYFI, which
        /// btnFirmarFI_Click passes to SignFI for the first signature.
        /// </summary>
        private void btnLocalizarCert1FI_Click(object sender, EventArgs e)
        {
            try
            {
                if (archivoUtilizado(pdfVistaPreviaFI))
                {
                    MessageBox.Show("Archivo en uso, por favor cierre el documento para poder continuar.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (IsValidPdf(pdfVistaPreviaFI) == false)
                {
                    MessageBox.Show("Archivo corrupto, por favor seleccione otro.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                FormLocation formLocal = new FormLocation(pdfVistaPreviaFI);
                // The reference size is read right after construction and before ShowDialog, so it
                // reflects what FormLocation computed from pdfVistaPreviaFI, not anything the user
                // does in the dialog.
                ReferenciaExternaHeight = formLocal.ReturnReferenciaExternaHeight();
                ReferenciaExternaWidth = formLocal.ReturnReferenciaExternaWidth();
                formLocal.ShowDialog();
                // The position is read after the modal dialog returns, however it was closed, so
                // closing the dialog still overwrites any earlier position with whatever
                // getPorcX/getPorcY report.
                posicionXFI = formLocal.getPorcX();
                posicionYFI = formLocal.getPorcY();
                // A form shown with ShowDialog is hidden, not disposed, when closed, so it is
                // disposed here after its values have been read.
                formLocal.Dispose();
            }
            catch (Exception err)
            {
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
                // Unlike the other handlers in this file, this catch also shows the message to the
                // user, so a failed preview is visible and not just logged.
                MessageBox.Show(err.Message, "Error al querer localizar la firma");
            }
        }

        /// <summary>
        /// Same flow as btnLocalizarCert1FI_Click, but the position goes to
        /// posicionXCert2FI/posicionYCert2FI, which are used only for the second signature in
        /// btnFirmarFI_Click.
        /// </summary>
        private void btnLocalizarCert2FI_Click(object sender, EventArgs e)
        {
            try
            {
                if (archivoUtilizado(pdfVistaPreviaFI))
                {
                    MessageBox.Show("Archivo en uso, por favor cierre el documento para poder continuar.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (IsValidPdf(pdfVistaPreviaFI) == false)
                {
                    MessageBox.Show("Archivo corrupto, por favor seleccione otro.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                FormLocation formLocal = new FormLocation(pdfVistaPreviaFI);
                ReferenciaExternaHeight = formLocal.ReturnReferenciaExternaHeight();
                ReferenciaExternaWidth = formLocal.ReturnReferenciaExternaWidth();
                formLocal.ShowDialog();
                posicionXCert2FI = formLocal.getPorcX();
                posicionYCert2FI = formLocal.getPorcY();
                formLocal.Dispose();
            }
            catch (Exception err)
            {
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
                MessageBox.Show(err.Message, "Error al querer localizar la firma");
            }
        }

        /// <summary>
        /// Only document type 0 allows manual placement. Choosing it clears
        /// posicionXFI/posicionYFI, so a position picked earlier does not carry over. Any other
        /// index disables the locate button but leaves the stored position untouched.
        /// </summary>
        private void cmbTipoDocumentoCert1FI_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbTipoDocumentoCert1FI.SelectedIndex == 0)
                {
                    btnLocalizarCert1FI.Enabled = true;
                    posicionXFI = 0;
                    posicionYFI = 0;
                }
                else
                {
                    btnLocalizarCert1FI.Enabled = false;
                }
            }
            catch (Exception err)
            {
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of the certificate 1 handler for the second signer's type combo and its
        /// posicionXCert2FI/posicionYCert2FI.
        /// </summary>
        private void cmbTipoDocumentoCert2FI_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbTipoDocumentoCert2FI.SelectedIndex == 0)
                {
                    btnLocalizarCert2FI.Enabled = true;
                    posicionXCert2FI = 0;
                    posicionYCert2FI = 0;
                }
                else
                {
                    btnLocalizarCert2FI.Enabled = false;
                }
            }
            catch (Exception err)
            {
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
        }

        /// <summary>
        /// Has two roles, chosen by the button's Text. After a signing attempt, btnFirmarFI_Click
        /// sets it to "Cerrar", and a click then resets the wizard to step 1. Otherwise the click
        /// advances from the visible panel. Step 1→2 configures the second-certificate controls for
        /// the chosen output type. Step 2→3 checks revocation, prepares the visible-signature
        /// controls and may render the preview. Step 3→4 refuses to advance while the preview file
        /// is in use.
        /// </summary>
        private void btnSiguienteFI_Click(object sender, EventArgs e)
        {
            try
            {
                if (btnSiguienteFI.Text == "Cerrar")
                {
                    pnlPaso2FI.Visible = false;
                    pnlPaso1FI.Visible = true;
                    pnlPaso3FI.Visible = false;
                    pnlPaso4FI.Visible = false;
                    // Next starts disabled on step 1 because txtInputFI is cleared a few lines
                    // below.
                    btnSiguienteFI.Enabled = false;
                    changeButtonFI();
                    btnSiguienteFI.Text = "Siguiente";
                    txtInputFI.Text = "";
                    btnFirmarFI.Visible = true;
                    changeButtonFirmarFI();
                    // Assigning SelectedIndex raises SelectedIndexChanged only when the index
                    // actually changes. When cmbPerfil2FI moves to 0 below, its handler reads
                    // cmbCert2FI, which has just been set to index 0.
                    cmbCert1FI.SelectedIndex = 0;
                    cmbCert2FI.SelectedIndex = 0;
                    cmbPerfil1FI.SelectedIndex = 0;
                    // Setting SelectedIndex to 0 on an empty ComboBox throws
                    // ArgumentOutOfRangeException, so the profile combo is reset only when it has
                    // items.
                    if (cmbPerfil2FI.Items.Count > 0) cmbPerfil2FI.SelectedIndex = 0;
                    DebugBox.Text = "";
                    chk2CertFI.Checked = false;
                    gpUbicacionCert2FI.Visible = false;
                    gpPerfilCert2FI.Visible = false;
                    cmbCert2FI.Visible = false;
                    lblCertificado2FI.Visible = false;
                    chkTimeStampFI.Enabled = true;
                    btnAtrasFI.Enabled = true;
                    changeButtonAtrasFI();
                    // Back is hidden because step 1 has no previous step.
                    btnAtrasFI.Visible = false;
                }
                else
                {
                    #region e) PASO 1->2

                    // Step 1→2. Which certificate-2 controls appear and whether Next is enabled
                    // depend on the output type, detached or PDF.
                    if (pnlPaso1FI.Visible == true)
                    {
                        btnFirmarFI.Enabled = true;
                        changeButtonFirmarFI();
                        changeButtonFI();

                        #region a) Form
                        // Detached output hides and unchecks every second-certificate and
                        // visible-signature option, because the detached path in btnFirmarFI_Click
                        // signs with certificate 1 only. Next is enabled only for a real profile,
                        // index above 0.
                        if (rbtDetached.Checked == true)
                        {
                            chk2CertFI.Visible = false;
                            chk2CertFI.Checked = false;
                            cmbCert2FI.Visible = false;
                            cmbCert2FI.SelectedIndex = 0;
                            lblCertificado2FI.Visible = false;
                            btnCertificateFI2.Visible = false;
                            chkVisiblePerfil1FI.Visible = false;

                            if (cmbPerfil1FI.SelectedIndex != -1 && cmbPerfil1FI.SelectedIndex != 0)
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

                        // For PDF output with two signers, both profile combos need an index above
                        // 0. With one signer, the check below accepts index 0 as well, so only -1
                        // (nothing selected) keeps Next disabled.
                        if (rbtPDF.Checked == true)
                        {
                            chk2CertFI.Visible = true;
                            chkVisiblePerfil1FI.Visible = true;
                            if (chk2CertFI.Checked == true)
                            {
                                if (cmbPerfil1FI.SelectedIndex != -1 && cmbPerfil1FI.SelectedIndex != 0 && cmbPerfil2FI.SelectedIndex != -1 && cmbPerfil2FI.SelectedIndex != 0)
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
                            else
                            {
                                if (cmbPerfil1FI.SelectedIndex != -1)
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
                        }
                        #endregion
                        // The panels are switched after the button states are set, and Back is
                        // shown so step 2 can return to step 1.
                        pnlPaso2FI.Visible = true;
                        pnlPaso1FI.Visible = false;
                        pnlPaso3FI.Visible = false;
                        pnlPaso4FI.Visible = false;
                        btnAtrasFI.Visible = true;
                    }

                        #endregion

                    #region f) PASO 2->3

                    else if (pnlPaso2FI.Visible == true)
                    {
                        #region a) Check de seleccion de certificados repetidos
                        
                        // Step 2→3. Revocation of each selected certificate is checked every time
                        // this step is left, including after coming back with Back.
                        Cursor.Current = Cursors.WaitCursor;
                      
                        btnAtrasFI.Visible = true;
                      
                        // SelectedValue is the certificate's Thumbprint when the combo was filled
                        // by fillComboBoxesCertificados. If it is null, ToString throws and the
                        // outer catch logs the error, leaving the wizard on step 2.
                        X509Certificate2 cert1 = obtenerCertificadoPorThumbprint(cmbCert1FI.SelectedValue.ToString());

                        // A revoked certificate stops the step. "Correcto" continues. "Error" and
                        // any other result ask the user and continue only on Yes, so an unknown
                        // status is a failure the user can override.
                        switch (serviceEstadoCertificado.ValidarEstadoCer(cert1))
                        {
                            case ValidacionCertificado.Revocado:
                                   MessageBox.Show("El certificado 1 seleccionado se encuentra revocado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                   return;
                            case ValidacionCertificado.Correcto:
                                   break;
                            case ValidacionCertificado.Error:
                                    if (DialogResult.No == MessageBox.Show("No se pudo validar la revocación del certificado 1. ¿Desea continuar igualmente?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                        return;
                                   break;
                            default:
                                    if (DialogResult.No == MessageBox.Show("No se pudo validar la revocación del certificado 1. ¿Desea continuar igualmente?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                        return;
                                   break;
                        }
                        
                        Cursor.Current = Cursors.Default;
                        
                        // The second certificate is validated the same way, and only when a second
                        // signer is requested.
                        if (chk2CertFI.Checked == true)
                        {
                            Cursor.Current = Cursors.WaitCursor;
                           
                            X509Certificate2 cert2 = obtenerCertificadoPorThumbprint(cmbCert2FI.SelectedValue.ToString());
                             switch (serviceEstadoCertificado.ValidarEstadoCer(cert2))
                             {
                                 case ValidacionCertificado.Revocado:
                                     MessageBox.Show("El certificado 2 seleccionado se encuentra revocado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                     return;
                                 case ValidacionCertificado.Correcto:
                                     break;
                                 case ValidacionCertificado.Error:
                                     if (DialogResult.No == MessageBox.Show("No se pudo validar la revocación del certificado 2. ¿Desea continuar igualmente?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                         return;
                                     break;
                                 default:
                                     if (DialogResult.No == MessageBox.Show("No se pudo validar la revocación del certificado 2. ¿Desea continuar igualmente?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                         return;
                                     break;
                             }
                             
                           
                            Cursor.Current = Cursors.Default;
                            Perfil perfil1 = (Perfil)cmbPerfil1FI.SelectedItem;
                            gpUbicacionCert2FI.Visible = true;

                            // When certificate 2 has no visible signature, its page, type and
                            // locate controls are disabled while the location group stays shown.
                            // Region c below sets the same controls again.
                            if (chkVisiblePerfil2FI.Checked == false)
                            {
                                cmbPaginasCert2FI.Enabled = false;
                                cmbTipoDocumentoCert2FI.Enabled = false;
                                btnLocalizarCert2FI.Enabled = false;
                            }
                            else
                            {
                                gpUbicacionCert2FI.Enabled = true;
                                logoFirmaFICert2.Visible = true;
                            }
                        }
                        else
                        {
                            gpUbicacionCert2FI.Visible = false;
                            logoFirmaFICert2.Visible = false;
                        }

                        

                        #endregion
                        #region b) Check de si el usuario quiere firma visible del cert 1 o no

                        // With no visible signature for certificate 1, the placement controls are
                        // reset to index 0 and disabled, and the position is zeroed, so SignFI
                        // receives 0,0. With a visible signature, the combos are reset and
                        // enabled.
                        if (chkVisiblePerfil1FI.Checked == false)
                        {
                            lblFirmaVisibleFI.Visible = true;
                            cmbPaginasCert1FI.SelectedIndex = 0;
                            cmbPaginasCert1FI.Enabled = false;
                            cmbTipoDocumentoCert1FI.SelectedIndex = 0;
                            cmbTipoDocumentoCert1FI.Enabled = false;
                            btnLocalizarCert1FI.Enabled = false;
                            posicionXFI = 0;
                            posicionYFI = 0;
                        }
                        else
                        {
                            lblFirmaVisibleFI.Visible = false;
                            // Unlike the certificate 2 branch below, this branch does not zero
                            // posicionXFI/posicionYFI itself. They are cleared only when this
                            // assignment changes the index and raises
                            // cmbTipoDocumentoCert1FI_SelectedIndexChanged.
                            cmbTipoDocumentoCert1FI.SelectedIndex = 0;
                            cmbPaginasCert1FI.SelectedIndex = 0;
                            cmbPaginasCert1FI.Enabled = true;
                            cmbTipoDocumentoCert1FI.Enabled = true;
                            btnLocalizarCert1FI.Enabled = true;

                            if (rbtPDF.Checked == true)
                            {
                                // The page image is generated only when a visible signature is
                                // wanted on a PDF. The location dialog (FormLocation) is built
                                // from pdfVistaPreviaFI, so the positioning buttons depend on this conversion.
                                pdfVistaPreviaFI = ConvertirPDFaJPGFI(txtInputFI.Text);
                            }
                        }

                        #endregion
                        #region c) Check de si el usuario quiere firma visible del cert 2 o no

                        // This region runs even when chk2CertFI is unchecked, so the hidden
                        // certificate-2 controls are still reset and their position zeroed on
                        // every pass through step 2.
                        if (chkVisiblePerfil2FI.Checked == false)
                        {
                            lblFirmaVisibleFI2.Visible = true;
                            cmbPaginasCert2FI.Enabled = false;
                            cmbPaginasCert2FI.SelectedIndex = 0;
                            cmbTipoDocumentoCert2FI.Enabled = false;
                            cmbTipoDocumentoCert2FI.SelectedIndex = 0;
                            btnLocalizarCert2FI.Enabled = false;
                            posicionXCert2FI = 0;
                            posicionYCert2FI = 0;
                        }
                        else
                        {
                            lblFirmaVisibleFI2.Visible = false;
                            cmbPaginasCert2FI.Enabled = true;
                            cmbPaginasCert2FI.SelectedIndex = 0;
                            cmbTipoDocumentoCert2FI.Enabled = true;
                            cmbTipoDocumentoCert2FI.SelectedIndex = 0;
                            btnLocalizarCert2FI.Enabled = true;
                            posicionXCert2FI = 0;
                            posicionYCert2FI = 0;

                            if (rbtPDF.Checked == true)
                            {
                                // When both signers are visible, the PDF is converted a second
                                // time and pdfVistaPreviaFI gets the same PDF path again.
                                pdfVistaPreviaFI = ConvertirPDFaJPGFI(txtInputFI.Text);
                            }
                        }

                        #endregion
                        #region c) Siguiente Paso

                        // Step 3 holds the placement controls and is used only for PDF output.
                        // Detached output jumps straight to step 4 with Next disabled, because
                        // that step ends through the sign button.
                        pnlPaso2FI.Visible = false;
                        if (rbtPDF.Checked == false)
                        {
                            pnlPaso3FI.Visible = false;
                            pnlPaso4FI.Visible = true;

                            btnSiguienteFI.Enabled = false;
                            changeButtonFI();
                        }
                        else
                            pnlPaso3FI.Visible = true;
                        pnlPaso1FI.Visible = false;
                        #endregion
                    }

                        #endregion

                    else
                    {
                        #region g) PASO 3->4

                        // Step 3→4.
                        if (pnlPaso3FI.Visible == true)
                        {
                            // pdfVistaPreviaFI points at the PDF whose page image was rendered. If it is still open
                            // elsewhere, the step does not advance.
                            if (archivoUtilizado(pdfVistaPreviaFI))
                            {
                                MessageBox.Show("Archivo en uso, por favor cierre el documento para poder continuar.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            pnlPaso3FI.Visible = false;
                            pnlPaso4FI.Visible = true;
                            pnlPaso1FI.Visible = false;
                            pnlPaso2FI.Visible = false;

                            // Next is disabled on step 4. From there the wizard leaves only
                            // through the sign button, which turns Next into "Cerrar", or through
                            // Back.
                            btnSiguienteFI.Enabled = false;
                            changeButtonFI();
                        }

                        #endregion

                        #region i) PANEL 4

                        // This check runs in the same click that has just shown step 4, so the
                        // results area is prepared at once.
                        if (pnlPaso4FI.Visible == true)
                        {
                            btnFirmarFI.Focus();
                            lblResultados.Visible = true;
                            DebugBox.Visible = true;
                        }

                        #endregion
                    }

                }
            }
            catch (Exception err)
            {
                // Errors are only logged, so a failure in any transition leaves the panels as far
                // as the earlier lines changed them.
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only when File.Exists reports an existing file. A null, empty or invalid
        /// path, a directory, or a path the caller cannot access all give false.
        /// </summary>
        public Boolean ExisteImagen(String rutaImagen)
        {
            Boolean retorno = false;
            try
            {
                if (File.Exists(rutaImagen))
                {
                    retorno = true;
                    return retorno;
                }
            }
            catch (Exception err)
            {
                Logging("Error ExisteImagen. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
            return retorno;
        }

        /// <summary>
        /// Signs the input file. Certificate and signature objects are built for both signers
        /// first, even when only one will sign. Detached output signs with certificate 1 only. PDF
        /// output signs into a temporary file, copies the result back, and optionally signs again
        /// with certificate 2. After every outcome that does not throw, Next reads "Cerrar", so the
        /// following click resets the wizard.
        /// </summary>
        private void btnFirmarFI_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                Perfil perfil = null;
                DigitalCertificate digitalCert = null;
                DigitalSign digitalSign = null;
                string lPaginasCert2 = "";

                lblResultados.Visible = true;
                DebugBox.Visible = true;
                #region a) Certificado 2

                // Region a runs even when chk2CertFI is unchecked, so cmbCert2FI must still have a
                // selection. A null SelectedValue throws, and the catch logs it before anything is
                // signed. The two branches differ only in where perfil comes from: the chosen
                // profile, or perfilVacio2 filled from the selected certificate.
                if (chk2CertFI.Checked == true && cmbPerfil2FI.SelectedIndex != 0)
                {
                    //CASO: existe perfil
                    perfil = (Perfil)cmbPerfil2FI.SelectedItem;
                    digitalCert = new DigitalCertificate(perfil.serialNumber, cmbCert2FI.Text, cmbCert2FI.SelectedValue.ToString());
                    digitalSign = new DigitalSign(txtRazonPerfil2FI.Text, txtContactoPerfil2FI.Text, txtUbicacionPerfil2FI.Text, chkVisiblePerfil2FI.Checked, perfil.obtenerImagen(perfil.imagen));
                    if (cmbPaginasCert2FI.SelectedItem == null) lPaginasCert2 = ""; else lPaginasCert2 = cmbPaginasCert2FI.SelectedItem.ToString();
                }
                else
                {
                    //CASO: no existe el perfil paque lo creo
                    DigitalCertificate certif = (DigitalCertificate)cmbCert2FI.SelectedItem;
                    perfilVacio2.serialNumber = certif.SerialNumber;
                    perfilVacio2.nombrePerfil = certif.Name;
                    perfil = perfilVacio2;
                    digitalCert = new DigitalCertificate(perfil.serialNumber, cmbCert2FI.Text, cmbCert2FI.SelectedValue.ToString());
                    digitalSign = new DigitalSign(txtRazonPerfil2FI.Text, txtContactoPerfil2FI.Text, txtUbicacionPerfil2FI.Text, chkVisiblePerfil2FI.Checked, perfil.obtenerImagen(perfil.imagen));
                    if (cmbPaginasCert2FI.SelectedItem == null) lPaginasCert2 = ""; else lPaginasCert2 = cmbPaginasCert2FI.SelectedItem.ToString();
                }

                #endregion

                #region b) Certificado 1
                // Certificate 1 falls back to perfilVacio when its profile index is 0 or -1.
                // cmbPerfil2FI_SelectedIndexChanged also writes that field's serialNumber and
                // name.
                Perfil perfil1 = perfilVacio;
                if (cmbPerfil1FI.SelectedIndex > 0)
                {
                    perfil1 = (Perfil)cmbPerfil1FI.SelectedItem;
                }

                //Setear file
                string file = txtInputFI.Text;
                // pdfVistaPreviaFI is reset to the input path here. During step 2 it held the path that
                // ConvertirPDFaJPGFI returned, which the location dialogs read.
                pdfVistaPreviaFI = file;
                
                // Creao archivo vacio para guardar en el
                        string tempFile = Path.GetTempFileName();

                // Creamos el objeto DigitalCertificate
                        DigitalCertificate certificateDigital = new DigitalCertificate(perfil1.serialNumber, cmbCert1FI.Text, cmbCert1FI.SelectedValue.ToString());

                // Creamos el objeto DigitalSign
                DigitalSign digitalSigner = new DigitalSign(txtRazonPerfil1FI.Text, txtContactoPerfil1FI.Text, txtUbicacionPerfil1FI.Text, chkVisiblePerfil1FI.Checked, perfil1.imagen = perfil1.obtenerImagen(perfil1.imagen));

                // Creamos  el objeto
                MetaData datosFirmante = new MetaData
                {
                    Author = txtAutorFI.Text,
                    Title = txtTituloFI.Text,
                    Subject = txtAsuntoFI.Text,
                    Keywords = txtPalabrasFI.Text,
                    Creator = txtCreadorFI.Text,
                    Producer = txtProductorFI.Text
                };

                //Firmar
                string lPaginasCert1;
                // The page choice is passed as the selected item's text, or as an empty string
                // when nothing is selected. SignFI receives it together with
                // posicionXFI/posicionYFI.
                if (cmbPaginasCert1FI.SelectedItem == null) lPaginasCert1 = ""; else lPaginasCert1 = cmbPaginasCert1FI.SelectedItem.ToString();

                // Detached signing uses certificate 1 and the input path only. The call's result
                // is not checked, so the UI moves to the "Cerrar" state as soon as the call
                // returns.
                if (rbtDetached.Checked == true)
                {

                    FactoryBusiness.GetPdfFileBusiness().FirmarDetached(file, certificateDigital, DebugBox,chkTimeStampFI.Checked);
                    DebugBox.Text += myStringBuilderFI;
                    // Path.GetTempFileName created an empty file on disk. The detached path never
                    // writes to it, so it is deleted here.
                    File.Delete(tempFile);
                   
                        btnFirmarFI.Visible = true;
                        btnFirmarFI.Enabled = false;
                        changeButtonFirmarFI();
                        btnSiguienteFI.Text = "Cerrar";
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                        btnAtrasFI.Enabled = false;
                        changeButtonAtrasFI();
                        chkTimeStampFI.Enabled = false;
                    
                }
                else
                {
                    // SignFI receives the input path and tempFile. On success, simpleCopy is
                    // called with tempFile and then file, so the input path ends up holding the
                    // signed result.
                    if (FactoryBusiness.GetPdfFileBusiness().SignFI(file, tempFile, certificateDigital, digitalSigner, datosFirmante, DebugBox, posicionXFI, posicionYFI, lPaginasCert1,chkTimeStampFI.Checked))
                    {
                        DebugBox.Text += myStringBuilderFI;
                  
                        simpleCopy(tempFile, file);

                   
                        // The single-signer success path finishes here. Its return skips the
                        // settings save and the final disable at the end of the method.
                        if (chk2CertFI.Checked == false)
                        {
                            btnFirmarFI.Visible = true;
                            btnFirmarFI.Enabled = false;
                            changeButtonFirmarFI();
                            btnSiguienteFI.Text = "Cerrar";
                            btnSiguienteFI.Enabled = true;
                            changeButtonFI();
                            btnAtrasFI.Enabled = false;
                            changeButtonAtrasFI();
                            chkTimeStampFI.Enabled = false;

                            return;
                        }
                    }
                    else
                    {
                        // A failed first signature turns Next into "Cerrar" but leaves
                        // chkTimeStampFI enabled in this branch.
                        DebugBox.Text += "\nError para firmar el archivo\n";
                        btnFirmarFI.Enabled = false;
                        changeButtonFirmarFI();
                        btnSiguienteFI.Text = "Cerrar";
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                        btnAtrasFI.Enabled = false;
                        changeButtonAtrasFI();

                    }

                    #endregion
                    #region c) Firmar con el Cert 2 - (NO USAR detached CON 2 certificados)

                    // The second signature reads file again, which by now holds the first
                    // signature copied back from tempFile. The two signatures are therefore
                    // applied one after the other to the same document. A failed first signature
                    // disables btnFirmarFI, so the second one is then not applied to the unsigned
                    // file.
                    if (chk2CertFI.Checked == true && btnFirmarFI.Enabled)
                    {
                        // The second signature uses certificate 2's own position and page choice,
                        // but the same metadata and timestamp option as the first.
                        if (FactoryBusiness.GetPdfFileBusiness().SignFI(file, tempFile, digitalCert, digitalSign, datosFirmante, DebugBox, posicionXCert2FI, posicionYCert2FI, lPaginasCert2,chkTimeStampFI.Checked))
                        {
                            DebugBox.Text += myStringBuilderFI;
                            simpleCopy(tempFile, file);

                            btnFirmarFI.Enabled = false;
                            changeButtonFirmarFI();
                            btnSiguienteFI.Text = "Cerrar";
                            btnAtrasFI.Enabled = false;
                            changeButtonAtrasFI();
                            btnSiguienteFI.Enabled = true;
                            changeButtonFI();
                            chkTimeStampFI.Enabled = false;

                            // As with the single-signer success, this return skips the settings
                            // save below.
                            return;
                        }
                        else
                        {
                            // When only the second signature fails, the first one has already been
                            // copied into file and stays there.
                            DebugBox.Text += "\nError para firmar el archivo\n";
                            btnSiguienteFI.Text = "Cerrar";
                            btnSiguienteFI.Enabled = true;
                            changeButtonFI();
                            btnAtrasFI.Enabled = false;
                            changeButtonAtrasFI();
                            btnFirmarFI.Enabled = false;
                            changeButtonFirmarFI();
                        }
                    }

                    #endregion
                }
                // Reached only after the detached path, after a failed first signature, or after a
                // failed second signature. Every successful PDF path returns earlier.
                btnFirmarFI.Enabled = false;
                changeButtonFirmarFI();
                SuiteFirmadoresVELRILOR.Properties.Settings.Default.Save();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception err)
            {
                // An exception here is only logged. DebugBox gets no message, and the buttons keep
                // whatever state they had reached.
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
        }

        /// <summary>
        /// Steps back one panel from the visible one. From step 4, PDF output returns to step 3 and
        /// detached output to step 2, matching how step 2→3 skips step 3 for detached output.
        /// Returning to step 1 re-enables Next only when an input path is present, and hides Back.
        /// </summary>
        private void btnAtrasFI_Click(object sender, EventArgs e)
        {
            try
            {
                if (pnlPaso2FI.Visible == true)
                {
                    pnlPaso1FI.Visible = true;
                    pnlPaso2FI.Visible = false;
                    if (txtInputFI.Text != "")
                    {
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                    }
                    btnAtrasFI.Visible = false;
                }
                else if (pnlPaso3FI.Visible == true)
                {
                    // Going back from step 3 leaves btnSiguienteFI as it was on step 3.
                    pnlPaso1FI.Visible = false;
                    pnlPaso2FI.Visible = true;
                    pnlPaso3FI.Visible = false;
                }
                else if (pnlPaso4FI.Visible == true)
                {
                    if (rbtPDF.Checked == false)
                    {
                        pnlPaso4FI.Visible = false;
                        pnlPaso3FI.Visible = false;
                        pnlPaso2FI.Visible = true;
                        pnlPaso1FI.Visible = false;
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();

                    }
                    else
                    {
                        pnlPaso4FI.Visible = false;
                        pnlPaso3FI.Visible = true;
                        pnlPaso2FI.Visible = false;
                        pnlPaso1FI.Visible = false;
                        btnSiguienteFI.Enabled = true;
                        changeButtonFI();
                    }
                }
            }
            catch (Exception err)
            {
                Logging("Error Firmador Individual. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
        }

        private void limpiarTxts(TextBox txtRazon, TextBox txtContacto, TextBox txtUbi)
        {
            txtRazon.Text = "";
            txtContacto.Text = "";
            txtUbi.Text = "";
        }

        /// <summary>
        /// Combos cuya lista de certificados se está cargando. Al cambiar DataSource el combo vuelve
        /// a lanzar SelectedIndexChanged, que pide otra carga; .NET ignora ese cambio anidado y Mono no.
        /// </summary>
        private readonly HashSet<ComboBox> combosEnCarga = new HashSet<ComboBox>();

        /// <summary>
        /// Loads the installed certificates into combo. Name is shown, Thumbprint is the value, and
        /// a placeholder goes first. combosEnCarga makes a nested call for the same combo return at
        /// once. With no certificates, the combo stays empty and the signer controls are disabled
        /// with a red notice. That notice always targets cmbCert1FI and chk2CertFI, whichever combo
        /// was passed.
        /// </summary>
        private void fillComboBoxesCertificados(ComboBox combo)
        {
            // HashSet.Add returns false when the combo is already present, meaning a load for it
            // is in progress further up the call stack.
            if (!combosEnCarga.Add(combo))
                return;
            try
            {
                List<DigitalCertificate> lDigitalCertificate = FactoryBusiness.GetDigitalCertificateBusiness().GetAllDigitalCertificates();
                // DataSource is cleared before Items.Clear because WinForms does not allow
                // changing Items while a DataSource is set.
                combo.DataSource = null;
                combo.Items.Clear();

                if (lDigitalCertificate == null || lDigitalCertificate.Count == 0)
                {
                    chk2CertFI.Enabled = false;
                    cmbCert1FI.Enabled = false;
                    label23.ForeColor = Color.Red;
                    label23.Text = "*No posee Certificados instalados para el usuario actual";
                    btnSiguienteFI.Enabled = false;
                    // This return sits inside the try, so the finally block still removes the
                    // combo from combosEnCarga.
                    return;
                }

                // The placeholder goes at index 0, which is why handlers elsewhere treat index 0
                // as "no real certificate". Its last argument, "-1", is in the position where
                // other calls pass the combo's SelectedValue.
                DigitalCertificate certificate = new DigitalCertificate("Seleccione un certificado...", "Seleccione un certificado...", "-1");
                lDigitalCertificate.Insert(0, certificate);

                if (lDigitalCertificate != null && lDigitalCertificate.Count > 0)
                {

                    // Binding selects the first item, the placeholder, and can raise
                    // SelectedIndexChanged. That happens while the combo is still in
                    // combosEnCarga, so a reload requested from that event is ignored.
                    combo.DataSource = lDigitalCertificate;
                    combo.DisplayMember = "Name";
                    combo.ValueMember = "Thumbprint";
                }
            }
            catch (Exception err)
            {
                Logging("Error fillComboBoxesCertificados. Source: " + err.Source + " ---- Metodo: " + err.TargetSite + " ---- Mensaje: " + err.Message + " ---- InnerException: " + err.InnerException + " ---- HelpLink: " + err.HelpLink + " ---- StackTrace: " + err.StackTrace);
            }
            finally
            {
                // The combo is removed in finally so the guard is released on every exit,
                // including exceptions, and later loads are not blocked.
                combosEnCarga.Remove(combo);
            }
        }
    }
}
