/*
 * Event data for a finished file download; it carries no values of its own.
 */
using System;

namespace Solvovex.Software.Networking
{
    public class FileDownloadCompletedEventArgs : EventArgs
    {
    }
}
