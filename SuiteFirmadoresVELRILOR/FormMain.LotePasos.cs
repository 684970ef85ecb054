using Entidades;
using Belleria.Business;
using Belleria.Data;
using Belleria.Utilities;
using Belleria.Utilities.Entities;
using GhostscriptSharp;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security;

namespace SuiteFirmadoresVELRILOR
{
    /// <summary>
    /// Clase para la ventana principal de firmadores VELRILOR.
    /// </summary>
    public partial class FormMain : Form
    {
        /// <summary>
        /// Constructor de la ventana principal.
        /// </summary>
        /// <param name="rutaArchivo"> Parametro de entrada de la aplicación para ser lanzada por consola; es la ruta donde se encuentra
        /// el archivo que se desea firmar.
        /// </param>
        public FormMain(string rutaArchivo)
        {
            InitializeComponent();
            if (rutaArchivo != "")
                archivo = rutaArchivo;
            else
                archivo = "";
        }
        /// <summary>
        /// Certificate status validation service
        /// </summary>
        ServiceEstadoCertificado serviceEstadoCertificado = new ServiceEstadoCertificado();
        /// <summary>
        /// Ruta del PDF cuya primera página se mostró como vista previa para ubicar la firma en el multi-firmador.
        /// </summary>
        string pdfVistaPrevia = "";
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        int posicionX = 0;
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        int posicionY = 0;
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        int posicionXCert2 = 0;
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        int posicionYCert2 = 0;
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        string archivo = "";
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        int ms = 0;
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        StringBuilder myStringBuilder = new StringBuilder();
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// </summary>
        StringBuilder showStringBuilder = new StringBuilder();
        /// <summary>
        /// Representación de prueba multi-firmador.
        /// No logra identificar uso.
        /// </summary>
        int contArch = 0;
        private List<Perfil> _listaPerfiles = new List<Perfil>();
        private bool Probadora = false;
        /// <summary>
        /// Flag multi-firmador para decidir si se resetea o no el combo box.
        /// </summary>
        bool ResetCombo = true;
        /// <summary>
        /// Lista de File info multi-firmador de archivos corruptos.
        /// </summary>
        List<FileInfo> listaCorrupta = new List<FileInfo>();
        /// <summary>
        /// Lista File Info multi-firmador de archivos válidos.
        /// </summary>
        List<FileInfo> listaValida = new List<FileInfo>();
        /// <summary>
        /// Objeto multi-firmador para contener cada archivo presente en el origen seleccionado para los documentos.
        /// </summary>
        FileInfo[] files = null;
        /// <summary>
        /// Objeto multi-firmador que contiene la información del perfil 1.
        /// </summary>
        Perfil perfilVacio = new Perfil()
        {
            contacto = "",
            razon = "",
            ubicacion = "",
            imagen = "",
            nombrePerfil = ""
        };
        /// <summary>
        /// Objeto multi-firmador que contiene la información del perfil 2.
        /// </summary>
        Perfil perfilVacio2 = new Perfil()
        {
            contacto = "",
            razon = "",
            ubicacion = "",
            imagen = "",
            nombrePerfil = ""
        };
        /// <summary>
        /// Flag en acondición de verdadero para travesía del proceso multi-firmador.
        /// </summary>
        bool loadFirmador = false;
        /// <summary>
        /// Tipo de archivo seleccionado multi-firmador.
        /// </summary>
        string tipoArchivo = "";
        /// <summary>
        /// Variable que contiene el tipo de extension de los archivos validos agregados a la lista multi-firmador
        /// </summary>
        string tipoArchivoValid = "";
        bool ProbadoraFI = false;
        bool ResetComboFI = true;
        int posicionXFI = 0;
        int posicionYFI = 0;
        int posicionXCert2FI = 0;
        int posicionYCert2FI = 0;
        string pdfVistaPreviaFI = "";
        StringBuilder myStringBuilderFI = new StringBuilder();



        
        
        Image guardar = Properties.Resources.diskette24;
        Image tachito = Properties.Resources.trash24px;
        Image lapiz = Properties.Resources.herramienta_lapiz;

