using System;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    #region Delegates

    /// <summary>
    /// Callbacks that let library code write to the host log without depending on its context.
    /// </summary>
    public delegate void ClientLogger(Sdk.Core.LogLevel log_level, string message, params object[] args);
    public delegate void ClientExceptionLogger(Sdk.Core.LogLevel log_level, Exception ex, bool log_inner_exceptions = false);

    #endregion
}
