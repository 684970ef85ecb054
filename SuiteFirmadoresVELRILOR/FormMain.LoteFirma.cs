/*
 * Runs the batch-signing screen of FormMain. btnFirmar_Click goes through the list of valid PDFs
 * and calls the PDF business signer once or twice for each file. It reports each result to the
 * file grid, to a log file for the run and to textBoxResultDos. The signing settings come from
 * form state that the other handlers here keep up to date: the location buttons store positions,
 * the document-type combos reset them, and the profile combo handler keeps perfilVacio and the
 * text boxes in step with certificate 1. The delete buttons remove one entry from _listaPerfiles,
 * serialize the list to JSON, pass it to AgregarNodo with the EditarDocumento.xml path, and reload
 * both profile combos. outputBox_TextChanged and the profile combo handler both switch the Next
 * button on or off.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belleria.Data;
using Belleria.Utilities;
using SuiteFirmadoresVELRILOR.Properties;
using System.Xml;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using Belleria.Utilities.Entities;
using System.Diagnostics;
using Belleria.Business;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace SuiteFirmadoresVELRILOR
{
    public partial class FormMain
    {
              /// <summary>
              /// Signs every PDF in listaValida with certificate 1 and, when chk2Cert is checked,
              /// signs the same file again with certificate 2. Each file's result goes to the grid,
              /// the log file and textBoxResultDos. Any exception ends the whole run: it is written
              /// through Logging, shown to the user, and Next is left as "Cerrar".
              /// </summary>
              private void btnFirmar_Click(object sender, EventArgs e)
        {
            try
            {
                showDocumentsLisLoaded();
                Singleton.Instance.respuesta = false;
                // Controls that could start a second run or change the setup are disabled first.
                // Application.DoEvents inside the loop lets enabled controls react during the run,
                // so these must stay off until the run ends.
                Cursor.Current = Cursors.WaitCursor;
                textBoxResultDos.Visible = true;
                // Starting with an empty builder matches the escritoEnLog value of 0 set in each
                // pass, so the first log write starts at offset 0.
                myStringBuilder.Clear();
                btnFirmar.Enabled = false;
                changeButtonFirmarMF();
                chkTimeStamp.Enabled = false;
                btnSiguiente.Enabled = false;
                changeButtonMF();

                string inputFilesPath = inputBox.Text;

                btnAtras.Visible = false;

                // The body runs once for each true result from WaitForFile. A signing error leaves
                // through the marker check after the file loop. A successful pass clears the
                // builder and the lists, and then the condition is tested again.
                while (WaitForFile(inputFilesPath))
                {
                    // The second-signature settings are reset on every pass. They stay null or
                    // empty when chk2Cert is unchecked and are read only inside the chk2Cert
                    // branches of the loop.
                    Perfil perfilSeleccionado = null;
                    Perfil perfilSeleccionado2 = null;
                    DigitalCertificate dcFirmaDos = null;
                    DigitalSign digitalSignFirmaDos = null;
                    MetaData metaDataFirmaDos = null;
                    string paginaFirmaDos = "";
                    EnableButtons(false);

                    if (chk2Cert.Checked)
                    {
                        // Index 0 of the profile combo is the unsaved placeholder. In that case
                        // the shared perfilVacio2 object takes its serial number and name from the
                        // selected certificate, so the signing setup always has a serial number.
                        if (comboPerfil2.SelectedIndex == 0)
                        {
                            var cert = (DigitalCertificate)comboBoxCertificate2.SelectedItem;
                            perfilVacio2.serialNumber = cert.SerialNumber;
                            perfilVacio2.nombrePerfil = cert.Name;
                            perfilSeleccionado2 = perfilVacio2;
                        }
                        else
                        {
                            perfilSeleccionado2 = (Perfil)comboPerfil2.SelectedItem;
                        }

                        // The certificate object is built from the profile's serial number plus
                        // the combo's display text and selected value. A null SelectedValue makes
                        // ToString throw, and the run then ends in the catch.
                        dcFirmaDos = new DigitalCertificate(perfilSeleccionado2.serialNumber, comboBoxCertificate2.Text, comboBoxCertificate2.SelectedValue.ToString());
                        

                        // The stamp image comes from the profile's stored imagen through
                        // obtenerImagen. For the placeholder it is whatever perfilVacio2 holds,
                        // because only its serial number and name are updated above.
                        digitalSignFirmaDos = new DigitalSign(txtRazonCert2.Text, txtContactoCert2.Text, txtUbicacionCert2.Text, chkFirmaVisibleCert2.Checked, perfilSeleccionado2.obtenerImagen(perfilSeleccionado2.imagen));
                        // getMetadata is called once per pass for each certificate, not once per
                        // file.
                        metaDataFirmaDos = getMetadata();

                        // When no page is selected the page is an empty string, and Sign receives
                        // it unchanged.
                        if (comboBoxPaginasCert2.SelectedItem == null)
                            paginaFirmaDos = "";
                        else
                            paginaFirmaDos = comboBoxPaginasCert2.SelectedItem.ToString();
                    }

                    // The same placeholder rule as for certificate 2, here using the shared
                    // perfilVacio for certificate 1.
                    if (comboPerfil1.SelectedIndex == 0)
                    {

                        var cert = (DigitalCertificate)comboBoxCertificates1.SelectedItem;
                        perfilVacio.serialNumber = cert.SerialNumber;
                        perfilVacio.nombrePerfil = cert.Name;
                        perfilSeleccionado = perfilVacio;
                    }
                    else
                    {
                        perfilSeleccionado = (Perfil)comboPerfil1.SelectedItem;
                    }
                    // All first-signature settings are built once per pass, before the file loop,
                    // so every file in listaValida is signed with the same certificate, texts and
                    // page.
                    var dcSeleccionado = new DigitalCertificate(perfilSeleccionado.serialNumber, comboBoxCertificates1.Text, comboBoxCertificates1.SelectedValue.ToString());
                    var digitalSignSeleccionado = new DigitalSign(Reasontext.Text, Contacttext.Text, Locationtext.Text, checkBoxSignatureVisible.Checked, perfilSeleccionado.obtenerImagen(perfilSeleccionado.imagen));
                    MetaData metaDataSeleccionado = getMetadata();
                    string paginaSeleccionada;

                    if (comboBoxPaginas.SelectedItem == null)
                        paginaSeleccionada = "";
                    else
                        paginaSeleccionada = comboBoxPaginas.SelectedItem.ToString();

                    // Substring keeps the leading separator. For example, an input folder
                    // "C:\Docs\Lote" gives "\Lote". The log path then becomes LocalUserAppDataPath
                    // + "\Lote" + the time stamp + ".txt". The "hh" in the stamp is the 12-hour
                    // clock. If the path has no separator, strLogFilePath stays empty.
                    int lastIndexOf = inputBox.Text.LastIndexOf(Path.DirectorySeparatorChar);
                    String strLogFilePath = string.Empty;

                    if (lastIndexOf != -1)
                    {
                        string path = inputBox.Text.Substring(lastIndexOf);

                        strLogFilePath = System.Windows.Forms.Application.LocalUserAppDataPath + path + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ".txt";
                    }

                    // controlNoti counts files since the last screen reset. It is raised before
                    // signing, so the reset branch first runs on the 1001st file: after 1000
                    // increments it equals 1000, which is not greater than 1000.
                    int controlNoti = 0;
                    // Length of myStringBuilder already written to the log file.
                    int escritoEnLog = 0;
                    // This is the row count before any signing. It caps how many leading rows the
                    // clean-up below may remove.
                    int controlGVfila = gvArchivos.Rows.Count;

                    // Marks corrupt files with the cross icon. Row i of gvArchivos is taken to be
                    // files[i], and files are matched to listaCorrupta by Name only, so every file
                    // in files whose name matches a corrupt one has its row marked.
                    if (listaCorrupta.Count > 0)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            var corruptos = listaCorrupta.Where(file => file.Name == files[i].Name).ToList();
                            if (corruptos.Count > 0)
                            {
                                gvArchivos.Rows[i].Cells[1].Value = Resources.cruz;
                            }
                        }
                    }
                    // Only files in listaValida are signed. Corrupt files are marked in the grid
                    // above and are not passed to Sign.
                    foreach (var item in listaValida)
                    {

                        // Processes pending window messages so the grid and the text box repaint
                        // between files. It also lets any still-enabled control handle clicks
                        // during the run.
                        Application.DoEvents();
                        controlNoti++;
                        // contArch is a field and is not reset in this method, so it keeps
                        // counting across passes and across runs.
                        contArch++;

                        // myStringBuilder is passed by ref and the signer appends its report to
                        // it. It is cleared only after the whole batch has finished, so only the
                        // part added since the last write goes to the log file.
                        if (FactoryBusiness.GetPdfFileBusiness().Sign(item.FullName, outputBox.Text, dcSeleccionado, digitalSignSeleccionado, metaDataSeleccionado, ref myStringBuilder, posicionX, posicionY, paginaSeleccionada, chkTimeStamp.Checked, true))
                        {
                            // Writes only the text added since the last write. With escritoEnLog
                            // at 120 and a builder length of 200, ToString(120, 80) appends
                            // characters 120 to 199, and escritoEnLog becomes 200. AppendAllText
                            // creates the log file on the first write.
                            File.AppendAllText(strLogFilePath, myStringBuilder.ToString(escritoEnLog, myStringBuilder.Length - escritoEnLog));
                            escritoEnLog = myStringBuilder.Length;
                            // Once controlNoti passes 1000, the result box is wiped and restarted
                            // with a short progress line so it stops growing. controlNoti then
                            // goes back to 0, and the next reset comes 1001 files later.
                            if (controlNoti > 1000)
                            {
                                textBoxResultDos.Text = string.Empty;
                                textBoxResultDos.AppendText("Firmado de 1000 documentos..." + Environment.NewLine);
                                textBoxResultDos.AppendText("Firmando " + item.Name + ", ");

                                // Before the signed file's row is ticked, rows whose first cell
                                // holds the not-found message are removed.
                                for (int fila = 0; fila < gvArchivos.Rows.Count; fila++)
                                {
                                    if (gvArchivos.Rows[fila].Cells[0].Value.ToString().Contains("Archivos no encontrados"))
                                    {
                                        gvArchivos.Rows.RemoveAt(fila);
                                    }
                                }

                                // Finds the position in files of the signed file by name and ticks
                                // the grid row at that position. indices[0] is the first file with
                                // that name. A name not found in files leaves the grid unchanged.
                                var indices = files.Where(file => file.Name == item.Name)
                                   .Select(file => Array.IndexOf(files, file))
                                   .ToList();
                                if (indices.Count > 0)
                                {
                                    gvArchivos.Rows[indices[0]].Cells[1].Value = Resources.check;
                                }
                                controlNoti = 0;
                            }
                            else
                            {
                                // Removes not-found rows only from the top of the grid. Row 0 is
                                // checked at most controlGVfila times, and the loop stops at the
                                // first other row. For example, with two message rows above the
                                // file rows, both are removed, and the third check finds a file
                                // row and breaks.
                                for (int fila = 0; fila <= controlGVfila - 1; fila++)
                                {
                                    if (gvArchivos.Rows[0].Cells[0].Value.ToString().Contains("Archivos no encontrados"))
                                    {
                                        gvArchivos.Rows.RemoveAt(0);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                var indices = files.Where(file => file.Name == item.Name)
                                     .Select(file => Array.IndexOf(files, file))
                                     .ToList();
                                if (indices.Count > 0)
                                {
                                    gvArchivos.Rows[indices[0]].Cells[1].Value = Resources.check;
                                }
                            }
                        }
                        else
                        {
                            // The marker text written here is what the check after the loop looks
                            // for. The break skips the remaining files and also the second
                            // signature of this file.
                            textBoxResultDos.AppendText("Se produjo un error al procesar la firma" + Environment.NewLine);
                            btnFirmar.Visible = false;

                            break;
                        }

                        // Second signature: the once-signed copy is moved from outputBox into
                        // inputBox under the file's name. Sign then reads item.FullName and writes
                        // into outputBox again.
                        if (chk2Cert.Checked)
                        {
                            var rutaFirmado = System.IO.Path.Combine(outputBox.Text, item.Name);
                            var rutaFirmadoEnOrigen = System.IO.Path.Combine(inputBox.Text, item.Name);

                            System.IO.File.Move(rutaFirmado, rutaFirmadoEnOrigen);


                            // Uses the second certificate's settings and its own position,
                            // posicionXCert2 and posicionYCert2. The log write that follows
                            // continues from the same escritoEnLog offset, so both reports reach
                            // the log in order.
                            if (FactoryBusiness.GetPdfFileBusiness().Sign(item.FullName, outputBox.Text, dcFirmaDos, digitalSignFirmaDos, metaDataFirmaDos, ref myStringBuilder, posicionXCert2, posicionYCert2, paginaFirmaDos, chkTimeStamp.Checked, true))
                            {
                                File.AppendAllText(strLogFilePath, myStringBuilder.ToString(escritoEnLog, myStringBuilder.Length - escritoEnLog));
                                escritoEnLog = myStringBuilder.Length;
                                // controlNoti is not raised for the second signature, so this
                                // check sees the value left after the first signature of the same
                                // file.
                                if (controlNoti > 1000)
                                {
                                    textBoxResultDos.Text = string.Empty;
                                    textBoxResultDos.AppendText("Firmado de 1000 documentos..." + Environment.NewLine);
                                    textBoxResultDos.AppendText("Firmando " + item.Name + ", ");

                                    for (int fila = 0; fila < gvArchivos.Rows.Count; fila++)
                                    {
                                        if (gvArchivos.Rows[fila].Cells[0].Value.ToString().Contains("Archivos no encontrados"))
                                        {
                                            gvArchivos.Rows.RemoveAt(fila);
                                        }
                                    }

                                    var indices = files.Where(file => file.Name == item.Name)
                                     .Select(file => Array.IndexOf(files, file))
                                     .ToList();
                                    if (indices.Count > 0)
                                    {
                                        gvArchivos.Rows[indices[0]].Cells[1].Value = Resources.check;
                                    }
                                    controlNoti = 0;
                                }
                                else
                                {
                                    for (int fila = 0; fila <= controlGVfila - 1; fila++)
                                    {
                                        if (gvArchivos.Rows[0].Cells[0].Value.ToString().Contains("Archivos no encontrados"))
                                        {
                                            gvArchivos.Rows.RemoveAt(0);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    var indices = files.Where(file => file.Name == item.Name)
                                  .Select(file => Array.IndexOf(files, file))
                                  .ToList();
                                    if (indices.Count > 0)
                                    {
                                        gvArchivos.Rows[indices[0]].Cells[1].Value = Resources.check;
                                    }
                                }
                            }
                            else
                            {
                                // This message has no trailing newline, but it still contains the
                                // marker that is checked after the loop.
                                textBoxResultDos.AppendText("Se produjo un error al procesar la firma");
                                btnFirmar.Visible = false;
                              
                                break;
                            }

                        }


                    }
                    // The whole report of the pass is added to the box at once after the loop,
                    // after any progress lines written during it.
                    textBoxResultDos.AppendText(myStringBuilder.ToString());

                    // A failure is detected only by finding the marker text in the box. On failure
                    // the builder and the lists are kept, Next becomes Cerrar, and the while loop
                    // ends.
                    if (textBoxResultDos.Text.Contains("Se produjo un error al procesar la firma"))
                    {
                        btnFirmar.Visible = false;
                        btnSiguiente.Text = "Cerrar";
                        btnSiguiente.Enabled = true;
                        changeButtonMF();
                        break;
                    } else
                    {
                        // On success the log path is shown, and the builder is emptied so the next
                        // pass starts at log offset 0. files, listaValida and listaCorrupta are
                        // all reset.
                        textBoxResultDos.AppendText("Archivo Log creado : " + strLogFilePath + Environment.NewLine);
                        myStringBuilder.Remove(0, myStringBuilder.Length);
                        files = null;

                        // The all-signed message appears only when no file was marked corrupt in
                        // this pass.
                        if (listaCorrupta.Count == 0)
                        {
                            MessageBox.Show("Todos los documentos fueron firmados correctamente!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            changeButtonAtrasMF();
                        }

                        listaValida.Clear();
                        listaCorrupta.Clear();
                        btnSiguiente.Enabled = true;
                        btnSiguiente.Text = "Cerrar";
                        // Next is re-enabled and reads Cerrar. Firmar, the time-stamp box and
                        // Atrás, which were switched off at the start, are not restored in this
                        // method.
                        btnSiguiente.BackgroundImage = Resources.boton_siguiente;
                        btnSiguiente.ForeColor = Color.White;
                    }
                }
                // This line is reached only after the while loop ends. When an exception is thrown
                // it is skipped, and the catch resets the cursor itself.
                Cursor.Current = Cursors.Default;
            }
            catch (System.Exception ex)
            {
                // String.Concat over an object array turns each part into text and writes null
                // parts as empty, so a missing InnerException or HelpLink leaves a blank field in
                // the log line.
                Logging(String.Concat(new object[]
                {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                }));
                Cursor.Current = Cursors.Default;
                // After any exception the screen is left in the same closing state as a signing
                // failure: Firmar is hidden and Next is enabled as Cerrar.
                btnFirmar.Visible = false;
                btnSiguiente.Text = "Cerrar";
                btnSiguiente.Enabled = true;
                changeButtonMF();
                MessageBox.Show("Se produjo un error al procesar la firma: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region botonesLocalizacion
        private void cmdLocalizar_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the position picker over the preview document. The reference height and
                // width are read into shared fields before the dialog is shown. The chosen values
                // come from getPorcX and getPorcY after the modal dialog closes and become the
                // first signature's position in btnFirmar_Click.
                Fd.FormLocation formLocation = new Fd.FormLocation(pdfVistaPrevia);

                ReferenciaExternaHeight = formLocation.ReturnReferenciaExternaHeight();
                ReferenciaExternaWidth = formLocation.ReturnReferenciaExternaWidth();

                formLocation.ShowDialog();
                posicionX = formLocation.getPorcX();
                posicionY = formLocation.getPorcY();

                // A form shown with ShowDialog is not disposed when it closes, so it is disposed
                // here once its values have been read.
                formLocation.Dispose();
            }
            catch(Exception ex)
            {
                // Errors are only shown to the user. posicionX and posicionY keep their earlier
                // values unless the failure happened after they were set.
                MessageBox.Show(ex.Message, "Error al querer localizar la firma");
            }

        }

        private void cmdLocalizarCert2_Click(object sender, EventArgs e)
        {
            try
            {
                // This is the same picker as cmdLocalizar_Click, but the result goes to
                // posicionXCert2 and posicionYCert2 for the second signature. Both handlers
                // overwrite the same ReferenciaExterna fields.
                Fd.FormLocation formLocation = new Fd.FormLocation(pdfVistaPrevia);

                ReferenciaExternaHeight = formLocation.ReturnReferenciaExternaHeight();
                ReferenciaExternaWidth = formLocation.ReturnReferenciaExternaWidth();

                formLocation.ShowDialog();
                posicionXCert2 = formLocation.getPorcX();
                posicionYCert2 = formLocation.getPorcY();

                formLocation.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error al querer localizar la firma");
            }
        }

        private void comboBoxTipoDocumento_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Index 0 lets the user place the signature and first clears any earlier position
                // to 0, 0. Other indexes only disable the button and keep whatever posicionX and
                // posicionY hold, and btnFirmar_Click still passes those values to Sign.
                if (comboBoxTipoDocumento.SelectedIndex == 0)
                {
                    cmdLocalizar.Enabled = true;
                    posicionX = 0;
                    posicionY = 0;
                }
                else
                {
                    cmdLocalizar.Enabled = false;
                }
            }
            catch (System.Exception ex)
            {
                Logging(String.Concat(new object[]
                {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                }));
            }
        }

        private void comboBoxTipoDocumentoCert2_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The same rule, applied to the second signature's button and position fields.
                if (comboBoxTipoDocumentoCert2.SelectedIndex == 0)
                {
                    cmdLocalizarCert2.Enabled = true;
                    posicionXCert2 = 0;
                    posicionYCert2 = 0;
                }
                else
                {
                    cmdLocalizarCert2.Enabled = false;
                }
            }
            catch (System.Exception ex)
            {
                Logging(String.Concat(new object[]
                {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                }));
            }
        }

        #endregion



        private void outputBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Runs on every change to outputBox. Nothing happens while either box is empty, so
                // lblDestino and the Next button keep their earlier state.
                if (inputBox.Text != "" && outputBox.Text != "")
                {
                    lblDestino.ForeColor = Color.Black;

                    // Only text identical to inputBox.Text counts as the same folder.
                    if (inputBox.Text == outputBox.Text)
                    {
                        // Clearing outputBox raises this handler again. With an empty output box
                        // that nested call does nothing, so it does not repeat.
                        outputBox.Text = "";
                        MessageBox.Show("No se puede colocar la misma carpeta de origen y de destino!", "Seleccione una ruta distinta!", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        btnSiguiente.Enabled = false;
                        changeButtonMF();
                    }
                    else
                    {                      
                        btnSiguiente.Enabled = true;
                        changeButtonMF();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logging(String.Concat(new object[]
                {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                }));
            }

        }

        #region botonesABC

        private void btnGuardar_Click(object sender, EventArgs e)
        {
            try
            {
                // Two-step button: the first click unlocks the three text boxes and switches the
                // icon to the save image. A click while the boxes are enabled saves through
                // CrearModificarPerfil.
                if (!Reasontext.Enabled)
                {
                    Reasontext.Enabled = true;
                    Contacttext.Enabled = true;
                    Locationtext.Enabled = true;
                    btnGuardar.Image = guardar;
                }
                else
                {
                    // Unlike the second-certificate handler, this handler does not lock the boxes
                    // again after saving.
                    CrearModificarPerfil(comboPerfil1, comboBoxCertificates1, Reasontext, Contacttext, Locationtext);
                }
            }
            catch (System.Exception ex)
            {
                Logging(String.Concat(new object[]
                {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                }));
            }
        }

        private void btnGuardarPerfil2_Click(object sender, EventArgs e)
        {
            try
            {
                if (!txtRazonCert2.Enabled)
                {
                    txtRazonCert2.Enabled = true;
                    txtContactoCert2.Enabled = true;
                    txtUbicacionCert2.Enabled = true;
                    btnGuardarPerfil2.Image = guardar;
                }
                else
                {
                    // After saving, the boxes are locked again, so the next click starts again
                    // with the unlock step.
                    CrearModificarPerfil(comboPerfil2, comboBoxCertificate2, txtRazonCert2, txtContactoCert2, txtUbicacionCert2);
                    txtRazonCert2.Enabled = false;
                    txtContactoCert2.Enabled = false;
                    txtUbicacionCert2.Enabled = false;
                }
            }
            catch (System.Exception ex)
            {
                Logging(String.Concat(new object[]
                {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                }));
            }
    }

        private void btnBorrar_Click(object sender, EventArgs e)
        {
            // Two modes. If the placeholder is selected and any text has been typed, the button
            // only offers to clear that text and bring back the + button. Otherwise it tries to
            // delete the selected saved profile. The placeholder with all three boxes empty
            // reaches the refusal message below.
            if (comboPerfil1.SelectedIndex == 0 && (Reasontext.Text != "" || Contacttext.Text != "" || Locationtext.Text != ""))
            {
                DialogResult dr = MessageBox.Show("Desea borrar los datos ingresados?", "Borrar datos", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                if (dr == DialogResult.Yes)
                {
                    limpiarTxts(Reasontext, Contacttext, Locationtext);
                    Reasontext.Enabled = false;
                    Contacttext.Enabled = false;
                    Locationtext.Enabled = false;
                    btnNuevoMF1.Visible = true;
                    btnGuardar.Visible = false;
                    btnBorrar.Visible = false;
                }
                else
                {

                }
            }
            else
            {
                try
                {
                    if (comboPerfil1.SelectedIndex >= 1)
                    {
                        var js = new JavaScriptSerializer();
                        // The XML file is read into a DataSet before the user is asked, so a
                        // missing or unreadable file ends in the catch with the refusal message,
                        // and nothing is deleted.
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml";

                        XmlTextReader xmlreader = new XmlTextReader(path);
                        xmlreader.XmlResolver = null;
                        DataSet ds = new DataSet();
                        ds.ReadXml(xmlreader);
                        // Closed at once, so a cancelled or failed delete leaves the file free.
                        xmlreader.Close();

                        DialogResult dr = MessageBox.Show("Desea ELIMINAR el perfil existente ?", "Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                        if (dr == DialogResult.OK)
                        {

                            Perfil seleccionado = (Perfil)comboPerfil1.SelectedItem;

                            // Removes only the first profile with a matching name and certificate.
                            // The break is required because changing _listaPerfiles during foreach
                            // would throw on the next iteration.
                            foreach (Perfil p in _listaPerfiles)
                            {
                                if (p.nombrePerfil == seleccionado.nombrePerfil && p.serialNumber == seleccionado.serialNumber)
                                {
                                    _listaPerfiles.Remove(p);
                                    break;
                                }
                            }
                            // The whole remaining list is serialized to JSON and passed with the
                            // file path to AgregarNodo.
                            string strJSON = js.Serialize(_listaPerfiles);
                            // The reader was already closed right after reading, so this second
                            // Close does nothing.
                            xmlreader.Close();
                            AgregarNodo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml", strJSON);
                            // Both profile combos are reloaded from cargarComboPerfiles, each with
                            // its own certificate's selected value, because both are filled from
                            // the same list. Assigning a new DataSource can change the selection
                            // and raise that combo's SelectedIndexChanged handler.
                            comboPerfil1.DataSource = cargarComboPerfiles(comboBoxCertificates1.SelectedValue.ToString());
                            comboPerfil1.DisplayMember = "nombrePerfil";

                            comboPerfil2.DataSource = cargarComboPerfiles(comboBoxCertificate2.SelectedValue.ToString());
                            comboPerfil1.DisplayMember = "nombrePerfil";
                        }
                    }
                    else
                    {
                        DialogResult dr = MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure while reading, saving or reloading is logged and reported with
                    // the same message as the refusal case.
                    Logging(String.Concat(new object[]
                    {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                    }));
                    DialogResult dr = MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
        }

        private void btnBorrarPerfil2_Click(object sender, EventArgs e)
        {
            // The same two modes as btnBorrar_Click, applied to the second certificate's profile
            // combo and text boxes.
            if (comboPerfil2.SelectedIndex == 0 && (txtRazonCert2.Text != "" || txtContactoCert2.Text != "" || txtUbicacionCert2.Text != ""))
            {
                DialogResult dr = MessageBox.Show("Desea borrar los datos ingresados?", "Borrar datos", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                if (dr == DialogResult.Yes)
                {
                    limpiarTxts(txtRazonCert2, txtContactoCert2, txtUbicacionCert2);
                    txtRazonCert2.Enabled = false;
                    txtContactoCert2.Enabled = false;
                    txtUbicacionCert2.Enabled = false;
                    btnNuevoMF2.Visible = true;
                    btnGuardarPerfil2.Visible = false;
                    btnBorrarPerfil2.Visible = false;
                }
                else
                {

                }


            }
            else
            {

                try
                {
                    if (comboPerfil2.SelectedIndex >= 1)
                    {
                        var js = new JavaScriptSerializer();
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml";

                        XmlTextReader xmlreader = new XmlTextReader(path);
                        xmlreader.XmlResolver = null;
                        DataSet ds = new DataSet();
                        ds.ReadXml(xmlreader);
                        // Closed at once, so a cancelled or failed delete leaves the file free.
                        xmlreader.Close();

                        DialogResult dr = MessageBox.Show("Desea ELIMINAR el perfil existente ?", "Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                        if (dr == DialogResult.OK)
                        {

                            Perfil seleccionado = (Perfil)comboPerfil2.SelectedItem;

                            // Removes the first entry that matches both name and serial number
                            // from the list shared with profile 1. The reload below refreshes both
                            // combos from that list.
                            foreach (Perfil p in _listaPerfiles)
                            {
                                if (p.nombrePerfil == seleccionado.nombrePerfil && p.serialNumber == seleccionado.serialNumber)
                                {
                                    _listaPerfiles.Remove(p);
                                    break;

                                }
                            }
                            string strJSON = js.Serialize(_listaPerfiles);
                            // This Close repeats the one made right after reading and has no
                            // further effect.
                            xmlreader.Close();
                            AgregarNodo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\Xml\\EditarDocumento.xml", strJSON);
                            comboPerfil1.DataSource = cargarComboPerfiles(comboBoxCertificates1.SelectedValue.ToString());
                            comboPerfil1.DisplayMember = "nombrePerfil";

                            comboPerfil2.DataSource = cargarComboPerfiles(comboBoxCertificate2.SelectedValue.ToString());
                            comboPerfil1.DisplayMember = "nombrePerfil";
                        }
                    }
                    else
                    {
                        DialogResult dr = MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (System.Exception ex)
                {
                    Logging(String.Concat(new object[]
                    {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                    }));

                    DialogResult dr = MessageBox.Show("No se puede eliminar el perfil seleccionado.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
        }

        #endregion

        #region Combobox (Perfil y Certificados)

        private void comboPerfil_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any index other than 0 is a saved profile. The boxes are locked, the pencil icon
                // offers editing, delete is shown, and the tooltip shows the full profile name.
                if (comboPerfil1.SelectedIndex != 0)
                {
                    btnBorrar.Enabled = true;
                    btnBorrar.Visible = true;
                    btnGuardar.Visible = true;
                    btnGuardar.Image = lapiz;
                    Reasontext.Enabled = false;
                    Contacttext.Enabled = false;
                    Locationtext.Enabled = false;
                    btnBorrar.Enabled = true;
                    btnNuevoMF1.Visible = false;
                    Perfil seleccionado = (Perfil)comboPerfil1.SelectedItem;
                    toolTip1.SetToolTip(comboPerfil1, seleccionado.nombrePerfil);

                }
                else
                {
                    // Index 0 is the placeholder. The boxes are cleared and locked, only the +
                    // button remains, and perfilVacio takes the serial number and name of
                    // certificate 1. A null certificate selection makes cert.SerialNumber throw,
                    // which skips the rest of the handler and goes to the catch.
                    limpiarTxts(Reasontext, Contacttext, Locationtext);
                    Reasontext.Enabled = false;
                    Contacttext.Enabled = false;
                    Locationtext.Enabled = false;
                    btnGuardar.Visible = false;
                    btnBorrar.Enabled = false;
                    btnBorrar.Visible = false;
                    btnNuevoMF1.Visible = true;

                    var cert = (DigitalCertificate)comboBoxCertificates1.SelectedItem;
                    perfilVacio.serialNumber = cert.SerialNumber;
                    perfilVacio.nombrePerfil = cert.Name;

                    toolTip1.SetToolTip(comboPerfil1, "Haga click en el botón (+) para crear un nuevo perfil");
                }

                // Next is enabled only when certificate 1 has a real choice, and certificate 2 as
                // well when chk2Cert is checked. Index 0 and -1 (nothing selected) both count as
                // no choice. For example, with chk2Cert checked and comboBoxCertificate2 at index
                // 0, Next stays disabled whatever certificate 1 holds.
                if (chk2Cert.Checked == false)
                {
                    if (comboBoxCertificates1.SelectedIndex != 0 && comboBoxCertificates1.SelectedIndex != -1)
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
                    if (comboBoxCertificates1.SelectedIndex != 0 && comboBoxCertificates1.SelectedIndex != -1 && 
                        comboBoxCertificate2.SelectedIndex != 0 && comboBoxCertificate2.SelectedIndex != -1)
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

                Perfil p = null;

                // SelectedItem is cast inside its own try. If it is not a Perfil the cast throws,
                // the empty catch absorbs it, and p stays null, so no fields are filled.
                try
                {
                    p = (Perfil)comboPerfil1.SelectedItem;
                }
                catch (Exception)
                {
                }

                // A saved profile fills the text boxes and selects its certificate by serial
                // number. ResetCombo is cleared before that selection changes. Probadora,
                // NumeroCertificado and ImagenPerfil store the profile's data in form fields.
                if (p != null && p.nombrePerfil != null && p.nombrePerfil != "(Nuevo Perfil)")//lleenado de datos
                {
                    ResetCombo = false;
                    comboBoxCertificates1.SelectedValue = p.serialNumber;
                    Reasontext.Text = p.razon;
                    Locationtext.Text = p.ubicacion;
                    Contacttext.Text = p.contacto;
                    Probadora = true;
                    NumeroCertificado = p.serialNumber;
                    ImagenPerfil = p.imagen;
                }
                else if (p != null && p.nombrePerfil == "(Nuevo Perfil)")
                {
                    var cert = (DigitalCertificate)comboBoxCertificates1.SelectedItem;
                    perfilVacio.serialNumber = cert.SerialNumber;
                    perfilVacio.nombrePerfil = cert.Name;

                }

            }
            catch (System.Exception ex)
            {
                Logging(String.Concat(new object[]
                {
                    "Error multifirmador. Source: ",
                    ex.Source,
                    " ---- Metodo: ",
                    ex.TargetSite,
                    " ---- Mensaje: ",
                    ex.Message,
                    " ---- InnerException: ",
                    ex.InnerException,
                    " ---- HelpLink: ",
                    ex.HelpLink,
                    " ---- StackTrace: ",
                    ex.StackTrace
                }));
            }
        }
        #endregion
    }
}
