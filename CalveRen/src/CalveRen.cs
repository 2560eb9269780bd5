/*
 * Runs the main window. On load it docks the tree and revision panel, shows a banner, reads
 * settings, loads plugins and the library manager, and hands the manager's watch events to the
 * panel. Trace output from any thread is shown in the status line through a trace listener that
 * the constructor adds and closing removes. File and Tools menu actions work on the library of the
 * tree selection and report problems through message boxes. Plugins follow selection and revision
 * menus through the three events. On close, plugins and the library manager are saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CalveRen.Forms;
using CalveRen.MainWatchForm;
using CalveRen.MainWatchOptions;
using CalveRen.Utilities;
using CyroRen.Utilities;
using CyroRen.WELRINORResponse;
using ZalriNix;

namespace CalveRen
{
	/// <summary>
	/// The main window: menu, the tree and revision list panel, and a status line fed by the trace
	/// output. It starts the engine on load and saves it on close.
	/// </summary>
	public class CalveRen : Form
	{
		#region Variables
		/// <summary>
		/// Made on load, from LibraryManager.Load or as an empty manager when that returns null; it
		/// stays null until then, which is why closing checks it.
		/// </summary>
		private LibraryManager		mLibraryManager;
		/// <summary>
		/// Set by LoadInstallDate on load; until then it holds the default DateTime.
		/// </summary>
		private DateTime			mInstallDate;
		/// <summary>
		/// Added to Trace.Listeners in the constructor, so trace lines are caught from before load
		/// until closing removes it.
		/// </summary>
		private FHTraceListener		mTraceListener;
		/// <summary>
		/// The docked tree and revision panel, made on load; menu handlers read its selection, so
		/// they rely on the window having loaded.
		/// </summary>
		private WatchFullListForm	mWatchFullListForm;

		private MenuStrip					mMenuStrip;
		private ToolStripMenuItem			mFileMenuItem;
		private ToolStripMenuItem			mNewLibraryMenuItem;
		private ToolStripMenuItem			mMountLibraryMenuItem;
		private ToolStripMenuItem			mNewFileWatchMenuItem;
		private ToolStripMenuItem			mNewFolderWatchMenuItem;
		private ToolStripMenuItem			mExitMenuItem;
		private ToolStripMenuItem			mToolsMenuItem;
		private ToolStripMenuItem			mOptionsMenuItem;
		private ToolStripMenuItem			mStartAtLogonMenuItem;
		private ToolStripMenuItem			mHelpMenuItem;
		private ToolStripMenuItem			mCheckForUpdatesMenuItem;
		private ToolStripMenuItem			mNewsMenuItem;
		private StatusStrip					mStatusStrip;
		private ToolStripStatusLabel		mStatusLabel;
		#endregion

		#region Events
		/// <summary>
		/// Raised through DoObjectSelected whenever the tree selection changes, with null when
		/// nothing stays selected.
		/// </summary>
		public event Event_ObjectSelected ObjectSelected;
		public event Event_MultiObjectSelected MultiObjectSelected;
		/// <summary>
		/// Raised before the revision list's context menu opens, so plugins can add entries.
		/// </summary>
		public event RevisionMenuEvent RevisionMenuOpening;
		#endregion

		#region Properties
		/// <summary>
		/// First start of the program, kept in settings.ini [PRC] InstallDate.
		/// </summary>
		public DateTime InstallDate
		{
			get { return mInstallDate; }
		}

		internal LibraryManager LibraryManager
		{
			get { return mLibraryManager; }
		}

		/// <summary>
		/// The program's own files the update check asks about: its three binaries, compared with the
		/// installed files beside the program, and the files kept in the Updates folder: the news file
		/// NewsForm reads and the installer FtpWebUpdater.InstallNewLocalUpdates starts.
		/// </summary>
		internal static List<string> UpdateFiles
		{
			get
			{
				string bin = Application.StartupPath;
				// The first three are full paths beside the program; the last two are bare names.
				// A new list is built on every read, so callers may change it.
				return new List<string>(new string[] { Path.Combine(bin, "CalveRen.exe"), Path.Combine(bin, "ZalriNix.dll"), Path.Combine(bin, "CyroRen.dll"), "FileHamsterNews.rtf", "UpdateInstallerv2.exe" });
			}
		}
		#endregion

		public CalveRen()
		{
			InitializeComponent();

			// The handler drops lines written before the window handle exists, so lines traced
			// during construction never reach the status line.
			mTraceListener = new FHTraceListener();
			mTraceListener.event_TraceWriteLine += TraceListener_TraceWriteLine;
			Trace.Listeners.Add(mTraceListener);
		}

		#region Start and close
		private void CalveRen_Load(object sender, EventArgs e)
		{
			// The panel is made once the main window has loaded, so the main window comes first in
			// Application.OpenForms, where AdBubble finds it.
			mWatchFullListForm = new WatchFullListForm(this);
			// A form must stop being top level before it can be added to another control's
			// Controls.
			mWatchFullListForm.TopLevel = false;
			mWatchFullListForm.FormBorderStyle = FormBorderStyle.None;
			mWatchFullListForm.Dock = DockStyle.Fill;
			this.Controls.Add(mWatchFullListForm);
			// Index 0 is the front of the z-order, and docked controls at the front are laid out
			// last, so the Fill panel takes only the space the menu and status strips leave.
			this.Controls.SetChildIndex(mWatchFullListForm, 0);
			mWatchFullListForm.Show();

			BannerForm banner = new BannerForm();
			banner.Show();
			// Refresh paints the banner now; the rest of the load runs on this thread and would
			// hold back its painting until it ends.
			banner.Refresh();

			Utils_Registry.SaveInstallPath();
			mStartAtLogonMenuItem.Checked = Utils_Registry.IsAutoStart();
			LoadInstallDate();

			PluginManager.Instance.LoadPlugins(this);
			PluginManager.Instance.ActivatePlugins();
			PluginManager.Instance.UpdateAllMajorVersionOld();

			// Event registration and the tree both read this manager, so it must exist before the
			// two calls below.
			mLibraryManager = LibraryManager.Load();
			if (mLibraryManager == null)
				mLibraryManager = new LibraryManager();
			mLibraryManager.RegisterSystemFileWatch();

			mWatchFullListForm.RegisterWatchEvents(mLibraryManager.WatchEvents);
			mWatchFullListForm.RefreshTree();

			// ReadSetting returns an empty string for a missing key, so the check runs unless the
			// setting is exactly "False"; "false" or a missing settings file still lets it run.
			if (ReadSetting("CheckForUpdates") != "False")
			{
				// Only this check at load passes false and a completion handler; the Help menu
				// check passes true and none.
				FtpWebUpdater.CheckForUpdates(UpdateFiles, false, new RunWorkerCompletedEventHandler(UpdateCheck_Completed));
			}
		}

		private void UpdateCheck_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			// A start that ends in an install leaves the news for the next start.
			if (!FtpWebUpdater.TerminateApplication)
				NewsForm.NewsCheck();
		}

		private void CalveRen_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Removed first, so trace lines written during the saves below no longer post status
			// updates to a closing window.
			Trace.Listeners.Remove(mTraceListener);

			PluginManager.Instance.Save();
			if (mLibraryManager != null)
			{
				mLibraryManager.Shutdown();
				mLibraryManager.Save();
			}
		}

		/// <summary>
		/// Reads the install date, or stores now as the install date on the first start.
		/// </summary>
		private void LoadInstallDate()
		{
			// Now is the result when there is no settings file, and also the value stored on a
			// first start.
			mInstallDate = DateTime.Now;
			WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
			if (settings != null)
			{
				if (settings.SectionExist("PRC") && settings.KeyExist("PRC", "InstallDate"))
					mInstallDate = DateTime.FromFileTimeUtc(Convert.ToInt64(settings.GetString("PRC", "InstallDate"))).ToLocalTime();
				else
					settings.PutString("PRC", "InstallDate", mInstallDate.ToFileTimeUtc().ToString());
				LibraryManager.ClosePreferenceFile(settings);
			}
		}

		/// <summary>
		/// Returns the key's value from the [PRC] section, or an empty string when the file, the
		/// section or the key is missing.
		/// </summary>
		private static string ReadSetting(string key)
		{
			string value = "";
			WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
			if (settings != null)
			{
				if (settings.SectionExist("PRC") && settings.KeyExist("PRC", key))
					value = settings.GetString("PRC", key);
				LibraryManager.ClosePreferenceFile(settings);
			}
			return value;
		}
		#endregion

		#region Trace output
		/// <summary>
		/// Trace lines come from any thread; the status line is set on the window's thread.
		/// </summary>
		private void TraceListener_TraceWriteLine(string message, string category)
		{
			if (IsHandleCreated && !IsDisposed)
			{
				// BeginInvoke posts the update and returns, so the tracing thread never waits for
				// the window. The category is put before the message with no separator between
				// them.
				BeginInvoke((MethodInvoker)delegate { mStatusLabel.Text = category + message; });
			}
		}
		#endregion

		#region Selection and plugin events
		internal void DoObjectSelected(object sender, object obj)
		{
			if (ObjectSelected != null)
				ObjectSelected(sender, obj);
		}

		public void DoMultiObjectSelected(object sender, object selection)
		{
			if (MultiObjectSelected != null)
				MultiObjectSelected(sender, selection);
		}

		public void RaiseMenuOpeningEvent(ContextMenuStrip menu, List<Revision> items)
		{
			if (RevisionMenuOpening != null)
				RevisionMenuOpening(menu, items);
		}

		/// <summary>
		/// Asks for one comment and sets it on every given revision.
		/// </summary>
		public void ShowCommentWindow(List<Revision> revisions)
		{
			string comment = "";
			// Only a single revision is offered its current comment; with several, the box starts
			// empty, and OK gives them all the typed text, even an empty one.
			if (revisions.Count == 1 && revisions[0] != null)
				comment = revisions[0].Comment;

			TextInputForm commentForm = new TextInputForm("Edit Comment", "Comment of the selected revisions:", comment);
			if (commentForm.ShowDialog(this) == DialogResult.OK)
			{
				foreach (Revision revision in revisions)
				{
					if (revision != null)
					{
						revision.Comment = commentForm.InputText;
						// Each changed revision is passed to UpdateObject; null entries are
						// skipped without a message.
						ZalriNix.Utilities.UpdateObject(revision);
					}
				}
			}
		}
		#endregion

		#region Menu actions
		private void NewLibraryMenuItem_Click(object sender, EventArgs e)
		{
			NewLibraryForm newLibraryForm = new NewLibraryForm("", "", "");
			if (newLibraryForm.ShowDialog(this) == DialogResult.OK)
			{
				// Only the name and the folder are required; an empty description is passed on.
				if (String.IsNullOrEmpty(newLibraryForm.LibraryName) || String.IsNullOrEmpty(newLibraryForm.LibraryLocation))
				{
					MWResponse.TellError("New Library", "A library needs a name and a folder.");
					return;
				}
				mLibraryManager.NewLibrary(newLibraryForm.LibraryName, newLibraryForm.LibraryLocation, newLibraryForm.LibraryDescription);
			}
		}

		private void MountLibraryMenuItem_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog folderDialog = new FolderBrowserDialog();
			folderDialog.Description = "Select the folder of the library to mount:";
			if (folderDialog.ShowDialog(this) == DialogResult.OK)
			{
				Library library = null;
				// MountLibrary is tried only on a folder that Library.Exist accepts; otherwise
				// library stays null and the same error is shown.
				if (Library.Exist(folderDialog.SelectedPath))
					library = mLibraryManager.MountLibrary(folderDialog.SelectedPath);
				if (library == null)
				{
					MWResponse.TellError("Could not mount the library", folderDialog.SelectedPath);
					return;
				}
			}
		}

		private void NewFileWatchMenuItem_Click(object sender, EventArgs e)
		{
			// GetTargetLibrary has already shown the error when it returns null.
			Library library = GetTargetLibrary();
			if (library == null)
				return;

			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.Title = "Select the file to watch";
			if (fileDialog.ShowDialog(this) == DialogResult.OK)
				NewWatch(library, fileDialog.FileName);
		}

		private void NewFolderWatchMenuItem_Click(object sender, EventArgs e)
		{
			Library library = GetTargetLibrary();
			if (library == null)
				return;

			FolderBrowserDialog folderDialog = new FolderBrowserDialog();
			folderDialog.Description = "Select the folder to watch:";
			if (folderDialog.ShowDialog(this) == DialogResult.OK)
				NewWatch(library, folderDialog.SelectedPath);
		}

		/// <summary>
		/// The library of the selected tree object, else the first library.
		/// </summary>
		private Library GetTargetLibrary()
		{
			// The selected tree object may be a library, watch, subfolder or document; otherwise
			// the first library is used.
			Library library = ZalriNix.Utilities.GetLibrary(mWatchFullListForm.SelectedObject);
			if (library == null && mLibraryManager.GetLibraries().Count > 0)
				library = mLibraryManager.GetLibraries()[0];
			if (library == null)
				MWResponse.TellError("New Watch", "Create or mount a library first.");
			return library;
		}

		private void NewWatch(Library library, string fullFilename)
		{
			// A path already watched in this library is refused before anything is created.
			if (library.GetWatchItem(fullFilename) != null)
			{
				MWResponse.TellMessage("Add Watch", "Watch already added within the system", fullFilename);
				return;
			}
			// This is checked before CreateWatchItem, which creates the container, so the cancel
			// branch below knows whether the folder was there before.
			bool isNewContainer = !Directory.Exists(Path.Combine(library.Location, RevisionFilename.GenerateLibraryWatchContainer(fullFilename)));
			WatchItem watchItem = WatchItem.CreateWatchItem(library, fullFilename, "");
			if (watchItem != null)
			{
				NewWatchForm newWatchForm = new NewWatchForm(fullFilename, watchItem);
				if (newWatchForm.ShowDialog(this) == DialogResult.OK)
				{
					library.AddWatchItem(watchItem);
					// The files already there get their first revision.
					if (watchItem.CreateInitialVersionDetection)
						watchItem.GetRootFolder().UpdateRevisions();
				}
				// CreateWatchItem has already saved Watch.Info, which would load the watch at the next
				// start. A container there before (kept backups of a watch on the same path) keeps them.
				else if (isNewContainer)
					FileIO.DeleteDirectory(watchItem.GetLocationWithinLibrary());
				else
					FileIO.DeleteFile(WatchItem.GenerateWatchInfoFilename(watchItem.GetLocationWithinLibrary()));
			}
		}

		private void OptionsMenuItem_Click(object sender, EventArgs e)
		{
			CoreInheritedOptions options = mWatchFullListForm.SelectedObject as CoreInheritedOptions;
			// A selection that holds no options, such as a document or nothing at all, opens the
			// library manager's options instead.
			if (options == null)
				options = mLibraryManager;
			mWatchFullListForm.OpenOptions(options);
		}

		private void StartAtLogonMenuItem_Click(object sender, EventArgs e)
		{
			// With CheckOnClick, the item flips Checked before Click is raised, so this passes the
			// new state.
			Utils_Registry.AutoStart(mStartAtLogonMenuItem.Checked);
		}

		private void CheckForUpdatesMenuItem_Click(object sender, EventArgs e)
		{
			// Unlike the check at load, this check registers no completion handler, so no news
			// check follows it.
			FtpWebUpdater.CheckForUpdates(UpdateFiles, true);
		}

		private void NewsMenuItem_Click(object sender, EventArgs e)
		{
			NewsForm newsForm = new NewsForm();
			newsForm.Show();
		}

		private void ExitMenuItem_Click(object sender, EventArgs e)
		{
			// Closing raises FormClosing, which saves plugins and libraries.
			Close();
		}
		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.mMenuStrip = new MenuStrip();
			this.mFileMenuItem = new ToolStripMenuItem();
			this.mNewLibraryMenuItem = new ToolStripMenuItem();
			this.mMountLibraryMenuItem = new ToolStripMenuItem();
			this.mNewFileWatchMenuItem = new ToolStripMenuItem();
			this.mNewFolderWatchMenuItem = new ToolStripMenuItem();
			this.mExitMenuItem = new ToolStripMenuItem();
			this.mToolsMenuItem = new ToolStripMenuItem();
			this.mOptionsMenuItem = new ToolStripMenuItem();
			this.mStartAtLogonMenuItem = new ToolStripMenuItem();
			this.mHelpMenuItem = new ToolStripMenuItem();
			this.mCheckForUpdatesMenuItem = new ToolStripMenuItem();
			this.mNewsMenuItem = new ToolStripMenuItem();
			this.mStatusStrip = new StatusStrip();
			this.mStatusLabel = new ToolStripStatusLabel();
			this.mMenuStrip.SuspendLayout();
			this.mStatusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// mMenuStrip
			// 
			this.mMenuStrip.Items.AddRange(new ToolStripItem[] {
			this.mFileMenuItem,
			this.mToolsMenuItem,
			this.mHelpMenuItem});
			this.mMenuStrip.Name = "mMenuStrip";
			this.mMenuStrip.TabIndex = 0;
			// 
			// mFileMenuItem
			// 
			this.mFileMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.mNewLibraryMenuItem,
			this.mMountLibraryMenuItem,
			new ToolStripSeparator(),
			this.mNewFileWatchMenuItem,
			this.mNewFolderWatchMenuItem,
			new ToolStripSeparator(),
			this.mExitMenuItem});
			this.mFileMenuItem.Name = "mFileMenuItem";
			this.mFileMenuItem.Text = "&File";
			// 
			// mNewLibraryMenuItem
			// 
			this.mNewLibraryMenuItem.Image = global::CalveRen.Properties.Resources.Library_Small;
			this.mNewLibraryMenuItem.Name = "mNewLibraryMenuItem";
			this.mNewLibraryMenuItem.Text = "New Library...";
			this.mNewLibraryMenuItem.Click += new EventHandler(this.NewLibraryMenuItem_Click);
			// 
			// mMountLibraryMenuItem
			// 
			this.mMountLibraryMenuItem.Name = "mMountLibraryMenuItem";
			this.mMountLibraryMenuItem.Text = "Mount Library...";
			this.mMountLibraryMenuItem.Click += new EventHandler(this.MountLibraryMenuItem_Click);
			// 
			// mNewFileWatchMenuItem
			// 
			this.mNewFileWatchMenuItem.Image = global::CalveRen.Properties.Resources.NewFileWatch;
			this.mNewFileWatchMenuItem.Name = "mNewFileWatchMenuItem";
			this.mNewFileWatchMenuItem.Text = "New File Watch...";
			this.mNewFileWatchMenuItem.Click += new EventHandler(this.NewFileWatchMenuItem_Click);
			// 
			// mNewFolderWatchMenuItem
			// 
			this.mNewFolderWatchMenuItem.Image = global::CalveRen.Properties.Resources.NewFolderWatch;
			this.mNewFolderWatchMenuItem.Name = "mNewFolderWatchMenuItem";
			this.mNewFolderWatchMenuItem.Text = "New Folder Watch...";
			this.mNewFolderWatchMenuItem.Click += new EventHandler(this.NewFolderWatchMenuItem_Click);
			// 
			// mExitMenuItem
			// 
			this.mExitMenuItem.Image = global::CalveRen.Properties.Resources.Quit;
			this.mExitMenuItem.Name = "mExitMenuItem";
			this.mExitMenuItem.Text = "E&xit";
			this.mExitMenuItem.Click += new EventHandler(this.ExitMenuItem_Click);
			// 
			// mToolsMenuItem
			// 
			this.mToolsMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.mOptionsMenuItem,
			this.mStartAtLogonMenuItem});
			this.mToolsMenuItem.Name = "mToolsMenuItem";
			this.mToolsMenuItem.Text = "&Tools";
			// 
			// mOptionsMenuItem
			// 
			this.mOptionsMenuItem.Image = global::CalveRen.Properties.Resources.Properties;
			this.mOptionsMenuItem.Name = "mOptionsMenuItem";
			this.mOptionsMenuItem.Text = "Options...";
			this.mOptionsMenuItem.Click += new EventHandler(this.OptionsMenuItem_Click);
			// 
			// mStartAtLogonMenuItem
			// 
			this.mStartAtLogonMenuItem.CheckOnClick = true;
			this.mStartAtLogonMenuItem.Name = "mStartAtLogonMenuItem";
			this.mStartAtLogonMenuItem.Text = "Start at logon";
			this.mStartAtLogonMenuItem.Click += new EventHandler(this.StartAtLogonMenuItem_Click);
			// 
			// mHelpMenuItem
			// 
			this.mHelpMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.mCheckForUpdatesMenuItem,
			this.mNewsMenuItem});
			this.mHelpMenuItem.Name = "mHelpMenuItem";
			this.mHelpMenuItem.Text = "&Help";
			// 
			// mCheckForUpdatesMenuItem
			// 
			this.mCheckForUpdatesMenuItem.Image = global::CalveRen.Properties.Resources.CheckForUpdates;
			this.mCheckForUpdatesMenuItem.Name = "mCheckForUpdatesMenuItem";
			this.mCheckForUpdatesMenuItem.Text = "Check for Updates";
			this.mCheckForUpdatesMenuItem.Click += new EventHandler(this.CheckForUpdatesMenuItem_Click);
			// 
			// mNewsMenuItem
			// 
			this.mNewsMenuItem.Image = global::CalveRen.Properties.Resources.News;
			this.mNewsMenuItem.Name = "mNewsMenuItem";
			this.mNewsMenuItem.Text = "News";
			this.mNewsMenuItem.Click += new EventHandler(this.NewsMenuItem_Click);
			// 
			// mStatusStrip
			// 
			this.mStatusStrip.Items.AddRange(new ToolStripItem[] {
			this.mStatusLabel});
			this.mStatusStrip.Name = "mStatusStrip";
			this.mStatusStrip.TabIndex = 1;
			// 
			// mStatusLabel
			// 
			this.mStatusLabel.Name = "mStatusLabel";
			this.mStatusLabel.Spring = true;
			this.mStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// CalveRen
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(800, 560);
			this.Controls.Add(this.mStatusStrip);
			this.Controls.Add(this.mMenuStrip);
			this.MainMenuStrip = this.mMenuStrip;
			this.Name = "CalveRen";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "CalveRen";
			this.Load += new EventHandler(this.CalveRen_Load);
			this.FormClosing += new FormClosingEventHandler(this.CalveRen_FormClosing);
			this.mMenuStrip.ResumeLayout(false);
			this.mMenuStrip.PerformLayout();
			this.mStatusStrip.ResumeLayout(false);
			this.mStatusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
