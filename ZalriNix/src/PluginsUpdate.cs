/*
 * Lists installed plugins with their versions and lets the user fetch newer builds of the checked
 * ones over FTP. The constructor fills one row per name/version pair. The Update handler then
 * connects and, for each checked row, calls DownloadFile to save the new DLL beside the current
 * one with a ".Update" suffix. It then calls ArchiveOldVersion to move the current DLL into an
 * Old\<version> folder and put the download in its place. Row text, tooltip and icon report
 * progress, and UpdateFtpStatus pumps messages so they repaint during blocking FTP calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyroRen.WELRINORResponse;
using ICSharpCode.SharpZipLib.Zip;
using ZalriNix.Properties;


namespace ZalriNix
{
    /// <summary>
    /// A form to deal with updating local plugins
    /// and notifying if not up-to-date.
    /// </summary>
    public partial class PluginsUpdate : Form
    {
        #region CTOR

        /// <summary>
        /// Keys of plugins are plugin names shown in the Name column, and values are the current
        /// version text shown under Old Version; the SortedList keeps rows in key order.
        /// </summary>
        public PluginsUpdate(SortedList<string, string> plugins)
        {
            InitializeComponent();
            //
            mPlugins = plugins;
            // Must run after InitializeComponent, because it clears the sample row the designer
            // puts into PluginsList.
            InitializeList();
        }
        #endregion


        #region Methods

        /// <summary>
        /// Initialize the PluginsList to represent
        /// all plugins in the list.
        /// </summary>
        private void InitializeList()
        {
            PluginsList.Items.Clear();
            //
            ListViewItem item;
            foreach (string nextName in mPlugins.Keys)
            {
                item = new ListViewItem();
                item.Text = nextName;
                item.SubItems.Add(mPlugins[nextName]); // Current version.
                item.SubItems.Add("");                 // New version.
                item.SubItems.Add("Needs update");     // Status.
                // Every row starts checked and marked "Needs update", so a first click on Update
                // tries all plugins and Close stays disabled until they succeed.
                item.Checked = true;
                //
                item.ImageKey = "PluginDownloadOld";
                //
                PluginsList.Items.Add(item);
            }
        }


        /// <summary>
        /// Update some or all of the plugins. Only update those
        /// checked.
        /// 
        /// Connect to the FTP server and perform the update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // The status updates below let clicks through, so Update is off until this run ends.
            btnUpdate.Enabled = false;
            FTPLib.FTP ftp = null;
            try
            {
                UpdateFtpStatus("Initializing...", true);
                ftp = new FTPLib.FTP("updates.example", "FTP_USER", "FTP_PASSWORD");
                // Set the passive or active mode first before connection.
                UpdateFtpStatus("Setting passive mode...", false);
                ftp.PassiveMode = FtpPassiveCheckBox.Checked;
                ftp.Connect();
                UpdateFtpStatus("Connecting...", true);
                UpdateFtpStatus("Getting update information...", false);
                ftp.ChangeDir("/Updates/");
                UpdateFtpStatus("Connected and updating...", true);

                UpdateCloseButton.Enabled = false;
                // Each plugin is handled in its own try, so one failed download or file move is
                // reported and the loop goes on with the next checked row.
                foreach (ListViewItem item in PluginsList.CheckedItems)
                {
                    try
                    {
                        string pluginName = item.Text;
                        //
                        string sourceParentPath = Path.Combine(Application.StartupPath, "plugins");
                        string sourceFilename   = "";
                        // For a plugin named Foo this is StartupPath\plugins\Foo, and the download
                        // goes to plugins\Foo\Foo.dll.Update, so the current Foo.dll stays intact
                        // until the transfer has finished.
                        string sourceFilePath   = Path.Combine(sourceParentPath, pluginName);
                        //
                        string localUpdateFileFullName = sourceFilePath + @"\" + pluginName + ".dll.Update";
                        //
                        string ftpFilename    = pluginName + ".dll";
                        //
                        if (!DownloadFile(ftp, item, ftpFilename, localUpdateFileFullName))
                            continue;
                        //
                        sourceFilename = ArchiveOldVersion(pluginName, sourceFilePath, localUpdateFileFullName);
                        // Reads the version of the newly placed DLL for the New Version column,
                        // using the path ArchiveOldVersion returns.
                        item.SubItems[2].Text = Plugin.GetAssemblyVersion(sourceFilename);
                    }
                    catch (Exception exc1) { MWResponse.TellError(exc1.Message); }
                }
                UpdateFtpStatus("Done", false);
            }
            catch (Exception exc2) 
            {
                UpdateFtpStatus("Disconnected", false);
                MWResponse.TellError(exc2.Message); 
            }
            finally
            {
                // Disconnect runs whether connecting or updating threw or not, but only if the FTP
                // object was constructed.
                if (ftp != null)
                    ftp.Disconnect();
            }


            // Check all items for completion to enable the close button.
            bool allUpdated = true;
            // Close is enabled only when no row's Status is exactly "Needs update"; rows showing
            // "Updated" or any other text count as finished.
            foreach (ListViewItem item in PluginsList.Items)
            {
                if (item.SubItems[3].Text == "Needs update")
                    allUpdated = false;
            }
            //
            UpdateCloseButton.Enabled = allUpdated;
            btnUpdate.Enabled = true;
        }


        /// <summary>
        /// Update the FTP status, gray = disconnected, green = connected.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="state"></param>
        private void UpdateFtpStatus(string message, bool state)
        {
            // state true shows the connected icon, false the unconnected one.
            FtpLabel.Text = message;
            if (state)
                FtpConnectPictureBox.Image = Resources.ftpconnected;
            else
                FtpConnectPictureBox.Image = Resources.ftpunconnected;

            // DoEvents lets the label and icon repaint at once, since the FTP work runs on the UI
            // thread and would otherwise block painting until the handler returns.
            Application.DoEvents();
        }


        /// <summary>
        /// Archive the old plugin version to the Old folder,
        /// which is created if not available in this method.
        /// </summary>
        /// <param name="pluginName"></param>
        /// <param name="originalFileSourcePath"></param>
        /// <param name="localUpdateFileFullName"></param>
        /// <returns></returns>
        private string ArchiveOldVersion(string pluginName, string originalFileSourcePath, string localUpdateFileFullName)
        {
            // With originalFileSourcePath plugins\Foo and a current version V, the old Foo.dll
            // ends up at plugins\Foo\Old\V\Foo.dll and the downloaded file takes its place.
            string sourceFulPath = Path.Combine(originalFileSourcePath, pluginName + ".dll");
            //
            // Create the 'Old' folder if it does not exist.
            string oldDstDir     = Path.Combine(originalFileSourcePath, "Old");
            if (!Directory.Exists(oldDstDir))
                Directory.CreateDirectory(oldDstDir);  // Create 'Old' folder.
            //
            string dstVersion    = Plugin.GetAssemblyVersion(sourceFulPath);
            // A null version files the old DLL under Old\Unknown.
            if (dstVersion == null)
                dstVersion = "Unknown";
            //
            string dstDir        = Path.Combine(oldDstDir, dstVersion);
            // Only the first copy of a given version is kept: if that version folder already
            // exists, the current DLL is deleted instead of archived, so an earlier backup is
            // never overwritten.
            if (!Directory.Exists(dstDir))
            {
                Directory.CreateDirectory(dstDir);  // Create 'Version' folder.
                string dstFullPath = Path.Combine(dstDir, pluginName + ".dll");
                File.Move(sourceFulPath, dstFullPath);
            }
            else  // Already backed-up, so delete it.
                File.Delete(sourceFulPath);
            //
            File.Move(localUpdateFileFullName, sourceFulPath);
            //
            return sourceFulPath;
        }        


        /// <summary>
        /// Download a single file.
        /// </summary>
        /// <param name="ftp"></param>
        /// <param name="item"></param>
        /// <param name="ftpFilename"></param>
        /// <param name="sourceFilename"></param>
        /// <returns>false when the download failed; the error has been shown.</returns>
        private bool DownloadFile(FTPLib.FTP ftp, ListViewItem item, string ftpFilename, string sourceFilename)
        {
            try
            {
                // Opens the transfer of ftpFilename from the current remote directory, which the
                // caller has set to /Updates/, into the local .Update path.
                ftp.OpenDownload(ftpFilename, sourceFilename);
                // loop until all downloaded
                int percent = 0;
                // DoDownload is called until it returns zero or less, and each pass refreshes the
                // row's status, tooltip and icon.
                while (ftp.DoDownload() > 0)
                {
                    // Multiplying by 100L keeps the product in long arithmetic before the integer
                    // division; for example, 512 of 2048 bytes gives 51200 / 2048 = 25, shown as
                    // "25% (512/2048)".
                    percent = (int)(ftp.BytesTotal * 100L / ftp.FileSize);
                    string status = String.Format("{3}% ({1}/{2})", 
                                                  Path.GetFileNameWithoutExtension(ftpFilename),
                                                  ftp.BytesTotal,
                                                  ftp.FileSize,
                                                  percent);
                    item.ToolTipText = status;
                    item.SubItems[3].Text = status;

                    // Animate downloading...
                    if (item.ImageIndex < 4)
                        item.ImageIndex += 1;
                    else
                        item.ImageIndex = 2;

                    // Pumps messages so the progress text and the animated icon repaint between
                    // blocks; the icon steps its index up to 4 and wraps to 2, cycling the three
                    // download frames.
                    Application.DoEvents();
                }

                // When done downloading, update index on item.
                item.SubItems[3].Text = "Updated";
                // Success marks the row Updated and unchecks it, so a later click on Update skips
                // it and the Close check counts it as done.
                item.ImageKey = "PluginDownloadCurrent";
                item.Checked = false;
                return true;
            }
            catch (Exception exc) 
            { 
                // Failure also unchecks the row so it is not retried automatically; its Status
                // keeps whatever text it last had, and returning false tells the caller to skip
                // archiving.
                MWResponse.TellError(exc.Message);
                item.Checked = false;
                return false;
            }
        }

        
        /// <summary>
        /// Close the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateCloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion


        #region Data Members

        /// <summary>
        /// Replaced by the constructor argument before any use, so the initializer's empty list is
        /// never read.
        /// </summary>
        SortedList<string, string> mPlugins = new SortedList<string, string>();
        #endregion
    }
}
