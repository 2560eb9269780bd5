/*
 * Checks a remote location for newer files and starts an external installer for downloaded
 * updates, all through one static FtpWebUpdate shared by every member. CheckForUpdates registers
 * the files and then runs the check either on the calling thread, when the update dialog is shown,
 * or on a BackgroundWorker; both paths run DoWork and then RunWorkerCompleted.
 * InstallNewLocalUpdates launches the installer with the executable path and the download folder,
 * then either exits at once or sets TerminateApplication so that the completed handler exits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CyroRen.WELRINORResponse;

namespace CyroRen.Utilities
{
  public class FtpWebUpdater
  {
    #region Properties

    /// <summary>
    /// A new worker replaces this one on every CheckForUpdates call.
    /// </summary>
    private static BackgroundWorker mBackgroundWorker = null;
    /// <summary>
    /// Single updater shared by all members; its UpdatePathComplete locates the installer
    /// executables and its UpdateDownloadsPath holds the downloaded files.
    /// </summary>
    static FtpWebUpdate webUpdate = new FtpWebUpdate("", "http://updates.example/MUpdates", "updateuser", "<FTP_PASSWORD>", null);

        public static string UpdatePath
        { 
            get 
            {
                return webUpdate.UpdatePathComplete;
            }
        }
        /// <summary>
        /// Set only by InstallNewLocalUpdates and read by the completed handler to decide whether
        /// to exit the application.
        /// </summary>
        private static bool mTerminateApplication = false;

        public static bool TerminateApplication
        {
            get { return mTerminateApplication; }
            set { mTerminateApplication = value; }
        }

    #endregion

    #region Public Functions

    public static bool CheckForUpdates(List<string> files, bool showUpdateDialog)
    {
      return CheckForUpdates(files, showUpdateDialog, null);
    }

        public static bool CheckForUpdates(List<string> files, bool showUpdateDialog, RunWorkerCompletedEventHandler workerCompleted)
        {
            mBackgroundWorker = new BackgroundWorker();
            mBackgroundWorker.DoWork += new DoWorkEventHandler(mBackgroundWorker_DoWork);
            mBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(mBackgroundWorker_RunWorkerCompleted);

            //attach optional worker completed handler
            if (workerCompleted != null)
                mBackgroundWorker.RunWorkerCompleted += workerCompleted;

            // ShowUpdateWindow must be set before DoWork runs, because DoWork and the completed
            // handler both branch on it.
            webUpdate.UpdateFilesAdd(files, false);
            webUpdate.ShowUpdateWindow = showUpdateDialog;

            //If we want to show the update dialog, the updates must not be checked in the background,
            //so the completed handlers are called here once the check is done
            if (showUpdateDialog)
            {
                // The handlers are called directly with a null sender, and the completed arguments
                // carry no result, no error and no cancellation.
                mBackgroundWorker_DoWork(null, new DoWorkEventArgs(files));
                RunWorkerCompletedEventArgs completed = new RunWorkerCompletedEventArgs(null, null, false);
                mBackgroundWorker_RunWorkerCompleted(null, completed);
                if (workerCompleted != null)
                    workerCompleted(null, completed);
            }
            else
                mBackgroundWorker.RunWorkerAsync(files);

            // Always returns true; on the background path it returns before the check has
            // finished.
            return true;
        }

        /// <summary>
        /// Returns true only if the installer process started; it returns false when the user
        /// declines, when the downloads folder is missing while confirmation is requested, or when
        /// Start throws.
        /// </summary>
        public static bool InstallNewLocalUpdates(bool askForConfirmation)
        {
            bool confirmation = true;

            string fhUpdateLauncher = MPath.PathCombine(webUpdate.UpdatePathComplete, "UpdateInstallerv2.exe", false);
            string fhUpdateUACLauncher = MPath.PathCombine(webUpdate.UpdatePathComplete, "FHUpdateUAC.exe", false);

            if (askForConfirmation)
            {
                // With no downloads folder there is nothing to install, so confirmation fails
                // without the question dialog being shown.
                if (Directory.Exists(webUpdate.UpdateDownloadsPath))
                {
                    //ask if user wants the newly downloaded files to be installed
                    FtpWebUpdateQuestionForm uqForm = new FtpWebUpdateQuestionForm();
                    if (uqForm.ShowDialog() == DialogResult.No) confirmation = false;
                }
                else
                    confirmation = false;
            }

            if (confirmation)
            {
                Process processUpdateInstaller = new Process();
        
        // Without admin rights, the UAC launcher is started hidden with the "runas" verb. It gets
        // five arguments, the fifth being the real installer path, and the third argument is
        // "False" here but "True" on the direct path.
        if (VistaTools.IsVista && !VistaTools.IsAdmin())
        {
          processUpdateInstaller.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
          processUpdateInstaller.StartInfo.FileName = fhUpdateUACLauncher;
          processUpdateInstaller.StartInfo.Arguments = string.Format("\"{0}\" {1} {2} \"{3}\" \"{4}\"",
                                                                     Application.ExecutablePath,
                                                                     "FileHamster",
                                                                     "False",
                                                                     webUpdate.UpdateDownloadsPath,
                                                                     fhUpdateLauncher);
          
          processUpdateInstaller.StartInfo.Verb = "runas";
        }
        else
        {
          processUpdateInstaller.StartInfo.FileName = fhUpdateLauncher;
          processUpdateInstaller.StartInfo.Arguments = string.Format("\"{0}\" {1} {2} \"{3}\"",
                                                                     Application.ExecutablePath,
                                                                     "FileHamster",
                                                                     "True",
                                                                     webUpdate.UpdateDownloadsPath);
        }

                try
                {
          processUpdateInstaller.Start();
          // An exit inside the modal dialog of the check at start would end only the dialog's loop: the
          // dialog is closed and the worker's completed handler exits once it has returned.
          TerminateApplication = !webUpdate.ShowUpdateWindow;
          if (!TerminateApplication)
            Application.Exit();

          return true;
        }
                catch (Exception ex)
                {
          // A failed Start is reported to the user and yields false, with TerminateApplication
          // left unchanged.
          MWResponse.TellError(ex.Message);
          return false;
        }
      }
      else
      {
        return false;
      }
    }

    #endregion

    #region Private Functions

    private static void mBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
            // On the background path the dialog appears only after the check finds updates; on the
            // dialog path DoWork has already shown the form.
            if (!webUpdate.ShowUpdateWindow && webUpdate.NewUpdatesAvailable)
                webUpdate.ShowUpdateDialog();


            if (TerminateApplication)
                Application.Exit();
    }

        private static void mBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The form is shown before connecting so that it is visible while the check runs.
            if (webUpdate.ShowUpdateWindow)
                webUpdate.ShowUpdateForm();

            try
            {
                webUpdate.Connect();

                webUpdate.UpdateAllInfos();
            }
            catch (Exception ex)
            {
                // A failed background check is silent, and Disconnect runs whether or not the
                // check succeeded.
                if (webUpdate.ShowUpdateWindow)
                    MWResponse.TellError("Could not check for updates", ex.Message);
            }
            finally
            {
                webUpdate.Disconnect();
            }
        }

    #endregion

  }
}
