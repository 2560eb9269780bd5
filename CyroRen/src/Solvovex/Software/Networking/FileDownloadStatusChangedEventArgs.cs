/*
 * Event data carrying one status message, created only within its assembly and read through
 * Message.
 */
using System;
using System.Windows.Forms;

namespace Solvovex.Software.Networking
{
    public class FileDownloadStatusChangedEventArgs : EventArgs
    {
        private string message;
        internal FileDownloadStatusChangedEventArgs(string message)
        {
            this.message = message;
        }
        public string Message
        {
            get { return message; }
        }
    }
}