        FormSign fs = new FormSign();
        List<Detalle> listDetallesCertificados = null;

        /// <summary>
        /// Evento para PRESENTAR información de carga de las propiedades del FormMain.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales FormMain (evento ejecutado una vez en el ciclo de vida de la ventana antes de su desplegue).</param>
        private void FormMain_Load(object sender, EventArgs e)
        {
            try
            {
                TabControl.TabPageCollection pestanas = new TabControl.TabPageCollection(this.tbMenu);
                
                // Tabs are removed by index from the highest first; removing index 3 before index
                // 4 would shift the later tab down and remove the wrong page. The code assumes the
                // tab control holds at least five pages at load time, otherwise the indexer throws
                // and the whole load is skipped into the catch below.
                pestanas.Remove(tbMenu.TabPages[4]);
                pestanas.Remove(tbMenu.TabPages[3]);
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                this.lbl_versionado.Text = String.Format("v{0}", version);
                btnAtras.Visible = false;
                gpPerfil1.Visible = false;
                rbtValidPDF.Checked = true;

                gvFirmas.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                foreach (DataGridViewColumn column in gvFirmas.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;                    
                }                

                fillComboBoxesCertificados(cmbCert1FI);
                fillComboBoxesCertificados(cmbCert2FI);
                // The second certificate combo is only filled when the first one was filled
                // successfully, so with no usable certificate the second combo stays empty as
                // well.
                if (fillComboBoxCertificate1())
                {
                    fillComboBoxCertificate2();
                }
                // An empty first combo is treated as "no certificates installed": every navigation
                // control is disabled and the user can only close the window.
                if (comboBoxCertificates1.Items.Count > 0)
                {
                    gpPerfil1.Visible = false;
                    btnSiguiente.Enabled = false;
                    changeButtonMF();
                    this.inputBox.Enabled = false;
                    comboBoxTipoDocumento.SelectedItem = "Personalizado";
                    comboBoxPaginas.SelectedItem = "Sólo en la primera página";
                    comboBoxPosition.SelectedItem = "Arriba a la izquierda";
                    comboBoxTipoDocumentoCert2.SelectedItem = "Personalizado";
                    comboBoxPaginasCert2.SelectedItem = "Sólo en la primera página";

                    // The Next button is only enabled when both the input and output folders are
                    // already set, which at load time can only come from designer defaults or the
                    // constructor argument.
                    if (!string.IsNullOrEmpty(this.outputBox.Text) && !string.IsNullOrEmpty(this.inputBox.Text))
                    {
                        this.btnSiguiente.Enabled = true;
                    }
                }
                else
                {
                    string mensaje = "Error, no se encuentran certificados instalados en el sistema." + Environment.NewLine;
                    mensaje += Environment.NewLine;
                    mensaje = mensaje + "Por favor, intente instalar certificados en el almacén de certificados de " + Environment.NewLine;
                    mensaje = mensaje + "Windows y vuelva a ejecutar la aplicación." + Environment.NewLine;

                    MessageBox.Show(mensaje, "No se encontraron certificados.", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                    this.inputBox.Enabled = false;
                    this.buttonBrowseInput.Enabled = false;
                    this.buttonBrowseOutput.Enabled = false;
                    this.tbMenu.Enabled = false;
                    this.btnSiguiente.Enabled = false;
                    changeButtonMF();
                    this.btnAtras.Enabled = false;
                    changeButtonAtrasMF();
                }
                this.buttonBrowseOutput.Enabled = false;
                this.pnlPaso2.Visible = false;
                this.pnlPaso3.Visible = false;
                this.pnlPaso4.Visible = false;
                this.btnFirmar.Visible = false;
            }
            catch (Exception ex)
            {
                Logging("Error en el evento Load. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message +
                    " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Evento para HABILITAR edición de datos multi-firmador perfil 1.
        /// Evento para CARGAR imagen de guardar multi-firmador perfil 1.
        /// Evento para PRESENTAR ocultamiento boton nuevo multi-firmador.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void btnNuevoMF1_Click(object sender, EventArgs e)
        {
            Reasontext.Enabled = true;
            Contacttext.Enabled = true;
            Locationtext.Enabled = true;
            btnGuardar.Image = guardar;
            btnGuardar.Visible = true;
            btnGuardar.Enabled = true;

            btnBorrar.Enabled = true;
            btnBorrar.Visible = true;

            btnNuevoMF1.Visible = false;
        }

        /// <summary>
        /// Evento para HABILITAR edición de datos multi-firmador perfil 2.
        /// Evento para CARGAR imagen de guardar multi-firmador perfil 2.   
        /// Evento para PRESENTAR ocultamiento boton nuevo multi-firmador.     
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void btnNuevoMF2_Click(object sender, EventArgs e)
        {
            btnGuardarPerfil2.Image = guardar;
            btnGuardarPerfil2.Visible = true;
            btnBorrarPerfil2.Visible = true;
            btnBorrarPerfil2.Enabled = true;

            txtRazonCert2.Enabled = true;
            txtContactoCert2.Enabled = true;
            txtUbicacionCert2.Enabled = true;

            btnNuevoMF2.Visible = false;
        }

        /// <summary>
        /// Evento que permite omitir un posible error de validación para ruta origen de documentos multi-firmador.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de cambio de texto (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void inputBox_TextChanged(object sender, EventArgs e)
        {
            if (this.inputBox.Text != "")
            {
                this.lblOrigen.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Evento para generar apertura del almacén de certificado al referido en la posición seleccionada en el combobox 1 del multi-firmador.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void btnCertificateMF1_Click(object sender, EventArgs e)
        {
            try
            {
                // Index 0 is treated as a placeholder entry, so only indexes greater than zero
                // refer to a real certificate; the same rule applies to the second combo and to
                // the step-2 checks in btnSiguiente_Click.
                if (comboBoxCertificates1.SelectedIndex > 0)
                {
                    DigitalCertificate dc = (DigitalCertificate)comboBoxCertificates1.SelectedItem;
                    ElegirCertificado(dc.SerialNumber);
                }
                else
                {
                    MessageBox.Show("Debe seleccionar un certificado para visualizar...", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message +
                    " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Evento para generar apertura del almacén de certificado al referido en la posición seleccionada en el combobox 2 del multi-firmador.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void btnCertificateMF2_Click(object sender, EventArgs e)
        {
            try
            {
                // As with the first combo, index 0 is not a certificate and only shows the
                // information message.
                if (comboBoxCertificate2.SelectedIndex > 0)
                {
                    DigitalCertificate dc = (DigitalCertificate)comboBoxCertificate2.SelectedItem;
                    ElegirCertificado(dc.SerialNumber);
                }
                else
                {
                    MessageBox.Show("Debe seleccionar un certificado para visualizar...", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message +
                    " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Evento para regresar a inicio del proceso de firma multi-firmador.
        /// Evento para deshabilitar despliegue de controles si certificado no es valido multi-firmador.
        /// Evento para buscar posición de firma multi-firmador de acuerdo al documento seleccionado.
        /// Evento para agregar a la lista de documentos MF la selección de la posición predefinida de firma multi-firmador.
        /// Evento para aplicar firma en documentos MF y mostrar el resultado de la operación.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void btnSiguiente_Click(object sender, EventArgs e)
        {
            try
            {
                changeButtonMF();
                // The same button acts as "Next" during the steps and as "Cerrar" at the end; its
                // text decides which branch runs, so renaming the label changes the behaviour.
                if (this.btnSiguiente.Text == "Cerrar")
                {
                    changeButtonAtrasMF();
                    DialogResult dr = MessageBox.Show("Desea volver al inicio? Los datos mostrados en pantalla serán borrados....", "Atención",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (dr == DialogResult.OK)
                    {
                        this.btnSiguiente.Text = "Siguiente";
                        pnlPaso1.Visible = true;
                        pnlPaso2.Visible = false;
                        pnlPaso3.Visible = false;
                        pnlPaso4.Visible = false;
                        this.gvArchivos.Rows.Clear();
                        LimpiarCamposMultiFirma();
                        this.chkTimeStamp.Enabled = true;
                        this.btnSiguiente.Enabled = false;
                        changeButtonMF();
                        this.gvArchivos.Rows.Clear();
                        this.inputBox.Text = "";
                        this.outputBox.Text = "";
                        // Both certificate combos go back to index 0, the placeholder, so the
                        // step-1 checks disable Next until a certificate is chosen again.
                        this.comboBoxCertificates1.SelectedIndex = 0;
                        this.comboBoxCertificate2.SelectedIndex = 0;
                        this.btnAtras.Visible = false;
                        this.buttonBrowseOutput.BackgroundImage = null;
                        this.buttonBrowseOutput.BackColor = Color.Silver;
                        this.buttonBrowseOutput.ForeColor = Color.Black;
                    }
                }
                else
                {
                    // Steps are tracked only by which panel is visible, so exactly one step panel
                    // must be visible at a time; the branches below always hide the old one when
                    // showing the next.
                    if (pnlPaso1.Visible)
                    {
                        showDocumentsLisLoaded();
                        pnlPaso2.Visible = true;
                        pnlPaso1.Visible = false;
                        btnAtras.Visible = true;
                        if (chk2Cert.Checked)
                        {
                            // With two certificates both profiles must be chosen, and Next stays
                            // disabled while either certificate combo lacks a real selection, so
                            // both certificates must be chosen here.
                            if (comboPerfil1.SelectedIndex >= 0 && comboPerfil2.SelectedIndex >= 0)
                            {
                                if (comboBoxCertificates1.SelectedIndex <= 0 || comboBoxCertificate2.SelectedIndex <= 0)
                                {
                                    btnSiguiente.Enabled = false;
                                    changeButtonMF();
                                }
                                else
                                {
                                    btnSiguiente.Enabled = true;
                                    changeButtonMF();
                                }
                            }
                            else
                            {
                                btnSiguiente.Enabled = false;
                                changeButtonMF();
                            }
                        }
                        else
                        {
                            // With a single certificate, Next needs a profile and a real
                            // certificate in the first combo.
                            if (comboPerfil1.SelectedIndex >= 0)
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
                                btnSiguiente.Enabled = false;
                                changeButtonMF();
                            }
                        }
                    }
                    else
                    {
						if (pnlPaso2.Visible)
                        {
                            showDocumentsLisLoaded();
                            Cursor.Current = Cursors.WaitCursor;
                            // Revocation is checked before any position or profile is prepared, so
                            // a revoked certificate stops the wizard on step 2 and no rendering
                            // work is done.
                            X509Certificate2 certOne = obtenerCertificadoPorThumbprint(comboBoxCertificates1.SelectedValue.ToString());
                            // Revoked always stops the flow; any other non-correct result,
                            // including unknown values through the default label, lets the user
                            // decide whether to continue. The early returns leave the wait cursor
                            // set until the next cursor change.
                            switch (serviceEstadoCertificado.ValidarEstadoCer(certOne))
                            {
                                case ValidacionCertificado.Revocado:
                                    MessageBox.Show("El certificado 1 seleccionado se encuentra revocado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    return;
                                case ValidacionCertificado.Error:
                                default:
                                    if (DialogResult.No == MessageBox.Show("No se pudo validar la revocación del certificado 1. ¿Desea continuar igualmente?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                    {
                                        return;
                                    }
                                    break;

                                case ValidacionCertificado.Correcto:
                                    break;
                            }
                            Cursor.Current = Cursors.Default;
                            Perfil p = (Perfil)comboPerfil1.SelectedItem;
                            // A disabled certificate combo is treated as "nothing to sign with":
                            // Next is disabled and the wizard stays on step 2.
                            if (!comboBoxCertificates1.Enabled)
                            {
                                btnSiguiente.Enabled = false;
                                changeButtonMF();
                                return;
                            }                            
                            // The second certificate is validated only when two certificates are
                            // enabled and a second profile is chosen; otherwise its position group
                            // is hidden and it is not checked.
                            if (chk2Cert.Checked && comboPerfil2.SelectedIndex >= 0)
                            {
                                Cursor.Current = Cursors.WaitCursor;
                                X509Certificate2 certTwo = obtenerCertificadoPorThumbprint(comboBoxCertificate2.SelectedValue.ToString());
                                switch (serviceEstadoCertificado.ValidarEstadoCer(certTwo))
                                {
                                    case ValidacionCertificado.Revocado:
                                        MessageBox.Show("El certificado 2 seleccionado se encuentra revocado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        return;
                                    case ValidacionCertificado.Error:
                                    default:
                                        if (DialogResult.No == MessageBox.Show("No se pudo validar la revocación del certificado 2. ¿Desea continuar igualmente?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                        {
                                            return;
                                        }
                                        break;

                                    case ValidacionCertificado.Correcto:
                                        break;
                                }
                                Cursor.Current = Cursors.Default;
                                gpUbicacionCert2.Visible = true;
                            }
                            else
                            {
                                gpUbicacionCert2.Visible = false;
                            }
                            // For an invisible signature the position is reset to 0,0 and the page
                            // and position controls are disabled, so no stale coordinates from an
                            // earlier run are used.
                            if (!checkBoxSignatureVisible.Checked)
                            {
                                lblFIRMA.Visible = true;
                                comboBoxPaginas.Enabled = false;
                                comboBoxTipoDocumento.Enabled = false;
                                cmdLocalizar.Enabled = false;
                                posicionX = 0;
                                posicionY = 0;
                            }
                            else
                            {
                                lblFIRMA.Visible = false;
                                comboBoxTipoDocumento.SelectedIndex = 0;
                                comboBoxPaginas.SelectedIndex = 0;
                                comboBoxPaginas.Enabled = true;
                                comboBoxTipoDocumento.Enabled = true;
                                cmdLocalizar.Enabled = true;
                                // The first valid document is rendered only when a visible
                                // signature is needed. When both signatures are visible the
                                // conversion runs twice and the second result overwrites the first
                                // in pdfVistaPrevia.
                                pdfVistaPrevia = ConvertirPDFaJPG(listaValida);
                            }
                            if (!chkFirmaVisibleCert2.Checked)
                            {
                                lblFirmaNoVisibleMF2.Visible = true;
                                comboBoxPaginasCert2.Enabled = false;
                                comboBoxTipoDocumentoCert2.Enabled = false;
                                cmdLocalizarCert2.Enabled = false;
                                posicionXCert2 = 0;
                                posicionYCert2 = 0;
                            }
                            else
                            {
                                lblFirmaNoVisibleMF2.Visible = false;
                                comboBoxPaginasCert2.Enabled = true;
                                comboBoxPaginasCert2.SelectedIndex = 0;
                                comboBoxTipoDocumentoCert2.Enabled = true;
                                comboBoxTipoDocumentoCert2.SelectedIndex = 0;
                                cmdLocalizarCert2.Enabled = true;
                                pdfVistaPrevia = ConvertirPDFaJPG(listaValida);
                            }
                            pnlPaso2.Visible = false;
                            pnlPaso1.Visible = false;
                            pnlPaso3.Visible = true;
                            pnlPaso4.Visible = false;
                        }
                        else
                        {
                            // These two checks are deliberately not else-linked: moving to step 4
                            // makes pnlPaso4 visible, so the second block also runs in the same
                            // click and shows the result box at once.
                            if (pnlPaso3.Visible)
                            {
                                showDocumentsLisLoaded();
                                pnlPaso3.Visible = false;
                                pnlPaso4.Visible = true;
                                pnlPaso1.Visible = false;
                                pnlPaso2.Visible = false;
                                btnFirmar.Visible = true;
                                btnFirmar.Enabled = true;
                                changeButtonFirmarMF();
                                btnSiguiente.Enabled = false;
                                changeButtonMF();
                            }
                            if (pnlPaso4.Visible)
                            {
                                showDocumentsLisLoaded();
                                textBoxResultDos.Visible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " +
                    ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Evento para regresar a paso anterior multi-firmador.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void btnAtras_Click(object sender, EventArgs e)
        {
            try
            {
                // Going back only toggles panels; the file list, the selected certificates and the
                // positions are kept, so going forward again reuses them.
                if (pnlPaso2.Visible)
                {
                    pnlPaso1.Visible = true;
                    pnlPaso2.Visible = false;
                    this.btnAtras.Visible = false;
                    if (this.inputBox.Text != "" && this.outputBox.Text != "")
                    {
                        this.btnSiguiente.Enabled = true;
                        changeButtonMF();
                    }
                }
                else
                {
                    if (pnlPaso3.Visible)
                    {
                        pnlPaso1.Visible = false;
                        pnlPaso2.Visible = true;
                        pnlPaso3.Visible = false;
                        // On the way back from step 3 the Firmar button is enabled while its
                        // visibility is left unchanged; changeButtonMF refreshes the Next button
                        // style.
                        btnFirmar.Enabled = true;
                        changeButtonMF();
                    }
                    else
                    {
                        if (pnlPaso4.Visible)
                        {
                            pnlPaso4.Visible = false;
                            pnlPaso3.Visible = true;
                            pnlPaso2.Visible = false;
                            pnlPaso1.Visible = false;
                            btnSiguiente.Enabled = true;
                            changeButtonMF();
                            btnFirmar.Enabled = true;
                            btnFirmar.Visible = true;
                            changeButtonFirmarMF();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " +
                    ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Evento para obtener lista de archivos en directorio origen.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void browseInputFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // The valid and corrupt lists and the file array are cleared before the dialog
                // opens, so even a cancelled dialog leaves no file list from the previous folder.
                listaValida.Clear();
                listaCorrupta.Clear();
                files = null;
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                folderBrowserDialog.ShowNewFolderButton = true;
                DialogResult result = folderBrowserDialog.ShowDialog();
                if (result.Equals(DialogResult.OK))
                {
                    this.inputBox.Text = folderBrowserDialog.SelectedPath;
                    gvArchivos.Rows.Clear();
                    showDocumentsLisLoaded();
                    // showDocumentsLisLoaded is expected to always add at least one row, using a
                    // row whose first cell reads "Archivos no encontrados" when the folder has
                    // nothing to sign; an empty grid would throw here and be logged by the catch.
                    if (!gvArchivos.Rows[0].Cells[0].Value.ToString().Contains("Archivos no encontrados"))
                    {
                        buttonBrowseOutput.Enabled = true;
                        buttonBrowseOutput.BackgroundImage = SuiteFirmadoresVELRILOR.Properties.Resources.boton_siguiente;
                        buttonBrowseOutput.ForeColor = Color.White;

                    }
                    else
                    {
                        // With nothing to sign the output folder is cleared and its button
                        // disabled, so the user cannot move on to step 2 from an empty source.
                        MessageBox.Show("No se encontraron archivos para firmar en la carpeta origen seleccionada", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        buttonBrowseOutput.Enabled = false;
                        buttonBrowseOutput.BackColor = Color.Silver;
                        buttonBrowseOutput.ForeColor = Color.Black;
                        buttonBrowseOutput.BackgroundImage = null;
                        outputBox.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message +
                    " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }


        /// <summary>
        /// Evento para seleccionar carpeta destino de archivos multi-firmador.
        /// </summary>
        /// <param name="sender"> Objeto que origina el evento.</param>
        /// <param name="e"> Evento de sucesos principales de clic (evento ejecutado una vez en el ciclo de vida del objeto).</param>
        private void buttonBrowseOutput_Click(object sender, EventArgs e)
        {
            try
            {
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                folderBrowserDialog.ShowNewFolderButton = true;
                DialogResult result = folderBrowserDialog.ShowDialog();
                if (result.Equals(DialogResult.OK))
                {
                    this.outputBox.Text = folderBrowserDialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message +
                    " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }
    }
}
