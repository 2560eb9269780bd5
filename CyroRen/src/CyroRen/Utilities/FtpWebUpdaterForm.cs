using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CyroRen.Utilities
{
	/// <summary>
	/// The update window: lists each update file (name, version, info, status) with a progress bar and
	/// a status line, and offers Download (download and extract the available updates), Install and Close.
	/// FtpWebUpdate reports into it from the thread it runs on.
	/// </summary>
	public class FtpWebUpdaterForm : Form
	{
		private FtpWebUpdate mWebUpdate;
		private ListView mFileList;
		private ProgressBar mProgress;
		private Label mStatus;
		private Button mDownloadButton;
		private Button mInstallButton;
		private Button mCloseButton;

		public FtpWebUpdaterForm(FtpWebUpdate owner)
		{
			mWebUpdate = owner;
			// The size is set first, so the anchored controls keep their distances from the edges.
			ClientSize = new Size(560, 307);

			mFileList = new ListView();
			mFileList.View = View.Details;
			mFileList.FullRowSelect = true;
			mFileList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			mFileList.Columns.Add("Name", 120);
			mFileList.Columns.Add("Version", 80);
			mFileList.Columns.Add("Info", 180);
			mFileList.Columns.Add("Status", 140);
			mFileList.SetBounds(12, 12, 536, 200);
			mFileList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			mProgress = new ProgressBar();
			mProgress.SetBounds(12, 220, 536, 18);
			mProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			mStatus = new Label();
			mStatus.SetBounds(12, 244, 536, 18);
			mStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			mDownloadButton = new Button();
			mDownloadButton.Text = "&Download";
			mDownloadButton.SetBounds(296, 270, 80, 25);
			mDownloadButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mDownloadButton.Click += new EventHandler(mDownloadButton_Click);

			mInstallButton = new Button();
			mInstallButton.Text = "&Install";
			mInstallButton.SetBounds(382, 270, 80, 25);
			mInstallButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mInstallButton.Click += new EventHandler(mInstallButton_Click);

			mCloseButton = new Button();
			mCloseButton.Text = "&Close";
			mCloseButton.SetBounds(468, 270, 80, 25);
			mCloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mCloseButton.DialogResult = DialogResult.Cancel;
			mCloseButton.Click += new EventHandler(mCloseButton_Click);

			Controls.Add(mFileList);
			Controls.Add(mProgress);
			Controls.Add(mStatus);
			Controls.Add(mDownloadButton);
			Controls.Add(mInstallButton);
			Controls.Add(mCloseButton);

			Text = "Updates";
			MinimumSize = new Size(400, 250);
			CancelButton = mCloseButton;
			StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// Fills the list with one row per update file.
		/// </summary>
		public void UpdateFormForNewItems(List<FtpWebUpdateFile> files)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<List<FtpWebUpdateFile>>(UpdateFormForNewItems), files);
				return;
			}

			mFileList.Items.Clear();
			foreach (FtpWebUpdateFile file in files)
			{
				ListViewItem item = new ListViewItem(new string[] { file.Name, file.InfoVersion, file.InfoInfo, file.InfoStatus.ToString() });
				item.Tag = file;
				mFileList.Items.Add(item);
			}
		}

		/// <summary>
		/// Progress of one file (matches FtpWebUpdateFile.DownloadProgressEvent): its row, the progress bar and the status line.
		/// </summary>
		public void UpdateInfoCallback(FtpWebUpdateFile file, string filename, string message, int percentageComplete)
		{
			if (InvokeRequired)
			{
				Invoke(new FtpWebUpdateFile.DownloadProgressEvent(UpdateInfoCallback), file, filename, message, percentageComplete);
				return;
			}

			foreach (ListViewItem item in mFileList.Items)
			{
				if (item.Tag == file)
					UpdateRow(item, message);
			}
			mProgress.Value = Math.Max(mProgress.Minimum, Math.Min(mProgress.Maximum, percentageComplete));
			mStatus.Text = message;
			Refresh();
		}

		/// <summary>
		/// Connection status on the status line; state false clears the progress bar.
		/// </summary>
		public void UpdateFtpStatus(string message, bool state)
		{
			if (InvokeRequired)
			{
				Invoke(new FtpWebUpdate.DownloadConnectMessageEvent(UpdateFtpStatus), message, state);
				return;
			}

			mStatus.Text = message;
			if (!state)
			{
				mProgress.Value = mProgress.Minimum;
				// A file found up to date, or whose check failed, gets no progress call; its row shows it here.
				foreach (ListViewItem item in mFileList.Items)
					if (((FtpWebUpdateFile)item.Tag).InfoStatus == FtpWebUpdateFile.UpdateStatus.UpToDate)
						UpdateRow(item, FtpWebUpdateFile.UpdateStatus.UpToDate.ToString());
			}
			Refresh();
		}

		/// <summary>
		/// The row shows its file's version and info as read, and the status given.
		/// </summary>
		private static void UpdateRow(ListViewItem item, string status)
		{
			FtpWebUpdateFile file = (FtpWebUpdateFile)item.Tag;
			item.SubItems[1].Text = file.InfoVersion;
			item.SubItems[2].Text = file.InfoInfo;
			item.SubItems[3].Text = status;
		}

		/// <summary>
		/// Enables or disables the buttons (disabled while connected).
		/// </summary>
		public void Enable(bool enable)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<bool>(Enable), enable);
				return;
			}

			mDownloadButton.Enabled = enable;
			mInstallButton.Enabled = enable;
			mCloseButton.Enabled = enable;
		}

		private void mDownloadButton_Click(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			mWebUpdate.Connect();
			foreach (FtpWebUpdateFile file in mWebUpdate.UpdateFiles)
			{
				if (file.InfoStatus == FtpWebUpdateFile.UpdateStatus.UpdateAvailable &&
					file.DownloadUpdate(mWebUpdate.FtpConnection, mWebUpdate.LocalUpdateInfoCache, UpdateInfoCallback))
				{
					file.ExtractUpdate(true, UpdateInfoCallback);
				}
			}
			mWebUpdate.LocalUpdateInfoCache.Save();
			mWebUpdate.Disconnect();
			Cursor = Cursors.Default;
		}

		private void mInstallButton_Click(object sender, EventArgs e)
		{
			if (FtpWebUpdater.InstallNewLocalUpdates(true) && Modal)
				Close();
		}

		private void mCloseButton_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
