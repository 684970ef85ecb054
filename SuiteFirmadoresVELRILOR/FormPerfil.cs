/*
 * Dialog that names a profile and picks its image file. The caller can preset the public title
 * label and text boxes, and passes serial, reason, contact and location through InformacionPerfil.
 * On Guardar the image is copied to the profile folder first; in create mode only, a new Perfil is
 * then appended to the JSON list stored in EditarDocumento.xml. The name and image that are
 * returned are cached at Load and replaced after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml;
using Belleria.Utilities.Entities;

namespace SuiteFirmadoresVELRILOR
{
    /// <summary>
    /// Diálogo de perfil. Copia la imagen a ImagenesPerfil; al crear ("Crear Perfil") guarda el perfil
    /// nuevo en EditarDocumento.xml; al modificar ("Modificar Perfil") FormMain guarda lo que devuelven
    /// RetornarNombrePerfil y RetornarImagenPerfil.
    /// </summary>
    public class FormPerfil : Form
    {
        private System.ComponentModel.IContainer components = null;

        public Label lblCrearPerfil;
        public TextBox txtNombrePerfil;
        public TextBox txtFotoPerfil;
        private Label lblNombre;
        private Label lblFoto;
        private Button btnExaminar;
        private Button btnGuardar;
        private Button btnCancelar;

        /// <summary>
        /// Filled by InformacionPerfil and used only in create mode, where they are copied into the
        /// new Perfil.
        /// </summary>
        private string serialNumber = "";
        private string razon = "";
        private string contacto = "";
        private string ubicacion = "";
        // Valores que se devuelven al caller; se leen después de Dispose, por eso no se toman de los TextBox.
        private string nombrePerfil = "";
        private string imagenPerfil = "";

        public FormPerfil()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Datos del perfil que vienen de la pantalla principal.
        /// </summary>
        public void InformacionPerfil(string serial, string razon, string contacto, string ubicacion)
        {
            this.serialNumber = serial;
            this.razon = razon;
            this.contacto = contacto;
            this.ubicacion = ubicacion;
        }

        public string RetornarNombrePerfil()
        {
            return nombrePerfil;
        }

        public string RetornarImagenPerfil()
        {
            return imagenPerfil;
        }

        /// <summary>
        /// The mode depends on the title text alone: any text other than exactly "Modificar Perfil"
        /// means create mode.
        /// </summary>
        private bool ModoModificar
        {
            get { return lblCrearPerfil.Text == "Modificar Perfil"; }
        }

        private void FormPerfil_Load(object sender, EventArgs e)
        {
            // Si se cancela, se devuelven los valores con los que se abrió el diálogo.
            nombrePerfil = txtNombrePerfil.Text;
            imagenPerfil = txtFotoPerfil.Text;
        }

        private void btnExaminar_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialogo = new OpenFileDialog())
            {
                dialogo.Title = "Seleccione la imagen del perfil";
                dialogo.Filter = "Imágenes (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg";
                // On cancel, the previous path is kept.
                if (dialogo.ShowDialog(this) == DialogResult.OK)
                {
                    txtFotoPerfil.Text = dialogo.FileName;
                }
            }
        }

        private void btnGuardar_Click(object sender, EventArgs e)
        {
            // Both values are trimmed, so a name made only of spaces counts as empty.
            string nombre = txtNombrePerfil.Text.Trim();
            string imagen = txtFotoPerfil.Text.Trim();

            if (nombre == "")
            {
                MessageBox.Show("Ingrese el nombre del perfil para continuar", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtNombrePerfil.Focus();
                // Returning without setting DialogResult keeps the dialog open so the name can be
                // entered.
                return;
            }

            try
            {
                if (imagen != "")
                {
                    // Runs in both modes and before any XML change. If the copy throws, the catch
                    // stops the save and the XML is not touched.
                    CopiarImagen(imagen);
                }
                if (!ModoModificar)
                {
                    // Read-append-write: the whole list is reloaded and rewritten. A name that
                    // already exists is added again as a separate entry.
                    List<Perfil> lista = LeerPerfiles();
                    Perfil perfil = new Perfil();
                    perfil.nombrePerfil = nombre;
                    perfil.serialNumber = serialNumber;
                    perfil.razon = razon;
                    perfil.ubicacion = ubicacion;
                    perfil.contacto = contacto;
                    perfil.imagen = imagen;
                    lista.Add(perfil);
                    GuardarPerfiles(lista);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al guardar el perfil. Error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On error the dialog stays open, and the cached name and image keep their earlier
                // values.
                return;
            }

            // Cached only after success. Setting DialogResult to OK then closes the modal dialog.
            nombrePerfil = nombre;
            imagenPerfil = imagen;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Lista de perfiles guardada en EditarDocumento.xml (vacía si no hay).
        /// </summary>
        private static List<Perfil> LeerPerfiles()
        {
            string archivoPerfiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml";
            List<Perfil> lista = null;
            if (File.Exists(archivoPerfiles))
            {
                XmlDocument documento = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                documento.XmlResolver = null;
                documento.Load(archivoPerfiles);
                // Only the first Perfiles/listaSerializada under the root is read. A missing root,
                // a missing node or blank text gives an empty list.
                XmlNode nodo = documento.DocumentElement == null ? null : documento.DocumentElement.SelectSingleNode("Perfiles/listaSerializada");
                if (nodo != null && nodo.InnerText.Trim() != "")
                {
                    lista = new JavaScriptSerializer().Deserialize<List<Perfil>>(nodo.InnerText);
                }
            }
            // Also covers a JSON body of null, so callers always get a list.
            return lista ?? new List<Perfil>();
        }

        /// <summary>
        /// Escribe la lista igual que FormMain.AgregarNodo: un único
        /// &lt;Perfiles&gt;&lt;listaSerializada&gt;JSON&lt;/listaSerializada&gt;&lt;/Perfiles&gt; como último hijo de &lt;Editar&gt;.
        /// </summary>
        private static void GuardarPerfiles(List<Perfil> lista)
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string archivoPerfiles = path + "\\Firmar\\Xml\\EditarDocumento.xml";

            XmlDocument documento = new XmlDocument();
            documento.XmlResolver = null;
            // Load throws if the file does not exist, and btnGuardar shows that as a save error.
            documento.Load(archivoPerfiles);

            XmlElement nuevoNodo = documento.CreateElement("Perfiles");
            XmlElement listaSerializada = documento.CreateElement("listaSerializada");
            listaSerializada.InnerText = new JavaScriptSerializer().Serialize(lista);
            nuevoNodo.AppendChild(listaSerializada);

            XmlNode raiz = documento.DocumentElement;
            // Whatever element is last under the root is replaced by the new Perfiles node, so the
            // list has to stay the root's last child. An empty root just gets the node appended.
            if (raiz.LastChild != null)
                raiz.ReplaceChild(nuevoNodo, raiz.LastChild);
            else
                raiz.AppendChild(nuevoNodo);
            documento.Save(archivoPerfiles);
        }

        /// <summary>
        /// Copia la imagen a ImagenesPerfil, donde Perfil.obtenerImagen la busca si falta la original.
        /// </summary>
        private static void CopiarImagen(string imagen)
        {
            string carpeta = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Firmar\Xml\ImagenesPerfil\";
            if (!Directory.Exists(carpeta))
            {
                Directory.CreateDirectory(carpeta);
            }
            // Overwrites any file of the same name already in the folder. The Perfil still stores
            // the original path, not this copy.
            File.Copy(imagen, carpeta + Path.GetFileName(imagen), true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblCrearPerfil = new Label();
            this.lblNombre = new Label();
            this.txtNombrePerfil = new TextBox();
            this.lblFoto = new Label();
            this.txtFotoPerfil = new TextBox();
            this.btnExaminar = new Button();
            this.btnGuardar = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // lblCrearPerfil
            // 
            this.lblCrearPerfil.AutoSize = true;
            this.lblCrearPerfil.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.lblCrearPerfil.Location = new Point(12, 12);
            this.lblCrearPerfil.Name = "lblCrearPerfil";
            this.lblCrearPerfil.Text = "Crear Perfil";
            // 
            // lblNombre
            // 
            this.lblNombre.AutoSize = true;
            this.lblNombre.Location = new Point(12, 52);
            this.lblNombre.Name = "lblNombre";
            this.lblNombre.Text = "Nombre del perfil:";
            // 
            // txtNombrePerfil
            // 
            this.txtNombrePerfil.Location = new Point(130, 49);
            this.txtNombrePerfil.Name = "txtNombrePerfil";
            this.txtNombrePerfil.Size = new Size(300, 20);
            this.txtNombrePerfil.TabIndex = 0;
            // 
            // lblFoto
            // 
            this.lblFoto.AutoSize = true;
            this.lblFoto.Location = new Point(12, 86);
            this.lblFoto.Name = "lblFoto";
            this.lblFoto.Text = "Imagen de la firma:";
            // 
            // txtFotoPerfil
            // 
            this.txtFotoPerfil.Location = new Point(130, 83);
            this.txtFotoPerfil.Name = "txtFotoPerfil";
            this.txtFotoPerfil.ReadOnly = true;
            this.txtFotoPerfil.Size = new Size(262, 20);
            this.txtFotoPerfil.TabIndex = 1;
            // 
            // btnExaminar
            // 
            this.btnExaminar.Location = new Point(398, 81);
            this.btnExaminar.Name = "btnExaminar";
            this.btnExaminar.Size = new Size(32, 24);
            this.btnExaminar.TabIndex = 2;
            this.btnExaminar.Text = "...";
            this.btnExaminar.UseVisualStyleBackColor = true;
            this.btnExaminar.Click += new EventHandler(this.btnExaminar_Click);
            // 
            // btnGuardar
            // 
            this.btnGuardar.Location = new Point(249, 124);
            this.btnGuardar.Name = "btnGuardar";
            this.btnGuardar.Size = new Size(86, 28);
            this.btnGuardar.TabIndex = 3;
            this.btnGuardar.Text = "Guardar";
            this.btnGuardar.UseVisualStyleBackColor = true;
            this.btnGuardar.Click += new EventHandler(this.btnGuardar_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = DialogResult.Cancel;
            this.btnCancelar.Location = new Point(344, 124);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(86, 28);
            this.btnCancelar.TabIndex = 4;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            // 
            // FormPerfil
            // 
            this.AcceptButton = this.btnGuardar;
            this.CancelButton = this.btnCancelar;
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(444, 166);
            this.Controls.Add(this.lblCrearPerfil);
            this.Controls.Add(this.lblNombre);
            this.Controls.Add(this.txtNombrePerfil);
            this.Controls.Add(this.lblFoto);
            this.Controls.Add(this.txtFotoPerfil);
            this.Controls.Add(this.btnExaminar);
            this.Controls.Add(this.btnGuardar);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPerfil";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Perfil";
            this.Load += new EventHandler(this.FormPerfil_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
