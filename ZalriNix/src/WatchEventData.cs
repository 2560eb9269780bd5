/*
 * Pairs a watch event kind with the file system event arguments given with it; both are set once
 * in the constructor and exposed read-only.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZalriNix
{
    public class WatchEventData
    {
        WatchEventType mType;
        FileSystemEventArgs mArgs;

        public WatchEventType Type { get { return mType; } }
        public FileSystemEventArgs Args { get { return mArgs; } }

        public WatchEventData(WatchEventType type, FileSystemEventArgs args)
        {
            mType = type;
            mArgs = args;
        }
    }
}
