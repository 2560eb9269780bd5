using System;
using System.Windows.Forms;

namespace ZalriNix
{
    public class DriveDetectorEventArgs : System.EventArgs
    {
        //' True if you do not want a Drive to be removed  
        public bool   Cancel;
        //' path of the added/removed drive  
        public string Drive;
        //' flag for internal Hook object  
        public bool HookQueryRemove;

        /// <summary>
        /// Cancel starts false, so a removal goes ahead unless a handler sets it.
        /// </summary>
        public DriveDetectorEventArgs()
        {
            //' default settings  
            Cancel = false;
            Drive = "";
            HookQueryRemove = false;
        }
    }
}
