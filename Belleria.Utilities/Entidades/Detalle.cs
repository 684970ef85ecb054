/*
 * Holds the results of inspecting a signing certificate and a signature as one flat record of
 * settable values, with no logic of its own. Every property only reads or writes its own private
 * field, so nothing is checked, parsed or derived here. Values fall into groups: holder details,
 * issuer details, trust results, revocation results, signer-message data and validation outcome.
 * The code that fills an instance decides what each value holds, and readers see whatever was last
 * assigned.
 */
using System;

namespace Entidades
{
    /// <summary>
    /// Has only the implicit parameterless constructor, so a new instance starts with null strings,
    /// false flags, zero integers and a default DateTime until a caller assigns them.
    /// </summary>
    public class Detalle
    {
        /// <summary>
        /// Backing-field spellings often differ from their property names, and property spellings
        /// vary too (EmitidoA_ versus EmitiadoA_), so search by the exact property name when
        /// tracing where a value is set or read.
        /// </summary>
        private string _emitiado_a_Nombre;
        public string EmitidoA_Nombre
        {
            get { return _emitiado_a_Nombre; }
            set { _emitiado_a_Nombre = value; }
        }

        private string _emitiadoA_SerialNumber;
        public string EmitiadoA_SerialNumber
        {
            get { return _emitiadoA_SerialNumber; }
            set { _emitiadoA_SerialNumber = value; }
        }

        private string _emitidoA_Organizacion;
        public string EmitidoA_Organizacion
        {
            get { return _emitidoA_Organizacion; }
            set { _emitidoA_Organizacion = value; }
        }

        private string _emitiadoA_OU;
        public string EmitiadoA_OU
        {
            get { return _emitiadoA_OU; }
            set { _emitiadoA_OU = value; }
        }

        private string _emitiadoA_Cargo;
        public string EmitiadoA_Cargo
        {
            get { return _emitiadoA_Cargo; }
            set { _emitiadoA_Cargo = value; }
        }

        private string _emitidoA_Email;
        public string EmitiadoA_Email
        {
            get { return _emitidoA_Email; }
            set { _emitidoA_Email = value; }
        }

        private string _emitiadoA_Pais;
        public string EmitidoA_Pais
        {
            get { return _emitiadoA_Pais; }
            set { _emitiadoA_Pais = value; }
        }

        private string _emitidoA_Estado;
        public string EmitidoA_Estado
        {
            get { return _emitidoA_Estado; }
            set { _emitidoA_Estado = value; }
        }

        /// <summary>
        /// Issue and expiry dates are kept as text, so no format is enforced and no comparison with
        /// FechaValidacion is possible without parsing these strings first.
        /// </summary>
        private string _fechaEmision;
        public string FechaEmision
        {
            get { return _fechaEmision; }
            set { _fechaEmision = value; }
        }

        private string _fechaExpiracion;
        public string FechaExpiracion
        {
            get { return _fechaExpiracion; }
            set { _fechaExpiracion = value; }
        }

        /// <summary>
        /// Only stores a hash value that has already been computed; the holder's hash and the
        /// issuer's HashCertEmisor are separate fields and are never compared here.
        /// </summary>
        private string _hashCert;
        public string HashCert
        {
            get { return _hashCert; }
            set { _hashCert = value; }
        }

        //Emitido Por:
        private string _emitidoPor_Nombre;
        public string EmitidoPor_Nombre
        {
            get { return _emitidoPor_Nombre; }
            set { _emitidoPor_Nombre = value; }
        }

        private string _emitidoPor_SerialNumber;
        public string EmitidoPor_SerialNumber
        {
            get { return _emitidoPor_SerialNumber; }
            set { _emitidoPor_SerialNumber = value; }
        }

        private string _emitidoPor_Pais;
        public string EmitidoPor_Pais
        {
            get { return _emitidoPor_Pais; }
            set { _emitidoPor_Pais = value; }
        }

        private string _emitidoPor_Estado;
        public string EmitidoPor_Estado
        {
            get { return _emitidoPor_Estado; }
            set { _emitidoPor_Estado = value; }
        }

        private string _emitidoPor_Organizacion;
        public string EmitidoPor_Organizacion
        {
            get { return _emitidoPor_Organizacion; }
            set { _emitidoPor_Organizacion = value; }
        }

        private string _emitidoPor_OU;
        public string EmitidoPor_OU
        {
            get { return _emitidoPor_OU; }
            set { _emitidoPor_OU = value; }
        }

        private string _hashCertEmisor;
        public string HashCertEmisor
        {
            get { return _hashCertEmisor; }
            set { _hashCertEmisor = value; }
        }

