using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.util;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Utilities.Interfaces;
using System.Windows.Forms;
using Belleria.Data.X509Utils;
using Belleria.Utilities.Entities;
using Belleria.Utilities.Interfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml.xmp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;


namespace Belleria.Data
{
	/// <summary>
	/// Representa un documento PDF.
	/// </summary>
	public class PdfFileData : IFluentInterface, IPdfFile
	{
		#region atributos
		/// <summary>
		/// Holds this instance's answer to the local-clock question in SignMsg; DialogResult.None
		/// means the question has not been asked yet.
		/// </summary>
		public DialogResult rpta;
		private bool respuesta;
		/// <summary>
		/// Static, so shared by all instances. Sign sets both before its loop.
		/// </summary>
		private static int contadorHojasInicio;
		private static int contadorHojasFinal;
		#endregion

		#region IPdfFile Members

		
		MetaData IPdfFile.GetMetadata(string systemFilePath, out bool isSigned)
		{
			//Aca por ejemplo traigo intenta leer del pdf 
			//tambien devuelvo si el mismo esta firmado
			PdfReader reader = new PdfReader(systemFilePath);
			// Info is copied into a new Hashtable before the reader is closed, so the metadata
			// outlives the reader.
			var metadata = new MetaData { Info = new Hashtable((IDictionary)reader.Info) };
			 
			// isSigned reads AcroFields, so it must run before Close.
			isSigned = this.isSigned(reader);
			reader.Close();
			return metadata;
		}

