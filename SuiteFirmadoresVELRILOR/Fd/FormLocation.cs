/*
 * Copies the first-page preview image into memory, shows it scaled to fit the primary screen, and
 * turns one left click into percentages of the preview's width and height. On DialogResult.OK the
 * caller reads getPorcX, getPorcY and the displayed size. If the dialog closes without a click,
 * both percentages stay 0.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Fd
{
    /// <summary>
    /// Muestra la vista previa de la primera página (la imagen que FormMain.GenerarVistaPrevia genera en
    /// %USERPROFILE%/TempFd/Img_1.jpg). Un clic sobre la vista previa fija la posición de la firma,
    /// en porcentaje del ancho y del alto desde la esquina superior izquierda, y cierra el diálogo.
    /// </summary>
    public class FormLocation : Form
    {
        private System.ComponentModel.IContainer components = null;

        private PictureBox pbVistaPrevia;
        private Label lblInstruccion;

        private Bitmap imagen;
        private int porcX = 0;
        private int porcY = 0;
        private int referenciaExternaWidth = 0;
        private int referenciaExternaHeight = 0;

        public FormLocation(string pdfPath)
        {
            string rutaImagen = Environment.GetEnvironmentVariable("USERPROFILE") + "/TempFd/Img_1.jpg";
            // Checked before InitializeComponent, so a missing preview throws out of the
            // constructor and no form is built.
            if (!File.Exists(rutaImagen))
            {
                throw new FileNotFoundException("No se encontró la vista previa del documento, vuelva a seleccionar el archivo.", rutaImagen);
            }

            InitializeComponent();

            // Se copia la imagen a memoria para no dejar bloqueado el archivo (GenerarVistaPrevia borra TempFd).
            using (FileStream fs = new FileStream(rutaImagen, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (MemoryStream ms = new MemoryStream())
            {
                fs.CopyTo(ms);
                // Rewinding is needed because CopyTo leaves the position at the end, where
                // Image.FromStream would find nothing to read.
                ms.Position = 0;
                using (Image original = Image.FromStream(ms))
                {
                    // The image is copied into a new Bitmap so it no longer depends on the stream,
                    // which is disposed when this block ends.
                    imagen = new Bitmap(original);
                }
            }

            // La vista previa se ajusta a la pantalla conservando la proporción de la página.
            Rectangle area = Screen.PrimaryScreen != null ? Screen.PrimaryScreen.WorkingArea : new Rectangle(0, 0, 1024, 768);
            // Leaves 120 px vertically and 60 px horizontally for the label and borders, but never
            // less than 200 px.
            int altoMaximo = Math.Max(200, area.Height - 120);
            int anchoMaximo = Math.Max(200, area.Width - 60);
            // Scale is capped at 1.0, so the image is never enlarged. Example: a 1920x1040 working
            // area and a 1240x1754 image give limits of 1860x920, a scale of min(1,
            // 920/1754≈0.5245, 1.5)≈0.5245, and a 650x920 preview.
            double escala = Math.Min(1.0, Math.Min((double)altoMaximo / imagen.Height, (double)anchoMaximo / imagen.Width));
            referenciaExternaWidth = Math.Max(1, (int)(imagen.Width * escala));
            referenciaExternaHeight = Math.Max(1, (int)(imagen.Height * escala));

            pbVistaPrevia.Image = imagen;
            // StretchImage fills exactly this client size, so click coordinates are measured on
            // the scaled page.
            pbVistaPrevia.ClientSize = new Size(referenciaExternaWidth, referenciaExternaHeight);
            // The width fits the wider of the preview and the label, plus margins. The height ends
            // 12 px below the preview.
            this.ClientSize = new Size(Math.Max(pbVistaPrevia.Width, lblInstruccion.PreferredWidth) + 24, pbVistaPrevia.Bottom + 12);
            this.Text = "Localizar firma - " + Path.GetFileName(pdfPath ?? "");
        }

        /// <summary>
        /// Porcentaje (0-100) del ancho de la vista previa, desde la izquierda.
        /// </summary>
        public int getPorcX()
        {
            return porcX;
        }

        /// <summary>
        /// Porcentaje (0-100) del alto de la vista previa, desde arriba.
        /// </summary>
        public int getPorcY()
        {
            return porcY;
        }

        /// <summary>
        /// Displayed preview size in pixels, at least 1, which is the size the percentages refer
        /// to.
        /// </summary>
        public int ReturnReferenciaExternaWidth()
        {
            return referenciaExternaWidth;
        }

        public int ReturnReferenciaExternaHeight()
        {
            return referenciaExternaHeight;
        }

        private void pbVistaPrevia_MouseClick(object sender, MouseEventArgs e)
        {
            Size area = pbVistaPrevia.ClientSize;
            // Right and middle clicks are ignored, and so is a zero-size box, which would
            // otherwise cause a division by zero.
            if (e.Button != MouseButtons.Left || area.Width <= 0 || area.Height <= 0)
                return;

            // Example: a click at X=325 on a 650-px-wide preview gives 50. Results are clamped to
            // 0–100.
            porcX = Math.Max(0, Math.Min(100, (int)Math.Round(e.X * 100.0 / area.Width)));
            porcY = Math.Max(0, Math.Min(100, (int)Math.Round(e.Y * 100.0 / area.Height)));
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (imagen != null)
                {
                    // The image is detached from the PictureBox before it is disposed, so the
                    // control never holds a disposed bitmap.
                    if (pbVistaPrevia != null)
                        pbVistaPrevia.Image = null;
                    imagen.Dispose();
                    imagen = null;
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblInstruccion = new Label();
            this.pbVistaPrevia = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbVistaPrevia)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInstruccion
            // 
            this.lblInstruccion.AutoSize = true;
            this.lblInstruccion.Location = new Point(12, 9);
            this.lblInstruccion.Name = "lblInstruccion";
            this.lblInstruccion.Text = "Haga clic en el lugar donde desea colocar la firma (esquina superior izquierda).";
            // 
            // pbVistaPrevia
            // 
            this.pbVistaPrevia.BorderStyle = BorderStyle.FixedSingle;
            this.pbVistaPrevia.Cursor = Cursors.Cross;
            this.pbVistaPrevia.Location = new Point(12, 30);
            this.pbVistaPrevia.Name = "pbVistaPrevia";
            this.pbVistaPrevia.Size = new Size(420, 594);
            this.pbVistaPrevia.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbVistaPrevia.TabStop = false;
            this.pbVistaPrevia.MouseClick += new MouseEventHandler(this.pbVistaPrevia_MouseClick);
            // 
            // FormLocation
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(444, 636);
            this.Controls.Add(this.lblInstruccion);
            this.Controls.Add(this.pbVistaPrevia);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLocation";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Localizar firma";
            ((System.ComponentModel.ISupportInitialize)(this.pbVistaPrevia)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
