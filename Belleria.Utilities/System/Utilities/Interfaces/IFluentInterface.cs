namespace System.Utilities.Interfaces
{
    /// <summary>
    /// Interfaz marcadora de las clases de fachada (negocio y datos).
    /// </summary>
    public interface IFluentInterface
    {
    }
}
