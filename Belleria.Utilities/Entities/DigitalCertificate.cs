/*
 * Holds a certificate's identity either as serial number, name and thumbprint or as a file path on
 * disk. Assigning Name keeps only the CN value from a distinguished name, and Stored reports
 * whether a file path was set.
 */
using System;
using System.Linq;


namespace Belleria.Utilities.Entities
{
    public class DigitalCertificate
    {
        private string _name;
        private string _serialNumber;
        private string _thumbprint;
        private string _systemFilePath;

        /// <summary>
        /// Name goes through its setter, so a full subject string is reduced to its CN part here.
        /// </summary>
        public DigitalCertificate(String serialNumber, String name, String thumbprint)
        {
            SerialNumber = serialNumber;
            Name = name;
            Thumbprint = thumbprint;
        }

        public DigitalCertificate(String systemFilePath)
        {
            SystemFilePath = systemFilePath;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value.Contains("CN="))
                {
                    // Takes the text after the first CN= up to the next comma: CN=Test User,
                    // O=Org, C=ES gives Test User, and CN=Test with no comma gives Test.
                    var nameStartIndex = value.IndexOf("CN=") + 3;
                    var temporalString = value.Substring(nameStartIndex);
                    var commaIndex = temporalString.IndexOf(",");
                    if (commaIndex != -1)
                        temporalString = temporalString.Substring(0, commaIndex);

                    _name = temporalString;
                }
                else
                {
                    _name = value;
                }
            }
        }
        public string SerialNumber { get => _serialNumber; set => _serialNumber = value; }
        public string Thumbprint { get => _thumbprint; set => _thumbprint = value; }
        public string SystemFilePath { get => _systemFilePath; set => _systemFilePath = value; }
        public bool Stored
        {
            get
            {
                if (!string.IsNullOrEmpty(SystemFilePath))
                    return true;
                return false;
            }
        }
    }
}
