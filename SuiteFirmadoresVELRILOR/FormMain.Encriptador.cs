/*
 * Runs the encryption and decryption tabs of the main form. To encrypt, the handlers build a
 * random key string and use it to AES-encrypt the chosen file. The key is then encrypted with a
 * public certificate loaded from a .cer file, and both results go into a zip saved without an
 * extension in the destination folder. To decrypt, the user picks such an extensionless package
 * and a certificate from the current user's personal store. The two entries are extracted under
 * collision-free names, the key is recovered with the certificate, and the document is overwritten
 * in place with its decrypted bytes. Every failure goes through Logging, which appends to a daily
 * text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using Ionic.Zip;
using Util;

namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Only a file whose name has an extension is accepted for encryption, the opposite of the
        /// decryption picker, which accepts only extensionless files such as the packages
        /// ZipearArchivos saves.
        /// </summary>
        private void btnExaminarEncriptador_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Multiselect = false;
                openFile.Title = "Seleccione un archivo";
                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    string extension = Path.GetExtension(openFile.FileName);

                    // Path.GetExtension returns empty for a name like "notas", so it is rejected,
                    // while "notas.txt" passes.
                    if (String.IsNullOrEmpty(extension))
                    {
                        MessageBox.Show("Seleccione un archivo válido", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    txtDocEncriptador.Text = openFile.FileName;
                    // Re-evaluates whether all three encryption inputs are filled now that one of
                    // them changed.
                    changeButtonEncriptador(btnEncriptar);
                }
            }
            catch (Exception ex)
            {
                // Failures here are only written to the log; the user sees no message.
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        private void btnExaminarCertificadoEncriptar_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                // The filter limits the dialog to .cer files, which btnEncriptar_Click later loads
                // with the X509Certificate2 file constructor.
                openFile.Filter = "Archivos CER *.cer|*.cer";
                openFile.Multiselect = false;
                openFile.Title = "Seleccione un certificado para la encriptación";

                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    txtCertificadoEncriptar.Text = openFile.FileName;
                    changeButtonEncriptador(btnEncriptar);
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        private void btnExaminarCarpetaDestino_Click(object sender, EventArgs e)
        {
            try
            {
                files = null;
                // Any folder may be chosen, and the dialog lets the user create a new one.
                FolderBrowserDialog openFolder = new FolderBrowserDialog();
                openFolder.ShowNewFolderButton = true;
                DialogResult result = openFolder.ShowDialog();

                if (result.Equals(DialogResult.OK))
                {
                    txtCarpetaDestino.Text = openFolder.SelectedPath;
                    changeButtonEncriptador(btnEncriptar);
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enables the encrypt button only when the document, certificate and destination fields
        /// are all non-empty. btnEncriptar.Enabled is always set directly, and the styling goes to
        /// the passed button; every caller in this file passes btnEncriptar.
        /// </summary>
        private void changeButtonEncriptador(Button boton)
        {
            // Only a literal empty string counts as missing here, so a field holding just spaces
            // enables the button.
            if (txtDocEncriptador.Text == "" || txtCertificadoEncriptar.Text == "" || txtCarpetaDestino.Text == "")
            {
                btnEncriptar.Enabled = false;
                boton.BackgroundImage = null;
                boton.ForeColor = Color.Black;
                boton.Enabled = false;
            }
            else
            {
                btnEncriptar.Enabled = true;
                // The enabled look uses the boton_examinar resource image with white text, and the
                // disabled look clears the image and uses black text.
                boton.BackgroundImage = Properties.Resources.boton_examinar;
                boton.ForeColor = Color.White;
                boton.Enabled = true;
            }
        }

        private void changeButtonDesencriptador(Button boton)
        {
            // Same enable and style rule as the encryption variant, but it needs only the package
            // path and the destination folder, because the certificate is picked from the store at
            // decryption time.
            if (txtDocDesencriptar.Text == "" || txtCarpetaDestinoDesencriptar.Text == "")
            {
                boton.Enabled = false;
                boton.BackgroundImage = null;
                boton.ForeColor = Color.Black;
                boton.Enabled = false;
            }
            else
            {
                boton.Enabled = true;
                boton.BackgroundImage = Properties.Resources.boton_examinar;
                boton.ForeColor = Color.White;
                boton.Enabled = true;
            }
        }

        /*Boton encriptar*/
        private void btnEncriptar_Click(object sender, EventArgs e)
        {
            // ValidarDatosEncriptacion returns true when something is missing, so true here means
            // stop.
            if (ValidarDatosEncriptacion())
            {
                MessageBox.Show("Ingrese todos los datos", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            else
            {
                //Generamos la clave a guardar en le Key.dat
                var claveAes = GenerarClaveAes(10);

                //Generar y obtener la clase de cripto Aes
                var criptoAes = GenerarClaseCripto(claveAes);

                // The key string and the CriptoUtilAES instance are built above this try. A
                // failure there is logged inside those helpers and then leaves the handler without
                // a message box.
                try
                {
                    //Generamos datos a encriptar
                    var nombreArchivoAEncriptar = Path.GetFileName(txtDocEncriptador.Text);
                    // The whole document is read into memory before encryption.
                    var contenidoArchivoAEncriptar = File.ReadAllBytes(txtDocEncriptador.Text);

                    //Generamos path donde se guardará el documento encriptado
                    var nombreArchivo = Path.GetFileNameWithoutExtension(nombreArchivoAEncriptar);
                    // For a document named informe.pdf this gives the destination folder followed
                    // by \informe.
                    var rutaArchivoZip = txtCarpetaDestino.Text + "\\" + nombreArchivo;

                    //Encriptaos el documento 
                    var encriptarArchivoDoc = criptoAes.EncriptarAES(contenidoArchivoAEncriptar);

                    //Obtenemos el certificado a usar para encriptar
                    var cert = new X509Certificate2(txtCertificadoEncriptar.Text);

                    //Validamos que el certificado no se encuentre vencido
                    if (ValidarCertificado(cert))
                    {
                        // ValidarCertificado also returns true for a certificate whose validity
                        // has not yet started, and this same message is shown for it.
                        MessageBox.Show("El certificado que intenta utilizar se encuentra vencido", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        changeButtonEncriptador(btnEncriptar);
                        return;
                    }

                    //encriptamos la clave del aes generada
                    var claveEncriptada = criptoAes.EncriptaAsimetrica(claveAes, cert);

                    // The key entry is named without an extension on purpose. DeZipearArchivos
                    // tells the key from the document only by whether the entry name has an
                    // extension.
                    var nombreStringKeyEncriptado = "Key";
                    // ZipearArchivos reports failure by returning true.
                    var errorZip = ZipearArchivos(nombreArchivoAEncriptar, encriptarArchivoDoc, nombreStringKeyEncriptado, claveEncriptada, rutaArchivoZip, txtCarpetaDestino.Text);

                    if (errorZip)
                    {
                        MessageBox.Show("Ocurrió un error en la compresión de archivos", "Ocurrió un error en la encriptación", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        changeButtonEncriptador(btnEncriptar);
                        return;
                    }

                    // The message box has a single OK button. On OK, the destination folder is
                    // opened through the shell.
                    if (MessageBox.Show("Encriptación exitosa", "Encriptación exitosa", MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                    {
                        Process.Start(txtCarpetaDestino.Text);
                    }

                    //Limpiamos datos de pantalla
                    LimpiarCampos();
                }
                catch (Exception ex)
                {
                    // On any exception the fields keep their values, so the user can retry after
                    // the message.
                    MessageBox.Show("Ocurrió un error. Error: " + ex.Message, "Ocurrió un error en la encriptación", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                    changeButtonEncriptador(btnEncriptar);
                }
            }
        }

        /*Método para validar datos de encriptación*/
        private bool ValidarDatosEncriptacion()
        {
            // Uses the inverted convention btnEncriptar_Click expects: true when any of the three
            // fields is null or empty, false when all are filled.
            try
            {
                if (String.IsNullOrEmpty(txtDocEncriptador.Text)
                   || String.IsNullOrEmpty(txtCertificadoEncriptar.Text)
                    || String.IsNullOrEmpty(txtCarpetaDestino.Text))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging("Error Encriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }

            return false;
        }

        /*Método para generar la clave Aes a utilizar*/
        private string GenerarClaveAes(int tamanoClave)
        {
            // Passes the requested length to RandomGenerator.GetRandom; btnEncriptar_Click asks
            // for 10. The same string then serves as the symmetric key and as the plaintext
            // encrypted with the certificate.
            try
            {
                RandomGenerator rnd = new RandomGenerator();

                return rnd.GetRandom(tamanoClave);
            }
            catch (Exception ex)
            {
                Logging("Error Encriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                // The log entry records the original stack trace before the exception is rethrown
                // to btnEncriptar_Click.
                throw ex;
            }
        }

        /*Método para generar la clase de cripto*/
        private CriptoUtilAES GenerarClaseCripto(string claveAes)
        {
            try
            {
                // The key string is handed to CriptoUtilAES. Decryption builds a matching instance
                // from the recovered string in the same way.
                return new CriptoUtilAES(claveAes);
            }
            catch (Exception ex)
            {
                Logging("Error Encriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }
        }

        /*Método para validar el certificado*/
        private bool ValidarCertificado(X509Certificate2 cert)
        {
            try
            {
                // True means outside the certificate's validity window, whether before NotBefore
                // or after NotAfter. Both callers treat true as unusable, and the comparison uses
                // local time.
                if (DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logging("Error Encriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }

        }

        /*Método para obtener el nombre del archivo a utilizar si ya se encuentra repetido*/
        public static string nombreArchivoExistente(ZipFile item, string rutaDestino)
        {
            // Gives the archive a name that no existing file in rutaDestino has. It renames
            // item.Name until no match remains and returns the result. The destination listing is
            // read once, so files created after this call are not considered.
            string nombreManual = Path.GetFileNameWithoutExtension(item.Name);

            var directory = new DirectoryInfo(rutaDestino);
            var archivosDestino = directory.GetFiles().ToList();


            string[] nombreArchivo = item.Name.Split('.');
            string principal = nombreArchivo[0];
            string extension = "";
            if (!String.IsNullOrEmpty(Path.GetExtension(item.Name)))
            {
                // The extension is only the segment after the first dot. For "a.tar.gz" this
                // yields ".tar".
                extension = "." + nombreArchivo[1];
            }

            var cont = 1;
            // The condition re-reads item.Name, which each pass updates, so the loop ends at the
            // first name absent from the snapshot. Example: with "a.txt" and "a - copia.txt"
            // present, "a.txt" becomes "a - copia.txt" and then "a - copia (2).txt".
            while (archivosDestino.Where(file => file.Name.Equals(item.Name)).Select(file => file.Name).ToList().Count > 0)
            {
                if (cont == 1)
                {
                    principal += " - copia";
                }
                else
                {
                    // From the second pass on, the name is rebuilt from the original base name
                    // rather than appended again, so suffixes do not pile up.
                    principal = nombreManual + " - copia (" + cont + ")";
                }

                item.Name = principal + extension;
                cont += 1;
            }

            return item.Name;
        }

        public static string nombreArchivoExistenteEnc(string itemEncriptar, string rutaDestino)
        {
            // Finds a free extensionless name for an encryption package. It compares the part
            // before the first dot of itemEncriptar against file names in rutaDestino, because
            // ZipearArchivos saves the zip without an extension.
            string nombreManual = Path.GetFileNameWithoutExtension(itemEncriptar);


            var directory = new DirectoryInfo(rutaDestino);
            var archivosDestino = directory.GetFiles().ToList();


            string[] nombreArchivo = itemEncriptar.Split('.');
            string nombreAntes = nombreArchivo[0];

            string principal = "";
            string extension = "";
            if (!String.IsNullOrEmpty(Path.GetExtension(itemEncriptar)))
            {
                extension = "." + nombreArchivo[1];
            }

            var cont = 1;
            // Each pass tests the current candidate against a directory listing taken once.
            // Example: for informe.pdf with "informe" and "informe - copia" present, the
            // candidates are "informe", "informe - copia" and then "informe - copia(2)", with no
            // space before the parenthesis.
            while (archivosDestino.Where(file => file.Name.Equals(nombreAntes)).Select(file => file.Name).ToList().Count > 0)
            {
                if (cont == 1)
                {
                    nombreAntes += " - copia";
                    nombreManual = nombreAntes;
                    // principal keeps the first " - copia" form so later passes number from it
                    // instead of nesting counters.
                    principal = nombreAntes;

                }
                else
                {
                    nombreManual = principal + "(" + cont + ")";
                }

                nombreAntes = nombreManual;
                cont += 1;
            }

            // Returns a name without any extension. ZipearArchivos uses it both as the zip file
            // name and as the base of the inner document entry.
            return nombreAntes;
        }

        /*Método para crear un archivo zip*/
        private bool ZipearArchivos(string nombreArchivo, byte[] contenidoArchivoEncriptado, string nombreKeyEncriptada, string claveAes, string rutaArchivoZip, string carpetaDestino)
        {
            // Returns false on success and true on failure after logging, matching the errorZip
            // check in btnEncriptar_Click. The archive holds exactly two entries, the encrypted
            // document and the encrypted key.
            try
            {
                using (var zip = new ZipFile())
                {
                    // The original name is split before it is replaced by the collision-free base,
                    // so the extension still comes from the user's file.
                    var partesNombre = nombreArchivo.Split('.');

                    nombreArchivo = nombreArchivoExistenteEnc(nombreArchivo, carpetaDestino);

                    var extension = "." + String.Join(".", partesNombre.Skip(1));
                    // The inner entry carries the same unique base name plus everything after the
                    // first dot, so "informe - copia" contains "informe - copia.pdf" and "acta"
                    // contains "acta.v2.pdf".
                    zip.AddEntry(nombreArchivo + extension, contenidoArchivoEncriptado);
                    // The encrypted key is stored as text content under the extensionless name.
                    // btnDesencriptar_Click reads it back with File.ReadAllText after extraction.
                    zip.AddEntry(nombreKeyEncriptada, claveAes);
                    // The archive is written to the destination folder under the unique base name
                    // with no extension. That is why btnExaminarDesencriptar accepts only
                    // extensionless files.
                    zip.Save(carpetaDestino + "\\" + nombreArchivo);
                }
                return false;
            }
            catch (Exception ex)
            {
                Logging("Error Encriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                return true;
            }

        }

        /*Método para limpiar los campos de encriptación*/
        private void LimpiarCampos()
        {
            // Resets the encryption tab after success by disabling and restyling btnEncriptar
            // directly and emptying all three fields. The next browse click re-enables the button
            // through changeButtonEncriptador.
            try
            {
                btnEncriptar.Enabled = false;
                btnEncriptar.BackgroundImage = null;
                btnEncriptar.ForeColor = Color.Black;
                txtDocEncriptador.Text = "";
                txtCertificadoEncriptar.Text = "";
                txtCarpetaDestino.Text = "";
            }
            catch (Exception ex)
            {
                Logging("Error Encriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }

        }

        /*Evento para buscar archivo a desencriptar*/
        private void btnExaminarDesencriptar_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Multiselect = false;
                openFile.Title = "Seleccione un archivo";

                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    string extension = Path.GetExtension(openFile.FileName);

                    // Packages from ZipearArchivos carry no extension. Here "informe" is accepted
                    // and "informe.zip" is rejected.
                    if (!String.IsNullOrEmpty(extension))
                    {
                        MessageBox.Show("El documento seleccionado no es válido para desencriptar, intente con otro", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    txtDocDesencriptar.Text = openFile.FileName;
                    changeButtonDesencriptador(btnDesencriptar);
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /*Evento para buscar carpeta destino a desencriptar*/
        private void btnExaminarCarpetaDestinoDesencriptar_Click(object sender, EventArgs e)
        {
            try
            {
                files = null;
                // Any existing or newly created folder may serve as the extraction and output
                // location.
                FolderBrowserDialog openFolder = new FolderBrowserDialog();
                openFolder.ShowNewFolderButton = true;
                DialogResult result = openFolder.ShowDialog();

                if (result.Equals(DialogResult.OK))
                {
                    txtCarpetaDestinoDesencriptar.Text = openFolder.SelectedPath;
                    changeButtonDesencriptador(btnDesencriptar);
                }
            }
            catch (Exception ex)
            {
                Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
            }
        }

        /*Evento desencriptar archivo*/
        private void btnDesencriptar_Click(object sender, EventArgs e)
        {

            // ValidarDatosDesencriptacion also uses true to mean data is missing.
            if (ValidarDatosDesencriptacion())
            {
                MessageBox.Show("Ingrese todos los datos", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            else
            {
                try
                {
                    //Generamos datos de la ruta del documento y su extension
                    var path = txtDocDesencriptar.Text;
                    var extension = Path.GetExtension(path);

                    // Opens the current user's personal certificate store. With OpenExistingOnly
                    // the store is not created if it is absent.
                    X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly);

                    //Seleccionamos el certificado que desencriptará el documento
                    var cert = SeleccionarCertificado(store);

                    // Null means the user cancelled the selection dialog or closed it without
                    // picking a certificate.
                    if (cert == null)
                    {
                        MessageBox.Show("Debe seleccionar algún certificado para desencriptar", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    };

                    //Validamos que el certificado no se encuentre vencido
                    if (ValidarCertificado(cert))
                    {
                        // The same date check as encryption; a certificate not yet valid also gets
                        // this message.
                        MessageBox.Show("El certificado que intenta utilizar se encuentra vencido", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        changeButtonDesencriptador(btnDesencriptar);
                        return;
                    }

                    // This is the folder the entries are extracted into and also where the
                    // decrypted file is written, since both read the same text box.
                    var carpetaDestino = txtCarpetaDestinoDesencriptar.Text;
                    string nombreArchivoDocEncriptado = "";
                    var contenidoArchivoEncriptado = new byte[0];
                    string keyAesDesEncriptado = "";

                    // Extracts both entries into carpetaDestino and returns their final names
                    // under the keys "Key" and "Doc".
                    var archivos = DeZipearArchivos(path, carpetaDestino);

                    //Salimos del método :v
                    if (archivos == null)
                    {
                        // A null result means DeZipearArchivos has already logged the problem and
                        // shown a message.
                        return;
                    }

                    // A non-null result always has both keys. DeZipearArchivos requires exactly
                    // two entries, and two entries of the same kind would make Dictionary.Add
                    // throw there.
                    nombreArchivoDocEncriptado = archivos["Doc"];

                    //Agregamos try catch para eliminar los archivos extraídos de la carpeta seleccionada
                    try
                    {
                        //Leemos key Aes
                        keyAesDesEncriptado = File.ReadAllText(carpetaDestino + "\\" + archivos["Key"].ToString());

                        //Desencriptar la key aes con clave privada
                        var criptoAes = new CriptoUtilAES();
                        // Uses the selected certificate to recover the symmetric key string. With
                        // a certificate that does not match, this step is expected to throw, which
                        // the error message below hints at.
                        keyAesDesEncriptado = criptoAes.DesencriptaAsimetrica(keyAesDesEncriptado, cert);

                        //entregarle la key aes a la clase cripto para desencriptar la cripto logica
                        criptoAes = new CriptoUtilAES(keyAesDesEncriptado);

                        //Generar objeto Document Encriptado leyéndolo desde archivo
                        contenidoArchivoEncriptado = File.ReadAllBytes(carpetaDestino + "\\" + nombreArchivoDocEncriptado);

                        //desencriptar documento
                        contenidoArchivoEncriptado = criptoAes.DesencriptarAES(contenidoArchivoEncriptado);

                        //Crear archivo real
                        File.WriteAllBytes(txtCarpetaDestinoDesencriptar.Text + "\\" + nombreArchivoDocEncriptado, contenidoArchivoEncriptado);

                        //Mostramos mensaje "Exito" y abrimos archivo si le da al ok y eliminamos documento ingresado
                        if (MessageBox.Show("Desencriptación exitosa", "Desencriptación exitosa", MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                        {
                            // On OK the output folder is opened and the input package is deleted,
                            // so a successful run consumes the package.
                            Process.Start(txtCarpetaDestinoDesencriptar.Text);
                            File.Delete(path);
                        }
                        // Deletes the extracted key file and clears the tab; the decrypted
                        // document stays in the folder.
                        LimpiarDatosDesencriptacion(carpetaDestino, archivos);
                    }
                    catch (Exception ex)
                    {
                        // Passing true also deletes the extracted document file. Depending on
                        // where the failure happened, that file is still encrypted or already
                        // decrypted.
                        LimpiarDatosDesencriptacion(carpetaDestino, archivos, true);
                        Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                        MessageBox.Show("Ocurrió un error. Error: " + ex.Message + "\n¿Seleccionó el certificado correcto?", "Ocurrió un error en la desencriptacion", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        changeButtonDesencriptador(btnDesencriptar);
                    }
                }
                catch (Exception ex)
                {
                    // Errors reaching this outer catch, such as failing to open the certificate
                    // store, are logged without any message to the user.
                    Logging("Error multifirmador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                }
            }
        }

        /*Método para validar datos de desencriptación*/
        private bool ValidarDatosDesencriptacion()
        {
            try
            {
                // True when the package path or the destination folder is null or empty.
                if (String.IsNullOrEmpty(txtDocDesencriptar.Text)
                    || String.IsNullOrEmpty(txtCarpetaDestinoDesencriptar.Text))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logging("Error Desencriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }
        }

        /*Método para seleccionar el certificaco*/
        private X509Certificate2 SeleccionarCertificado(X509Store store)
        {
            try
            {
                // SingleSelection limits the dialog to one certificate, so the returned collection
                // holds either one certificate or none.
                var collection = X509Certificate2UI.SelectFromCollection(store.Certificates, "Seleccione un certificado para desencriptar", "Seleccione un certificado para desencriptar", X509SelectionFlag.SingleSelection);
                if (collection.Count == 1)
                {
                    // The store is closed on both return paths before the certificate or null goes
                    // back to the caller.
                    store.Close();
                    return collection[0];
                }
                store.Close();
                return null;
            }
            catch (Exception ex)
            {
                Logging("Error Desencriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }
        }

        /*Método para obtener el nombre del archivo a utilizar si ya se encuentra repetido*/

        public static string nombreArchivoExistente(Ionic.Zip.ZipEntry item, string rutaDestino)
        {
            // Renames a zip entry before extraction so it does not overwrite a file already in
            // rutaDestino. Example: "informe.pdf" becomes "informe - copia.pdf", then "informe -
            // copia (2).pdf". The extensionless "Key" becomes "Key - copia", then "Key - copia
            // (2)".
            string nombreManual = Path.GetFileNameWithoutExtension(item.FileName);

            var directory = new DirectoryInfo(rutaDestino);
            var archivosDestino = directory.GetFiles().ToList();




            string[] nombreArchivo = item.FileName.Split('.');
            string principal = nombreManual;
            string extension = "";
            if (!String.IsNullOrEmpty(Path.GetExtension(item.FileName)))
            {
                // Unlike the ZipFile overload, this takes the last extension through
                // Path.GetExtension, so "a.tar.gz" keeps ".gz".
                extension = Path.GetExtension(item.FileName);
            }

            var cont = 1;
            // The test re-reads the entry's updated FileName against a listing taken once, so the
            // loop stops at the first name not present at the start.
            while (archivosDestino.Where(file => file.Name.Equals(item.FileName)).Select(file => file.Name).ToList().Count > 0)
            {
                if (cont == 1)
                {
                    principal += " - copia";
                }
                else
                {
                    principal = nombreManual + " - copia (" + cont + ")";
                }

                item.FileName = principal + extension;
                cont += 1;
            }

            return item.FileName;
        }

        public static string nombreArchivoExistente(string nombreArchivoOriginal, string rutaDestino)
        {
            // Works only on strings and changes nothing on disk. The caller gets back a proposed
            // name built from the part before the first dot and the segment after it.
            string nombreManual = nombreArchivoOriginal;

            var directory = new DirectoryInfo(rutaDestino);
            var archivosDestino = directory.GetFiles().ToList();


            string[] nombreArchivo = nombreArchivoOriginal.Split('.');
            string principal = nombreArchivo[0];
            string extension = "";
            string nombreARetornar = "";
            if (!String.IsNullOrEmpty(Path.GetExtension(nombreArchivoOriginal)))
            {
                // As in the ZipFile overload, only the segment after the first dot is kept, so
                // "a.tar.gz" gives ".tar".
                extension = "." + nombreArchivo[1];
            }

            var cont = 1;
            // The loop tests the unchanged original name. With no match it returns an empty
            // string; with a match it always makes a second pass and returns
            // "x - copia - copia (2)" plus the extension.
            while (archivosDestino.Where(file => file.Name.Equals(nombreArchivoOriginal)).Select(file => file.Name).ToList().Count > 0)
            {
                if (cont == 1)
                {
                    principal += " - copia";
                }
                else
                {
                    nombreARetornar = principal + " - copia (" + cont + ")" + extension;
                    break;
                }

                nombreARetornar = principal + extension;
                cont += 1;
            }

            return nombreARetornar;

        }

        /*Método para desencriptar zip y sacar nombre documento y nombre keydes*/
        private Dictionary<string, string> DeZipearArchivos(string rutaZip, string rutaDestino)
        {
            // Extracts a package into rutaDestino and maps "Key" and "Doc" to the extracted file
            // names. It returns null after logging and showing a message when anything fails.
            Dictionary<string, string> archivos = new Dictionary<string, string>();

            try
            {
                using (ZipFile zip = ZipFile.Read(rutaZip))
                {
                    // A valid package has exactly two entries. Both are renamed against the
                    // destination folder before any extraction takes place.
                    if (zip.Count == 2)
                    {
                        zip[0].FileName = nombreArchivoExistente(zip[0], rutaDestino);
                        zip[1].FileName = nombreArchivoExistente(zip[1], rutaDestino);
                    }
                    else
                    {
                        throw new Exception("Seleccione un archivo válido");
                    }

                    foreach (ZipEntry item in zip)
                    {
                        // Resolves each renamed entry against the destination and rejects it if
                        // the full path lands outside, for example a name containing "..\".
                        if (!RutaDentroDeCarpeta(rutaDestino, item.FileName))
                        {
                            throw new Exception("Seleccione un archivo válido");
                        }

                        //obtenemos el nombre del archivo
                        item.Extract(rutaDestino);

                        // Entries are told apart only by extension. The key was stored as "Key",
                        // which keeps no extension even after renaming to "Key - copia", so it
                        // goes under "Key" and the other entry under "Doc".
                        if (String.IsNullOrEmpty(Path.GetExtension(item.FileName)))
                        {
                            archivos.Add("Key", item.FileName);
                        }
                        else
                        {
                            archivos.Add("Doc", item.FileName);
                        }
                    }
                }
                return archivos;
            }
            catch (Exception ex)
            {
                Logging("Error Desencriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                MessageBox.Show("Error del sistema, error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Null tells btnDesencriptar_Click to stop. The error message has already been
                // shown here.
                return null;
            }


        }

        /*Método para comprobar que un archivo queda dentro de la carpeta destino*/
        private static bool RutaDentroDeCarpeta(string carpeta, string nombre)
        {
            // Both paths are made absolute, and the folder gets a trailing separator before the
            // prefix test. Without the separator, folder C:\out would accept C:\output\x.txt.
            var baseCompleta = Path.GetFullPath(carpeta);
            if (!baseCompleta.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseCompleta += Path.DirectorySeparatorChar;
            }
            // Example: folder C:\out with name ..\x.txt resolves to C:\x.txt, which does not start
            // with C:\out\, so the result is false.
            var rutaCompleta = Path.GetFullPath(Path.Combine(carpeta, nombre));
            // The prefix test ignores case, in line with Windows paths.
            return rutaCompleta.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
        }

        /*Método para limpiar campos de desencriptación*/
        private void LimpiarDatosDesencriptacion(string rutaDestino, Dictionary<string, string> archivos, bool? borrarArchivo = null)
        {
            // The button is disabled and restyled first, so it ends up disabled even if a deletion
            // below throws.
            btnDesencriptar.Enabled = false;
            btnDesencriptar.BackgroundImage = null;
            btnDesencriptar.ForeColor = Color.Black;
            btnDesencriptar.Enabled = false;

            try
            {
                // Only an explicit true deletes the extracted document; null, the default, and
                // false leave it in place.
                if (borrarArchivo == true)
                {
                    //se elimina el documento en caso de no encontrar un certificado
                    File.Delete(rutaDestino + "\\" + archivos["Doc"].ToString());
                }
                //se elimina la key
                File.Delete(rutaDestino + "\\" + archivos["Key"].ToString());
                txtDocDesencriptar.Text = "";
                txtCarpetaDestinoDesencriptar.Text = "";
            }
            catch (Exception ex)
            {
                Logging("Error Desencriptador. Source: " + ex.Source + " ---- Metodo: " + ex.TargetSite + " ---- Mensaje: " + ex.Message + " ---- InnerException: " + ex.InnerException + " ---- HelpLink: " + ex.HelpLink + " ---- StackTrace: " + ex.StackTrace);
                throw ex;
            }

        }

        /// <summary>
        /// Appends one entry to a daily log file and creates the folder chain under the roaming
        /// application data folder if needed. The path is Firmar\Logs\year\month
        /// name\Log-dd-MM-yyyy.txt.
        /// </summary>
        private void Logging(string log)
        {
            try
            {
                DateTime ahora = DateTime.Now;
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                // The month folder name comes from the current culture, so the same month can land
                // in differently named folders under different UI cultures.
                String mes = culture.DateTimeFormat.GetMonthName(ahora.Month);

                string Folder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Logs";
                string FolderAnio = Folder + "\\" + ahora.Year.ToString();
                string FolderMes = FolderAnio + "\\" + mes;
                string rutaLog = FolderMes + "\\Log-" + string.Format("{0:dd-MM-yyyy}", ahora.Date) + ".txt";

                //builds the folder structure
                if (!Directory.Exists(Folder))
                {
                    Directory.CreateDirectory(Folder);
                }
                if (!Directory.Exists(FolderAnio))
                {
                    Directory.CreateDirectory(FolderAnio);
                }
                if (!Directory.Exists(FolderMes))
                {
                    Directory.CreateDirectory(FolderMes);
                }

                if (!File.Exists(rutaLog))
                {
                    FileStream file = File.Create(rutaLog);
                    file.Close();
                }

                StringBuilder escribir = new StringBuilder();
                // Each entry is a header line with the local timestamp, the message, then a long
                // dash separator line.
                escribir.Append(" ----- " + ahora.ToString() + " ----- ");
                escribir.AppendLine("");
                escribir.Append(log);
                escribir.AppendLine("");
                escribir.AppendLine("----------------------------------------------------------------------------------------------------------------");

                using (StreamWriter sw = File.AppendText(rutaLog))
                {
                    sw.Write(escribir.ToString());
                }

            }
            catch (Exception ex)
            {
                // Callers invoke Logging from their own catch blocks. An exception here, such as
                // an unwritable folder, therefore escapes from those catch blocks.
                throw ex;
            }
        }
    }
}
