/*
 * Tracks one monitored location, either a directory tree or a single file, and turns file-system
 * notifications for it into document revisions inside a library. CreateWatchItem or one of the
 * Load overloads builds the item and derives WatchPath and WatchFilter from FullFilename, and Save
 * writes its settings to a Watch.Info file in the library's container for this watch.
 * RegisterSystemFileWatch starts a FileSystemWatcher whose handlers only enqueue events; a queue
 * worker then hands each one to WatchItem_Changed, WatchItem_Created, WatchItem_Deleted or
 * WatchItem_Renamed. Those handlers run library, pause, event-flag, blackout and filter checks
 * before asking the Subfolder tree under mRootFolder for the matching Document and starting its
 * revision or delete timer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security;

using CyroRen.WELRINORResponse;
using CyroRen.Utilities;

using ZalriNix.Forms;


namespace ZalriNix
{
	/// <summary>
	/// WatchItem (Search Definition) is the high level grouping of Subfolders and Documents that will be monitored for changes.  This might be a whole
	/// directory tree, a single directory, as a single file.  The "watchfilter" is used as a file pattern (ex: "*.*", "header.h", or "settings.*") to
	/// monitor the changes happening to selected files.
	/// Also note that all WatchItem (Search Definitions) can be monitor for any combination of "Changed","Created","Deleted", and "Renamed".
	/// </summary>
	public class WatchItem : WatchItemInheritedOptions
	{
		/// <summary>
		/// Static, so it is shared by every WatchItem in the process: once one watch has shown the
		/// offline-library upgrade message, no other watch shows it again.
		/// </summary>
		private static bool bShowOfflineLibrarySupportUpgradeMessage = true;

		/// <summary>
		/// Owning library. It is null for items built by the single-argument Load, so members that
		/// reach the library or its manager need a parent to be set.
		/// </summary>
		private Library							mParent								= null;
		/// <summary>
		/// Path the watch was created for, with trailing backslashes trimmed unless it is a root.
		/// The container name in the library is generated from it, so changing it moves where
		/// Watch.Info and the revisions live.
		/// </summary>
		private string							mFullFilename						= "";
		/// <summary>
		/// Only stored and exposed through SilentCreation; nothing in this class reads it.
		/// </summary>
		private bool							mSilentCreation						= false;
		/// <summary>
		/// True when FullFilename named an existing directory when the item was created. Load uses
		/// it to pick between the directory form and the single-file form of WatchPath and
		/// WatchFilter.
		/// </summary>
		private bool							mIsDirectoryWatch					= false;
		private bool							mWatchIncludeSubdirectories			= false;
		private bool							mRegistered							= false;
		/// <summary>
		/// Directory handed to FileSystemWatcher.Path. It equals FullFilename for a directory watch
		/// and is the file's parent directory for a single-file watch.
		/// </summary>
		private string							mWatchPath							= "";
		/// <summary>
		/// FileSystemWatcher filter: "*.*" for a directory watch, or the bare file name for a
		/// single-file watch.
		/// </summary>
		private string							mWatchFilter						= "";
		/// <summary>
		/// Set to the arguments of the last rename that matched an existing document.
		/// </summary>
		private RenamedEventArgs				mLastRenamedEventArgs				= null;
		/// <summary>
		/// Comma-separated folder names or paths that IgnoreDirectory excludes from the watch.
		/// </summary>
		private FilePattern						mIgnoreFolders						= new FilePattern("");
		private string							mDescription						= "";
		/// <summary>
		/// Active watchers. RegisterSystemFileWatch clears and refills it, and
		/// ShutdownSystemFileWatch disables and empties it.
		/// </summary>
		private List<FileSystemWatcher>			mFileSystemWatchers					= new List<FileSystemWatcher>();
		/// <summary>
		/// Top of the Subfolder/Document tree. Every document lookup, creation and revision
		/// operation in this class goes through it.
		/// </summary>
		private Subfolder						mRootFolder							= null;

		// WATCH Events
		private QueueProcessor<WatchEventData>	mQueueProcessor						= null;

		// DELAYED UPDATE REVISIONS
		private System.Threading.Timer			mStartupRevisionCheck_Timer			= null;

		// PROPERTIES INFO
		private string							mPropertiesInfo						= "";
		[Browsable(false)]
		public bool 							Registered							{ get {return mRegistered;}}
		[Category("Watch")]
		[Description("Original watch item.")]
		public string 							FullFilename						{ get {return mFullFilename;} }
		[Browsable(false)]
		public bool 							SilentCreation						{ get {return mSilentCreation;}		set {mSilentCreation = value;} }
		[Description("Indicates whether this is a directory watch.")]
		[Category("Watch")]
		public bool 							IsDirectoryWatch					{ get {return mIsDirectoryWatch;} }
		[Description("Indicated whether this watch should include subdirectories.")]
		[Category("Watch")]
		public bool								WatchIncludeSubdirectories			
		{
			get {
				return mWatchIncludeSubdirectories;
				}
			// Persists the new value first, then rebuilds the watchers, because a running
			// FileSystemWatcher keeps the IncludeSubdirectories value it was created with.
			set {
				mWatchIncludeSubdirectories = value;
				Save();
				RegisterSystemFileWatch();
				}
		}
		[Browsable(false)]
		public string							WatchPath							{ get {
																								// A path whose Path.GetDirectoryName is null is a
																								// root such as "C:\". It is returned untouched so it
																								// keeps its separator. Any other path loses trailing
																								// backslashes, so "C:\Data\" becomes "C:\Data".
																								if(	(mWatchPath.Length > 0)
																									&&	(Path.GetDirectoryName(mWatchPath) == null)
																									)
																									return mWatchPath;

																								return mWatchPath.TrimEnd("\\".ToCharArray());
																							}
																				}
		[Browsable(false)]
		internal string							WatchFilter							{ get { return mWatchFilter; } }
		[Category("Watch")]
		[Description("List of any folders (comma delimited) to ignore.  Example: 'Temp,*.bak,New Folder' (Spaces will be respected)")]
		public string							IgnoreFolders						{ get { return mIgnoreFolders.ToString(); }
																					// A new FilePattern is built from the text, saved to
																					// Watch.Info, and Reload then rebuilds the root
																					// folder's filters and raises WatchItemUpdated so
																					// the change takes effect at once.
																					set	{
																						mIgnoreFolders = new FilePattern(value);
																						this.Save();
																						Reload();
																						}
																				}
		[Category("Watch")]
		[Description("Description of this watch. This will be the displayed name in the tree view.")]
		public string							Description							{ get {return mDescription;}		set {mDescription = value;		Save();} }
		[Browsable(false)]
		public string							PropertiesInfo						{ get {return mPropertiesInfo;}		set {mPropertiesInfo = value;} }

		//=========================================================================
		public LibraryManager GetLibraryManager()
		{
			// Goes through the parent library, so it needs mParent to be set.
			return mParent.GetLibraryManager();
		}

		public Library GetLibrary()
		{
			return mParent;
		}

		//=========================================================================
		/// <summary>
		/// an empty watch item for loading from a file.
		/// </summary>
		public WatchItem(Library parent) : base(parent)
		{
			// Only the parent, the queue processor and a placeholder root folder are set up here.
			// CreateWatchItem and Load replace mRootFolder once the path fields are known, and
			// watchers are not started until RegisterSystemFileWatch is called.
			mParent = parent;
			mQueueProcessor = new QueueProcessor<WatchEventData>(new DoWorkEventHandler(QueueProcessor_Worker));
			mRootFolder = new Subfolder(this);
		}

		internal void Shutdown()
		{
			mRootFolder.Shutdown();
		}

		//=========================================================================
		/// <summary>
		/// Takes a fullfilename to create a WatchItem from.
		/// </summary>
		/// <param name="fullFilename">A valid directory or file path.</param>
		/// <returns>new watch item.</returns>
		public static WatchItem CreateWatchItem(Library parent, string fullFilename, string description)
		{
			// Check for potential conflcits between UNC and mapped drives
			string	watchLocation	= fullFilename;
			// Both locations are compared in the same form: if only one of them is a UNC path
			// ("\\server\share\..."), the other is converted with MPath.GetUNCPath before the
			// prefix test.
			string	parentLocation	= parent.Location;

			if(watchLocation.StartsWith("\\\\")
				&& !parentLocation.StartsWith("\\\\"))
				parentLocation = MPath.GetUNCPath(parentLocation);

			if(parentLocation.StartsWith("\\\\")
				&& !watchLocation.StartsWith("\\\\"))
				watchLocation = MPath.GetUNCPath(watchLocation);

			// The test is a case-insensitive prefix match, so the library folder itself and
			// anything inside it are rejected. That keeps the watch from recording its own backup
			// writes. The method returns null in this case.
			if(watchLocation.StartsWith(parentLocation, StringComparison.CurrentCultureIgnoreCase))
			{
				MWResponse.TellError
					(
						"Watch Failed",
						"You cannot create a watch on the library's own backup location",
						fullFilename
					);

				return null;
			}

			//-----------------
			WatchItem watchItem = new WatchItem(parent);
			// The field is written directly because the Description setter calls Save, which would
			// compute the container location from a FullFilename that is still empty.
			watchItem.mDescription = description;

			// Same normalisation as the WatchPath getter: "D:\" stays as it is, while
			// "D:\Projects\" becomes "D:\Projects".
			if(	(fullFilename.Length > 0)											// 
				&& (Path.GetDirectoryName(fullFilename) == null)					// There is no directory name
				)																	// Allow updates because of live events
				watchItem.mFullFilename = fullFilename;
			else
				watchItem.mFullFilename = fullFilename.TrimEnd("\\".ToCharArray());
			

			// The untrimmed argument is used for the existence tests. If the path is neither an
			// existing directory nor an existing file, WatchPath and WatchFilter stay empty, so
			// RegisterSystemFileWatch later fails for this item.
			if (Directory.Exists(fullFilename))
			{
				watchItem.mIsDirectoryWatch = true;
				// Directory watches include subdirectories by default and watch every file through
				// the "*.*" filter.
				watchItem.mWatchIncludeSubdirectories = true;
				watchItem.mWatchPath = fullFilename;
				watchItem.mWatchFilter = "*.*";
				watchItem.mRootFolder = new Subfolder(watchItem);
			}
			else
			if (File.Exists(fullFilename))
			{
				watchItem.mIsDirectoryWatch = false;
				watchItem.mWatchIncludeSubdirectories = false;
				// For "C:\Docs\plan.txt" the watcher watches "C:\Docs" with the filter "plan.txt",
				// without subdirectories.
				watchItem.mWatchPath = Path.GetDirectoryName(fullFilename);
				watchItem.mWatchFilter = Path.GetFileName(fullFilename);
				watchItem.mRootFolder = new Subfolder(watchItem);

				// A single-file watch includes only its own file name, so IsIncludedFile accepts
				// no other file in that directory.
				watchItem.IncludeFilePatterns = Path.GetFileName(fullFilename);
			}

			// One last verification that the watch info file doesn't exceed the
			// 260 path length limitation
			if(watchItem.VerifyWatchItem())
			{
				// The item is saved only after the length check passes. When it fails, nothing is
				// written and the caller gets null.
				watchItem.Save();
				return watchItem;
			}

			return null;
		}

		/// <summary>
		/// One last verification that the watch info file doesn't exceed the 260 path
		/// length limitation
		/// </summary>
		/// <returns></returns>
		private bool VerifyWatchItem()
		{
			// The Watch.Info path is the library location plus the generated container name plus
			// "\Watch.Info". A length of 260 or more is rejected, so the longest accepted path is
			// 259 characters.
			string filename = GenerateWatchInfoFilename();

			if(filename.Length >= 260)
			{
				MWResponse.TellError("Error - WatchItem will exceed 260 characters");
				return false;
			}

			return true;
		}


		/// <summary>
		/// Two watches on the same FullFilename map to the same container, because the name is
		/// generated from FullFilename alone.
		/// </summary>
		public string GetLocationWithinLibrary()
		{
			// Get the library location
			string libraryLocation = GetLibrary().Location;

			// Get the watch location in the form of 
			// [Volume][BaseFilename][Hash]
			string watchContainerName = RevisionFilename.GenerateLibraryWatchContainer(mFullFilename);

			// Combine to get the full path to the watch location
			// in the library
			return Path.Combine(libraryLocation, watchContainerName);
		}

		//=========================================================================
		private string GenerateWatchInfoFilename()
		{
			return GenerateWatchInfoFilename(GetLocationWithinLibrary());
		}

		public static string GenerateWatchInfoFilename(string libraryWatchlocation)
		{
			// Plain concatenation. The argument must not end with a separator, or the result
			// contains a doubled backslash.
			return libraryWatchlocation + "\\Watch.Info";
		}

		//=========================================================================
		internal void MountPluginOptions(Plugin plugin, CoreInheritedOptions fallback)
		{
			// Only plugins whose PluginLevel flags include WatchItem take part. Their options are
			// attached here, and the same plugin is then passed down the folder tree with this
			// item as the fallback for inherited values.
			if(plugin != null)
			{
				if((plugin.PluginLevel & PluginLevel.WatchItem) != 0)
				{
					// A null result from CreateOptions means the plugin has no options for this
					// watch, so nothing is added and the subfolders are not visited.
					PluginOptions options = plugin.CreateOptions(fallback, this);
					if(options != null)
					{
						AddPluginOptions(options);
						mRootFolder.MountPluginOptions(plugin, this);
					}
				}
			}
		}

		internal void UnmountPluginOptions(Plugin plugin)
		{
			if(plugin != null)
			{
				if((plugin.PluginLevel & PluginLevel.WatchItem) != 0)
				{
					// Options are removed by their type, matching how they were attached. The
					// plugin is then unmounted from the folder tree as well.
					Type type = plugin.GetOptionsType();
					if(type != null)
					{
						RemovePluginOptions(type);
						mRootFolder.UnmountPluginOptions(plugin);
					}
				}
			}
		}

		//=========================================================================
		/// <summary>
		/// Loads a Watch.Info file for this watch item.
		/// </summary>
		/// <param name="WatchFilename"></param>
		/// <returns></returns>
		public static WatchItem Load(string WatchFilename)
		{
			// Loaded without a parent library. The path is stored first because LoadOptions reads
			// the ini named by mPropertiesInfo.
			WatchItem watchItem = new WatchItem(null);
			watchItem.mPropertiesInfo = WatchFilename;

			// When LoadOptions fails, the item is still returned, with only the fields that were
			// read before the failure. Exceptions thrown while deriving the watch path and filter
			// are swallowed, leaving WatchPath or WatchFilter empty.
			if(watchItem.LoadOptions())
			{
				try
				{
					if(watchItem.mIsDirectoryWatch)
					{
						watchItem.mWatchPath	= watchItem.mFullFilename;
						watchItem.mWatchFilter	= "*.*";
					}
					else
					{
						watchItem.mWatchPath	= Path.GetDirectoryName(watchItem.mFullFilename);
						watchItem.mWatchFilter	= Path.GetFileName(watchItem.mFullFilename);
					}

					watchItem.mRootFolder = new Subfolder(watchItem);

					// Revision checks on startup are deferred through a timer instead of running
					// inline with the load.
					if(watchItem.UpdateRevisionsOnStartup)
						watchItem.InitiateDelayedUpdateRevisions();
				}
				catch
				{
				}
			}

			return watchItem;
		}

		public bool LoadOptions()
		{
			// Load the common options
			WELRINOR_Ini ini = new WELRINOR_Ini(mPropertiesInfo);
			// The ini is always closed without saving, even when parsing throws. An exception from
			// Convert.ToBoolean still propagates to the caller, because only a finally block
			// surrounds the reads.
			if(ini != null)
			{
				try
				{
                    string filename = ini.GetString("Watch", "FullFilename");
                    if ((filename.Length > 0)								    // 
                        && (Path.GetDirectoryName(filename) == null)			// There is no directory name
                        )													    // Allow updates because of live events
                        mFullFilename = filename;
                    else
                        mFullFilename = filename.TrimEnd("\\".ToCharArray());

                    // Save writes these flags with bool.ToString ("True"/"False"), which
                    // Convert.ToBoolean parses back. Any other text throws a FormatException.
                    mIsDirectoryWatch = Convert.ToBoolean(ini.GetString("Watch", "IsDirectoryWatch"));
                    mWatchIncludeSubdirectories = Convert.ToBoolean(ini.GetString("Watch", "WatchIncludeSubdirectories"));
                    // IgnoreFolders is optional in the file, and a missing key gives an empty
                    // pattern. WatchFilter is written by Save but never read here; Load derives it
                    // again from FullFilename.
                    mIgnoreFolders = new FilePattern((ini.KeyExist("Watch", "IgnoreFolders")) ? ini.GetString("Watch", "IgnoreFolders") : "");
                    mDescription = ini.GetString("Watch", "Description");

                    // Reads the inherited options from the same "Watch" section that
                    // SaveInheritedOptions writes.
                    LoadInheritedOptions(ini, "Watch");

                    return true;
				}
				finally
				{
					ini.CloseNoSave();
				}
			}
			else
				return false;
		}
        
        
        /// <summary>
        /// Same as the other overload, but attached to a parent library and with the Watch.Info
        /// path built from the library's container folder.
        /// </summary>
        public static WatchItem Load(Library parent, string libraryWatchlocation)
		{
			WatchItem watchItem = new WatchItem(parent);
			watchItem.mPropertiesInfo = GenerateWatchInfoFilename(libraryWatchlocation);

			if(watchItem.LoadOptions())
			{
				try
				{
					if(watchItem.mIsDirectoryWatch)
					{
						watchItem.mWatchPath	= watchItem.mFullFilename;
						watchItem.mWatchFilter	= "*.*";
					}
					else
					{
						watchItem.mWatchPath	= Path.GetDirectoryName(watchItem.mFullFilename);
						watchItem.mWatchFilter	= Path.GetFileName(watchItem.mFullFilename);
					}

					watchItem.mRootFolder = new Subfolder(watchItem);

					if(watchItem.UpdateRevisionsOnStartup)
						watchItem.InitiateDelayedUpdateRevisions();
				}
				catch
				{
                }
            }

            return watchItem;
		}

		//=========================================================================
		public override bool Save()
		{
			// The container location is computed before the ini is filled, so the output path
			// follows the current FullFilename.
			string watchContainerLocation = GetLocationWithinLibrary();

			WELRINOR_Ini ini = new WELRINOR_Ini();
			if(ini != null)
			{
				try
				{
					// The public properties are written, so IgnoreFolders is stored as FilePattern
					// text and WatchPath is not stored at all.
					ini.PutString("Watch", "FullFilename",					FullFilename);
					ini.PutString("Watch", "IsDirectoryWatch",				IsDirectoryWatch.ToString());
					ini.PutString("Watch", "WatchIncludeSubdirectories",	WatchIncludeSubdirectories.ToString());
					ini.PutString("Watch", "WatchFilter",					WatchFilter);
					ini.PutString("Watch", "IgnoreFolders",					IgnoreFolders);
					ini.PutString("Watch", "Description",					Description);

					// Save the inherited options (these will be inherited from the library)
					SaveInheritedOptions(ini, "Watch");
				}
				finally
				{
					// Save the file
					mPropertiesInfo = GenerateWatchInfoFilename(watchContainerLocation);
					// Saving happens in the finally block, so a failure while filling the ini
					// still writes whatever keys were added. The method returns true in every case
					// that does not throw.
					ini.Save(mPropertiesInfo);
					ini.Close();
				}
			}

			return true;
		}

		public bool IsFullyLoaded()
		{
			return mRootFolder.IsFullyLoaded();
		}

		/// <summary>
		/// Rebuilds the root folder (and with it the filters) and raises WatchItemUpdated, so views
		/// refresh after an option change.
		/// </summary>
		public override void Reload()
		{
			// Reset the root folder (reload the filters)
			mRootFolder.Reload();

			// Notify of the change
			GetLibraryManager().WatchEvents.DoEvent_WatchItemUpdated(this);
		}

		//=========================================================================
		public override bool Equals(object obj) 
		{
			if(obj == null)
				return false;

			WatchItem watchItem = obj as WatchItem;
			if(watchItem == null)
				return false;

			// Paths are compared case-insensitively. If the other item is a directory watch, a
			// matching WatchPath is enough. Otherwise both FullFilename values must also match, so
			// two single-file watches in one directory stay distinct.
			if(String.Compare(WatchPath, watchItem.WatchPath, true) != 0)
				return false;

			if(watchItem.IsDirectoryWatch)
				return true;

			if(	!watchItem.IsDirectoryWatch
				&&	(String.Compare(FullFilename, watchItem.FullFilename, true) == 0)
				)
				return true;

			return false;
		} 

		public override int GetHashCode()
		{
			// Equal items always share their WatchPath, ignoring case.
			return WatchPath.ToLower().GetHashCode();
		}


		//=========================================================================
		public bool DeleteWatchItem()
		{
			// Confirm deletion of a network path
			if(Utilities.ConfirmNetworkDelete(this))
			{
				// The single bool is passed to the worker through the DoWorkEventArgs argument. It
				// says whether the library's backup files are removed along with the watch.
				List<bool> arguments = new List<bool>();

				// Ask user if they want to remove the backup
				if (MWResponse.AskYesNo("Do you also want to remove the backup files from the library?") == DialogResult .Yes)
					arguments.Add(true);
				else
					arguments.Add(false);

				// Delete the docs
				DelayedProgressDialog progressDialog = new DelayedProgressDialog("Removing Watch", "Please wait while FileHamster removes the watch", new DoWorkEventHandler(DeleteWatchItem_Worker), arguments, false);
				// Returns false only when the progress dialog is cancelled. Declining the network
				// confirmation or finishing the removal both return true.
				DialogResult result = progressDialog.ShowDialog();
				if(result == DialogResult.Cancel)
				{
					return false;
				}
			}

			return true;
		}

		public void DeleteWatchItem_Worker(object sender, DoWorkEventArgs e)
		{
			// Watchers are stopped first, so no new events are queued while the tree and the files
			// are being removed.
			List<bool> arguments = e.Argument as List<bool>;
			bool removeBackups = arguments[0];

			ShutdownSystemFileWatch();


			// Remove the watch from the library (before
			// doing the physical removal
			if(mParent != null)
				mParent.RemoveWatchItem(this);

			// Physically remove the backup files too
			try
			{
				// With backups kept, the revisions stay on disk.
				if(removeBackups)
				{
					// Remove all stored revisions from the library
					mRootFolder.DeleteFolder_Worker(sender, e);

					// Delete folder
					FileIO.DeleteDirectory(GetLocationWithinLibrary());
				}
				else
				{
					// The backups stay; without its Watch.Info the library no longer loads the watch
					FileIO.DeleteFile(GenerateWatchInfoFilename());
				}

				// A failure in either deletion is reported, and the worker result is set to false
				// instead of being rethrown.
				e.Result = true;
			}
			catch
			{
				string details = "Location: " + RevisionFilename.GenerateLibraryWatchContainer(mFullFilename);
				MWResponse.TellError("Failed to remove the watch's backup documents.", details);
				e.Result = false;
			}
		}


        //=========================================================================
		private bool PerformRename(Document document, string newFullName)
		{
			// Only the document entry is renamed for a directory watch. A single-file watch's
			// container name comes from FullFilename, so the whole container directory must move
			// as well.
			if(document.RenameDocument(newFullName))
			{
				if(!mIsDirectoryWatch)
				{
					// This was a single file watch compared against a name filter
					// so the container for this file is actually the watch and needs
					// to have NEW HASHING because it is a file against a name filter.
					// This "IsDirectoryWatch" is really an "IsNamedFilterWatch"

					string libraryLocation			= GetLibrary().Location;
					// For example, renaming "C:\Docs\a.txt" to "C:\Docs\b.txt" moves the container
					// generated from the old path to the one generated from the new path, both
					// under the library location.
					string oldLocation				= Path.Combine(libraryLocation, RevisionFilename.GenerateLibraryWatchContainer(mFullFilename));
					string newLocation				= Path.Combine(libraryLocation, RevisionFilename.GenerateLibraryWatchContainer(newFullName));

					// The item is taken out of the library while FullFilename changes and added
					// back afterwards, since Equals depends on FullFilename for single-file
					// watches. If the directory rename fails, the fields stay unchanged, and true
					// is still returned because the document itself was renamed.
					if(FileIO.RenameDirectory(oldLocation, newLocation, true))
					{
						mParent.RemoveWatchItem(this);

						mFullFilename					= newFullName;
						// A single-file watch includes only its own file name. The include pattern
						// and the watcher's filter must follow the rename, or the renamed file
						// would fall outside them.
						mWatchFilter					= Path.GetFileName(newFullName);
						IncludeFilePatterns				= Path.GetFileName(newFullName);
						// Saving after the move writes Watch.Info into the new container location.
						Save();

						mParent.AddWatchItem(this);
					}
				}

				return true;
			}

			return false;
		}


		#region Watch System - Routines to handle the FileSystemWatch events
		//=========================================================================
		// This all assumes that we have a proper environment for this to start operation.
		//-------------------------------------------------------------------------
        public void ShutdownSystemFileWatch()
        {
            // The flag is cleared before the watchers are touched. Errors while disabling one
            // watcher are ignored, so the others are still turned off.
            mRegistered = false;

            if (mFileSystemWatchers.Count > 0)
            {
                foreach (FileSystemWatcher watcher in mFileSystemWatchers)
                {
                    try
                    {
                        watcher.EnableRaisingEvents = false;
                    }
                    catch
                    {
                    }
                }

                mFileSystemWatchers.Clear();
            }
        }

		public bool RegisterSystemFileWatch()
		{
			bool	bFail			= false;

            // Existing watchers are always torn down first, so a call rebuilds the watch from the
            // current WatchPath, WatchFilter and subdirectory setting.
            ShutdownSystemFileWatch();

			if(	(mWatchPath.Length != 0)
				&&	(mWatchFilter.Length != 0)
				)
			{
				// A watch whose directory is missing, such as a drive or share that is offline, is
				// left unregistered without an error. Notify_DriveArrived can register it later.
				if(FileIO.DirectoryExists(mWatchPath) && (FileSystemWatcherExist(mWatchPath) == false))
				{
                    FileSystemWatcher watcher = new FileSystemWatcher();
                    watcher.IncludeSubdirectories = mWatchIncludeSubdirectories;
                    watcher.Path = mWatchPath;
                    watcher.Filter = mWatchFilter;
                    // Only directory watches use the configured size, in units of 4096 bytes, so
                    // InternalBufferSize 8 gives 32768 bytes. Single-file watches, and a setting
                    // of 0 or less, get 4096 bytes.
                    if (IsDirectoryWatch && (InternalBufferSize > 0))
                        watcher.InternalBufferSize = InternalBufferSize * 4096;
                    else
                        watcher.InternalBufferSize = 4096;
                    // Attribute-only and security changes are not in this filter, so they raise no
                    // Changed event.
                    watcher.NotifyFilter = NotifyFilters.FileName
                                | NotifyFilters.DirectoryName
                                | NotifyFilters.Size
                                | NotifyFilters.LastWrite
                                | NotifyFilters.CreationTime;

                    watcher.Changed += new FileSystemEventHandler(WatchItemEvent_Changed);
                    watcher.Created += new FileSystemEventHandler(WatchItemEvent_Created);
                    watcher.Deleted += new FileSystemEventHandler(WatchItemEvent_Deleted);
                    watcher.Renamed += new RenamedEventHandler(WatchItemEvent_Renamed);
                    watcher.Error += new ErrorEventHandler(WatchItemEvent_Error);

                    // The watcher is added to the list before raising starts, so
                    // ShutdownSystemFileWatch can always reach it.
                    mFileSystemWatchers.Add(watcher);

                    // the following will start things up
                    watcher.EnableRaisingEvents = true;
                }
                else
                {
                    // lets allow the save to occur since we have a disconnected watch
                    bFail = true;
                }
			}
			else
				bFail = true;

			// Notify of the result
			if(!bFail)
			{
				// Registered is true only when a watcher was created and started. An empty path or
				// filter, or a missing directory, returns false with Registered left false.
				mRegistered = true;
				return true;
			}

			return false;
		}

        private bool FileSystemWatcherExist(string watchPath)
        {
            // Ordinal, case-sensitive comparison against the exact Path given to each watcher.
            foreach (FileSystemWatcher fsw in mFileSystemWatchers)
            {
                if (fsw.Path == watchPath)
                    return true;
            }

            return false;
        }

		//-------------------------------------------------------------------------
		private void WatchItemEvent_Changed(object sender, FileSystemEventArgs e)
		{
			// The watcher callbacks only wrap the event and enqueue it. The work runs later on the
			// queue worker, in the order the events arrived.
			mQueueProcessor.Enqueue(new WatchEventData(WatchEventType.Changed, e));
		}

		private void WatchItemEvent_Created(object sender, FileSystemEventArgs e)
		{
			mQueueProcessor.Enqueue(new WatchEventData(WatchEventType.Created, e));
		}

		private void WatchItemEvent_Deleted(object sender, FileSystemEventArgs e)
		{
			mQueueProcessor.Enqueue(new WatchEventData(WatchEventType.Deleted, e));
		}

		private void WatchItemEvent_Renamed(object sender, RenamedEventArgs e)
		{
			mQueueProcessor.Enqueue(new WatchEventData(WatchEventType.Renamed, e));
		}
		//-------------------------------------------------------------------------

		private void QueueProcessor_Worker(object sender, DoWorkEventArgs e)
		{
			// Handles one event per pass until cancellation is requested or DetachQueue reports
			// that the loop should stop. A rename is passed on as RenamedEventArgs so both the old
			// and the new path are available.
			BackgroundWorker worker = sender as BackgroundWorker;

			while(!worker.CancellationPending)
			{
				WatchEventData data = mQueueProcessor.Dequeue();

				switch(data.Type)
				{
					case WatchEventType.Changed:
						WatchItem_Changed(data.Args);
						break;
					case WatchEventType.Created:
						WatchItem_Created(data.Args);
						break;
					case WatchEventType.Deleted:
						WatchItem_Deleted(data.Args);
						break;
					case WatchEventType.Renamed:
						WatchItem_Renamed(data.Args as RenamedEventArgs);
						break;
				}

				if(mQueueProcessor.DetachQueue())
					break;
			}
		}
		//-------------------------------------------------------------------------
		public void WatchItem_Changed(FileSystemEventArgs e)
		{
			// The converted path is used for every check and lookup, while the raw event path is
			// kept on the document as ShortFullFilename.
			string longFullPath = FileIO.GetLongPathName(e.FullPath);

			if(GetLibraryManager() == null)
			{
				TraceMessage.TraceLevel1(longFullPath, "ChangeEvent Failed - LibraryManager is not defined.");
				return;
			}

			// Subscribers to the validate event can veto the change before any other processing.
			if(!GetLibraryManager().WatchEvents.DoEvent_EventHandler_OnChanged_Validate(this, longFullPath))
			{
				return;
			}

			// Paused
			if(GetLibraryManager().Paused)
			{
				// Pause, DisableAllEvents, IgnoreChangedEvent and blackout do not discard the
				// event: each hands the path to DelayedUpdateEvent so it can be processed later.
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Shortcut to disable all not-already-existing file events
			if(DisableAllEvents)
			{
				TraceMessage.TraceLevel3(longFullPath, "DisableAllEvents");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Shortcut to disable a file events from being recorded
			if(IgnoreChangedEvent)
			{
				TraceMessage.TraceLevel3(longFullPath, "IgnoreChangeEvent");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Check the blackout dates
			if(CheckBlackout(longFullPath))
			{
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// A file passes if the filters include it, or if ask-me-as-I-go is on and the file is
			// not explicitly ignored. In the second case GetOrCreateDocumentHandle raises the
			// prompt instead of creating a document.
			if(IsIncludedFile(longFullPath) || (AskMeAsIGoPrompt && !IsIgnoredFile(longFullPath)))
			{
				// Don't accept events if the library for this document is
				// not mounted
				if(!GetLibrary().CheckMountedStatus(GetLibraryManager()))
				{
					// With Plus.IsPlusVersion the change is queued for an offline backup of this
					// library. Otherwise it is dropped, and the upgrade message is shown once per
					// process.
					if(Plus.IsPlusVersion)
					{
						TraceMessage.TraceLevel1(longFullPath, "ChangeEvent postponed - Library is offline.");
						GetLibraryManager().OfflineBackupSchedule(GetLibrary(), longFullPath, true);
						return;
					}
					else
					{
						TraceMessage.TraceLevel1(longFullPath, "ChangeEvent skipped - Library is offline.");

						if(bShowOfflineLibrarySupportUpgradeMessage)
						{
							bShowOfflineLibrarySupportUpgradeMessage = false;
							MWResponse.TellUpgradeMessage
								(
									"Offline Library Support",
									"Tracking changed files for offline libraries requires FileHamster Plus",
									"Tracking file events for offline libraries will ensure a revision is created when the library comes back online.  This can be quite helpful for libraries located on removable drives or on network connections subject to outages."
								);
						}

						return;
					}
				}

				TraceMessage.TraceLevel3(longFullPath, "Changed");

				// The library check runs before the document is looked up or created, so no
				// document is created for an offline library.
				Document document = GetOrCreateDocumentHandle(longFullPath);
				if(document != null)
				{
					// Document-level flags are checked after the watch-level ones, so a single
					// document can opt out even when the watch records events.
					if(document.DisableAllEvents)
					{
						TraceMessage.TraceLevel3(longFullPath, "Change aborted due to document setting 'DisableAllEvents'");

						return;
					}

					if(document.IgnoreChangedEvent)
					{
						TraceMessage.TraceLevel3(longFullPath, "Change aborted due to document setting 'IgnoreChangedEvent'");

						return;
					}

					// Starts the document's revision timer rather than copying at once. A burst of
					// change events for one file therefore goes through that timer.
					document.ShortFullFilename = e.FullPath;
					document.NewRevision_StartTimer();
				}
			}
			else
			{
				// We don't want to record events of things within the FileHamster data path - this is just all of the search definition caches.
				if(longFullPath.IndexOf(Path.GetDirectoryName(Application.UserAppDataPath), StringComparison.CurrentCultureIgnoreCase) == -1)
					TraceMessage.TraceLevel3(longFullPath, "Change ignored due to filter");
			}
		}

		internal Document GetOrCreateDocumentHandle(string longFullPath)
		{
			// Lookup order: an existing document at this path, then a document whose detected temp
			// file is this path, then a new document. A new one is created only if the filters
			// include the file.
			Document document = GetDocument(longFullPath);
			if(document == null)
			{
				document = GetDocumentByDetectedTempFile(longFullPath);
				if(document == null)
				{
					// An unincluded file under ask-me-as-I-go raises the prompt event and returns
					// null, so no revision is started until the user decides.
					if(AskMeAsIGoPrompt)
					{
						if(!IsIncludedFile(longFullPath))
							GetLibraryManager().WatchEvents.DoEvent_AskMeAsIGoFile(this, longFullPath);
					}

					if(IsIncludedFile(longFullPath))
						document = CreateDocument(longFullPath);
				}
			}

			return document;
		}
	
		public void WatchItem_Created(FileSystemEventArgs e)
		{
			string longFullPath = FileIO.GetLongPathName(e.FullPath);

			if(GetLibraryManager() == null)
			{
				TraceMessage.TraceLevel1(longFullPath, "CreateEvent Failed - LibraryManager is not defined.");
				return;
			}

			// Don't accept events if the library for this document is
			// not mounted
			if(!GetLibrary().CheckMountedStatus(GetLibraryManager()))
			{
				TraceMessage.TraceLevel1(longFullPath, "CreateEvent skipped - Library is offline.");

				return;
			}

			if (!GetLibraryManager().WatchEvents.DoEvent_EventHandler_OnCreated_Validate(this, longFullPath))
			{
				return;
			}

			// Paused
			if(GetLibraryManager().Paused)
			{
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Shortcut to disable all not-already-existing file events
			if(DisableAllEvents)
			{
				TraceMessage.TraceLevel3(longFullPath, "DisableAllEvents");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Shortcut to disable a file events from being recorded
			if(IgnoreCreatedEvent)
			{
				TraceMessage.TraceLevel3(longFullPath, "IgnoreCreateEvent");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Check the blackout dates
			if(CheckBlackout(longFullPath))
			{
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// The path is tested as a file first, then as a directory. If it no longer exists, for
			// example a short-lived temp file, the event is only traced.
			if(FileIO.FileExists(longFullPath))
			{
				if (IsIncludedFile(longFullPath) || (AskMeAsIGoPrompt && !IsIgnoredFile(longFullPath)))
				{
					TraceMessage.TraceLevel2(longFullPath, "Created");

					Document document = GetOrCreateDocumentHandle(longFullPath);
					if(document != null)
					{
						if(document.DisableAllEvents)
						{
							return;
						}

						// The created file goes through the same document-level opt-out flags as a
						// change, and then starts the same revision timer.
						if(document.IgnoreChangedEvent)
						{
							return;
						}

						document.ShortFullFilename = e.FullPath;
						document.NewRevision_StartTimer();
					}
				}
				else
				{
					TraceMessage.TraceLevel3(longFullPath, "Created ignored due to filter");
					
					return;
				}
			}
			else
			if(FileIO.DirectoryExists(longFullPath))
			{
				// Create a new folder path tree
				if(!IgnoreDirectory(longFullPath))
				if(longFullPath.StartsWith(mRootFolder.FullPath, StringComparison.CurrentCultureIgnoreCase))
				{
					Subfolder folder = mRootFolder.CreateSubfolderTree(longFullPath);
					if(folder != null)
					{
						// Fire subfolder creation event
						GetLibraryManager().WatchEvents.DoEvent_SubfolderCreated(folder);
						return;
					}
				}
			}
			else
				TraceMessage.TraceLevel3(longFullPath, "Created file does not exist");
		}

		public void WatchItem_Deleted(FileSystemEventArgs e)
		{
			string longFullPath = FileIO.GetLongPathName(e.FullPath);

			if(GetLibraryManager() == null)
			{
				TraceMessage.TraceLevel1(longFullPath, "DeleteEvent Failed - LibraryManager is not defined.");
				return;
			}

			// Don't accept events if the library for this document is
			// not mounted
			if(!GetLibrary().CheckMountedStatus(GetLibraryManager()))
			{
				TraceMessage.TraceLevel1(longFullPath, "DeleteEvent skipped - Library is offline.");

				return;
			}

			// Check for engine events for a deletion
			if(!GetLibraryManager().WatchEvents.DoEvent_EventHandler_OnDeleted_Validate(this, longFullPath))
			{
				return;
			}

			// Paused
			if(GetLibraryManager().Paused)
			{
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Shortcut to disable all not-already-existing file events
			if(DisableAllEvents)
			{
				TraceMessage.TraceLevel3(longFullPath, "DisableAllEvents");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			// Shortcut to disable a file events from being recorded
			if(IgnoreDeleteEvent)
			{
				TraceMessage.TraceLevel3(longFullPath, "IgnoreDeleteEvent");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longFullPath);

				return;
			}

			TraceMessage.TraceLevel2(longFullPath, "Deleted event received");

			// Check the blackout dates
			if(CheckBlackout(longFullPath))
			{
				// During a blackout a delete is dropped, not deferred, unlike the pause and
				// event-flag branches above.
				return;
			}

			Document doc = GetDocument(longFullPath);
			if(doc != null)
			{
				if(doc.DisableAllEvents)
				{
					return;
				}

				if(doc.IgnoreDeleteEvent)
				{
					return;
				}

				// The document is not removed here. Its delete timer is started.
				doc.Delete_StartTimer();
			}
			else
			{
				// Test for potential 'rename' activity
				doc = GetDocumentByDetectedTempFile(longFullPath);
				if(doc != null)
				{
					if(doc.EventStyle == EventStyle.AutoDetect)
					{
						doc.EventStyle = EventStyle.RenameToTemp_Save_DelTemp;
						TraceMessage.TraceLevel3(longFullPath, "Changed EventStyle from 'AutoDetect' to 'RenameToTemp_Save_DelTemp'");
					}

					doc.DetectedTempFilename = "";
					doc.NewRevision_StartTimer();
				}
				else
				{
					// Ok - lets see if it is a deep level thig that we missed
					Subfolder folder = mRootFolder.GetSubfolderTree(longFullPath);
					// A path matching no document or temp file may be a folder. Its subfolder is
					// removed only when it holds no documents.
					if(folder != null)
					{
						if(folder.GetDocuments().Count == 0)
							folder.DeleteFolder();
					}
					else
						TraceMessage.TraceLevel3(longFullPath, "Deleted file never found");
				}
			}
		}
		
		public void WatchItem_Renamed(RenamedEventArgs e)
		{
			string longOldFullPath	= FileIO.GetLongPathName(e.OldFullPath);
			string longNewFullPath	= FileIO.GetLongPathName(e.FullPath);

			if(GetLibraryManager() == null)
			{
				TraceMessage.TraceLevel1(longOldFullPath + " --> " + longNewFullPath, "RenameEvent Failed - LibraryManager is not defined.");
				return;
			}

			// Don't accept events if the library for this document is
			// not mounted
			if(!GetLibrary().CheckMountedStatus(GetLibraryManager()))
			{
				TraceMessage.TraceLevel1(longOldFullPath, "RenameEvent skipped - Library is offline.");
				return;
			}

			if(!GetLibraryManager().WatchEvents.DoEvent_EventHandler_OnRenamed_Validate(this, longNewFullPath, longOldFullPath))
			{
				return;
			}

			// Paused
			if(GetLibraryManager().Paused)
			{
				// Both the new and the old path are deferred, so the later update sees each side
				// of the rename.
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longNewFullPath);
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longOldFullPath);

				return;
			}

			// Shortcut to disable all not-already-existing file events
			if(DisableAllEvents)
			{
				TraceMessage.TraceLevel3(longOldFullPath + " --> " + longNewFullPath, "DisableAllEvents");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longNewFullPath);
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longOldFullPath);

				return;
			}

			// Shortcut to disable a file events from being recorded
			if(IgnoreRenameEvent)
			{
				TraceMessage.TraceLevel3(longOldFullPath	+ " --> " + longNewFullPath, "IgnoreRenameEvent");
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longNewFullPath);
				DelayedUpdateEvent.DoEvent_DelayedUpdateEvent(this, longOldFullPath);

				return;
			}

			// Check the blackout dates
			if(CheckBlackout(longNewFullPath))
			{
				return;
			}

			if(FileIO.FileExists(longNewFullPath))
			{
				// If the old name was a valid path then we renamed ourselves into one of our ignore extensions
				// if the new name wasn't valid then we are moving into one of our extensions, so this might
				// be a good one to save (that lets us have filenames that equal our ignore extensions in different
				// folders without causing problems - for instance "*.dll" and move a "ILMerge.dll", then you'll be able
				// to save it because it wasn't included from arriving with our filter - however, if you move another "*.dll"
				// file into this directory and rename it - then it will be caught and created without having to touch it.
				if(IsIncludedFile(longOldFullPath))
				{
					TraceMessage.TraceLevel1(longOldFullPath	+ " --> " + longNewFullPath, "Renamed");
					try
					{
						Document document = this.GetDocument(longOldFullPath);
						if(document != null)
						{
							if(document.DisableAllEvents)
							{
								return;
							}

							if(document.IgnoreRenameEvent)
							{
								return;
							}

							// Fail safe to assume the file is disposable if we arrive at ignored filename territory
							if(IsIgnoredFile(longNewFullPath))
							{
								TraceMessage.TraceLevel2("Assume detected TempFile because the new name is one we want to ignore", "Renamed Ignored");

								document.DetectedTempFilename = longNewFullPath;
							} 
							else
							// Also the other way around.  If we arrive at a new document with a old file that is valid - then
							// lets just assume the old file was a TempFile
							if(!FileIO.FileExists(longOldFullPath))
							{
                                Document existingDoc = GetDocument(longNewFullPath);
								if(existingDoc != null)
								{
									// renaming an existing source onto another existing source 
									// -- delete the other before renaming (effectivly an overwrite of the previous doc)
									document.DeleteDocument();
									existingDoc.NewRevision_StartTimer();
								}
								else
									PerformRename(document, longNewFullPath);
							}
							else
							{
								// If the old file exists again, the new name is taken to be a
								// temporary copy the editor made, and the document keeps its name.
								TraceMessage.TraceLevel2("Assume detected TempFile because the old file is already back", "Renamed Ignored");

								document.DetectedTempFilename = longNewFullPath;
							}

							mLastRenamedEventArgs = e;
						}
					}
					catch(System.Exception exc)
					{
						// Any exception while handling a tracked rename is shown to the user
						// instead of stopping the queue worker.
						MWResponse.TellError(exc.Message, exc.StackTrace);
					}
				}
				else
				if(IsIncludedFile(longNewFullPath) || (AskMeAsIGoPrompt && !IsIgnoredFile(longNewFullPath)))
				{
					TraceMessage.TraceLevel3(longOldFullPath	+ " --> " + longNewFullPath, "Renamed");
				

					// A tracked document at the new name means an editor saved to a temp file and
					// renamed it over the real one. The document's style is set to that pattern
					// and a revision is started.
					Document doc = GetDocument(longNewFullPath);
					if(doc != null)
					{
						if(doc.EventStyle == EventStyle.AutoDetect)
						{
							doc.EventStyle = EventStyle.SaveToTemp_Rename;
							TraceMessage.TraceLevel3(String.Empty, "Changed EventStyle from 'AutoDetect' to 'SaveToTemp_Rename'");
						}

						doc.DetectedTempFilename = "";
						doc.NewRevision_StartTimer();
					}
					else
					{
						if(AskMeAsIGoPrompt)
						{
							if(!IsIncludedFile(longNewFullPath))
								GetLibraryManager().WatchEvents.DoEvent_AskMeAsIGoFile(this, longNewFullPath);
						}

						// An untracked file renamed into an included name becomes a new document,
						// so it gets a revision without being modified. Under ask-me-as-I-go with
						// no matching filter, the prompt event is raised instead.
						if(IsIncludedFile(longNewFullPath))
						{
							TraceMessage.TraceLevel2(longOldFullPath	+ " --> " + longNewFullPath, "Rename - New document detected");
						

							// Create a new document reference
							doc = CreateDocument(longNewFullPath);
							if(doc != null)
								doc.NewRevision_StartTimer();
						}
						else
						{
							TraceMessage.TraceLevel3(longOldFullPath	+ " --> " + longNewFullPath, "Rename - New document ignored due to watch preferances");
						}
					}
				}
				else
					TraceMessage.TraceLevel3(longOldFullPath + " --> " + longNewFullPath, "Rename ignored due to filters");
			}
			else
			if(FileIO.DirectoryExists(longNewFullPath))
			{
				// For a renamed directory, the subfolder found under the old path is renamed to
				// the new path. An unknown old path changes nothing.
				if(!IgnoreDirectory(longNewFullPath))
				{
					Subfolder folder = mRootFolder.GetSubfolderTree(longOldFullPath);
					if(folder != null)
						folder.RenameFolder(longNewFullPath);
				}
			}
		}

		private void WatchItemEvent_Error(object sender, ErrorEventArgs e)
		{
			if(GetLibraryManager() == null)
				return;

			// This will cause the "Watch-OfflineLibrarySupport-Convert" message to popup
			GetLibrary().CheckMountedStatus(GetLibraryManager());

			// This usually means that the source directory went offline (typical for remote sources)
			if(e.GetException().Message == "The specified network name is no longer available")
			{
				FileSystemWatcher watcher = sender as FileSystemWatcher;
				if(watcher != null)
				{
					watcher.EnableRaisingEvents = false;
				}

				// Flag down our flag
				mRegistered = false;

				// Notify of the change
				GetLibraryManager().WatchEvents.DoEvent_WatchItemUpdated(this);
			}
		}
		#endregion

		#region WatchItemMethods
		//=========================================================================
		private bool CheckBlackout(string longFullPath)
		{
			// Check the blackout dates
			DateTime currentDate		= DateTime.Now;
			// The blackout day is matched by comparing the enum name with the DayOfWeek name, so
			// the BlackOutDay member names must match them, for example "Monday". Daily matches
			// every day.
			if(BlackoutDay.ToString() == currentDate.DayOfWeek.ToString()
				|| BlackoutDay == BlackOutDay.Daily)
			{
				// A time-only string converts to that time on the current date. With BlackoutTime
				// "22:00" and BlackoutDuration 90, events strictly between 22:00 and 23:30 today
				// fall in the blackout.
				DateTime blackoutTime		= Convert.ToDateTime(BlackoutTime);

				DateTime blackoutEndDate	= blackoutTime.AddMinutes(BlackoutDuration);

				if(blackoutTime.CompareTo(currentDate) < 0
					&& currentDate.CompareTo(blackoutEndDate) < 0)
				{
					TraceMessage.TraceLevel1(longFullPath, "Document within blackout");

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// IsIncludedFile
		/// 
		/// The file is included when its containing directory is not ignored and the closest
		/// loaded subfolder for that directory includes the file in its filters.
		/// </summary>
		/// <param name="fullFilename"></param>
		/// <returns></returns>
		public bool IsIncludedFile(string fullFilename)
		{
			// Returns false when the directory is ignored or when no loaded subfolder covers it.
			bool result = false;

			// Test with our ignore folder list
			if(!IgnoreDirectory(Path.GetDirectoryName(fullFilename)))
			{
				// Locate a subfolder and add this file
				Subfolder subfolder = mRootFolder.GetClosestSubfolderTree(Path.GetDirectoryName(fullFilename));
				if(subfolder != null)
				if(subfolder.IsIncludedFile(fullFilename))
					result = true;
			}

			return result;
		}

		public bool IsIgnoredFile(string fullFilename)
		{
			bool result = false;

			// Test with our ignore folder list
			if(IgnoreDirectory(fullFilename))
				result = true;
			else
			{
				// Locate a subfolder and add this file
				Subfolder subfolder = mRootFolder.GetClosestSubfolderTree(Path.GetDirectoryName(fullFilename));
				if(subfolder != null)
				if(subfolder.IsIgnoredFile(fullFilename))
					result = true;
			}

			return result;
		}

		/// <summary>
		/// The directory must be at least as long as WatchPath, because the ignore-list test cuts
		/// WatchPath.Length characters off its start and Substring throws on a shorter string.
		/// </summary>
		public bool IgnoreDirectory(string directory)
		{
			// Don't allow accidentally getting into defined library
			if(directory.StartsWith(GetLibrary().Location, StringComparison.CurrentCultureIgnoreCase))
				return true;

			// Any path with a ".Backups" segment is ignored, wherever it appears.
			if(directory.IndexOf(Path.DirectorySeparatorChar + ".Backups", StringComparison.CurrentCultureIgnoreCase) != -1)
				return true;

			// Skip the application's own data folders
			if	(	(directory.IndexOf("FileHamster", StringComparison.CurrentCultureIgnoreCase) != -1)
				&&	(directory.IndexOf(Path.GetDirectoryName(Application.UserAppDataPath), StringComparison.CurrentCultureIgnoreCase) != -1)
				)
				return true;

			// Chest out any ignored folders (Like 'Thumb.db')
			if(IgnoreFolders.Length > 0)
			{
				string[] igFolders = IgnoreFolders.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if(igFolders != null)
				{
					// The directory is reduced to its part below WatchPath and wrapped in
					// separators. With WatchPath "C:\Work", "C:\Work\src\Temp" becomes
					// "\src\Temp\".
					string cleanDirectory	= Path.DirectorySeparatorChar + directory.Substring(WatchPath.Length).Trim(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

					foreach(string testFolder in igFolders)
					{
						string cleanFolder		= testFolder;

						// Handle case where user entered entire path
						if(cleanFolder.StartsWith(WatchPath, StringComparison.CurrentCultureIgnoreCase))
							cleanFolder = cleanFolder.Substring(WatchPath.Length);
	
						string cleanTestFolder	= Path.DirectorySeparatorChar + cleanFolder.Trim(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

						// Wrapping both sides in separators makes the test match whole folder
						// names only: "\Temp\" matches "\src\Temp\" but not "\src\Temporary\".
						// Matching is case-insensitive.
						if(cleanDirectory.IndexOf(cleanTestFolder, StringComparison.CurrentCultureIgnoreCase) != -1)
							return true;
					}
				}
			}

			return false;
		}
		#endregion

        #region Handle Folders/Documents

        public Subfolder GetRootFolder()
        {
            return mRootFolder;
        }

        public List<Subfolder> GetFolders()
        {
            return mRootFolder.GetFolders();
        }

        public List<Document> GetDocuments()
        {
            return mRootFolder.GetDocuments();
        }

        public Document GetDocument(string sourceFullFilename)
        {
            Document doc = null;

            // The document is found only if a subfolder for its exact directory is already loaded.
            // Nothing is created.
            Subfolder subfolder = mRootFolder.GetSubfolderTree(Path.GetDirectoryName(sourceFullFilename));
            if (subfolder != null)
            {
                doc = subfolder.GetDocument(sourceFullFilename);
            }

            return doc;
        }

        public Document CreateDocument(string sourceFullFilename)
        {
            Document doc = null;

            // Unlike GetDocument, this creates any missing subfolders between the root and the
            // file's directory before adding the document.
            Subfolder subfolder = mRootFolder.CreateSubfolderTree(Path.GetDirectoryName(sourceFullFilename));
            if (subfolder != null)
            {
                doc = subfolder.CreateDocument(sourceFullFilename);
            }

            return doc;
        }

        public override List<Revision> GetContainedRevisions()
        {
            return mRootFolder.GetContainedRevisions();
        }

        public Document GetDocumentByDetectedTempFile(string tempFilename)
        {
            Document doc = null;

            Subfolder subfolder = mRootFolder.GetSubfolderTree(Path.GetDirectoryName(tempFilename));
            if (subfolder != null)
            {
                // Matches documents whose recorded temp file name equals the path, within the temp
                // file's own directory.
                doc = subfolder.GetDocumentByDetectedTempFile(tempFilename);
            }

            return doc;
        }
        #endregion

        #region Delayed Update Event Methods
        //=========================================================================
        public bool UpdateRevisionsInBackgroundThread()
        {
            // The update runs on a new thread at the lowest priority, and true is returned at once
            // without waiting for it.
            System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(mRootFolder.UpdateRevisions));
            th.Priority = System.Threading.ThreadPriority.Lowest;
            th.Start();

            return true;
        }

        public void InitiateDelayedUpdateRevisions()
        {
            // Each choice is converted to milliseconds, for example FifteenSeconds gives 15 * 1000
            // = 15000. None and any value not listed start after 1 ms.
            int delayTime = 1;
            switch (UpdateRevisionsOnStartupDelay)
            {
                case UpdateRevisionsDelayType.FiveSeconds:
                    delayTime = 5 * 1000;
                    break;

                case UpdateRevisionsDelayType.FifteenSeconds:
                    delayTime = 15 * 1000;
                    break;

                case UpdateRevisionsDelayType.ThirtySeconds:
                    delayTime = 30 * 1000;
                    break;

                case UpdateRevisionsDelayType.OneMinute:
                    delayTime = 60 * 1000;
                    break;

                case UpdateRevisionsDelayType.FiveMinutes:
                    delayTime = 5 * 60 * 1000;
                    break;

                case UpdateRevisionsDelayType.None:
                    delayTime = 1;
                    break;
            }

            // A period of 0 makes the timer fire once, calling UpdateRevisionsInBackgroundThread
            // after delayTime.
            mStartupRevisionCheck_Timer = new System.Threading.Timer(TimerCallback_InitiateDelayedUpdateRevisions, null, delayTime, 0);
        }

        private void TimerCallback_InitiateDelayedUpdateRevisions(object state)
        {
            UpdateRevisionsInBackgroundThread();
        }
        #endregion

        #region Revision handling
        public bool UpdateRevisions(List<string> sourceFullFilenames)
        {
            return mRootFolder.UpdateRevisions(sourceFullFilenames);
        }

        public bool UpdateRevisions(string sourceFullFilename)
        {
            return mRootFolder.UpdateRevisions(sourceFullFilename);
        }

        public override bool ExpireOldRevisions()
        {
            return mRootFolder.ExpireOldRevisions();
        }
        #endregion

        #region Library / Offline Support
        //=========================================================================
        public List<string> GenerateFullDocumentList()
        {
            // With no location given, the list is built from the watch's own directory.
            return GenerateFullDocumentList(mWatchPath);
        }

        public List<string> GenerateFullDocumentList(string specifiedLocation)
        {
            List<string> arguments = new List<string>();
            arguments.Add(specifiedLocation);

            DelayedProgressDialog progressDialog = new DelayedProgressDialog("Generating List", "Please wait while FileHamster generates a list of files", new DoWorkEventHandler(GenerateFullDocumentList_Worker), arguments, false);
            // The file scan runs on the progress dialog's worker. A cancel returns an empty list,
            // otherwise the worker's list.
            DialogResult result = progressDialog.ShowDialog();
            if (result == DialogResult.Cancel)
            {
                return new List<string>();
            }

            return progressDialog.WorkerResult as List<string>;
        }

        private void GenerateFullDocumentList_Worker(object sender, DoWorkEventArgs e)
        {
            List<string> arguments = e.Argument as List<string>;
            string specifiedLocation = arguments[0];

            // The scan mirrors the watcher: the same WatchFilter, and recursion only when
            // subdirectories are included. Each file is then checked with IsIncludedFile.
            SearchOption subFolderOption = (WatchIncludeSubdirectories) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            List<string> fileNames = new List<string>();

            if (FileIO.DirectoryExists(specifiedLocation))
            {
                try
                {
                    string[] files = Directory.GetFiles(specifiedLocation, mWatchFilter, subFolderOption);
                    if (files != null)
                    {
                        for (int index = 0; index < files.Length; index++)
                        {
                            string fullFilename = files[index];

                            try
                            {
                                if (IsIncludedFile(fullFilename))
                                    fileNames.Add(fullFilename);
                            }
                            catch
                            {
                                // A failure on one file is traced and the scan continues with the
                                // next file.
                                TraceMessage.TraceLevel1(fullFilename, "Error - Filename exceeds 260 characters");
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // If the enumeration itself fails, the error is traced and the result is
                    // whatever was collected, which is an empty list since nothing is added before
                    // the scan.
                    TraceMessage.TraceLevel1(specifiedLocation, "Error - Failed to get file list");
                    TraceMessage.TraceLevel3(specifiedLocation, "with Exception:\n" + ex.Message);
                }
            }

            e.Result = fileNames;
        }
        #endregion

        #region Document Inclusion Routines
        internal void AskUserConcerningDetectedDocument(string documentFullFilename)
        {
            // Each choice in the dialog appends one comma-separated entry. For "C:\W\notes.txt",
            // watching the file type appends ",*.txt" and ignoring the file appends ",notes.txt".
            // More than one choice can be applied at once.
            if(AskMeAsIGoPrompt)
            {
                string filename		= Path.GetFileName(documentFullFilename);
                string extension	= Path.GetExtension(documentFullFilename);

                AskUserForInclusionResolutionForm dialog = new AskUserForInclusionResolutionForm(filename);
                if(dialog.ShowDialog() == DialogResult.OK)
                {
                    if(dialog.AskWatchFile)
                        IncludeFilePatterns = IncludeFilePatterns + "," + Path.GetFileName(documentFullFilename);
                    if(dialog.AskWatchFileType)
                        IncludeFilePatterns = IncludeFilePatterns + ",*" + Path.GetExtension(documentFullFilename);
                    if(dialog.AskIgnoreFile)
                        IgnoreFilePatterns = IgnoreFilePatterns + "," + Path.GetFileName(documentFullFilename);
                    if(dialog.AskIgnoreFileType)
                        IgnoreFilePatterns = IgnoreFilePatterns + ",*" + Path.GetExtension(documentFullFilename);
                }
            }
        }
        #endregion

        #region ToString
        //=========================================================================
        public override string ToString()
        {
            return FullFilename;
        }
        #endregion

        #region Handle Removable Drive notifications
        internal void Notify_DriveRemoved(string driveLetter)
        {
            // Path.GetPathRoot returns forms such as "E:\", so driveLetter must use that form to
            // match. The comparison ignores case.
            if(String.Compare(Path.GetPathRoot(FullFilename), driveLetter, true) == 0)
            {
                // This watch was dependent on this drive (or one with the same drive letter)
                Unmount();

                // Notify of the change
                GetLibraryManager().WatchEvents.DoEvent_WatchItemUpdated(this);
            }
        }

        internal void Notify_DriveArrived(string driveLetter)
        {
            if(String.Compare(Path.GetPathRoot(FullFilename), driveLetter, true) == 0)
            {
                // Registration is attempted only when the watch is not already active.
                // WatchItemUpdated is raised only if it succeeds.
                if (!Registered)
                {
                    if(RegisterSystemFileWatch())
                    {
                        // Notify of the change
                        GetLibraryManager().WatchEvents.DoEvent_WatchItemUpdated(this);
                    }
                }
                else
                    TraceMessage.TraceLevel3(FullFilename, "Notify_DriveArrived - Skipped because this watch was already active");
            }
        }

        internal void Unmount()
        {
            // Unmounting only stops the file-system watchers; the document tree and the saved
            // settings are kept.
            ShutdownSystemFileWatch();
        }
        #endregion

        #region Memory Management routines
        internal void FreeMemory()
        {
            mRootFolder.FreeMemory();
        }
        #endregion

        #region Remote Options
        internal bool ReloadOptions(string optionsFilename)
        {
            // An exact, case-insensitive match on this item's own Watch.Info reloads the watch
            // options.
            if (String.Compare(mPropertiesInfo, optionsFilename, true) == 0)
            {
                TraceMessage.TraceLevel3("Reloading object options", mPropertiesInfo);
                return LoadOptions();
            }
            else if (mPropertiesInfo.StartsWith(FileHamsterFilename.GetWatchIOPath(optionsFilename), StringComparison.CurrentCultureIgnoreCase))
            {
                if (FileHamsterFilename.IsWithinSubFolder(optionsFilename))
                {
                    List<Subfolder> folders = mRootFolder.GetFolders();
                    foreach (Subfolder folder in folders)
                    {
                        if (folder.ReloadOptions(optionsFilename))
                            return true;
                    }
                }
                else
                {
                    List<Document> documents = GetDocuments();
                    foreach (Document document in documents)
                    {
                        if (document.ReloadOptions(optionsFilename))
                            return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
