using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Windows.Forms;
using Belleria.Business;
using Belleria.Utilities.Entities;
using Entidades;
using GhostscriptSharp.Settings;
using SuiteFirmadoresVELRILOR;
using Xunit;

/// <summary>
/// La ventana principal como la arma Program: new FormMain(""), Show (Load) y los manejadores de
/// sus controles. Los MessageBox (y el diálogo de perfil) los contesta un Timer del mismo hilo, que
/// corre dentro de su bucle modal: botón por omisión (Aceptar / Sí).
/// </summary>
sealed class Programa : IDisposable
{
    const BindingFlags Miembro = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    public readonly FormMain Form = new FormMain("");
    public readonly List<string> Mensajes = new List<string>();
    public string NombrePerfilNuevo = "";
    string ruta;
    readonly Timer timer = new Timer { Interval = 100 };

    public Programa(int pestana)
    {
        timer.Tick += Contestar;
        timer.Start();
        Form.Show();
        Control<TabControl>("tbMenu").SelectedIndex = pestana;
    }

    public T Control<T>(string nombre) => (T)typeof(FormMain).GetField(nombre, Miembro).GetValue(Form);

    public object Llamar(string metodo, params object[] args)
    {
        try { return typeof(FormMain).GetMethod(metodo, Miembro).Invoke(Form, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    /// <summary>Clic en un botón que el usuario puede pulsar.</summary>
    public void Pulsar(string boton, string manejador = null)
    {
        var b = Control<Button>(boton);
        Assert.True(b.Visible && b.Enabled, boton + " no se puede pulsar");
        Llamar(manejador ?? boton + "_Click", b, EventArgs.Empty);
    }

    /// <summary>Pulsa un botón que abre un diálogo de archivo o carpeta y elige ruta en él.</summary>
    public void Examinar(string boton, string ruta, string manejador = null)
    {
        this.ruta = ruta;
        Pulsar(boton, manejador);
        Assert.Null(this.ruta);
    }

    public void ElegirCertificado(string combo, string cn)
    {
        var c = Control<ComboBox>(combo);
        c.SelectedIndex = c.Items.Cast<DigitalCertificate>().ToList().FindIndex(d => d.Name == cn);
    }

    public List<Detalle> Detalles => Control<List<Detalle>>("listDetallesCertificados");

    void Contestar(object sender, EventArgs e)
    {
        foreach (Form dialogo in Application.OpenForms.Cast<Form>().ToList())
        {
            if (!dialogo.Visible || dialogo.DialogResult != DialogResult.None)
                continue;
            if (dialogo.GetType().Name == "MessageBoxForm")
                Mensajes.Add((string)dialogo.GetType().GetField("msgbox_text", Miembro).GetValue(dialogo));
            else if (dialogo is FormPerfil perfil)
                perfil.txtNombrePerfil.Text = NombrePerfilNuevo;
            else if (dialogo.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm" && ruta != null)
            {
                object comun = dialogo.GetType().GetField("owner", Miembro).GetValue(dialogo);
                if (comun is FolderBrowserDialog carpeta)
                    carpeta.SelectedPath = ruta;
                else
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Miembro).GetValue(comun)).Text = ruta;
                ruta = null;
            }
            else
            {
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
        timer.Dispose();
        Form.Dispose();
    }
}

public class ProgramaTests
{
    const string Firmante = "Firmante Prueba", Revocado = "Firmante Revocado";
    const int Individual = 0, Lote = 1, Validador = 2;

    [Fact]
    public void FirmadorIndividualFirmaElPdfConUnPerfilNuevo()
    {
        string pdf = Entorno.Pdf(Entorno.Carpeta());
        using (var p = new Programa(Individual))
        {
            p.Control<RadioButton>("rbtPDF").Checked = true;
            p.Examinar("btnBrowseInputFI", pdf);
            p.Pulsar("btnSiguienteFI");
            p.ElegirCertificado("cmbCert1FI", Firmante);
            // (+), los datos y Guardar, que abre el diálogo de perfil; luego se elige el perfil guardado.
            p.Pulsar("btnNuevoFI1");
            p.Control<TextBox>("txtRazonPerfil1FI").Text = "Aprobación";
            p.Control<TextBox>("txtUbicacionPerfil1FI").Text = "Santiago";
            p.NombrePerfilNuevo = "Individual " + Guid.NewGuid().ToString("N");
            p.Pulsar("btnGuardarPerfil1FI");
            var perfiles = p.Form.cmbPerfil1FI;
            perfiles.SelectedIndex = perfiles.Items.Cast<Perfil>().ToList().FindIndex(x => x.nombrePerfil == p.NombrePerfilNuevo);
            Assert.True(perfiles.SelectedIndex > 0);
            p.Pulsar("btnSiguienteFI");
            p.Pulsar("btnSiguienteFI");
            p.Pulsar("btnFirmarFI");

            Assert.Contains("firmado correctamente", p.Control<TextBox>("DebugBox").Text);
            Assert.Empty(p.Mensajes);
        }
        // El firmador individual deja la firma en el mismo archivo.
        var campos = Entorno.Firmas(pdf);
        var pk = campos.VerifySignature(campos.GetSignatureNames().Single());
        Assert.True(pk.Verify());
        Assert.Contains("CN=" + Firmante, pk.SigningCertificate.SubjectDN.ToString());
        Assert.EndsWith("Aprobación", pk.Reason);
        Assert.Equal("Santiago", pk.Location);
    }

    [Fact]
    public void FirmadorIndividualDetachedDejaElPkiJuntoAlArchivo()
    {
        string archivo = Path.Combine(Entorno.Carpeta(), "datos.txt");
        File.WriteAllText(archivo, "contenido a firmar");
        using (var p = new Programa(Individual))
        {
            p.Control<RadioButton>("rbtDetached").Checked = true;
            p.Examinar("btnBrowseInputFI", archivo);
            p.Pulsar("btnSiguienteFI");
            p.ElegirCertificado("cmbCert1FI", Firmante);
            p.Pulsar("btnSiguienteFI");
            p.Pulsar("btnFirmarFI");
            Assert.Empty(p.Mensajes);
        }
        var cms = new SignedCms(new ContentInfo(File.ReadAllBytes(archivo)), true);
        cms.Decode(Convert.FromBase64String(File.ReadAllText(archivo + "." + Firmante + ".pki")));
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
            p.Examinar("buttonBrowseInput", origen, "browseInputFolder_Click");
            p.Examinar("buttonBrowseOutput", destino);
            p.Pulsar("btnSiguiente");
            p.ElegirCertificado("comboBoxCertificates1", Firmante);
            p.Pulsar("btnNuevoMF1");
            p.Control<TextBox>("Reasontext").Text = "Lote";
            p.Pulsar("btnSiguiente");
            p.Pulsar("btnSiguiente");
            var grilla = p.Control<DataGridView>("gvArchivos");
            Assert.All(grilla.Rows.Cast<DataGridViewRow>(), f => Assert.Null(f.Cells[1].Value));
            p.Pulsar("btnFirmar");

            Assert.Equal(new[] { "Todos los documentos fueron firmados correctamente!" }, p.Mensajes);
            var filas = grilla.Rows.Cast<DataGridViewRow>().ToList();
            Assert.Equal(new[] { "dos.pdf", "uno.pdf" }, filas.Select(f => f.Cells[0].Value).OrderBy(n => n));
            // Marca de firmado (Resources.check; hoy check.png y cruz.png son el mismo marcador en blanco).
            Assert.All(filas, f => Assert.IsType<Bitmap>(f.Cells[1].Value));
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
            string pdf = PdfFirmado(false, Firmante, Revocado);
            p.Examinar("btnExaminarValid", pdf);
            p.Pulsar("btnValidar");

            var campos = Entorno.Firmas(pdf);
            var fechas = campos.GetSignatureNames().Select(n => DateTime.Parse(campos.VerifySignature(n).SignDate.ToString()));
            var filas = p.Control<DataGridView>("gvFirmas").Rows.Cast<DataGridViewRow>().ToList();
            Assert.Equal(new[] { Firmante, Revocado }, filas.Select(f => f.Cells["Firmante"].Value));
            Assert.Equal(fechas, filas.Select(f => (DateTime)f.Cells["Fecha"].Value));
        }
    }

    [Fact]
    public void ValidadorDetachedListaLaFirmaDelPki()
    {
        string archivo = Path.Combine(Entorno.Carpeta(), "datos.txt");
        File.WriteAllText(archivo, "contenido a firmar");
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
    public void PerfilGuardadoSoloSeListaParaSuCertificado()
    {
        string huella = Entorno.X509(Firmante).Thumbprint, nombre = "Perfil " + Guid.NewGuid().ToString("N");
        using (var dialogo = new FormPerfil())
        {
            dialogo.InformacionPerfil(huella, "Revisión", "contacto@pruebas", "Valparaíso");
            dialogo.txtNombrePerfil.Text = nombre;
            typeof(FormPerfil).GetMethod("btnGuardar_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialogo, new object[] { null, EventArgs.Empty });
        }
        using (var p = new Programa(Individual))
        {
            // Los combos de perfiles se llenan con el valor del combo de certificados: la huella.
            var propios = p.Form.cargarComboPerfiles(huella);
            Assert.Equal("(Nuevo Perfil)", propios[0].nombrePerfil);
            Assert.Contains(propios, x => x.nombrePerfil == nombre && x.razon == "Revisión" && x.ubicacion == "Valparaíso");
            Assert.DoesNotContain(p.Form.cargarComboPerfiles(Entorno.X509(Revocado).Thumbprint), x => x.nombrePerfil == nombre);
        }
    }

    [Fact]
    public void VistaPreviaDibujaSoloLaPrimeraPaginaEnTempFd()
    {
        string pdf = Entorno.Pdf(Entorno.Carpeta(), "paginas.pdf", new iTextSharp.text.Rectangle(400, 300), iTextSharp.text.PageSize.A4);
        string carpeta = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), "TempFd");
        using (var p = new Programa(Individual))
            p.Llamar("CreatPDF", pdf, "Image", GhostscriptDevices.jpeg, GhostscriptPageSizes.a2, 400, 300);

        Assert.Equal(new[] { "Img_1.jpg" }, Directory.GetFiles(carpeta).Select(Path.GetFileName));
        string jpg = Path.Combine(carpeta, "Img_1.jpg");
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, File.ReadAllBytes(jpg).Take(3));
        using (var imagen = Image.FromFile(jpg))
            Assert.InRange(imagen.Width * 3.0 / (imagen.Height * 4), 0.98, 1.02);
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
            var sello = campos.VerifySignature(campos.GetSignatureNames().Single()).TimeStampToken.TimeStampInfo;
            var detalle = p.Detalles.Single();
            Assert.True(detalle.tieneTieneTimeStamping);
            Assert.Contains("Marca de hora: " + sello.GenTime + ".", detalle.MensageTimeStamping);
            Assert.Contains("CN=TSA Pruebas Belleria", detalle.MensageTimeStamping);
        }
    }

