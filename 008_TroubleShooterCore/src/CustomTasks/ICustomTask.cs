namespace TroubleShooter.Core.CustomTasks
{
    using System.Threading;

    /// <summary>
    /// Structure for a custom manual instruction.
    /// </summary>
    public interface ICustomTask
    {
        /// <summary>
        /// Execute the A Task.
        /// </summary>
        /// <param name="model">The XML wrapper model.</param>
        /// <param name="custom">The custom manual instruction object.</param>
        /// <param name="ct">Cancellation token.</param>
        void Execute(ProductModel model, CustomTask custom, CancellationToken ct);
    }
}
