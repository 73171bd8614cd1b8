namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models
{
    /// <summary>
    /// Interface that exposes a message property an implementing class can use to communicate
    /// errors or communicate data back to the calling method
    /// </summary>
    public interface IMessageHolder
    {
        /// <summary>
        /// Carries an error or data back to the caller, and implementers may overwrite it at any
        /// time since it is settable.
        /// </summary>
        string Message { get; set; }
    }
}
