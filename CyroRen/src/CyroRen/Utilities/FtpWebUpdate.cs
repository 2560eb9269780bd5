/*
 * Checks a list of update files against a server and installs the ones flagged for auto-install.
 * One shared connection, one local ini cache and a list of FtpWebUpdateFile objects are held here,
 * and every file reuses the connection and cache for its info, download, extract and install
 * steps. Local folders are built from the app data path plus the optional special path, so the
 * cache and the file objects are rebuilt when that path changes. An optional FtpWebUpdaterForm,
 * made by ShowUpdateForm or ShowUpdateDialog, receives status text and progress callbacks while
 * UpdateAllInfos runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Management;
using CyroRen.Utilities;
using CyroRen.WELRINORResponse;
using System.Collections.Generic;

namespace CyroRen.Utilities
{
    //This class acts as the main interface for client
    //apps to take advantage of the FtpWebUpdate Component.
    //The app only really need to alter/review the filelist.
    public class FtpWebUpdate
    {
        /// <summary>
        /// One entry per file name; filled by UpdateFileAdd or UpdateFilesAdd, and every loop in
        /// this class walks it in order.
        /// </summary>
        private List<FtpWebUpdateFile> mUpdateFiles;
        private List<string> mTargetUpdateBins;
        /// <summary>
        /// Shared by every file in mUpdateFiles; none of them opens its own connection.
        /// </summary>
        private HttpConnection          mFtpConnection;
        private string                  mUpdateSpecialPath;
        /// <summary>
        /// Ini file stored under UpdatePathComplete, so it moves whenever the special path is
        /// reset.
        /// </summary>
        private Ini                     mLocalUpdateInfoCache;
        private bool                    mShowUpdateWindow = false;
        /// <summary>
        /// Stays null until ShowUpdateForm or ShowUpdateDialog runs; while null, every status and
        /// progress call is skipped.
        /// </summary>
        private FtpWebUpdaterForm       mUpdateForm = null;

        /// <summary>
        /// The overall list of source and target update files. See
        /// the FtpWebUpdateFile class for print path formatting.
        /// </summary>
        public List<FtpWebUpdateFile> UpdateFiles
        {
            get { return mUpdateFiles; }
            set { mUpdateFiles = value; }
        }

        /// <summary>
        /// A list of the updated binaries this application has targeted for
        /// updating/downloading.
        /// </summary>
        public List<string> TargetUpdateBins
        {
            get { return mTargetUpdateBins; }
            set { mTargetUpdateBins = value; }
        }

        /// <summary>
        /// The established connection that the various files will
        /// be sharing for their web communications.
        /// </summary>
        public HttpConnection FtpConnection
        {
            get { return mFtpConnection; }
            set { mFtpConnection = value; }
        }

        /// <summary>
        /// The optional FTP special path if the targeted updates need
        /// to be stored in a special folder.
        /// </summary>
        public string UpdateSpecialPath
        {
            get { return mUpdateSpecialPath; }
        }

        /// <summary>
        /// The local path on the client machine where the new
        /// local copies of the updated files will be downloaded,
        /// extracted and stored until they can be place in the BIN.
        /// </summary>
        public string UpdatePathNew
        {
            // GetDirectoryName drops the last folder of UserAppDataPath, the per-version folder in
            // WinForms, so "Updates" sits beside the version folders and is kept across version
            // changes.
            get { return MPath.PathCombine(Path.GetDirectoryName(System.Windows.Forms.Application.UserAppDataPath), "Updates"); }
        }

        /// <summary>
        /// The local path on the client machine where the new
        /// local copies of the updated files will be downloaded.
        /// Also sets a special path, if it exists.
        /// </summary>
        public string UpdatePathComplete
        {
            // When the special path is null or empty, this is expected to resolve to UpdatePathNew
            // itself, matching the constructor notes.
            get { return MPath.PathCombine(UpdatePathNew, UpdateSpecialPath); }
        }

        /// <summary>
        /// The local path on the client machine where the new
        /// local copies of the updated files downloaded.
        /// </summary>
        public string UpdateDownloadsPath
        {
            get { return MPath.PathCombine(UpdatePathComplete, @"FHRoot", false); }
        }

        /// <summary>
        /// The local cache of update information for the targeted files.
        /// </summary>
        public Ini LocalUpdateInfoCache
        {
            get { return mLocalUpdateInfoCache; }
            set { mLocalUpdateInfoCache = value; }
        }

        /// <summary>
        /// Determines whether the updating process and progress
        /// window will be show to the user.
        /// </summary>
        public bool ShowUpdateWindow
        {
            get { return mShowUpdateWindow; }
            set { mShowUpdateWindow = value; }
        }

        /// <summary>
        /// Returns true if any of the files have updates available.
        /// </summary>
        public bool NewUpdatesAvailable
        {
            get
            {
                // An empty list returns false; only UpdateAvailable and ReadyToInstall count, so
                // files already installed or not yet checked do not.
                foreach (FtpWebUpdateFile fh in mUpdateFiles)
                {
                    if ((fh.InfoStatus                              == FtpWebUpdateFile.UpdateStatus.UpdateAvailable) ||
                        (fh.InfoStatus                              == FtpWebUpdateFile.UpdateStatus.ReadyToInstall))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The main constructor for apps using the Ftp.
        /// 
        /// NOTE: Pass null or "" as updateSpecialPath if the updates need to be at the server's root
        /// </summary>
        public FtpWebUpdate(string updateSpecialPath, string server, string user, string password, List<string> targetUpdateBins)
        {
            // Assigned first because UpdatePathComplete, used for the cache path below, reads this
            // field.
            mUpdateSpecialPath = updateSpecialPath;

            //Create a connection
            mFtpConnection = new HttpConnection(server, 80, user, password);
            mFtpConnection.TimeOut = 10000;

            // Must exist before UpdateFilesAdd, which clears and appends to it.
            mUpdateFiles = new List<FtpWebUpdateFile>();
            
            mTargetUpdateBins = targetUpdateBins;
            // Passing false clears the list before adding; a null targetUpdateBins leaves it
            // empty.
            UpdateFilesAdd(mTargetUpdateBins, false);

            // The cache is placed after the special path is known, e.g. special path "Beta" gives
            // ...\Updates\Beta\localUpdateInfoCache.ini.
            mLocalUpdateInfoCache = new Ini(MPath.PathCombine(UpdatePathComplete, @"localUpdateInfoCache.ini"));
        }

        /// <summary>
        /// The main constructor for apps using a currently active
        /// FtpConnection. If updates need to be deposited into a
        /// special folder other than Updates this new special
        /// subfolder name can be set as the updateSpecialPath.
        /// 
        /// NOTE: Pass null or "" as updateSpecialPath if the updates need to be at the server's root
        /// </summary>
        public FtpWebUpdate(string updateSpecialPath, HttpConnection ftp)
        {
            mUpdateSpecialPath = updateSpecialPath;

            mFtpConnection = ftp;

            mUpdateFiles = new List<FtpWebUpdateFile>();

            // mTargetUpdateBins stays null with this constructor and the file list stays empty
            // until files are added.
            mLocalUpdateInfoCache = new Ini(MPath.PathCombine(UpdatePathComplete, @"localUpdateInfoCache.ini"));
        }

        public void ResetUpdateSpecialPath(string newSpecialPath)
        {
            mUpdateSpecialPath = newSpecialPath;
            // A new Ini is made at the new location; each file object is then given the same path
            // so later downloads and the cache agree.
            mLocalUpdateInfoCache = new Ini(MPath.PathCombine(UpdatePathComplete, @"localUpdateInfoCache.ini"));

            foreach (FtpWebUpdateFile fh in mUpdateFiles)
            {
                fh.ResetUpdateSpecialPath(newSpecialPath);
            }
        }

        public void ShowUpdateForm()
        {
            mUpdateForm = new FtpWebUpdaterForm(this);
            mUpdateForm.UpdateFormForNewItems(mUpdateFiles);

            // Invoke marshals Show onto the thread that owns the form's handle; otherwise Show
            // runs directly and returns at once, leaving the form modeless.
            if (mUpdateForm.InvokeRequired)
                mUpdateForm.Invoke((MethodInvoker)(mUpdateForm.Show));
            else
                mUpdateForm.Show();
        }

        public void ShowUpdateDialog()
        {
            mUpdateForm = new FtpWebUpdaterForm(this);
            mUpdateForm.UpdateFormForNewItems(mUpdateFiles);
            // Unlike ShowUpdateForm, blocks the caller until the user closes the dialog.
            mUpdateForm.ShowDialog();
        }

        public void UpdateFileAdd(string filename)
        {
            FtpWebUpdateFile uh = new FtpWebUpdateFile(filename, UpdatePathNew, mUpdateSpecialPath);
            mUpdateFiles.Add(uh);
        }

        internal void UpdateFilesAdd(List<string> files, bool append)
        {
            FtpWebUpdateFile uh;

            if ( files != null)
            {
                // With append false the list is replaced; a null list returns early and keeps the
                // old entries.
                if (append == false)
                    mUpdateFiles.Clear();

                foreach (string file in files)
                {
                    uh = new FtpWebUpdateFile(file, UpdatePathNew, mUpdateSpecialPath);
                    mUpdateFiles.Add(uh);
                }
            }
        }

        public void UpdateAllInfos()
        {
            // Hands the form's progress callback through when a form exists, so the progress shows
            // in it.
            if (mUpdateForm != null)
                UpdateAllInfos(mUpdateForm.UpdateInfoCallback);
            else
                UpdateAllInfos(null);
        }

        public void UpdateAllInfos(FtpWebUpdateFile.DownloadProgressEvent callback)
        {
            // The folder is created before any file downloads into it.
            if (!Directory.Exists(UpdatePathNew))
                Directory.CreateDirectory(UpdatePathNew);

            // Resetting every file under the update folder to Normal clears read-only or hidden
            // flags that could block overwriting earlier downloads.
            MPath.SetAttributesRecursive(UpdatePathNew, "*.*", FileAttributes.Normal);

            // Keep tabs on any possible errors while checking for web updates.
            bool connectionExceptions = false;

            if (mUpdateForm != null)
                mUpdateForm.UpdateFtpStatus("Checking for updated files...", true);

            // Check remote status.
            foreach (FtpWebUpdateFile fh in mUpdateFiles)
            {
                // For each file the chain is: fetch info; if it succeeds and the file is
                // auto-install with UpdateAvailable, download, then extract, then install. Each
                // step runs only when the one before returned true, and only a failed info fetch
                // is recorded as a connection problem.
                if (mUpdateForm != null)
                    mUpdateForm.UpdateFtpStatus(string.Format("Checking ({0})...", fh.Name), true);

                // We are trying to update the info even if this particulr file
                // doesn't need a new update.
                if (fh.DownloadUpdateInfo(mFtpConnection, mLocalUpdateInfoCache, callback))
                {
                    // Install any auto-install files that have updates available.
                    if (fh.InfoAutoInstall &&
                        fh.InfoStatus == FtpWebUpdateFile.UpdateStatus.UpdateAvailable)
                    {
                        //Download
                        if (fh.DownloadUpdate(mFtpConnection, mLocalUpdateInfoCache, callback))
                        {
                            if ( fh.ExtractUpdate(true, callback) )
                            {
                                if ( fh.InstallUpdate() )
                                {
                                    // Set only after all three steps succeed; a file that fails to
                                    // download, extract or install is left without this flag and
                                    // without any message.
                                    fh.CacheInstalled = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The loop continues with the remaining files; one unreachable file does not
                    // stop the others being checked.
                    connectionExceptions = true;
                }
            }

            // Save the entire group of local infos.
            mLocalUpdateInfoCache.Save();

            // See if the user should be made aware of the connection problems.
            if (connectionExceptions && ShowUpdateWindow)
            {
                // Shown only when ShowUpdateWindow is true, so callers running silently get no
                // dialog and no sign of the failure.
                MWResponse.TellWarning("Web Connection Time-Out", "Could not check for update on one or more of your files.", "Try again in a few moments...");
            }
        }

        public void UpdateAllUpdates()
        {
        }

        /// <summary>
        /// Same shape as the form's UpdateFtpStatus: a status text and a flag passed as the second
        /// argument.
        /// </summary>
        public delegate void DownloadConnectMessageEvent(string message, bool state);

        #region FTP Interface
        internal void Connect()
        {
            DownloadConnectMessageEvent downloadMessageCallback = null;

            if (mUpdateForm != null)
            {
                downloadMessageCallback = new DownloadConnectMessageEvent(mUpdateForm.UpdateFtpStatus);
                // The form is disabled here and enabled again only by Disconnect, so the two calls
                // are meant to be paired.
                mUpdateForm.Enable(false);
            }

            if (downloadMessageCallback != null)
                downloadMessageCallback("Connecting...", true);

            if (downloadMessageCallback != null)
                downloadMessageCallback("Connected", true);
        }

        internal void Disconnect()
        {
            DownloadConnectMessageEvent downloadMessageCallback = null;

            if (mUpdateForm != null)
                downloadMessageCallback = new DownloadConnectMessageEvent(mUpdateForm.UpdateFtpStatus);

            if (downloadMessageCallback != null)
                downloadMessageCallback("Disconnecting...", true);

            // The "Disconnected" status goes out with false as its flag, while every other message
            // in this class sends true.
            if (downloadMessageCallback != null)
                downloadMessageCallback("Disconnected", false);

            // Re-enables the form disabled in Connect; without a form this method sends nothing.
            if (mUpdateForm != null)
                mUpdateForm.Enable(true);
        }
        #endregion
    }
}
