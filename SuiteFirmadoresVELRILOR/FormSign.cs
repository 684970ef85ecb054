/*
 * Read-only sheet showing one signature's details in three groups: issuer, subject and the
 * signature checks. Its value labels, status icons and result box are public so another form can
 * write into them directly. The layout is built in code, with three helpers adding each row to a
 * group box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SuiteFirmadoresVELRILOR
{
    /// <summary>
    /// Detalle de una firma del validador. FormMain llena las etiquetas públicas y la muestra con
    /// ShowDialog; la misma instancia se reutiliza, al cerrarla solo se oculta.
    /// </summary>
    public class FormSign : Form
    {
        private System.ComponentModel.IContainer components = null;

        private GroupBox grpEmitidoPor;
        private GroupBox grpEmitidoA;
        private GroupBox grpFirma;
        private Button btnCerrar;

        // Emitido por
        public Label lblEmitidoPorNombre;
        public Label lblEmitidoPorOU;
        public Label lblEmitidoOrgValid;
        public Label lblEmitidoEstadoValid;
        public Label lblEmitidoPaisValid;
        public Label lblEmitidoPor_SerialNumber;
        public Label lblEmitidoSerialValid;
        public Label lblEmitidoDesdeValid;
        public Label lblEmitidoHastaValid;

        // Emitido a
        public Label lblEmitidoANombreValid;
        public Label lblCargo;
        public Label lblEmail;
        public Label lblEmitiadoAOU;
        public Label lblEmitidoAOrganizacionValid;
        public Label lblEmitidoAEstadoValid;
        public Label lblEmitidoAPaisValid;
        public Label lblEmitiadoASerialNumber;
        public Label lblEmitidoASerialValid;
        public Label lblValidoDesdeA;
        public Label lblValidoHastaA;

        // Firma
        public Label lblFechaFirmaValid;
        public Label lblFechaUTC;
        public Label lblCadenaConfianzaValid;
        public Label lblCambiosDocValid;
        public Label lblValidezFimaValid;
        public Label lblEstadoCRL;
        /// <summary>
        /// Icons start hidden, so a caller must set both Image and Visible to show a status.
        /// </summary>
        public PictureBox iconCadenaConfianza;
        public PictureBox iconCambiosDoc;
        public PictureBox iconValidezFirma;
        /// <summary>
        /// Multi-line, read-only box placed beside the "Sello de tiempo:" title.
        /// </summary>
        public TextBox txtResultado;

        public FormSign()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Etiqueta de título (no pública) de una fila del detalle.
        /// </summary>
        private static void AgregarTitulo(Control contenedor, string texto, int y, int ancho)
        {
            // Titles are not kept in fields, so only the value side of each row can be changed
            // later.
            Label titulo = new Label();
            titulo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
            titulo.Location = new Point(10, y);
            titulo.Size = new Size(ancho, 18);
            titulo.Text = texto;
            contenedor.Controls.Add(titulo);
        }

        /// <summary>
        /// Etiqueta de valor, pública, que llena FormMain.
        /// </summary>
        private static Label CrearValor(Control contenedor, string nombre, int x, int y, int ancho, int alto)
        {
            // Starts as "-" so an unfilled field stays visible. Fixed size plus AutoEllipsis cuts
            // long text short instead of widening the row.
            Label valor = new Label();
            valor.Name = nombre;
            valor.AutoSize = false;
            valor.AutoEllipsis = true;
            valor.Location = new Point(x, y);
            valor.Size = new Size(ancho, alto);
            valor.Text = "-";
            contenedor.Controls.Add(valor);
            return valor;
        }

        private static PictureBox CrearIcono(Control contenedor, string nombre, int x, int y)
        {
            PictureBox icono = new PictureBox();
            icono.Name = nombre;
            icono.Location = new Point(x, y);
            icono.Size = new Size(32, 32);
            icono.SizeMode = PictureBoxSizeMode.Zoom;
            icono.TabStop = false;
            icono.Visible = false;
            contenedor.Controls.Add(icono);
            return icono;
        }

        /// <summary>
        /// Rows sit 24 px apart starting at y=22. The issuer group's ninth row lands at 214 and the
        /// subject group's eleventh at 262, both inside the 294-px group height. btnCerrar is both
        /// the Accept and the Cancel button, so Enter and Esc both close the form with OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grpEmitidoPor = new GroupBox();
            this.grpEmitidoA = new GroupBox();
            this.grpFirma = new GroupBox();
            this.btnCerrar = new Button();
            this.txtResultado = new TextBox();
            this.SuspendLayout();

            const int xValor = 165, anchoValor = 290, anchoTitulo = 153, paso = 24;
            int y;

            // grpEmitidoPor
            this.grpEmitidoPor.Location = new Point(12, 12);
            this.grpEmitidoPor.Size = new Size(465, 294);
            this.grpEmitidoPor.Text = "Emitido por";
            y = 22;
            AgregarTitulo(grpEmitidoPor, "Nombre:", y, anchoTitulo);
            this.lblEmitidoPorNombre = CrearValor(grpEmitidoPor, "lblEmitidoPorNombre", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "Unidad organizativa:", y, anchoTitulo);
            this.lblEmitidoPorOU = CrearValor(grpEmitidoPor, "lblEmitidoPorOU", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "Organización:", y, anchoTitulo);
            this.lblEmitidoOrgValid = CrearValor(grpEmitidoPor, "lblEmitidoOrgValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "Estado/Provincia:", y, anchoTitulo);
            this.lblEmitidoEstadoValid = CrearValor(grpEmitidoPor, "lblEmitidoEstadoValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "País:", y, anchoTitulo);
            this.lblEmitidoPaisValid = CrearValor(grpEmitidoPor, "lblEmitidoPaisValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "Número de serie:", y, anchoTitulo);
            this.lblEmitidoPor_SerialNumber = CrearValor(grpEmitidoPor, "lblEmitidoPor_SerialNumber", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "Serie del certificado:", y, anchoTitulo);
            this.lblEmitidoSerialValid = CrearValor(grpEmitidoPor, "lblEmitidoSerialValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "Válido desde:", y, anchoTitulo);
            this.lblEmitidoDesdeValid = CrearValor(grpEmitidoPor, "lblEmitidoDesdeValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoPor, "Válido hasta:", y, anchoTitulo);
            this.lblEmitidoHastaValid = CrearValor(grpEmitidoPor, "lblEmitidoHastaValid", xValor, y, anchoValor, 18);

            // grpEmitidoA
            this.grpEmitidoA.Location = new Point(489, 12);
            this.grpEmitidoA.Size = new Size(465, 294);
            this.grpEmitidoA.Text = "Emitido a";
            y = 22;
            AgregarTitulo(grpEmitidoA, "Nombre:", y, anchoTitulo);
            this.lblEmitidoANombreValid = CrearValor(grpEmitidoA, "lblEmitidoANombreValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Cargo:", y, anchoTitulo);
            this.lblCargo = CrearValor(grpEmitidoA, "lblCargo", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Email:", y, anchoTitulo);
            this.lblEmail = CrearValor(grpEmitidoA, "lblEmail", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Unidad organizativa:", y, anchoTitulo);
            this.lblEmitiadoAOU = CrearValor(grpEmitidoA, "lblEmitiadoAOU", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Organización:", y, anchoTitulo);
            this.lblEmitidoAOrganizacionValid = CrearValor(grpEmitidoA, "lblEmitidoAOrganizacionValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Estado/Provincia:", y, anchoTitulo);
            this.lblEmitidoAEstadoValid = CrearValor(grpEmitidoA, "lblEmitidoAEstadoValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "País:", y, anchoTitulo);
            this.lblEmitidoAPaisValid = CrearValor(grpEmitidoA, "lblEmitidoAPaisValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Número de serie:", y, anchoTitulo);
            this.lblEmitiadoASerialNumber = CrearValor(grpEmitidoA, "lblEmitiadoASerialNumber", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Serie del certificado:", y, anchoTitulo);
            this.lblEmitidoASerialValid = CrearValor(grpEmitidoA, "lblEmitidoASerialValid", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Válido desde:", y, anchoTitulo);
            this.lblValidoDesdeA = CrearValor(grpEmitidoA, "lblValidoDesdeA", xValor, y, anchoValor, 18); y += paso;
            AgregarTitulo(grpEmitidoA, "Válido hasta:", y, anchoTitulo);
            this.lblValidoHastaA = CrearValor(grpEmitidoA, "lblValidoHastaA", xValor, y, anchoValor, 18);

            // grpFirma
            this.grpFirma.Location = new Point(12, 314);
            this.grpFirma.Size = new Size(942, 300);
            this.grpFirma.Text = "Firma";
            const int xIcono = 180, xMensaje = 220, anchoMensaje = 710, anchoTituloFirma = 165;
            AgregarTitulo(grpFirma, "Fecha de firma:", 22, anchoTituloFirma);
            this.lblFechaFirmaValid = CrearValor(grpFirma, "lblFechaFirmaValid", xIcono, 22, 750, 18);
            AgregarTitulo(grpFirma, "Fecha de firma (UTC):", 46, anchoTituloFirma);
            this.lblFechaUTC = CrearValor(grpFirma, "lblFechaUTC", xIcono, 46, 750, 18);
            AgregarTitulo(grpFirma, "Cadena de confianza:", 80, anchoTituloFirma);
            this.iconCadenaConfianza = CrearIcono(grpFirma, "iconCadenaConfianza", xIcono, 72);
            this.lblCadenaConfianzaValid = CrearValor(grpFirma, "lblCadenaConfianzaValid", xMensaje, 72, anchoMensaje, 32);
            AgregarTitulo(grpFirma, "Cambios en el documento:", 120, anchoTituloFirma);
            this.iconCambiosDoc = CrearIcono(grpFirma, "iconCambiosDoc", xIcono, 112);
            this.lblCambiosDocValid = CrearValor(grpFirma, "lblCambiosDocValid", xMensaje, 112, anchoMensaje, 32);
            AgregarTitulo(grpFirma, "Validez de la firma:", 160, anchoTituloFirma);
            this.iconValidezFirma = CrearIcono(grpFirma, "iconValidezFirma", xIcono, 152);
            this.lblValidezFimaValid = CrearValor(grpFirma, "lblValidezFimaValid", xMensaje, 152, anchoMensaje, 32);
            AgregarTitulo(grpFirma, "Estado CRL:", 194, anchoTituloFirma);
            this.lblEstadoCRL = CrearValor(grpFirma, "lblEstadoCRL", xIcono, 194, 750, 32);
            AgregarTitulo(grpFirma, "Sello de tiempo:", 232, anchoTituloFirma);

            // txtResultado
            this.txtResultado.Location = new Point(xIcono, 230);
            this.txtResultado.Multiline = true;
            this.txtResultado.Name = "txtResultado";
            this.txtResultado.ReadOnly = true;
            this.txtResultado.ScrollBars = ScrollBars.Vertical;
            this.txtResultado.Size = new Size(750, 60);
            this.txtResultado.TabStop = false;
            this.grpFirma.Controls.Add(this.txtResultado);

            // btnCerrar
            this.btnCerrar.DialogResult = DialogResult.OK;
            this.btnCerrar.Location = new Point(854, 624);
            this.btnCerrar.Name = "btnCerrar";
            this.btnCerrar.Size = new Size(100, 28);
            this.btnCerrar.Text = "Cerrar";
            this.btnCerrar.UseVisualStyleBackColor = true;

            // FormSign
            this.AcceptButton = this.btnCerrar;
            this.CancelButton = this.btnCerrar;
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(966, 664);
            this.Controls.Add(this.grpEmitidoPor);
            this.Controls.Add(this.grpEmitidoA);
            this.Controls.Add(this.grpFirma);
            this.Controls.Add(this.btnCerrar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSign";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Detalle de la firma";
            this.ResumeLayout(false);
        }
    }
}
