/*
 * Plain holder for visible-signature settings: reason, contact, location, a visibility flag and an
 * image value, all set by the constructor and changeable afterwards through properties that apply
 * no checks.
 */
namespace Belleria.Utilities.Entities
{
    public class DigitalSign
    {
        private string _reason;
        private string _contact;
        private string _location;
        private bool _visible;
        private string _imagen;

        public DigitalSign(string reason, string contact, string location, bool visible, string imagen)
        {
            Contact = contact;
            Reason = reason;
            Location = location;
            Visible = visible;
            Imagen = imagen;
        }
        public string Reason { get => _reason; set => _reason = value; }
        public string Contact { get => _contact; set => _contact = value; }
        public string Location { get => _location; set => _location = value; }
        public bool Visible { get => _visible; set => _visible = value; }
        public string Imagen { get => _imagen; set => _imagen = value; }
    }
}