		/// <summary>
		/// Signs the pages chosen by paginas one at a time, each pass adding one signature in
		/// append mode. The result is written to outputFolder under the input's file name, and the
		/// input file is deleted when the last page succeeds. Progress and errors go to Debug.
		/// </summary>
		bool IPdfFile.Sign(string inputPath, string outputFolder, DigitalCertificate digitalCertificate, DigitalSign digitalSign,
			MetaData metadata, ref StringBuilder Debug, int posicionX, int posicionY, string paginas, bool TimeStamping, bool segFirma)
		{
			bool process = false;
            String result = inputPath;
            String infoCompleta = "";
            String filePath = "";
            // busco el nombre del archivo en él se encuentra el path

            int ultimoSeparador = result.LastIndexOf(Path.DirectorySeparatorChar);
            // result keeps its leading separator, so both paths are plain concatenations. For
            // example, "C:\in\a.pdf" gives "\a.pdf", which is appended both to the app data folder
            // and to outputFolder.
            if (ultimoSeparador != -1)
            {
                result = inputPath.Substring(ultimoSeparador);
                infoCompleta = Application.LocalUserAppDataPath + result;
                filePath = outputFolder + result;
            }


            PdfReader reader = null;
            FileStream inputFile = null;
            FileStream resultFile = null;
            FileStream archivo = null;
            try
            {

                Random random = new Random();
                Debug.Append("Creando archivos ...(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")");
                archivo = new FileStream(inputPath,
                                                   FileMode.Open);

                Debug.Append(Environment.NewLine + "Leyendo, determinando números de páginas.(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")");
                // This reader is used only to count pages. Its stream is closed before the loop
                // because the loop reopens the same path.
                PdfReader readerPaginas = new PdfReader(archivo);
                int cantHojas = readerPaginas.NumberOfPages;
                readerPaginas.Close();
                archivo.Flush();
                archivo.Close();
                archivo.Dispose();

                // The page choice arrives as display text and is compared literally. Any other
                // value signs every page from 1 to cantHojas.
                if (paginas == "Sólo en la primera página")
                {
                    contadorHojasInicio = 1;
                    contadorHojasFinal = 1;
                }
                else if (paginas == "Sólo en la última página")
                {
                    contadorHojasInicio = cantHojas;
                    contadorHojasFinal = cantHojas;
                }
                else
                {
                    contadorHojasInicio = 1;
                    contadorHojasFinal = cantHojas;
                }


                int i;
                
                // Each page in the range gets one signature. The first pass reads the original
                // file, and every later pass reads infoCompleta, which holds all signatures made
                // so far. The output file is recreated on each pass.
                for (i = contadorHojasInicio; i <= contadorHojasFinal; i++)
                {
                    // Desde la segunda hoja se firma sobre la copia de trabajo (infoCompleta) con las firmas anteriores
                    inputFile = new FileStream(i == contadorHojasInicio ? inputPath : infoCompleta,FileMode.Open);           

                    resultFile = new FileStream(filePath,FileMode.Create, FileAccess.Write);


                    Debug.Append(Environment.NewLine + "Leyendo archivo  :" + result + " .(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine);
                    reader = new PdfReader(inputFile);

                    // Without full permissions no signature is added, and process is set to false
                    // for this page.
                    if (reader.IsOpenedWithFullPermissions)
                    {
                        Debug.Append("Preparando firma nro 1..." + "(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine);
                        // The last argument opens the stamper in append mode. Each pass therefore
                        // adds an incremental revision, and the signatures from earlier pages,
                        // carried in the working copy, stay intact.
                        PdfStamper stamper = PdfStamper.CreateSignature(reader, resultFile, '\0', null, true);
                        stamper.MoreInfo = infoPdf(metadata.Info);
                        stamper.XmpMetadata = getStreamedMetaData(metadata);
                        PdfSignatureAppearance signatureAppearance = stamper.SignatureAppearance;
                        var newRandom = random.Next();

                        // When the signature is not visible, no rectangle or page is set. Each
                        // pass then adds an invisible signature, and i only counts passes.
                        if (digitalSign.Visible)
                        {



                            //variables para figurar en que posicion imprimir la firma
                            bool pagRot2;




                            int posicionPunteroX = posicionX;
                            int posicionPunteroY = posicionY;
                            int alto;
                            int ancho;

                           
                            

                            
                            // Rotation and size are read from page 1 and applied to whichever page
                            // i receives the signature.
                            if(reader.GetPageRotation(1)==0){
                                 pagRot2 = false;
                            }
                            else{
                                 pagRot2 = true;
                            }

                            // This exact position pair gets a wider box, 280 points instead of
                            // 155. The height is 50 in both cases.
                            if ((posicionPunteroX == 16) && (posicionPunteroY == 89))
                            {
                                alto = 50;
                                ancho = 280;
                            }
                            else
                            {
                                alto = 50;
                                ancho = 155;
                            }


                            float width;
                            float height;
                            float x;
                            float y;

                            if (pagRot2)
                            {
                                width = reader.GetPageSize(1).Width;
                                height = reader.GetPageSize(1).Height;

                                 // On rotated pages width and height swap roles: x is a percentage
                                 // of the height, and y is measured down from the width.
                                 x = (posicionPunteroX * height / 100);
                                 y = width - ((posicionPunteroY * width / 100)) - alto;

                            }
                            else
                            {
                                width = reader.GetPageSize(1).Width;
                                height = reader.GetPageSize(1).Height;

                                // Positions are percentages measured from the top-left, while PDF
                                // user space starts at the bottom-left. Example: on a 595 x 842
                                // page with posicionX 10 and posicionY 89, x = 59.5 and y = 842 -
                                // 749.38 - 50 = 42.62. The box's top edge therefore sits 89% of
                                // the way down the page.
                                x = (posicionPunteroX * width / 100);
                                y = height - ((posicionPunteroY * height / 100)) - alto;
                            }

                            // The random suffix gives each pass's signature field its own name,
                            // since every page adds a new field to the same document.
                            signatureAppearance.SetVisibleSignature(new Rectangle(x, y, x + ancho, y + alto),
                                                                            i, "Signature" + newRandom.ToString());

                        }

                        // SignDate is set before the crypto dictionary is built because dic.Date
                        // copies it.
                        signatureAppearance.SignDate = DateTime.Now;

                        Debug.Append("Obteniendo certificado " + digitalCertificate.Name.ToString() + " seleccionado desde el almacén de certificados.(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine);   
                        X509Certificate2 signerCert = DigitalCertificateManager.GetCertificateByThumbprint(digitalCertificate.Thumbprint);
                        Org.BouncyCastle.X509.X509Certificate[] chain = DigitalCertificateManager.GetCertificateChainByCertificate(signerCert);
                        signatureAppearance.SetCrypto(null, chain, null, null);

                        X509ExtensionCollection extensions = signerCert.Extensions; //Se listan los OIDs de la extensiones del certificado

                        Oid oidSubjectAltName = new Oid("2.5.29.17"); 
                        string alternateNames = "";

                        foreach (X509Extension ext in extensions)
                        { //Recorro extensiones
                            if (ext.Oid.Value == oidSubjectAltName.Value)
                            { //Si es la extension SubjectAltName
                                AsnEncodedData asndata = new AsnEncodedData(ext.RawData);
                                String result2 = asndata.Format(false);
                                result2 = result2.Replace(" ", "");
                              
                                alternateNames = HexAsciiConvert(result2);
                            }
                        }
                        // Sets the reason, location, and contact info of the signature.


                        if ((digitalSign.Reason != ""))
                            signatureAppearance.Reason = alternateNames + digitalSign.Reason;
                        else  signatureAppearance.Reason = "-";
                        // Location falls back to "-" when empty, while Contact is simply left
                        // unset.
                        if ((digitalSign.Location!=""))
                            signatureAppearance.Location=digitalSign.Location;
                        else signatureAppearance.Location="-";
                        if ((digitalSign.Contact!=""))
                            signatureAppearance.Contact=digitalSign.Contact;

                        // The image path is tested twice so that the graphic and the render mode
                        // agree: GraphicAndDescription is used only when the file exists.
                        if (File.Exists(digitalSign.Imagen))
                        {
                            Image image = Image.GetInstance(digitalSign.Imagen);
                            signatureAppearance.SignatureGraphic = image;
                        }
                        else
                        {
                            signatureAppearance.SignatureGraphic = null;
                        }

                        signatureAppearance.Acro6Layers = true;
                        if (File.Exists(digitalSign.Imagen))
                        {
                            signatureAppearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                        }
                        else
                        {
                            signatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Description;
                        }

                        // The filter and subfilter declared here must match the signature bytes: a
                        // PKCS#7 blob that signs the SHA-1 digest computed below.
                        PdfSignature dic = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Sha1);
                        dic.Date = new PdfDate(signatureAppearance.SignDate);
                        dic.Name = digitalCertificate.Name;
                        if (signatureAppearance.Reason != null)
                            dic.Reason = signatureAppearance.Reason;
                        if (signatureAppearance.Location != null)
                            dic.Location = signatureAppearance.Location;


                        // The crypto dictionary must be set before PreClose, which writes it out
                        // together with the reserved placeholder.
                        signatureAppearance.CryptoDictionary = dic;


                        // We do the math to calculate the size of the signature info 
                        // that will be embedded in the document.
                        int blockSize = 16384;
                        var reserveDictionary = new NullValueDictionary<PdfName, int>();
                        // The placeholder for /Contents is sized in hex characters: 16384 bytes
                        // become 32768 hex digits, plus the two angle brackets of a hex string,
                        // giving 32770. The value passed to Close must encode to exactly this
                        // size.
                        reserveDictionary[PdfName.Contents] = (blockSize*2)+2;
                        // PreClose fixes the byte layout of the file. After it, only the /Contents
                        // value can be supplied, through Close.
                        signatureAppearance.PreClose(reserveDictionary);
                        

                        // The adbe.pkcs7.sha1 subfilter expects the SHA-1 digest of the byte range
                        // as the signed content. The range stream is the whole file except the
                        // /Contents placeholder, and it is hashed here. The digest, not the
                        // document, is then wrapped in the CMS by SignMsg.
                        SHA1 sha1 = new SHA1CryptoServiceProvider();
                        Stream s = signatureAppearance.RangeStream;
                        int read = 0;
                        byte[] buff = new byte[8192];
                        while ((read = s.Read(buff, 0, buff.Length)) > 0)
                        {
                            sha1.TransformBlock(buff, 0, read, buff, 0);
                        }
                        // The empty final block closes the hash after the loop has fed every byte.
                        // sha1.Hash is only valid after this call.
                        sha1.TransformFinalBlock(buff, 0, 0);
                                               
                        byte[] signed = SignMsg(sha1.Hash, signerCert, false, TimeStamping, Debug);

                        // A null CMS means the user declined signing without a timestamp. The
                        // streams are closed and false is returned, and the working copy is not
                        // deleted on this path.
                        if(signed==null){
                            reader.Close();
                            resultFile.Close();
                            inputFile.Close();
                            return false;
                        }

                        Debug.Append("Firmando documento con certificado <" + digitalCertificate.Name + "> seleccionado:" + result + " .(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine);
                 
                        byte[] outc = new byte[blockSize];

                        //  We re - construct the PDF with "place holders" for the signature (we have put "place holder " value s of the same size as the final values )
                        //  We take the sig values that we have calculated
                        //  and copy them to the final PDF , and finally we close the PDF .
                        PdfDictionary dic2 = new PdfDictionary();

                        // outc is always blockSize bytes and zero-padded, so the hex string fills
                        // the reserved space exactly. A CMS blob longer than 16384 bytes makes
                        // Array.Copy throw, and the catch then deletes the output file.
                        Array.Copy(signed, 0, outc, 0, signed.Length); 
                        dic2.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
                         Debug.Append("Guardando documento:" + result + " .(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine);
                        signatureAppearance.Close(dic2);
                        Debug.Append(string.Empty);
                        Debug.Append("Hoja Número "+i.ToString()+" Firmada.");

                        reader.Close();
                        reader = null;
                        signatureAppearance = null;
                        resultFile.Close();
                        inputFile.Flush();
                        inputFile.Close();
                        inputFile.Dispose();
                        Debug.Append("Proceso de firmado finalizado satisfactoriamente en :" + result + " .(" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine);
                        // The output is copied over the working copy only when another page
                        // follows. On the last page, filePath already holds the final result.
                        if (i < contadorHojasFinal) File.Copy(filePath, infoCompleta, true);

                        process = true;
                    }
                    else
                    {
                        Debug.Append(string.Empty);
                        Debug.Append("Proceso de firmado NO finalizado  en :" + result + " ,por restricciones de seguridad del documento. (" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ")" + Environment.NewLine);
                       
                        reader.Close();
                        reader = null;
                        inputFile.Flush();
                        inputFile.Close();
                        resultFile.Close();
                        inputFile.Dispose();
                        process = false;

                    }
                }
                if (File.Exists(infoCompleta)) File.Delete(infoCompleta);
                //   Si todo salio bien el archivo original lo eliminamos
                if (process && File.Exists(inputPath)) File.Delete(inputPath);

               
            }
            catch (Exception ex)
            {
                // Every stream that was opened is closed, the partial output file is removed, and
                // the error text goes to Debug.
                if (archivo != null) archivo.Close();
                if (reader != null) reader.Close();
                reader = null;
                if (inputFile != null)
                {
                    inputFile.Flush();
                    inputFile.Close();
                }
                if (resultFile != null) resultFile.Close();
                if (inputFile != null) inputFile.Dispose();
                if (File.Exists(filePath)) File.Delete(filePath);
                Debug.Append("Error en la firma del documento:" + inputPath + ", "+ex.Message);
                
            }
            return process;

        }


        /// <summary>
        /// Signs the pages in the chosen range one by one through a fixed working copy, prueba.tmp
        /// in the user's app data folder, writing outputFile on each pass. Returns true only when
        /// every page was signed.
        /// </summary>
        bool IPdfFile.SignFI(string inputFile, string outputFile, DigitalCertificate digitalCertificate, DigitalSign digitalSign,
            MetaData metadata, TextBox textBoxDebug, int posicionX, int posicionY, string paginas, bool TimeStamping)
        {
            bool process = false;
            String infoCompleta = Application.LocalUserAppDataPath + "\\prueba.tmp";

            // A copy left by an earlier run is removed first, including one from a run that
            // stopped because the timestamp was declined. The loop copies the input only when this
            // file is missing, so it would otherwise sign stale content.
            if (File.Exists(infoCompleta)) File.Delete(infoCompleta);

            string[] separadas = inputFile.Split(Path.DirectorySeparatorChar);
            string result = separadas.Last();
            FileStream archivo = null;
            FileStream inScope = null;
            FileStream outScope = null;
            PdfReader reader = null;


            try
            {
                updateDebug(textBoxDebug, "Creando archivos temporales.");
                               
                archivo = new FileStream(inputFile,
                                                   FileMode.Open);

                updateDebug(textBoxDebug, "Leyendo archivo.");
                PdfReader readerPaginas = new PdfReader(archivo);
                int cantHojas = readerPaginas.NumberOfPages;
                readerPaginas.Close();
                archivo.Flush();
                archivo.Close();
                archivo.Dispose();


                Random random = new Random();

                // These locals shadow the static counters of the same names.
                int contadorHojasInicio=0;
                int contadorHojasFinal=0;

                if (paginas == "Sólo en la primera página")
                {
                    contadorHojasInicio = 1;
                    contadorHojasFinal = 1;
                }
                else if (paginas == "Sólo en la última página")
                {
                    contadorHojasInicio = cantHojas;
                    contadorHojasFinal = cantHojas;
                }
                else
                {
                    contadorHojasInicio = 1;
                    contadorHojasFinal = cantHojas;
                }

                int i;
                
                for (i = contadorHojasInicio; i <= contadorHojasFinal; i++)
                {
                    //Si el archivo NO existe.
                    if (!File.Exists(infoCompleta))
                    {
                        // Copiamos el archivo a nuestra carpeta temporal in para trabajar.
                        File.Copy(inputFile, infoCompleta);
                    }                    


                    inScope = new FileStream(infoCompleta,
                                      FileMode.Open);

                    outScope = new FileStream(outputFile,
                                       FileMode.Create, FileAccess.Write);


                    reader = new PdfReader(inScope);
                    updateDebug(textBoxDebug, "Preparando firma.");
                    // Append mode keeps the signatures made on earlier pages intact.
                    PdfStamper stamper = PdfStamper.CreateSignature(reader, outScope, '\0', null, true);
                    updateDebug(textBoxDebug, "Actualizando metadatos.");
                    stamper.MoreInfo = infoPdf(metadata.Info);
                    stamper.XmpMetadata = getStreamedMetaData(metadata);
                    PdfSignatureAppearance signatureAppearance = stamper.SignatureAppearance;
                    var newRandom = random.Next();

                    if (digitalSign.Visible)
                    {



                        //variables para figurar en que posicion imprimir la firma
                        bool pagRot2;

                                          

                        if (reader.GetPageRotation(1) == 0)
                        {
                            pagRot2 = false;
                            
                        }
                        else
                        {
                            pagRot2 = true;
                        }

                        int posicionPunteroX = posicionX;
                        int posicionPunteroY = posicionY;

                        int alto;
                        int ancho;


                        if ((posicionPunteroX == 16) && (posicionPunteroY == 89))
                        {
                            alto = 50;
                            ancho = 280;
                        }
                        else
                        {
                            alto = 50;
                            ancho = 155;
                        }

                        

                        float width;
                        float height;
                        float x;
                        float y;


                        if (pagRot2)
                        {
                            width = reader.GetPageSize(1).Width;
                            height = reader.GetPageSize(1).Height;
                            x = (posicionPunteroX * height / 100);
                            y = width - ((posicionPunteroY * width / 100)) - alto;

                        }
                        else
                        {
                            width = reader.GetPageSize(1).Width;
                            height = reader.GetPageSize(1).Height;
                            x = (posicionPunteroX * width / 100);
                            y = height - ((posicionPunteroY * height / 100)) - alto;

                        }

                        signatureAppearance.SetVisibleSignature(new Rectangle(x, y, x + ancho, y + alto),
                                                                       i, "Signature" + newRandom.ToString());
                    }

                    signatureAppearance.SignDate = DateTime.Now;
                    updateDebug(textBoxDebug, "Obteniendo certificado desde el almacén de certificados.");
                    X509Certificate2 signerCert = DigitalCertificateManager.GetCertificateByThumbprint(digitalCertificate.Thumbprint);
                    Org.BouncyCastle.X509.X509Certificate[] chain = DigitalCertificateManager.GetCertificateChainByCertificate(signerCert);
                    signatureAppearance.SetCrypto(null, chain, null, null);
                    X509ExtensionCollection extensions = signerCert.Extensions; //Se listan los OIDs de la extensiones del certificado

                    Oid oidSubjectAltName = new Oid("2.5.29.17");
                    string alternateNames = "";

                    foreach (X509Extension ext in extensions)
                    { //Recorro extensiones
                        if (ext.Oid.Value == oidSubjectAltName.Value)
                        { //Si es la extension SubjectAltName
                            AsnEncodedData asndata = new AsnEncodedData(ext.RawData);
                            String result2 = asndata.Format(false);
                            result2 = result2.Replace(" ", "");

                            alternateNames = HexAsciiConvert(result2);
                        }
                    }
                    // Sets the reason, location, and contact info of the signature.


                    if ((digitalSign.Reason != ""))
                        signatureAppearance.Reason = alternateNames + digitalSign.Reason;
                    else signatureAppearance.Reason = "-";
                    if ((digitalSign.Location != ""))
                        signatureAppearance.Location = digitalSign.Location;
                    else signatureAppearance.Location = "-";
                    if ((digitalSign.Contact != ""))
                        signatureAppearance.Contact = digitalSign.Contact;

                    if (File.Exists(digitalSign.Imagen))
                    {
                        Image image = Image.GetInstance(digitalSign.Imagen);
                        signatureAppearance.SignatureGraphic = image;
                    }
                    else
                    {
                        signatureAppearance.SignatureGraphic = null;
                    }

                    signatureAppearance.Acro6Layers = true;
                    if (File.Exists(digitalSign.Imagen))
                    {
                        signatureAppearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                    }
                    else
                    {
                        signatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Description;
                    }

                    PdfSignature dic = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Sha1);
                    dic.Date = new PdfDate(signatureAppearance.SignDate);
                    dic.Name = digitalCertificate.Name;
                    if (signatureAppearance.Reason != null)
                        dic.Reason = signatureAppearance.Reason;
                    if (signatureAppearance.Location != null)
                        dic.Location = signatureAppearance.Location;


                    signatureAppearance.CryptoDictionary = dic;


                    // We do the math to calculate the size of the signature info 
                    // that will be embedded in the document.
                    int blockSize = 16384;
                    var reserveDictionary = new NullValueDictionary<PdfName, int>();
                    reserveDictionary[PdfName.Contents] = (blockSize * 2) + 2;
                    signatureAppearance.PreClose(reserveDictionary);

                    SHA1 sha1 = new SHA1CryptoServiceProvider();
                    Stream s = signatureAppearance.RangeStream;
                    int read = 0;
                    byte[] buff = new byte[16384];
                    while ((read = s.Read(buff, 0, buff.Length)) > 0)
                    {
                        sha1.TransformBlock(buff, 0, read, buff, 0);
                    }
                    sha1.TransformFinalBlock(buff, 0, 0);

                    byte[] signed = SignMsgFI(sha1.Hash, signerCert, false, TimeStamping, textBoxDebug);

                    if (signed == null)
                    {
                        // The finally block closes the streams. The working copy stays until the
                        // next call deletes it.
                        return false;
                    }

                    updateDebug(textBoxDebug, "Firmando documento");

                    byte[] outc = new byte[blockSize];

                    //  We re - construct the PDF with "place holders" for the signature (we have put "place holder " value s of the same size as the final values )
                    //  We take the sig values that we have calculated
                    //  and copy them to the final PDF , and finally we close the PDF .
                    PdfDictionary dic2 = new PdfDictionary();

                    Array.Copy(signed, 0, outc, 0, signed.Length);
                    dic2.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
                    updateDebug(textBoxDebug, "Guardando documento.");
                    signatureAppearance.Close(dic2);
                    updateDebug(textBoxDebug, string.Empty);
                    updateDebug(textBoxDebug, "Hoja número " + i.ToString() + " firmada.");

                    reader.Close();
                    reader = null;
                    signatureAppearance = null;


                    inScope.Flush();
                    inScope.Close();
                    outScope.Close();


                    inScope.Dispose();


                    //   * Si todo sale bien copiamos el archivo firmado sobre el archivo de trabajo (infoCompleta)
                    //   * para firmar la hoja siguiente sobre él; al terminar lo eliminamos. 
                    File.Copy(outputFile, infoCompleta, true);
                    
                }
                // Reached only when every page succeeded; outputFile keeps the final document.
                File.Delete(infoCompleta);

                updateDebug(textBoxDebug, string.Empty);
                updateDebug(textBoxDebug, "Documento < " + result + " > firmado correctamente." + Environment.NewLine);
                updateDebug(textBoxDebug, "Proceso de firmado finalizado satisfactoriamente." + Environment.NewLine);

                process = true;
            }
            catch (IOException ioe)
            {
                // Any IOException ends up with this message, not only a locked file.
                updateDebug(textBoxDebug, "El archivo < " + result + " >está en uso y no se puede tener acceso. \nCierra la aplicación que lo utiliza y vuelva a intentarlo otra vez.");

            }
            catch (Exception ex)
            {
                updateDebug(textBoxDebug,ex.Message);
            }
            finally
            {
                if (archivo != null) archivo.Close();
                if (reader != null) reader.Close();
                if (inScope != null) inScope.Close();
                if (outScope != null) outScope.Close();
            }
            return process;

        }
		#endregion

        /// <summary>
        /// Walks the string two characters at a time. From one byte after the first occurrence of
        /// the marker "55040313", every remaining pair becomes a character, and everything before
        /// is dropped. Without the marker the result is empty. A trailing odd character is ignored,
        /// and a pair that is not hex makes short.Parse throw.
        /// </summary>
        private string HexAsciiConvert(string hex)
        {
            StringBuilder sb = new StringBuilder();
            bool breaked = false;
            for (int i = 0; i <= (hex.Length - 2); i += 2)
            {
                // The check needs ten characters behind i: the eight-character marker plus the one
                // byte after it, which is skipped.
                if (i > 10)
                {
                    if (hex.Substring(i - 10, 8) == "55040313")
                    {
                        // Once set, the flag stays set, so all later text is converted.
                        breaked = true;
                    }
                }
                if (breaked)
                {
                    Char ch = Convert.ToChar(short.Parse(hex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
                    sb.Append(ch);

                }

            }
            return sb.ToString();
        }

        #region PrivateMethods

        ///<summary>
        ///DeterminaSi el archivo PDF esta o no Firmado
        ///</summary>
        private bool isSigned(PdfReader reader)
        {
            bool isSigned = false;
            AcroFields fields = reader.AcroFields;
            IList<string> names = fields.GetSignatureNames();

            if (names.Count > 0)
                isSigned = true;
            return isSigned;
        }

        /// <summary>
        /// Builds an attached CMS over msg, here the SHA-1 digest of the PDF byte range, and can
        /// add a timestamp token as an unsigned attribute. Returns null only when the timestamp
        /// fails and the user does not accept the local clock.
        /// </summary>
        private byte[] SignMsg(byte[] msg, X509Certificate2 signerCert, bool detached, bool TimeStamping, StringBuilder textBoxDebug)
        {
            // Place message in a ContentInfo object.
            // This is required to build a SignedCms object.
            ContentInfo contentInfo = new ContentInfo(msg);


            // Instantiate SignedCms object with the ContentInfo above.
            // Has default SubjectIdentifierType IssuerAndSerialNumber.
            SignedCms signedCms = new SignedCms(contentInfo, detached);


            // Create a CmsSigner object with the signer's certificate.
            CmsSigner cmsSigner = new CmsSigner(signerCert);
            // Only the signer's own certificate is embedded in the CMS.
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;

            // Sign the CMS/PKCS #7 message.
            signedCms.ComputeSignature(cmsSigner, false);


            if (!TimeStamping)
            {
                return signedCms.Encode();
            }
            else
            {
                textBoxDebug.Append("Solicitando marca de tiempo.");
                // Código para TimeStampingBegin
                // And TimeStamping is active
                // INICIO TIMESTAMPING ** Obtener la marca de tiempo
                #region Obtener TimeStamp

                string oidTemporal = "1.2.840.113549.1.9.16.2.14";
                // The encoding is reparsed with BouncyCastle so the signer can be rebuilt with new
                // unsigned attributes.
                byte[] encoded = signedCms.Encode();

                CmsSignedData SignerCms = new CmsSignedData(encoded);

                //este array es para acumular los Signers
                var signerList = new List<SignerInformation>();

                //for each signer in the CmsSignedData family of signers
                foreach (SignerInformation signer in SignerCms.GetSignerInfos().GetSigners())
                {
                    //get the signature for each signer
                    byte[] encVal = signer.GetSignature();

                    SHA1 sha1 = new SHA1CryptoServiceProvider();
                    // The TSA receives the SHA-1 of the signature value, not of the document. The
                    // token therefore vouches that this exact signature existed at that time.
                    byte[] hash = sha1.ComputeHash(encVal);

                    string urlStamping = buscarUrlStamping();
                    //Ejecuta la rutina que obtiene la marca de tiempo

                    byte[] timestamptoken = X509Utils.X509Utils.GetTimestampToken(urlStamping, null, null, hash);
                    // --- fin rutina

                    //Si es null no se pudo obtener la hora directamente del servidor
                    if (timestamptoken == null)
                    {
                        // rpta remembers this instance's first answer, so the question is asked at
                        // most once per instance. Singleton.Instance.respuesta carries a Yes
                        // across instances, so later pages and files are signed with the local
                        // clock without asking again. After a No, later failures return null
                        // without asking.
                        if (!Singleton.Instance.respuesta && rpta == DialogResult.None)
                        {
                            //Ejecuta el if cuando el usuario NO aceptó la firma sin TSA
                            rpta =
                                MessageBox.Show(
                                    "No se pudo obtener la hora directamente desde el servidor, \n¿Desea realizar la firma con la hora de su equipo local?",
                                    "Información", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                            if (rpta == DialogResult.Yes)
                            {
                                Singleton.Instance.respuesta = true;
                                // Returning from inside the loop keeps the CMS without any
                                // timestamp attribute.
                                return signedCms.Encode();
                            }
                            else
                            {
                                Singleton.Instance.respuesta = false;
                                textBoxDebug.Append(Environment.NewLine + "No se pudo obtener la hora directamente del servidor.");
                                return null;
                            }
                        }
                        else
                        {
                            //Ejecuta el if cuando el usuario SI aceptó la firma sin TSA
                            if (Singleton.Instance.respuesta)
                            {
                                Singleton.Instance.respuesta = true;
                                return signedCms.Encode();
                            }
                            else
                            {
                                Singleton.Instance.respuesta = false;
                                textBoxDebug.Append(Environment.NewLine + "No se pudo obtener la hora directamente del servidor.");
                                return null;
                            }                            
                        }                        
                    }

                    //   "encode" the whole file 
                    //   asnInputStream.defaultObjConverting is important in this case
                    //   It enables the BouncyCastle Library to identify the nature of the ASN1
                    //   code and deduce Tags For it , so it could be correctly interpreted later .
                    //   It's important to understand that bouncy takes a very simple approach when converting byte code into asn1 format
                    //   and in no way understandes the meaning of it.
                    //   In other words , it does not undestand what the sequences of bytes mean it's just encoding it to adjust it to its specifications
                    //   and store and perhaps modify the TAG .


                    var hashtable = new Dictionary<DerObjectIdentifier, object>();
                    Asn1Object derObject = new Asn1InputStream(timestamptoken).ReadObject();
                    DerSet derSet = new DerSet(derObject);
                    // The token is stored as an unsigned attribute under oidTemporal, so the
                    // signed bytes and the signature value stay unchanged.
                    Org.BouncyCastle.Asn1.Cms.Attribute attribute = new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier(oidTemporal), derSet);
                    hashtable.Add(attribute.AttrType, attribute);

                    Org.BouncyCastle.Asn1.Cms.AttributeTable attributeTable = new Org.BouncyCastle.Asn1.Cms.AttributeTable(hashtable);

                    // ReplaceUnsignedAttributes replaces all unsigned attributes of the signer
                    // with this one-entry table.
                    signerList.Add(SignerInformation.ReplaceUnsignedAttributes(signer, attributeTable));
                }
                SignerInformationStore signerStore = new SignerInformationStore(signerList);
                // ReplaceSigners keeps the content and certificates and swaps in the timestamped
                // signers.
                CmsSignedData cms_signeddata = CmsSignedData.ReplaceSigners(SignerCms, signerStore);
                #endregion
                //FIN TIMESTAMP
                // Código para TimeStampingEnd

                return cms_signeddata.GetEncoded();
            
            }
        }


        /// <summary>
        /// Same as SignMsg, but reports to a TextBox and asks on every timestamp failure. Nothing
        /// is remembered between calls.
        /// </summary>
        private byte[] SignMsgFI(byte[] msg, X509Certificate2 signerCert, bool detached, bool TimeStamping, TextBox textBoxDebug)
        {
            // Place message in a ContentInfo object.
            // This is required to build a SignedCms object.
            ContentInfo contentInfo = new ContentInfo(msg);


            // Instantiate SignedCms object with the ContentInfo above.
            // Has default SubjectIdentifierType IssuerAndSerialNumber.
            SignedCms signedCms = new SignedCms(contentInfo, detached);


            // Create a CmsSigner object with the signer's certificate.
            CmsSigner cmsSigner = new CmsSigner(signerCert);
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;

            // Sign the CMS/PKCS #7 message.
            signedCms.ComputeSignature(cmsSigner, false);
            
            
            if (!TimeStamping)
            {
                return signedCms.Encode();
            }
            else
            {
                updateDebug(textBoxDebug, "Solicitando Marca de Tiempo.");
                // Código para TimeStampingBegin
                // And TimeStamping is active
                // INICIO TIMESTAMPING ** Obtener la marca de tiempo
                #region Obtener TimeStamp

                string oidTemporal = "1.2.840.113549.1.9.16.2.14";
                byte[] encoded = signedCms.Encode();

                CmsSignedData SignerCms = new CmsSignedData(encoded);

                //este array es para acumular los Signers
                var signerList = new List<SignerInformation>();

                //for each signer in the CmsSignedData family of signers
                foreach (SignerInformation signer in SignerCms.GetSignerInfos().GetSigners())
                {
                    //get the signature for each signer
                    byte[] encVal = signer.GetSignature();


                    SHA1 sha1 = new SHA1CryptoServiceProvider();
                    byte[] hash = sha1.ComputeHash(encVal);


                    string urlStamping = buscarUrlStamping(); // Url del Servidor que provee la marca de tiempo.
                    //Ejecuta la rutina que obtiene la marca de tiempo.
                    byte[] timestamptoken = X509Utils.X509Utils.GetTimestampToken(urlStamping, null, null, hash);

                    //Si es null no se pudo obtener la hora directamente del servidor.
                    if (timestamptoken == null)
                    {
                        DialogResult dg = MessageBox.Show("No se pudo obtener la hora directamente desde el servidor, \n Desea realizar la firma con la hora de su equipo local?", "Información", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                        if (dg == DialogResult.Yes)
                        {
                            return signedCms.Encode();
                        }
                        else
                        {
                            updateDebug(textBoxDebug, "No se pudo obtener la hora directamente del servidor.");
                            return null;
                        }
                    }

                    //   "encode" the whole file 
                    //   asnInputStream.defaultObjConverting is important in this case
                    //   It enables the BouncyCastle Library to identify the nature of the ASN1
                    //   code and deduce Tags For it , so it could be correctly interpreted later .
                    //   It's important to understand that bouncy takes a very simple approach when converting byte code into asn1 format
                    //   and in no way understandes the meaning of it.
                    //   In other words , it does not undestand what the sequences of bytes mean it's just encoding it to adjust it to its specifications
                    //   and store and perhaps modify the TAG .

                    var hashtable = new Dictionary<DerObjectIdentifier, object>();
                    Asn1Object derObject = new Asn1InputStream(timestamptoken).ReadObject();
                    DerSet derSet = new DerSet(derObject);
                    Org.BouncyCastle.Asn1.Cms.Attribute attribute = new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier(oidTemporal), derSet);
                    hashtable.Add(attribute.AttrType, attribute);

                    Org.BouncyCastle.Asn1.Cms.AttributeTable attributeTable = new Org.BouncyCastle.Asn1.Cms.AttributeTable(hashtable);

                    signerList.Add(SignerInformation.ReplaceUnsignedAttributes(signer, attributeTable));
                }
                SignerInformationStore signerStore = new SignerInformationStore(signerList);
                CmsSignedData cms_signeddata = CmsSignedData.ReplaceSigners(SignerCms, signerStore);

                #endregion
                //FIN TIMESTAMP


                // Código para TimeStampingEnd

                return cms_signeddata.GetEncoded();
            }

        }

        ///<summary>
        ///Copia la metadata (Hashtable) al diccionario que usa iTextSharp
        ///</summary>
        private static NullValueDictionary<string, string> infoPdf(Hashtable info)
        {
            // Null values stay null. Keys are taken through ToString, so two keys with the same
            // text keep the last value.
            var diccionario = new NullValueDictionary<string, string>();
            foreach (DictionaryEntry entrada in info)
                diccionario[entrada.Key.ToString()] = entrada.Value == null ? null : entrada.Value.ToString();
            return diccionario;
        }

        /// <summary>
        /// This runs on the UI thread during long synchronous work. DoEvents before and after lets
        /// the TextBox repaint and keeps the window responsive.
        /// </summary>
        private void updateDebug(TextBox textBoxDebug, string message)
        {
            Application.DoEvents();
            textBoxDebug.AppendText(message + Environment.NewLine);
            Application.DoEvents();
        }

        ///<summary>
        ///Serializa la metadata del archivo PDF en formato XMP
        ///</summary>
        private byte[] getStreamedMetaData(MetaData metadata)
        {
            // The writer must be closed before ToArray so the XMP packet is complete.
            var ms = new MemoryStream();
            var writer = new XmpWriter(ms, infoPdf(metadata.Info));
            writer.Close();

            return ms.ToArray();
        }

        ///<summary>
        /// La fecha del archivo no es cifrada por iText, 
        /// de forma que aunque el archivo tenga un código hash calculado, 
        /// podría ser modificada la fecha y dejar intacto el código.
        /// 
        ///En el siguiente código se recupera la fecha de firma de un archivo p7m 
        ///y se sobrecarga con la fecha de sistema formateada como array de bytes
        ///</summary>
        private String establecerCorrectoFormatoDeFecha(SignedCms sd)
        {
            // Returns the first signing-time attribute as local time text, or an empty string when
            // no signer carries one.
            string fecha = string.Empty;
            Pkcs9SigningTime msgSigningTime;
            foreach (SignerInfo signer in sd.SignerInfos)
            {
                foreach (CryptographicAttributeObject attr in signer.SignedAttributes)
                {
                    if (attr.Oid.Value == "1.2.840.113549.1.9.5")
                    {
                        msgSigningTime = (Pkcs9SigningTime)attr.Values[0];
                        fecha = msgSigningTime.SigningTime.ToLocalTime().ToString();
                        byte[] timeUTC = BitConverter.GetBytes(msgSigningTime.SigningTime.ToLocalTime().Ticks);
                        attr.Values[0].RawData = timeUTC;
                        return fecha;
                    }
                }
            }
            return fecha;
        }
        #endregion


        #region archivo detached

        /// <summary>
        /// Writes a detached CMS signature of inputFile, Base64-encoded as ASCII, to a .pki file
        /// beside it. The input file is not changed. An error or a declined local-time fallback
        /// leaves no file.
        /// </summary>
        void IPdfFile.FirmarDetached(string inputFile, DigitalCertificate digitalCertificate, TextBox textBoxDebug, bool TimeStamping)
        {
            string[] info = inputFile.Split(Path.DirectorySeparatorChar);
            string result = info.Last();



            //Leemos el archivo a firmar
            updateDebug(textBoxDebug, "Leyendo el archivo seleccionado.");
            byte[] data = File.ReadAllBytes(inputFile);

            //Buscamos el certificado a trabajar
            updateDebug(textBoxDebug, "Leyendo el certificado seleccionado.");
            // The file read and the certificate lookup run outside the try, so their failures
            // propagate to the caller.
            X509Certificate2 cert = DigitalCertificateManager.GetCertificateByThumbprint(digitalCertificate.Thumbprint);
            

            try
            {

                #region NTRU
                //-------------------
                //* Workaround temporal para verificar en el NTRU (Autenticar).
                //* *NTRU lee mal los mensajes firmados en modo attached por lo que debe ser en modo detached.
                //* Esto provoca que para validar el archivo, debe tenerse el archivo firmado y otro archivo original (un archivo vacio: 0 kb).
                //* Como no tenemos idea de que archivo hay que dejar en el repositorio de archivos del host se debe solicitar al usuario
                //* que lo cargue manualmente en el portal.
                //-------------------
                #endregion





                //Creamos un objeto SignedCms a partir del archivo  
                ContentInfo contentInfo = new ContentInfo(new Oid("1.2.840.113549.1.7.1"), data);

                //establecemos el contenido a que el archivo no sea incluido
                SignedCms sd = new SignedCms(contentInfo, true);


                CmsSigner signer = new CmsSigner(cert);


                // Signing time is added as a signed attribute, so the signature covers it.
                signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Now.ToLocalTime()));
                Oid oid = new Oid("1.2.840.113549.1.7.1");
                Pkcs9AttributeObject pkcsct = new Pkcs9ContentType();

                byte[] bytes2 = new byte[11] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x01 };
                var asnencodeddata = new AsnEncodedData(bytes2);
                asnencodeddata.Oid = oid;
                var ct = new Pkcs9ContentType();
                pkcsct = new Pkcs9AttributeObject(asnencodeddata);
                // The content-type attribute is filled from the prebuilt encoding through CopyFrom
                // and added as a signed attribute.
                ct.CopyFrom(pkcsct);


                signer.SignedAttributes.Add(ct);

                // Unlike the PDF path, the whole chain is embedded here.
                signer.IncludeOption = X509IncludeOption.WholeChain;

                sd.ComputeSignature(signer);
                updateDebug(textBoxDebug, "Firmando...");

                //Código para TimeStamping
                //*********************************************************
                //Si esta tildado el checkbox marca de tiempo

                bool TSAState = false;
                byte[] cmsSigned = null;
                if (!TimeStamping)
                {
                    data = sd.Encode();
                }
                else
                {

                    string oidTemporal = "1.2.840.113549.1.9.16.2.14";
                    byte[] encoded = sd.Encode();
                    CmsSignedData SignerCms = new CmsSignedData(encoded);

                    //este array es para acumular los Signers
                    var signerList = new List<SignerInformation>();

                    //for each signer in the CmsSignedData family of signers
                    foreach (SignerInformation signer2 in SignerCms.GetSignerInfos().GetSigners())
                    {
                        //get the signature for each signer
                        byte[] encVal = signer2.GetSignature();

                        SHA1 sha1 = new SHA1CryptoServiceProvider();
                        byte[] hash = sha1.ComputeHash(encVal);
                        string urlStamping = buscarUrlStamping(); // Url del Servidor que provee la marca de tiempo.

                        //Ejecuta la rutina que obtiene la marca de tiempo.
                        byte[] timestamptoken = X509Utils.X509Utils.GetTimestampToken(urlStamping, null, null, hash);

                        //Si es null no se pudo obtener la hora directamente del servidor.
                        if (timestamptoken == null)
                        {
                            DialogResult dg = MessageBox.Show("No se pudo obtener la hora directamente desde el servidor, \n Desea realizar la firma con la hora de su equipo local?", "Información", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                            if (dg == DialogResult.Yes)
                            {
                                data = sd.Encode();
                                // Choosing the local clock leaves the loop with TSAState false, so
                                // the untimestamped encoding is used below.
                                break;
                            }
                            else
                            {
                                textBoxDebug.Text = textBoxDebug.Text + "No se pudo obtener la hora directamente desde el servidor. " + Environment.NewLine;
                                // Declining returns without writing any file.
                                return;
                            }
                        }
                        if (timestamptoken != null)
                        {
                            //Ejecutado si se obtuvo el timestamping
                            TSAState = true;//TSA OK

                            var hashtable = new Dictionary<DerObjectIdentifier, object>();
                            Asn1Object derObject = new Asn1InputStream(timestamptoken).ReadObject();
                            DerSet derSet = new DerSet(derObject);
                            Org.BouncyCastle.Asn1.Cms.Attribute attribute = new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier(oidTemporal), derSet);
                            hashtable.Add(attribute.AttrType, attribute);

                            Org.BouncyCastle.Asn1.Cms.AttributeTable attributeTable = new Org.BouncyCastle.Asn1.Cms.AttributeTable(hashtable);

                            signerList.Add(SignerInformation.ReplaceUnsignedAttributes(signer2, attributeTable));
                        }
                    }
                    // Signers are replaced only when a token was attached; otherwise the plain
                    // encoding stands.
                    if (TSAState)
                    {
                        SignerInformationStore signerStore = new SignerInformationStore(signerList);
                        CmsSignedData cms_signeddata = CmsSignedData.ReplaceSigners(SignerCms, signerStore);
                        data = cms_signeddata.GetEncoded();
                        cmsSigned = data;
                    }
                }
                //*********************************************************
                if (!TSAState)
                {
                    data = sd.Encode();
                }
                else
                {
                    data = cmsSigned;
                }

                // The .pki file holds Base64 text, not raw DER.
                string base64 = Convert.ToBase64String(data);

                var bytes = System.Text.Encoding.ASCII.GetBytes(base64);


                updateDebug(textBoxDebug, "Documento < " + result + " > firmado correctamente." + Environment.NewLine);
                updateDebug(textBoxDebug, "Proceso de firma finalizado exitosamente.");

                //Obtenenemos el nombre del titular del certificado para ser usado en el nombre del archivo final del pki

                string sn = cert.SubjectName.Name;

                // Takes the text after "CN=" up to the next comma; for example, "CN=Example,
                // O=Org" gives "Example". With no "CN=", IndexOf gives -1, so p is 2 and the name
                // is taken from its third character.
                int p = sn.IndexOf("CN=") + 3;

                String nuevosn = sn.Substring(p);

                int index = nuevosn.IndexOf(",");

                if (index != -1) nuevosn = nuevosn.Substring(0, index);


                String destino = Path.GetDirectoryName(inputFile);


                // For example, "doc.pdf" signed by "Example" gives "doc.pdf.Example.pki".
                // nombreArchivoExistente renames it if that name is already taken.
                String resultado = destino + "\\" + nombreArchivoExistente(result + "." + nuevosn + ".pki", destino);
                System.IO.File.WriteAllBytes(resultado, bytes);
                updateDebug(textBoxDebug, "Archivo pki guardado: " + resultado);
            }
            catch (Exception ex)
            {
                updateDebug(textBoxDebug, "ERROR: Al intentar firmar el mensaje con el certificado del firmante: " + ex.Message);

            }

        }
        /// <summary>
        /// Returns a name that no file listed in rutaDestino uses, built from item without its last
        /// extension; when there is no collision, item comes back unchanged. Example: if
        /// "doc.pdf.Example.pki" exists the result is "doc.pdf.Example - copia.pki". If that exists
        /// too, it becomes "doc.pdf.Example - copia(2).pki", then "(3)", and so on.
        /// </summary>
        public static string nombreArchivoExistente(string item, string rutaDestino)
        {
            string nombreOriginal = Path.GetFileNameWithoutExtension(item);

            //se generan las variables
            DirectoryInfo directory = new DirectoryInfo(rutaDestino);
            // The listing is read only once, so files created while looping are not seen.
            List<FileInfo> archivos = directory.GetFiles().ToList();
            string[] info = item.Split('.');
            string nombre = info[0];
            string extension = "";
            string aux = "";

            //* Si tiene extensión en el archivo
            if (!string.IsNullOrEmpty(Path.GetExtension(item)))
            {
                // A renamed result always ends in ".pki", whatever extension item had. Without an
                // extension, it carries none.
                extension = ".pki";
            }


            // count starts at 1, so the first collision adds " - copia" and the second gives
            // "(2)".
            int count = 1;
            //* Mientras existe y va iterando
            while (archivos.Where(file => file.Name == nombreOriginal + ".pki").Select(@file => @file.Name).ToList().Count > 0)
            {
                //* La primera vez agrega la palabra " - copia " al final del nombre del archivo
                if (count == 1)
                {
                    nombreOriginal += " - copia";
                    //* Y guarda en una variable auxiliar el primer string para continuar iterando sobre el nombre del archivo
                    aux = nombreOriginal;
                }
                else
                {
                    //* Comienza a iterar y modificar el nombre del archivo
                    nombreOriginal = aux + "(" + count + ")";
                }

                //* Se setea el "item" que es el nombre de archivo con el agregado final
                item = nombreOriginal + extension;
                count++;
            }

            //* Devuelve el archivo formateado
            return item;
        }

        /// <summary>
        /// Reads %AppData%\Firmar\config and returns the line after a line containing "stamping",
        /// compared case-insensitively; with several matches, the last one wins. A missing file or
        /// any read error gives an empty string, and a match on the last line gives null.
        /// </summary>
        private string buscarUrlStamping()
        {
            String urlStamping = String.Empty;
            
            try
            {
                string rutaConfig = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Firmar\\config";
                if (File.Exists(rutaConfig))
                {
                    string line;
                    StreamReader archivo = new StreamReader(rutaConfig);
                    while ((line = archivo.ReadLine()) != null)
                    {
                        if (line.ToLower().Contains("stamping"))
                        {
                            // The following line is consumed here, so it is never tested for
                            // "stamping" itself.
                            line = archivo.ReadLine();
                            urlStamping = line;
                        }
                    }
                    archivo.Close();
                }
            }
            catch (Exception)
            {
            }
            return urlStamping;
            
        }

        #endregion

    }
}
