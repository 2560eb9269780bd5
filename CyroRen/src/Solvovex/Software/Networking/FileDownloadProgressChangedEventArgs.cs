using System.ComponentModel;

namespace Solvovex.Software.Networking
{
    /// <summary>
    /// ProgressPercentage comes from ProgressChangedEventArgs.
    /// </summary>
    public class FileDownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// Internal, so only this assembly creates these; subscribers only read ProgressPercentage.
        /// </summary>
        internal FileDownloadProgressChangedEventArgs(int progressPercentage)
            : base(progressPercentage, null)
        {
        }
    }
}
