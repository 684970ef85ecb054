/*
 * Fixed integer codes for a certificate status check: 1 is revoked, 2 is correct and 3 is error.
 */
namespace SuiteFirmadoresVELRILOR
{
    /// <summary>
    /// Resultados de ServiceEstadoCertificado.ValidarEstadoCer.
    /// </summary>
    public static class ValidacionCertificado
    {
        public const int Revocado = 1;
        public const int Correcto = 2;
        public const int Error = 3;
    }
}
