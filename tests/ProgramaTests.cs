/*
 * Drives the main window end to end through reflection. A Programa helper opens FormMain on a
 * chosen tab, reaches private controls and handlers by name, and answers modal dialogs from a
 * timer that ticks on the UI thread while each dialog's modal loop pumps messages. The tests walk
 * through the single-document signer, the profile editor, the encryptor, the batch signer and the
 * validator, then check the files produced with the PDF library or the CMS classes. Contestar
 * shares state with the tests: the message texts seen, a count of dialogs to cancel, a pending
 * path for file dialogs and a click point for the location preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Belleria.Business;
using Belleria.Utilities.Entities;
using Entidades;
using SuiteFirmadoresVELRILOR;
using Xunit;

/// <summary>
/// La ventana principal como la arma Program: new FormMain(""), Show (Load) y los manejadores de
/// sus controles. Los MessageBox (y el diálogo de perfil) los contesta un Timer del mismo hilo, que
/// corre dentro de su bucle modal: botón por omisión (Aceptar / Sí).
/// </summary>
sealed class Programa : IDisposable
{
    /// <summary>
    /// Private and public instance members are both searched, because controls are reached as
    /// fields and handlers as methods by their names.
    /// </summary>
    const BindingFlags Miembro = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    public readonly FormMain Form = new FormMain("");
    public readonly List<string> Mensajes = new List<string>();
    public string NombrePerfilNuevo = "";
    /// <summary>Cuántos de los próximos MessageBox se contestan con Cancelar / No.</summary>
    public int Cancelar;
    /// <summary>Punto de la vista previa de FormLocation donde el usuario hace clic, en fracción de su ancho y alto.</summary>
    public PointF? Clic;
    public readonly List<string> Dialogos = new List<string>();
    string ruta;
    /// <summary>
    /// A Windows Forms timer ticks on the thread that created it, so Contestar also runs inside the
    /// modal loop of any open dialog, polling the open forms every 100 ms.
    /// </summary>
    readonly Timer timer = new Timer { Interval = 100 };

    public Programa(int pestana)
    {
        // The timer starts before Show, so a dialog raised while the form loads is already
        // answered.
        timer.Tick += Contestar;
        timer.Start();
        Form.Show();
        // The index is one of the test constants 0, 1 or 2.
        Control<TabControl>("tbMenu").SelectedIndex = pestana;
    }

    /// <summary>
    /// A wrong name gives a NullReferenceException and a wrong type gives an InvalidCastException,
    /// and either one fails the test.
    /// </summary>
    public T Control<T>(string nombre) => (T)typeof(FormMain).GetField(nombre, Miembro).GetValue(Form);

    public object Llamar(string metodo, params object[] args)
    {
        // Unwrapping TargetInvocationException lets assertions and xUnit see the handler's own
        // exception type.
        try { return typeof(FormMain).GetMethod(metodo, Miembro).Invoke(Form, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    /// <summary>Clic en un botón que el usuario puede pulsar.</summary>
    public void Pulsar(string boton, string manejador = null)
    {
        var b = Control<Button>(boton);
        // This check stops a test from driving a button the user could not reach at that step; the
        // handler defaults to the button name plus _Click.
        Assert.True(b.Visible && b.Enabled, boton + " no se puede pulsar");
        Llamar(manejador ?? boton + "_Click", b, EventArgs.Empty);
    }

    /// <summary>Pulsa un botón que abre un diálogo de archivo o carpeta y elige ruta en él.</summary>
    public void Examinar(string boton, string ruta, string manejador = null)
    {
        // Contestar writes this path into the file or folder dialog and then clears it, so a
        // non-null value after the click means no such dialog appeared.
        this.ruta = ruta;
        Pulsar(boton, manejador);
        Assert.Null(this.ruta);
    }

    public void ElegirCertificado(string combo, string cn)
    {
        var c = Control<ComboBox>(combo);
        // FindIndex gives -1 for an unknown name, and setting SelectedIndex to -1 just clears the
        // selection.
        c.SelectedIndex = c.Items.Cast<DigitalCertificate>().ToList().FindIndex(d => d.Name == cn);
    }

    public List<Detalle> Detalles => Control<List<Detalle>>("listDetallesCertificados");

    void Contestar(object sender, EventArgs e)
    {
        // ToList copies the open forms first, because clicking or closing a dialog can change
        // Application.OpenForms during the loop.
        foreach (Form dialogo in Application.OpenForms.Cast<Form>().ToList())
        {
            // Hidden forms and forms that already have a result are skipped, so a dialog still
            // closing is not answered a second time on the next tick.
            if (!dialogo.Visible || dialogo.DialogResult != DialogResult.None)
                continue;
            if (dialogo.GetType().Name == "MessageBoxForm")
            {
                // A message box is recognised by its type name, and its text is read from the
                // private msgbox_text field so tests can assert on it.
                Mensajes.Add((string)dialogo.GetType().GetField("msgbox_text", Miembro).GetValue(dialogo));
                if (Cancelar > 0)
                {
                    // Each pending cancel is used up by one message box, in the order they appear;
                    // when none are left, control falls through to the accept-button click at the
                    // end.
                    Cancelar--;
                    ((Button)dialogo.CancelButton).PerformClick();
                    continue;
                }
            }
            else if (dialogo is FormPerfil perfil)
                perfil.txtNombrePerfil.Text = NombrePerfilNuevo;
            else if (dialogo is Fd.FormLocation || dialogo is FormSign)
            {
                // The location picker and the signature detail form are only recorded by type
                // name, and the accept-button click at the end is skipped for both.
                Dialogos.Add(dialogo.GetType().Name);
                if (dialogo is Fd.FormLocation && Clic != null)
                {
                    // The click is scaled to the preview's client size: on a 400 x 560 picture,
                    // 0.25 and 0.5 give pixel (100, 280).
                    Size vista = ((PictureBox)typeof(Fd.FormLocation).GetField("pbVistaPrevia", Miembro).GetValue(dialogo)).ClientSize;
                    typeof(Fd.FormLocation).GetMethod("pbVistaPrevia_MouseClick", Miembro).Invoke(dialogo, new object[] { null,
                        new MouseEventArgs(MouseButtons.Left, 1, (int)(vista.Width * Clic.Value.X), (int)(vista.Height * Clic.Value.Y), 0) });
                }
                else
                    dialogo.Close();
                // Skips the accept-button click at the end of the loop.
                continue;
            }
            else if (dialogo.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm" && ruta != null)
            {
                // The common dialog form keeps its CommonDialog in a private owner field; anything
                // that is not a folder browser is treated as a FileDialog and gets its path in the
                // file name box.
                object comun = dialogo.GetType().GetField("owner", Miembro).GetValue(dialogo);
                if (comun is FolderBrowserDialog carpeta)
                    carpeta.SelectedPath = ruta;
                else
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Miembro).GetValue(comun)).Text = ruta;
                // Clearing the path marks it as used, and Examinar asserts exactly that after the
                // click.
                ruta = null;
            }
            else
            {
                // Any other modal form is unexpected, so its title is recorded where message
                // assertions will catch it and the form is closed; non-modal forms such as the
                // main window are left alone.
                if (dialogo.Modal)
                {
                    Mensajes.Add("Diálogo inesperado: " + dialogo.Text);
                    dialogo.Close();
                }
                continue;
            }
            ((Button)dialogo.AcceptButton).PerformClick();
        }
    }

    public void Dispose()
    {
        // The timer is disposed first, so no tick runs while the form is being disposed.
        timer.Dispose();
        Form.Dispose();
    }
}

public class ProgramaTests
{
    /// <summary>
    /// Common names of the valid and the revoked test certificates, and the tab indices that
    /// Programa selects for the single signer, the batch signer and the validator.
    /// </summary>
    const string Firmante = "Firmante Prueba", Revocado = "Firmante Revocado";
    const int Individual = 0, Lote = 1, Validador = 2;

    [Fact]
    public void FirmadorIndividualFirmaElPdfConUnPerfilNuevoYSusMetadatos()
    {
        string pdf = Entorno.Pdf(Entorno.Carpeta());
        using (var p = new Programa(Individual))
        {
            Paso2(p, pdf, Firmante);
            // (+), los datos y Guardar, que abre el diálogo de perfil; luego se elige el perfil guardado.
            p.Pulsar("btnNuevoFI1");
            p.Control<TextBox>("txtRazonPerfil1FI").Text = "Aprobación";
            p.Control<TextBox>("txtUbicacionPerfil1FI").Text = "Santiago";
            p.NombrePerfilNuevo = "Individual " + Guid.NewGuid().ToString("N");
            p.Pulsar("btnGuardarPerfil1FI");
            // Los combos de perfiles se llenan con el valor del combo de certificados: la huella.
            Assert.DoesNotContain(p.Form.cargarComboPerfiles(Entorno.X509(Revocado).Thumbprint), x => x.nombrePerfil == p.NombrePerfilNuevo);
            ElegirPerfil(p, p.NombrePerfilNuevo);
            p.Pulsar("btnSiguienteFI");
            // Step 3 starts with the source PDF's own metadata, here the author that Entorno.Pdf
            // writes.
            Assert.Equal("Autor original", p.Control<TextBox>("txtAutorFI").Text);
            p.Control<TextBox>("txtTituloFI").Text = "Contrato de prueba";
            p.Pulsar("btnSiguienteFI");
            p.Pulsar("btnFirmarFI");

            Assert.Contains("firmado correctamente", p.Control<TextBox>("DebugBox").Text);
            // An empty message list means no error or confirmation box appeared anywhere in the
            // flow.
            Assert.Empty(p.Mensajes);
        }
        // El firmador individual deja la firma en el mismo archivo.
        var lector = new iTextSharp.text.pdf.PdfReader(pdf);
        // The new title replaces the original one, while the author field is left as it was.
        Assert.Equal("Contrato de prueba", lector.Info["Title"]);
        Assert.Equal("Autor original", lector.Info["Author"]);
        var campos = lector.AcroFields;
        var pk = campos.VerifySignature(campos.GetSignatureNames().Single());
        Assert.True(pk.Verify());
        Assert.Contains("CN=" + Firmante, pk.SigningCertificate.SubjectDN.ToString());
        // EndsWith leaves room for any text the signer puts in front of the profile's reason.
        Assert.EndsWith("Aprobación", pk.Reason);
        Assert.Equal("Santiago", pk.Location);
    }

    [Fact]
    public void FirmadorIndividualPoneLaFirmaDondeSeHizoClicEnLaVistaPrevia()
    {
        // Two pages, so the check below also shows the signature goes on the page of the preview
        // and not on every page.
        string pdf = Entorno.Pdf(Entorno.Carpeta(), "paginas.pdf", iTextSharp.text.PageSize.A4, iTextSharp.text.PageSize.A4);
        using (var p = new Programa(Individual))
        {
            Paso2(p, pdf, Firmante);
            p.Pulsar("btnSiguienteFI");
            Assert.Equal("Personalizado", p.Control<ComboBox>("cmbTipoDocumentoCert1FI").Text);
            // Clic a un cuarto del ancho y a la mitad del alto de la vista previa de la primera página.
            p.Clic = new PointF(0.25f, 0.5f);
            p.Pulsar("btnLocalizarCert1FI");
            // Only the location picker opened, and it was answered by the simulated click rather
            // than closed.
            Assert.Equal(new[] { "FormLocation" }, p.Dialogos);
            p.Pulsar("btnSiguienteFI");
            p.Pulsar("btnFirmarFI");
            Assert.Empty(p.Mensajes);
            // "Cerrar" deja el asistente en el paso 1, listo para otro documento con sello de tiempo.
            p.Pulsar("btnSiguienteFI");
            Assert.True(p.Control<Panel>("pnlPaso1FI").Visible);
            Assert.True(p.Control<CheckBox>("chkTimeStampFI").Enabled);
            // Restarting the wizard also clears the debug text.
            Assert.Equal("", p.Control<TextBox>("DebugBox").Text);
        }
        var campos = Entorno.Firmas(pdf);
        float[] lugar = campos.GetFieldPositions(campos.GetSignatureNames().Single());
        // página, izquierda, abajo, derecha, arriba (A4: 595 x 842 puntos)
        Assert.Equal(1, lugar[0]);
        // A quarter of 595 points is about 148.75; the 6-point margin absorbs rounding between
        // preview pixels and page points.
        Assert.InRange(lugar[1], 595 / 4f - 6, 595 / 4f + 6);
        // Half of 842 points is 421, and the top edge must land within 9 points of it.
        Assert.InRange(lugar[4], 842 / 2f - 9, 842 / 2f + 9);
    }

    [Fact]
    public void FirmadorIndividualNoPasaDelPaso2ConUnCertificadoRevocado()
    {
        using (var p = new Programa(Individual))
        {
            Paso2(p, Entorno.Pdf(Entorno.Carpeta()), Revocado);
            p.Pulsar("btnSiguienteFI");
            // The revoked certificate blocks step 2 with one message; after switching to the valid
            // one, the next press adds no message and reaches step 3.
            Assert.Equal(new[] { "El certificado 1 seleccionado se encuentra revocado" }, p.Mensajes);
            Assert.True(p.Control<Panel>("pnlPaso2FI").Visible);

            p.ElegirCertificado("cmbCert1FI", Firmante);
            p.Pulsar("btnSiguienteFI");
            Assert.Single(p.Mensajes);
            Assert.True(p.Control<Panel>("pnlPaso3FI").Visible);
        }
    }

    [Fact]
    public void PerfilSeModificaYSeBorraSinTocarLosDemas()
    {
        // GUID suffixes keep these names apart from profiles left in the profile file by earlier
        // runs.
        string otro = "Otro " + Guid.NewGuid().ToString("N"), perfil = "Perfil " + Guid.NewGuid().ToString("N");
        using (var p = new Programa(Individual))
        {
            Paso2(p, Entorno.Pdf(Entorno.Carpeta()), Revocado);
            // El otro certificado tiene perfiles con los nombres que luego se modifican y se borran.
            foreach (var (cn, nombre) in new[] { (Revocado, perfil), (Revocado, perfil + " modificado"), (Firmante, otro), (Firmante, perfil) })
            {
                p.ElegirCertificado("cmbCert1FI", cn);
                // Selecting the new-profile entry first keeps each round from editing the profile
                // chosen in the round before.
                ElegirPerfil(p, "(Nuevo Perfil)");
                p.Pulsar("btnNuevoFI1");
                p.Control<TextBox>("txtRazonPerfil1FI").Text = "Revisión";
                p.NombrePerfilNuevo = nombre;
                p.Pulsar("btnGuardarPerfil1FI");
            }
            // Modificar: el lápiz habilita los datos, y guardar pregunta (una vez se cancela) y pide el nombre en el diálogo.
            ElegirPerfil(p, perfil);
            p.Pulsar("btnGuardarPerfil1FI");
            p.Cancelar = 1;
            p.Pulsar("btnGuardarPerfil1FI");
            ElegirPerfil(p, perfil);
            p.Pulsar("btnGuardarPerfil1FI");
            p.Control<TextBox>("txtRazonPerfil1FI").Text = "Aprobación";
            p.Control<TextBox>("txtContactoPerfil1FI").Text = "contacto@pruebas";
            p.Control<TextBox>("txtUbicacionPerfil1FI").Text = "Valparaíso";
            p.NombrePerfilNuevo = perfil + " modificado";
            p.Pulsar("btnGuardarPerfil1FI");
            string huella = Entorno.X509(Firmante).Thumbprint;
            // Single also proves that the renamed profile is stored only once under this
            // certificate.
            var modificado = p.Form.cargarComboPerfiles(huella).Single(x => x.nombrePerfil == p.NombrePerfilNuevo);
            Assert.Equal("Aprobación", modificado.razon);
            // The old name is gone for this certificate only; the revoked certificate's copies are
            // checked at the end.
            Assert.DoesNotContain(p.Form.cargarComboPerfiles(huella), x => x.nombrePerfil == perfil);

            // Cancelar el borrado desde el segundo certificado no deja tomado el archivo de perfiles.
            p.Control<CheckBox>("chk2CertFI").Checked = true;
            p.ElegirCertificado("cmbCert2FI", Firmante);
            var perfiles2 = p.Control<ComboBox>("cmbPerfil2FI");
            // The second certificate's combo is filled the same way as the first, so the other
            // profile is found by name.
            perfiles2.SelectedIndex = perfiles2.Items.Cast<Perfil>().ToList().FindIndex(x => x.nombrePerfil == otro);
            p.Cancelar = 1;
            p.Pulsar("btnBorrarPerfilCert2FI");
            // The cancelled delete leaves the profile in place, and the deletes below show that
            // the profile file can still be rewritten.
            Assert.Contains(p.Form.cargarComboPerfiles(huella), x => x.nombrePerfil == otro);

            ElegirPerfil(p, p.NombrePerfilNuevo);
            p.Cancelar = 1;
            // The first delete is cancelled at its confirmation, and the second is accepted.
            p.Pulsar("btnBorrarPerfilCert1FI");
            p.Pulsar("btnBorrarPerfilCert1FI");
            var quedan = p.Form.cargarComboPerfiles(huella);
            Assert.DoesNotContain(quedan, x => x.nombrePerfil == p.NombrePerfilNuevo);
            Assert.Contains(quedan, x => x.nombrePerfil == otro);
            // The revoked certificate still lists the new-profile entry followed by its two
            // profiles in the order they were saved, untouched by the edits and deletes made on
            // the valid certificate.
            Assert.Equal(new[] { "(Nuevo Perfil)", perfil, perfil + " modificado" },
                p.Form.cargarComboPerfiles(Entorno.X509(Revocado).Thumbprint).Select(x => x.nombrePerfil));
            // Every message box in this flow was a confirmation question.
            Assert.All(p.Mensajes, m => Assert.StartsWith("Desea", m));
        }
    }

    [Fact]
    public void EncriptadorGuardaElDocumentoYSuClaveProtegidaPorElCertificado()
    {
        string pdf = Entorno.Pdf(Entorno.Carpeta()), destino = Entorno.Carpeta();
        // A name with two dots checks how the extension is split when the archive is unpacked.
        string acta = Entorno.Pdf(Path.GetDirectoryName(pdf), "acta.v2.pdf");
        using (var p = new Programa(Individual))
        {
            foreach (string documento in new[] { pdf, acta })
            {
                p.Control<TextBox>("txtDocEncriptador").Text = documento;
                p.Control<TextBox>("txtCertificadoEncriptar").Text = Path.Combine(Entorno.Pki, "good.cer");
                p.Control<TextBox>("txtCarpetaDestino").Text = destino;
                // The handler is invoked directly, without Pulsar's visible-and-enabled check.
                p.Llamar("btnEncriptar_Click", p.Control<Button>("btnEncriptar"), EventArgs.Empty);
            }
            // Después abre la carpeta de destino con el Explorador de Windows, que aquí no hay.
            Assert.Equal("Encriptación exitosa", p.Mensajes.First());
            // Un nombre con más de un punto llega entero al documento de dentro; al desencriptar
            // junto al original (el botón elige el certificado con X509Certificate2UI, que Mono no
            // tiene) queda como copia con su extensión.
            var archivos = (Dictionary<string, string>)p.Llamar("DeZipearArchivos", Path.Combine(destino, "acta"), Path.GetDirectoryName(acta));
            Assert.Equal("acta.v2 - copia.pdf", archivos["Doc"]);
        }
        // El archivo sin extensión guarda el documento encriptado y su clave ("Key"), que se
        // recupera con la clave privada del certificado, como hace el desencriptador.
        string extraidos = Entorno.Carpeta();
        using (var zip = Ionic.Zip.ZipFile.Read(Path.Combine(destino, "documento")))
            zip.ExtractAll(extraidos);
        // The Key entry is text that the certificate's private key turns back into the AES key,
        // which then decrypts the document bytes.
        string clave = new Util.CriptoUtilAES().DesencriptaAsimetrica(File.ReadAllText(Path.Combine(extraidos, "Key")), Entorno.X509(Firmante));
        byte[] encriptado = File.ReadAllBytes(Path.Combine(extraidos, "documento.pdf"));
        // Ciphertext that differs from the source shows the document was really encrypted and not
        // just stored.
        Assert.NotEqual(File.ReadAllBytes(pdf), encriptado);
        Assert.Equal(File.ReadAllBytes(pdf), new Util.CriptoUtilAES(clave).DesencriptarAES(encriptado));
    }

    [Fact]
    public void FirmadorIndividualDetachedDejaElPkiJuntoAlArchivo()
    {
        string archivo = Path.Combine(Entorno.Carpeta(), "datos.txt");
        File.WriteAllText(archivo, "contenido a firmar");
        using (var p = new Programa(Individual))
        {
            // The detached mode takes any file instead of a PDF.
            p.Control<RadioButton>("rbtDetached").Checked = true;
            p.Examinar("btnBrowseInputFI", archivo);
            p.Pulsar("btnSiguienteFI");
            p.ElegirCertificado("cmbCert1FI", Firmante);
            p.Pulsar("btnSiguienteFI");
            p.Pulsar("btnFirmarFI");
            Assert.Empty(p.Mensajes);
        }
        // Detached: the content is supplied separately here, and only the signature is decoded
        // from the file.
        var cms = new SignedCms(new ContentInfo(File.ReadAllBytes(archivo)), true);
        // The signature is stored as Base64 in a file named after the input plus the signer's
        // common name plus .pki.
        cms.Decode(Convert.FromBase64String(File.ReadAllText(archivo + "." + Firmante + ".pki")));
        // With true, only the signature is verified and certificate chain validation is skipped.
        cms.CheckSignature(true);
        Assert.Equal(Entorno.X509(Firmante).Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
    }

    [Fact]
    public void FirmadorPorLotesFirmaCadaPdfDeLaCarpetaYLoMarca()
    {
        string origen = Entorno.Carpeta(), destino = Entorno.Carpeta();
        Entorno.Pdf(origen, "dos.pdf");
        Entorno.Pdf(origen, "uno.pdf");
        using (var p = new Programa(Lote))
        {
            // The input browse button uses a handler that is not named after the button.
            p.Examinar("buttonBrowseInput", origen, "browseInputFolder_Click");
            p.Examinar("buttonBrowseOutput", destino);
            p.Pulsar("btnSiguiente");
            p.ElegirCertificado("comboBoxCertificates1", Firmante);
            // Con dos certificados, volver al paso 1 y seguir no basta sin elegir el segundo.
            p.Control<CheckBox>("chk2Cert").Checked = true;
            p.ElegirCertificado("comboBoxCertificate2", Firmante);
            // Index 0 after choosing the signer leaves the second certificate not really chosen,
            // which must keep the wizard on step 2.
            p.Control<ComboBox>("comboBoxCertificate2").SelectedIndex = 0;
            p.Pulsar("btnAtras");
            p.Pulsar("btnSiguiente");
            Assert.False(p.Control<Button>("btnSiguiente").Enabled);
            p.Control<CheckBox>("chk2Cert").Checked = false;
            p.Pulsar("btnNuevoMF1");
            p.Control<TextBox>("Reasontext").Text = "Lote";
            p.Pulsar("btnSiguiente");
            p.Pulsar("btnSiguiente");
            var grilla = p.Control<DataGridView>("gvArchivos");
            // Before signing, no file in the grid has a status mark.
            Assert.All(grilla.Rows.Cast<DataGridViewRow>(), f => Assert.Null(f.Cells[1].Value));
            p.Pulsar("btnFirmar");

            Assert.Equal(new[] { "Todos los documentos fueron firmados correctamente!" }, p.Mensajes);
            var filas = grilla.Rows.Cast<DataGridViewRow>().ToList();
            // The names are sorted, because the grid follows the order in which the folder lists
            // its files.
            Assert.Equal(new[] { "dos.pdf", "uno.pdf" }, filas.Select(f => f.Cells[0].Value).OrderBy(n => n));
            // Marca de firmado (Resources.check; hoy check.png y cruz.png son el mismo marcador en blanco).
            Assert.All(filas, f => Assert.IsType<Bitmap>(f.Cells[1].Value));
            // El registro del lote tiene una vez el informe de cada archivo.
            string log = Regex.Match(p.Control<TextBox>("textBoxResultDos").Text, "Archivo Log creado : (.*)").Groups[1].Value.Trim();
            // Two files, so the success report must appear exactly twice in the log.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(log), "Proceso de firmado finalizado satisfactoriamente").Count);
        }
        foreach (string nombre in new[] { "dos.pdf", "uno.pdf" })
        {
            var campos = Entorno.Firmas(Path.Combine(destino, nombre));
            var pk = campos.VerifySignature(campos.GetSignatureNames().Single());
            Assert.True(pk.Verify());
            Assert.Contains("CN=" + Firmante, pk.SigningCertificate.SubjectDN.ToString());
            Assert.EndsWith("Lote", pk.Reason);
        }
    }

    [Fact]
    public void ValidadorListaCadaFirmaDelPdfConFirmanteYFecha()
    {
        using (var p = new Programa(Validador))
        {
            // The valid signer signs first and the revoked signer signs second, so the grid rows
            // must follow that order.
            string pdf = PdfFirmado(false, Firmante, Revocado);
            p.Examinar("btnExaminarValid", pdf);
            p.Pulsar("btnValidar");

            var campos = Entorno.Firmas(pdf);
            // The expected dates come from each signature's SignDate, in the order of the
            // signature names, and must match the grid rows one for one.
            var fechas = campos.GetSignatureNames().Select(n => DateTime.Parse(campos.VerifySignature(n).SignDate.ToString()));
            var filas = p.Control<DataGridView>("gvFirmas").Rows.Cast<DataGridViewRow>().ToList();
            Assert.Equal(new[] { Firmante, Revocado }, filas.Select(f => f.Cells["Firmante"].Value));
            Assert.Equal(fechas, filas.Select(f => (DateTime)f.Cells["Fecha"].Value));
        }
    }

    [Fact]
    public void ValidadorMuestraElDetalleDeLaFirmaAlPulsarAccion()
    {
        using (var p = new Programa(Validador))
        {
            p.Examinar("btnExaminarValid", PdfFirmado(false, Firmante));
            p.Pulsar("btnValidar");
            var grilla = p.Control<DataGridView>("gvFirmas");
            // Setting the current cell and calling the handler with the same column and row stands
            // in for a click on the action cell.
            grilla.CurrentCell = grilla.Rows[0].Cells["Acción"];
            p.Llamar("gvFirmas_CellClick", grilla, new DataGridViewCellEventArgs(grilla.CurrentCell.ColumnIndex, 0));

            Assert.Equal(new[] { "FormSign" }, p.Dialogos);
            // The detail form is kept in the main form's fs field, so its labels can be read after
            // it closes.
            var detalle = p.Control<FormSign>("fs");
                Assert.Equal(Firmante, detalle.lblEmitidoANombreValid.Text);
            // The issuer shown is the CN of the test PKI's intermediate authority.
            Assert.Equal("Intermedia Pruebas Belleria", detalle.lblEmitidoPorNombre.Text);
            Assert.Equal(Entorno.X509(Firmante).SerialNumber, detalle.lblEmitidoASerialValid.Text);
            // The trust and CRL texts shown must be the same ones the validator stored in its
            // detail list.
            Assert.Equal(p.Detalles.Single().mensajeConfianzaRaiz, detalle.lblCadenaConfianzaValid.Text);
            Assert.Equal(p.Detalles.Single().mensajeCRL, detalle.lblEstadoCRL.Text);
        }
    }

    [Fact]
    public void ValidadorDetachedListaLaFirmaDelPki()
    {
        string archivo = Path.Combine(Entorno.Carpeta(), "datos.txt");
        File.WriteAllText(archivo, "contenido a firmar");
        // Signed through the library, so this test covers only the validator's reading of the .pki
        // file.
        FactoryBusiness.GetPdfFileBusiness().FirmarDetached(archivo, Entorno.Certificado(Firmante), new TextBox(), false);
        using (var p = new Programa(Validador))
        {
            p.Control<RadioButton>("rbtValidDetached").Checked = true;
            p.Examinar("btnExaminarValid", archivo);
            p.Examinar("btnExaminarPKI", archivo + "." + Firmante + ".pki");
            p.Pulsar("btnValidar");

            var fila = p.Control<DataGridView>("gvFirmas").Rows.Cast<DataGridViewRow>().Single();
            Assert.Equal(Firmante, fila.Cells["Firmante"].Value);
            Assert.Equal("La firma es válida", fila.Cells["Resultado"].Value);
        }
    }

    [Fact]
    public void ValidadorMuestraElSelloDeTiempoDeLaFirma()
    {
        using (var p = new Programa(Validador))
        {
            string pdf = PdfFirmado(true, Firmante);
            p.Examinar("btnExaminarValid", pdf);
            p.Pulsar("btnValidar");

            var campos = Entorno.Firmas(pdf);
            var pk = campos.VerifySignature(campos.GetSignatureNames().Single());
            Assert.NotNull(pk.TimeStampToken);
            var detalle = p.Detalles.Single();
            // The detail entry must mark the time stamp and include its time and the TSA subject.
            Assert.True(detalle.tieneTieneTimeStamping);
            Assert.Contains("Marca de hora: " + pk.SignDate + ".", detalle.MensageTimeStamping);
            Assert.Contains("CN=TSA Pruebas Belleria", detalle.MensageTimeStamping);
        }
    }

    [Fact]
    public void ValidadorMuestraElSelloDeTiempoSinNombreDeTsa()
    {
        // El nombre de la TSA es un campo optativo del sello (tsa_name de openssl ts).
        string cnf = Path.Combine(Entorno.Pki, "openssl.cnf"), original = File.ReadAllText(cnf);
        using (var p = new Programa(Validador))
        {
            string pdf;
            // The configuration change lasts only while signing, and finally restores it so later
            // tests use the original settings.
            File.WriteAllText(cnf, original.Replace("tsa_name = yes", "tsa_name = no"));
            try { pdf = PdfFirmado(true, Firmante); }
            finally { File.WriteAllText(cnf, original); }
            p.Examinar("btnExaminarValid", pdf);
            p.Pulsar("btnValidar");

            // No message boxes: a stamp without a TSA name is still read without raising an error
            // dialog.
            Assert.Empty(p.Mensajes);
            Assert.True(p.Detalles.Single().tieneTieneTimeStamping);
        }
    }

    [Fact]
    public void ValidadorAvisaDelPdfSinFirmasYLoDejaLibre()
    {
        using (var p = new Programa(Validador))
        {
            p.Examinar("btnExaminarValid", Entorno.Pdf(Entorno.Carpeta()));
            p.Pulsar("btnValidar");
            // Validating a second time gives the same message again, which shows the first attempt
            // left the file usable.
            p.Pulsar("btnValidar");
            Assert.Equal(new[] { "El documento no ha sido firmado", "El documento no ha sido firmado" }, p.Mensajes);
        }
    }

    [Fact]
    public void ValidadorDaPorRevocadaSoloLaFirmaDelRevocado()
    {
        using (var p = new Programa(Validador))
        {
            p.Examinar("btnExaminarValid", PdfFirmado(false, Revocado, Firmante));
            p.Pulsar("btnValidar");

            // 1 and 2 are the revoked and correct codes in ValidacionCertificado.
            Assert.Equal(1, p.Detalles.Single(d => d.EmitidoA_Nombre == Revocado).estadoCRL);
            Assert.Equal(2, p.Detalles.Single(d => d.EmitidoA_Nombre == Firmante).estadoCRL);
            var resultados = p.Control<DataGridView>("gvFirmas").Rows.Cast<DataGridViewRow>()
                .ToDictionary(f => (string)f.Cells["Firmante"].Value, f => f.Cells["Resultado"].Value);
            Assert.Equal("La firma no es válida", resultados[Revocado]);
            Assert.Equal("La firma es válida", resultados[Firmante]);
        }
    }

    /// <summary>Firmador individual: el PDF elegido en el paso 1 y el certificado en el paso 2.</summary>
    static void Paso2(Programa p, string pdf, string cn)
    {
        // The PDF mode is checked explicitly, since other tests switch it to detached.
        p.Control<RadioButton>("rbtPDF").Checked = true;
        p.Examinar("btnBrowseInputFI", pdf);
        p.Pulsar("btnSiguienteFI");
        p.ElegirCertificado("cmbCert1FI", cn);
    }

    static void ElegirPerfil(Programa p, string nombre)
    {
        // The profile combo is a field reachable without reflection.
        var perfiles = p.Form.cmbPerfil1FI;
        perfiles.SelectedIndex = perfiles.Items.Cast<Perfil>().ToList().FindIndex(x => x.nombrePerfil == nombre);
        // If the name is not in the list, the assertion fails and shows the missing profile name.
        Assert.True(perfiles.SelectedIndex >= 0, nombre);
    }

    /// <summary>
    /// Un PDF firmado con la biblioteca (la firma del lote) por cada firmante, uno tras otro. Se llama
    /// dentro de un Programa, que contesta la pregunta de la hora local si la TSA no contesta.
    /// </summary>
    static string PdfFirmado(bool selloDeTiempo, params string[] firmantes)
    {
        string pdf = Entorno.Pdf(Entorno.Carpeta());
        foreach (string cn in firmantes)
        {
            // Each round signs the previous round's output into a new folder; the output keeps the
            // file name, so every result is documento.pdf.
            string destino = Entorno.Carpeta();
            var debug = new StringBuilder();
            Assert.True(FactoryBusiness.GetPdfFileBusiness().Sign(pdf, destino, Entorno.Certificado(cn), new DigitalSign("", "", "", false, ""),
                new MetaData(), ref debug, 0, 0, "Sólo en la primera página", selloDeTiempo, false), debug.ToString());
            pdf = Path.Combine(destino, "documento.pdf");
        }
        return pdf;
    }
}
