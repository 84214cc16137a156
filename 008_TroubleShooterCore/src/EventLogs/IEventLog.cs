namespace TroubleShooter.Core.EventLogs
{
    using System.Threading;

    /// <summary>
    /// Structure for an event log.
    /// </summary>
    public interface IEventLog
    {
        /// <summary>
        /// Execute the A Task.
        /// </summary>
        /// <param name="model">The XML wrapper model.</param>
        /// <param name="eventLogs">The event log object.</param>
        /// <param name="ct">Cancellation token.</param>
        void Execute(ProductModel model, EventLog eventLogs, CancellationToken ct);
    }
}
