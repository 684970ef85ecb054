namespace Belleria.Data
{
    /// <summary>
    /// Guarda la respuesta del usuario a "¿firmar con la hora del equipo local?" durante un lote.
    /// </summary>
    public sealed class Singleton
    {
        private static readonly Singleton instance = new Singleton();

        public bool respuesta { get; set; }

        private Singleton()
        {
        }

        public static Singleton Instance
        {
            get { return instance; }
        }
    }
}
