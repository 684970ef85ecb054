/*
 * Serializable signing profile: a name plus serial number, reason, location, contact and image
 * path. obtenerImagen keeps the given image path when that file exists and otherwise points to a
 * file of the same name under the user's application data folder.
 */
using System;
using System.IO;

namespace Belleria.Utilities.Entities
{
    [Serializable()]
    public class Perfil
    {
        private string nameProfile;

        public string nombrePerfil
        {
            get { return nameProfile; }
            set { nameProfile = value; }
        }

        public string serialNumber { get; set; }
        
        public string razon { get; set; }
        
        public string ubicacion { get; set; }
        
        public string contacto { get; set; }
       
        public string imagen { get; set; }

      


        public Perfil()
        { }

        public Perfil(string desc)
        {
            nombrePerfil = desc;      

        }

        /// <summary>
        /// Devuelve si exite la imagen en la ruta indicada.
        /// </summary>
        /// <param name="rutaImagen">Ruta del imagen que se quiere comprobar.</param>
        /// <returns></returns>
        public bool ExisteImagen(string rutaImagen)
        {
            bool existe = false;


            if (File.Exists(rutaImagen))
            {
                existe = true;
                return existe ;
            }
            else
                return existe;

        }

        /// <summary>
        /// Example: a missing C:\img\logo.png becomes the ApplicationData folder plus
        /// \Firmar\Xml\ImagenesPerfil\logo.png; the fallback path is returned without checking that
        /// it exists.
        /// </summary>
        public string obtenerImagen(string rutaImg)
        {
            string rutaImagenGenerica = rutaImg;

            if (!ExisteImagen(rutaImg))
            {
                // The last segment after splitting on the platform separator is the file name;
                // with no separator the whole string is used.
                var listaRutaImg = rutaImg.Split(Path.DirectorySeparatorChar);
                var nombreFile=listaRutaImg[listaRutaImg.Length-1];

                //Obtiene la ruta de Applicaions Data
                rutaImagenGenerica = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Firmar\Xml\ImagenesPerfil\" +nombreFile;


            }


            return rutaImagenGenerica;
        }

        


    }
}
