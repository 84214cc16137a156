namespace TroubleShooter.Core.ExternalProcesses
{
    using System.Threading;

    /// <summary>
    /// Structure for an external process.
    /// </summary>
    public interface IExternalProcess
    {
        /// <summary>
        /// Execute the A Task.
        /// </summary>
        /// <param name="model">The XML wrapper model.</param>
        /// <param name="externalProc">The external processes object.</param>
        /// <param name="ct">Cancellation token.</param>
        void Execute(ProductModel model, ExternalProcess externalProc, CancellationToken ct);
    }
}
