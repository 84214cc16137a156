namespace TroubleShooter.Core.FileCopying
{
    using System.Threading;

    /// <summary>
    /// Structure for a file copy.
    /// </summary>
    public interface IFileCopy
    {
        /// <summary>
        /// Execute the A Task.
        /// </summary>
        /// <param name="model">The XML wrapper model.</param>
        /// <param name="fileCopy">The file copy object.</param>
        /// <param name="ct">Cancellation token.</param>
        void Execute(ProductModel model, FileCopy fileCopy, CancellationToken ct);
    }
}