    [Fact]
    public void ValidadorDaPorRevocadaSoloLaFirmaDelRevocado()
    {
        using (var p = new Programa(Validador))
        {
            p.Examinar("btnExaminarValid", PdfFirmado(false, Revocado, Firmante));
            p.Pulsar("btnValidar");

            Assert.Equal(1, p.Detalles.Single(d => d.EmitidoA_Nombre == Revocado).estadoCRL);
            Assert.Equal(2, p.Detalles.Single(d => d.EmitidoA_Nombre == Firmante).estadoCRL);
            var resultados = p.Control<DataGridView>("gvFirmas").Rows.Cast<DataGridViewRow>()
                .ToDictionary(f => (string)f.Cells["Firmante"].Value, f => f.Cells["Resultado"].Value);
            Assert.Equal("La firma no es válida", resultados[Revocado]);
            Assert.Equal("La firma es válida", resultados[Firmante]);
        }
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
            string destino = Entorno.Carpeta();
            var debug = new StringBuilder();
            Assert.True(FactoryBusiness.GetPdfFileBusiness().Sign(pdf, destino, Entorno.Certificado(cn), new DigitalSign("", "", "", false, ""),
                new MetaData(), ref debug, 0, 0, "Sólo en la primera página", selloDeTiempo, false), debug.ToString());
            pdf = Path.Combine(destino, "documento.pdf");
        }
        return pdf;
    }
}
