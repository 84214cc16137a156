#pragma warning disable SA1600
namespace TroubleShooter.Core.Actions
{
    using System.Threading;

    /// <summary>
    /// Structure for an action (service, process, hotfix, ...etc).
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Execute the A Task.
        /// </summary>
        /// <param name="model">The XML wrapper model.</param>
        /// <param name="action">The action object.</param>
        /// <param name="ct">Cancellation token.</param>
        void Execute(ProductModel model, Action action, CancellationToken ct);
    }
}
#pragma warning restore SA1600
