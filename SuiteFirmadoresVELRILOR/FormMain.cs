/*
 * Declares the state of the application's main window: one TabControl, five TabPage fields, and
 * the grids, text boxes, combo boxes, check boxes, radio buttons, picture boxes, timer and
 * tooltips. Their names group them into batch signing, individual signing (the FI suffix),
 * signature validation, encryption and decryption. Because FormMain is partial, every other part
 * of the class reads and writes these same fields, so renaming or retyping one affects all parts.
 * Two pairs of strings hold the certificate number and profile image separately for each signing
 * flow. Dispose releases the component container and then hands off to Form's own cleanup.
 */
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using System.Resources;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using System.IO.Compression;
using System.Security.Cryptography;


using System.Security.Permissions;

using System.Drawing;
using System.Drawing.Imaging;

using Entidades;


using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;

using Belleria.Business;
using Belleria.Utilities.Entities;

using File = System.IO.File;

namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : Form
    {
        #region Global Variables

        /// <summary>
        /// Both are instance ints declared together, so each starts at 0 until assigned, and any
        /// ratio or scaled size computed from them before then would involve 0.
        /// </summary>
        int ReferenciaExternaHeight, ReferenciaExternaWidth;
        //Variables Datos Certificados
        private string NumeroCertificado;
        private string ImagenPerfil;
        /// <summary>
        /// The FI fields hold for the individual signer tab (tpFirmadorIndividual) what
        /// NumeroCertificado and ImagenPerfil hold for the batch signer tab.
        /// </summary>
        private string NumeroCertificadoFI;
        private string ImagenPerfilFI;
        #endregion

        /// <summary>
        /// This container holds the non-control components, such as the timer and the tooltips, so
        /// they are released together in Dispose. InitializeComponent creates it first, so it is
        /// null only if Dispose runs before InitializeComponent.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// This is the only TabControl field. A TabControl shows one of its TabPage children at a
        /// time, and a page that is not selected keeps its child controls and their values.
        /// </summary>
        private TabControl tbMenu;
        private TabPage tpFirma;
        private Panel pnlPaso1;
        private PictureBox pictureBox5;
        private GroupBox groupBox2;
        private Button buttonBrowseOutput;
        private Label lblDestino;
        private TextBox inputBox;
        private Label lblOrigen;
        private TextBox outputBox;
        private DataGridView gvArchivos;
        private Label lblArchivosSeleccionados;
        private TabPage tpFirmadorIndividual;
        private Button btnAtras;
        private Button btnSiguiente;
        private Panel pnlPaso3;
        private GroupBox groupBox1;
        private Label label15;
        private Label label16;
        private Label label17;
        private Label label18;
        private TextBox kwBox;
        private Label label19;
        private Label label20;
        private TextBox prodBox;
        private TextBox creatorBox;
        private TextBox subjectBox;
        private TextBox titleBox;
        private TextBox authorBox;
        private Label lblFIRMA;
        private PictureBox pictureBox12;
        private GroupBox gpUbicacionCert1;
        private Button cmdLocalizar;
        private ComboBox comboBoxTipoDocumento;
        private Label label14;
        private ComboBox comboBoxPaginas;
        private Label label10;
        private Panel pnlPaso4;
        private TextBox textBoxResultDos;
        private Label msgLabel;
        private PictureBox pictureBox14;
        /// <summary>
        /// The name is fully qualified because System.Threading is also imported and both
        /// namespaces define Timer, so an unqualified Timer would be an ambiguous reference and not
        /// compile. The Windows Forms timer raises Tick on the UI thread, so a Tick handler can
        /// touch controls without Invoke.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        private Button btnFirmar;
        private GroupBox gpUbicacionCert2;
        private Button cmdLocalizarCert2;
        private ComboBox comboBoxTipoDocumentoCert2;
        private Label label7;
        private ComboBox comboBoxPaginasCert2;
        private Label label8;
        private CheckBox chkTimeStamp;
        private Panel pnlPaso1FI;
        private Button btnSiguienteFI;
        private Button btnAtrasFI;
        private RadioButton rbtDetached;
        private RadioButton rbtPDF;
        private TextBox txtInputFI;
        private Label label9;
        private Button btnBrowseInputFI;
        private Panel pnlPaso2FI;
        private CheckBox chk2CertFI;
        private Label lblCertificado2FI;
        private Label label23;
        private GroupBox groupBox5;
        private TextBox txtRazonPerfil1FI;
        private CheckBox chkVisiblePerfil1FI;
        private Label label24;
        private TextBox txtUbicacionPerfil1FI;
        private Label label25;
        private TextBox txtContactoPerfil1FI;
        private Label label26;
        private Button btnBorrarPerfilCert1FI;
        private Button btnGuardarPerfil1FI;
        private GroupBox gpPerfilCert2FI;
        private TextBox txtRazonPerfil2FI;
        private CheckBox chkVisiblePerfil2FI;
        private Label label27;
        private TextBox txtUbicacionPerfil2FI;
        private Label label28;
        private TextBox txtContactoPerfil2FI;
        private Label label29;
        private Button btnBorrarPerfilCert2FI;
        private Button btnGuardarPerfil2FI;
        private Panel pnlPaso3FI;
        private GroupBox gpUbicacionCert2FI;
        private Button btnLocalizarCert2FI;
        private ComboBox cmbTipoDocumentoCert2FI;
        private Label label38;
        private ComboBox cmbPaginasCert2FI;
        private Label label39;
        private GroupBox groupBox6;
        private Label label21;
        private Label label30;
        private Label label31;
        private Label label32;
        private TextBox txtPalabrasFI;
        private Label label33;
        private Label label34;
        private TextBox txtProductorFI;
        private TextBox txtCreadorFI;
        private TextBox txtAsuntoFI;
        private TextBox txtTituloFI;
        private TextBox txtAutorFI;
        private Label lblFirmaVisibleFI;
        private GroupBox gpUbicacionCert1FI;
        private Button btnLocalizarCert1FI;
        private ComboBox cmbTipoDocumentoCert1FI;
        private Label label36;
        private ComboBox cmbPaginasCert1FI;
        private Label label37;
        private Panel pnlPaso4FI;
        private Button btnFirmarFI;
        private Label lblResultados;
        private TabPage tpValidador;
        private Button buttonBrowseInput;
        private ComboBox comboBoxPosition;
        private Label labelPosition;
        private DataGridView gvFirmas;
        private Button btnValidar;
        private GroupBox gpPKI;
        private Label label40;
        private TextBox txtPathPKIValid;
        private Button btnExaminarPKI;
        private GroupBox gpPDF;
        private Label lblSeleccionePDF;
        private TextBox txtPathValid;
        private Button btnExaminarValid;
        private RadioButton rbtValidDetached;
        private RadioButton rbtValidPDF;
        private CheckBox chkTimeStampFI;
        private Panel pnlPaso2;
        private Label label35;
        private ComboBox comboBoxCertificate2;
        private Label lblCertificado2;
        private GroupBox gpPerfil2;
        private TextBox txtRazonCert2;
        private CheckBox chkFirmaVisibleCert2;
        private Label label4;
        private TextBox txtUbicacionCert2;
        private Label label5;
        private TextBox txtContactoCert2;
        private Label label6;
        private Button btnBorrarPerfil2;
        private Button btnGuardarPerfil2;
        private ComboBox comboPerfil2;
        private GroupBox gpPerfil1;
        private TextBox Reasontext;
        private CheckBox checkBoxSignatureVisible;
        private Label label13;
        private TextBox Locationtext;
        private Label label12;
        private TextBox Contacttext;
        private Label label11;
        private Button btnBorrar;
        private Button btnGuardar;
        private ComboBox comboPerfil1;
        private CheckBox chk2Cert;
        private Label label1;
        private ComboBox comboBoxCertificates1;
        private PictureBox btnCertificateMF1;
        private TabPage encriptador;
        private TabPage desencriptador;
        private GroupBox groupBox3;
        private Label label41;
        private TextBox txtDocEncriptador;
        private Button btnExaminarEncriptador;
        private Button btnEncriptar;
        private GroupBox groupBox4;
        private Label label42;
        private TextBox txtCertificadoEncriptar;
        private Button btnExaminarCertificadoEncriptar;
        private GroupBox groupBox7;
        private Label label43;
        private TextBox txtDocDesencriptar;
        private Button btnExaminarDesencriptar;
        private Button btnDesencriptar;
        private GroupBox groupBox9;
        private Label label45;
        private TextBox txtCarpetaDestino;
        private Button btnExaminarCarpetaDestino;
        private GroupBox groupBox10;
        private Label label46;
        private TextBox txtCarpetaDestinoDesencriptar;
        private Button btnExaminarCarpetaDestinoDesencriptar;
        private Label lblValidacionCert;
        private Label lbl_versionado;
        private PictureBox btnCertificateMF2;
        private PictureBox btnCertificateFI2;
        private PictureBox btnCertificateFI1;
        private Button btnNuevoMF1;
        private Button btnNuevoMF2;
        private Button btnNuevoFI2;
        private Button btnNuevoFI1;
        /// <summary>
        /// This is one of three ToolTip components. A single ToolTip can serve many controls, each
        /// registered with its own text through SetToolTip.
        /// </summary>
        private ToolTip toolTipCerMF1;
        private ToolTip toolTip1;
        private Label lblFirmaNoVisibleMF2;
        private Label lblFirmaVisibleFI2;
        private TextBox DebugBox;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private PictureBox logoFirmaFICert2;
        private GroupBox groupBox8;
        private GroupBox groupBox11;
        private GroupBox groupBox12;
        private GroupBox groupBox13;
        /// <summary>
        /// A text column is paired with an image column. A DataGridViewImageColumn cell displays an
        /// Image or Icon value, so a result shown in that column is a picture rather than text.
        /// </summary>
        private DataGridViewTextBoxColumn clNombreArchivo;
        private DataGridViewImageColumn clResultado;
        private GroupBox groupBox14;
        private GroupBox groupBox15;
        private GroupBox groupBox16;
        private GroupBox groupBox17;
        private GroupBox groupBox18;
        private GroupBox groupBox19;
        private GroupBox groupBox20;
        /// <summary>
        /// These four combo boxes are public while every other control field is private, so code
        /// outside FormMain can read and change the individual signer's certificate and profile
        /// selections directly.
        /// </summary>
        public ComboBox cmbPerfil1FI;
        public ComboBox cmbPerfil2FI;
        public ComboBox cmbCert2FI;
        public ComboBox cmbCert1FI;
        private ToolTip toolTip2;
        private DataGridViewTextBoxColumn NombreFirma;
        private DataGridViewTextBoxColumn Fecha;
        private DataGridViewTextBoxColumn Firmante;
        private DataGridViewTextBoxColumn Resultado;
        /// <summary>
        /// This is the only button column among the grid columns declared here. Clicking its button
        /// raises the grid's CellContentClick event rather than a Button Click event, so a handler
        /// has to check ColumnIndex to tell it apart from other cells. A non-ASCII identifier such
        /// as this one is valid C#.
        /// </summary>
        private DataGridViewButtonColumn Acción;

        /// <summary>
        /// disposing is true on an explicit Dispose, or on Close of a form shown modelessly, and
        /// false when called from the finalizer. Only in the true case may other managed objects
        /// such as components be touched, since during finalization they may already have been
        /// collected.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The null check covers a form disposed before InitializeComponent created
            // components.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // This call runs in both cases and comes last, so Form releases its window handle and
            // disposes its child controls after the components are gone. Skipping it would leave
            // the handle unreleased.
            base.Dispose(disposing);
        }
    }
}