        //fechas del emisor:
        private string _fechaEmisionEmisor;
        public string FechaEmisionEmisor
        {
            get { return _fechaEmisionEmisor; }
            set { _fechaEmisionEmisor = value; }
        }


        private string _fechaExpiracionEmisor;
        public string FechaExpiracionEmisor
        {
            get { return _fechaExpiracionEmisor; }
            set { _fechaExpiracionEmisor = value; }
        }

        //confianza
        private bool _tieneConfianzaIntermedia;
        /// <summary>
        /// A bool defaults to false, so an instance whose trust check never ran reads the same as
        /// one whose check ran and failed; the paired message string stays null in the first case.
        /// </summary>
        public bool tieneConfianzaIntermedia
        {
            get { return _tieneConfianzaIntermedia; }
            set { _tieneConfianzaIntermedia = value; }
        }

        private string _mensajeConfianzaIntermedia;
        public string mensajeConfianzaIntermedia
        {
            get { return _mensajeConfianzaIntermedia; }
            set { _mensajeConfianzaIntermedia = value; }
        }


        private bool _tieneConfianzaRaiz;
        public bool tieneConfianzaRaiz
        {
            get { return _tieneConfianzaRaiz; }
            set { _tieneConfianzaRaiz = value; }
        }

        private string _mensajeConfianzaRaiz;
        public string mensajeConfianzaRaiz
        {
            get { return _mensajeConfianzaRaiz; }
            set { _mensajeConfianzaRaiz = value; }
        }


        //CRL
        private string _mensajeCRL;
        public string mensajeCRL
        {
            get { return _mensajeCRL; }
            set { _mensajeCRL = value; }
        }

        //CRL
        private int _estadoCRL;
        /// <summary>
        /// Any int is accepted and no named values are defined here, so the meaning of each number
        /// comes entirely from the code that assigns it; zero is also what an unset instance
        /// reports.
        /// </summary>
        public int estadoCRL {
            get { return _estadoCRL; }
            set { _estadoCRL = value; }
        }


        //datos del mensaje del firmante
        private string _HashMensaje;
        public string HashMensaje
        {
            get { return _HashMensaje; }
            set { _HashMensaje = value; }
        }


        /// <summary>
        /// Like estadoCRL, this is an unchecked integer paired with a text value, and an unset
        /// instance reports zero.
        /// </summary>
        private int _HashTipoMensaje;
        public int HashTipoMensaje
        {
            get { return _HashTipoMensaje; }
            set { _HashTipoMensaje = value; }
        }


        private string _Dn;
        public string Dn
        {
            get { return _Dn; }
            set { _Dn = value; }
        }

        


        private string _ValidateSignerMessage;
        public string ValidateSignerMessage
        {
            get { return _ValidateSignerMessage; }
            set { _ValidateSignerMessage = value; }
        }


        /// <summary>
        /// This code is stored next to ValidateSignerMessage but is not kept in step with it, so
        /// either one can change without the other.
        /// </summary>
        private int _TipoValidateSignerMessage;
        public int TipoValidateSignerMessage
        {
            get { return _TipoValidateSignerMessage; }
            set { _TipoValidateSignerMessage = value; }
        }


        /// <summary>
        /// Unlike the other dates, this is a real DateTime; if never assigned it reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _FechaValidacion;
        public DateTime FechaValidacion
        {
            get { return _FechaValidacion; }
            set { _FechaValidacion = value; }
        }

        private string _CertificadoCaducadoMensaje;
        public string CertificadoCaducadoMensaje
        {
            get { return _CertificadoCaducadoMensaje; }
            set { _CertificadoCaducadoMensaje = value; }
        }

        private string _fechaFirma;
        public string fechaFirma
        {
            get { return _fechaFirma; }
            set { _fechaFirma = value; }
        }

        /// <summary>
        /// Defaults to false, so an instance filled by code that never sets it reports that no
        /// time-stamp is present.
        /// </summary>
        private bool _tieneTieneTimeStamping;
        public bool tieneTieneTimeStamping
        {
            get { return _tieneTieneTimeStamping; }
            set { _tieneTieneTimeStamping = value; }
        }

        private string _MensageTimeStamping;
        public string MensageTimeStamping
        {
            get { return _MensageTimeStamping; }
            set { _MensageTimeStamping = value; }
        }

        
        /// <summary>
        /// Starts as false; nothing here sets it from the trust, revocation or signer results, so
        /// it reflects only what the filling code assigned.
        /// </summary>
        private bool _ValidacionNoValida;
        public bool ValidacionNoValida
        {
            get { return _ValidacionNoValida; }
            set { _ValidacionNoValida = value; }
        }
        
    }

}
