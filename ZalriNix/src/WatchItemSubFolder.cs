/*
 * Represents a folder inside a watch and deletes that folder's documents on a background worker
 * behind a progress dialog. DeleteFolder opens the dialog with DeleteFolder_Worker as its work
 * method. The worker fetches the watch's documents for the folder's full path and deletes them one
 * by one. Library lookups go through the parent watch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalriNix.Forms;
using CyroRen.WELRINORResponse;
using System.Windows.Forms;

namespace ZalriNix
{
    public class WatchItemSubFolder
    {
        WatchItem mParent = null;
        string mFullFilename = "";
        string mSubFolder = "";
  
        [Category("Watch"), Description("Full path of the subfolder within a watch.")]
        public string FullFilename
        {
            get { return mFullFilename; }
        }
        [Category("Watch"), Description("relative path within the watch.")]
        public string SubFolder
        {
            get { return mSubFolder; }
        }

        public LibraryManager GetLibraryManager()
        {
            return mParent.GetLibraryManager();
        }
        public Library GetLibrary()
        {
            return mParent.GetLibrary();
        }
        public WatchItem GetWatchItem()
        {
            return mParent;
        }


        public WatchItemSubFolder(WatchItem parent, string fullFilename)
        {
            // With a null parent, both paths stay empty and mParent stays null.
            if (parent != null)
            {
                mParent = parent;
                mFullFilename = fullFilename;
                // Cuts off the parent's path, then trims backslashes; parent "C:\W" with "C:\W\a\"
                // gives "a". fullFilename must be at least as long as the parent's path, or
                // Substring throws.
                mSubFolder = fullFilename.Substring(parent.FullFilename.Length).Trim("\\".ToCharArray());
            }


        }

        public bool DeleteFolder()
        {
            DelayedProgressDialog wd = new DelayedProgressDialog("Deleting Folder", "Please wait while FileHamster deletes the folder", DeleteFolder_Worker, null, false);
            
            DialogResult result = wd.ShowDialog();

            // Only Cancel counts as failure; any other dialog result returns true.
            if (result == DialogResult.Cancel)
                return false;


            return true;
        }
        public void DeleteFolder_Worker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            try
            {
                bool bCancelled = false;
                List<Document> Documents = this.GetWatchItem().GetDocuments(FullFilename);

                if (Documents != null)
                {
                    foreach (Document d in Documents)
                    {
                        // Checked before each document, so a cancel stops between deletions and
                        // leaves earlier deletions done.
                        if (bw.CancellationPending)
                        {
                            bCancelled = true;
                            break;
                        }
                        // Reuses this worker's sender and event args for each document's deletion.
                        d.DeleteDocument_Worker(sender, e);
                    }
                    // Result is set true only when the loop finishes; a null list or a cancel
                    // leaves it unset.
                    if (!bCancelled)
                        e.Result = true;
                }
            }
            catch
            {
                // Any exception from the lookup or a deletion ends the loop, is reported with the
                // folder's location, and sets the result to false.
                String  message = "Location: " + RevisionFilename.GenerateLibraryWatchContainer(mFullFilename);
                MWResponse.TellError("Failed to delete the watch's backup documents.", message);
                e.Result = false;
            }
        }
    }
}
