/*
 * Represents one backup library: a folder whose Library.Info INI file holds the name, description,
 * auto-watch list and inherited options, and whose direct subfolders that contain Watch.Info each
 * become a WatchItem. Load and CreateLibrary build instances, Save and LoadOptions write and read
 * the file, and CheckMountedStatus re-reads it when the file reappears, for example after a drive
 * arrives. Most other methods forward the same call to every WatchItem in mWatchItems, such as
 * plugin options, revision expiry, drive notices, unmounting and memory release. Changes are
 * reported through the manager's WatchEvents, so a Library needs a non-null manager before any
 * renaming, adding or removing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using ZalriNix.Forms;

namespace ZalriNix
{
	public class Library : LibraryInheritedOptions, IComparable<Library>
    {
        /// <summary>
        /// The names of these values are written to the AutoWatches key by Save and read back with
        /// Enum.Parse in LoadOptions, so renaming a member stops existing files from loading that
        /// entry; GetSpecialFolder maps each value to a user folder.
        /// </summary>
        public enum AutoWatchTypes
        {
            Desktop = 0,
            Documents,
            Music,
            Pictures,
        };

        #region Private member variables
        /// <summary>
        /// The manager given to the constructor; GetLibraryManager returns it, and it supplies
        /// WatchEvents and RemoveLibrary.
        /// </summary>
        LibraryManager  mParent = null;
        /// <summary>
        /// Set to true only by Load when Library.Info existed and by CheckMountedStatus when it
        /// re-reads the file.
        /// </summary>
        bool            mRegistered = false;
        bool            mMounted = false;
		/// <summary>
		/// Folder holding Library.Info and one subfolder per watch item; it is also the sort key
		/// used by CompareTo.
		/// </summary>
		string          mLocation = "";
		string          mName = "";
		string          mDescription = "";
        /// <summary>
        /// Path of the INI file, set to mLocation + "\\Library.Info" by CreateLibrary, Load and
        /// Save; ReloadOptions matches incoming filenames against it.
        /// </summary>
        string          mPropertiesInfo = "";
        /// <summary>
        /// Kept in the order items were added; lookups match FullFilename without regard to case.
        /// </summary>
        List<WatchItem> mWatchItems = new List<WatchItem>();
        List<AutoWatchTypes> mAutoWatches = new List<AutoWatchTypes>();    
        #endregion
        
		#region Public properties

        [System.ComponentModel.Browsable( false )]
        public bool Registered
        {
            get { return mRegistered; }
        }

        /// <summary>
        /// True while the library's folder and Library.Info are there to use.
        /// </summary>
        [System.ComponentModel.Browsable( false )]
        public bool Mounted
        {
            // Setting this has no side effects; CheckMountedStatus changes it only after raising
            // LibraryMountStatusChanged, so listeners still see the old value.
            get { return mMounted; }
            set { mMounted = value; }
        }

		[System.ComponentModel.Category( "Library" )]
		[System.ComponentModel.Description( "Location of the library's backup files." )]
		public string Location
		{
			get { return mLocation; }
		}
        
		[System.ComponentModel.Category( "Library" )]
		[System.ComponentModel.Description( "Name of this library." )]
		public string Name
		{
			get { return mName; }
			// The whole file is written before LibraryRenamed is raised, so listeners that re-read
			// Library.Info find the new name.
			set
			{
				mName = value;
				Save();
                GetLibraryManager().WatchEvents.DoEvent_LibraryRenamed( this );
			}
		}

		[System.ComponentModel.Category( "Library" )]
		[System.ComponentModel.Description( "Descritption of this library." )]
		public string Description
		{
			get { return mDescription; }
			// Saved at once like Name, but no event is raised.
			set
			{
				mDescription = value;
				Save();
			}
		}

        [System.ComponentModel.Browsable( false )]
        public string PropertiesInfo
        {
            get { return mPropertiesInfo; }
            set
            {
                mPropertiesInfo = value;
            }
        }

        /// <summary>
        /// The setter replaces the list without saving; the new values reach Library.Info at the
        /// next Save, and RefreshAutoWatches reads them.
        /// </summary>
        public List<AutoWatchTypes> AutoWatches
        {
            get { return mAutoWatches; }
            set
            {
                mAutoWatches = value;
            }
        }
        #endregion

        #region public methods

        public LibraryManager GetLibraryManager()
        {
            return mParent;
        }

        /// <summary>
        /// Libraries are ordered by location, ignoring case, as the manager identifies them; the
        /// name can change while a library is in use.
        /// </summary>
        public int CompareTo( Library other )
        {
            // Case is ignored, so "D:\Lib" and "d:\lib" compare as equal (0).
            return String.Compare( mLocation, other.mLocation, true );
        }

        #endregion

        public Library( LibraryManager parent)
            : base( parent )
        {
            mParent = parent;
		}

        /// <summary>
        /// Only forwards to each watch item; nothing is saved and Mounted is left unchanged.
        /// </summary>
        internal void Shutdown()
        {
            foreach( WatchItem watchItem in mWatchItems )
            {
                watchItem.Shutdown();
            }
         }

		/// <summary>
		/// Creates the folder if it is missing and returns null if that fails. The new library is
		/// saved at once, so Library.Info exists on return, but Registered and Mounted stay false.
		/// </summary>
		public static Library CreateLibrary( LibraryManager parent, string name, string location, string description )
		{
            // create the library location
            if( !FileIO.DirectoryExists( location ) )
            {
                if( !FileIO.CreateDirectory( location ) )
                {
                    return null;
                }
            }

            // make sure it has some sort of name
            if( name.Length == 0 )
            {
                // For example, an empty name with location D:\Lib becomes 'D:\Lib', quotes
                // included.
                name = "\'" + location + "\'";
            }
			
            // create the object
            Library library = new Library( parent );
			if( library != null )
			{
				library.mName = name;
				library.mLocation = location;
				library.mDescription = description;
                library.mPropertiesInfo = location + "\\Library.Info";

                library.Save();
                return library;
			}
			return null;
		}

        /// <summary>
        /// Only plugins whose PluginLevel includes the Library flag are handled. The options are
        /// created with the given fallback and this library, and then each watch item mounts the
        /// same plugin with this library passed as its fallback.
        /// </summary>
        internal void MountPluginOptions( Plugin plugin, CoreInheritedOptions fallback )
        {
            if( plugin != null )
            {
                if( ( plugin.PluginLevel & PluginLevel.Library ) != 0 )
                {
                    PluginOptions options = plugin.CreateOptions( fallback, this );
                    if( options != null )
                    {
                        AddPluginOptions( options );
                        foreach( WatchItem item in mWatchItems )
                        {
                            item.MountPluginOptions( plugin, this );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Options are removed by the plugin's options type, and the watch items follow only when
        /// GetOptionsType returns a type.
        /// </summary>
        internal void UnmountPluginOptions( Plugin plugin )
        {
            if( plugin != null )
            {
                if( ( plugin.PluginLevel & PluginLevel.Library ) != 0 )
                {
                    System.Type type = plugin.GetOptionsType();
                    if( type != null )
                    {
                        RemovePluginOptions( type );
                        foreach( WatchItem item in mWatchItems )
                        {
                            item.UnmountPluginOptions( plugin );
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Tests for the Library.Info file, not just the folder, so an empty folder does not count
		/// as a library.
		/// </summary>
		public static bool Exist( string location)
		{
            return FileIO.FileExists( location + "\\Library.Info" );
        }

		/// <summary>
		/// Returns a Library in both branches. When Library.Info exists, its options are read, the
		/// library is marked registered, the watch items found in its subfolders are loaded, and it
		/// is marked mounted. When the file is missing, the library keeps only its location and
		/// paths, has an empty name, and is left unmounted so that CheckMountedStatus can mount it
		/// later.
		/// </summary>
		public static Library Load( LibraryManager parent, string location )
		{
            Library library = null;
            if( FileIO.FileExists( location + "\\Library.Info" ) )
            {
                library = new Library( parent );
                if( library != null )
				{
					library.mPropertiesInfo = location + "\\Library.Info";

                    // LoadOptions reads only mPropertiesInfo, so it can run before mLocation is
                    // set; its true/false result is not checked here.
                    library.LoadOptions();

                    library.mLocation = location;
                    library.mRegistered = true;

					// get the WatchItems inside the library location
                    foreach( string dir in Directory.GetDirectories( library.mLocation ) )
                    {
                        if( FileIO.FileExists( dir + "\\Watch.Info" ) )
                        {
                            WatchItem watchItem = WatchItem.Load( library, dir );
							if( watchItem != null )
							{
								try
								{
									library.mWatchItems.Add( watchItem );
								}
								catch
								{
								}
							}
                        }
                    }
                    library.Mounted = true;
                }
            }
            else
            {
                // The file is absent, for example because the library's drive is not attached, so
                // an unmounted placeholder is returned instead of null.
                library = new Library( parent );
                if( library != null )
                {
                    library.mPropertiesInfo = location + "\\Library.Info";
                    library.mLocation = location;

                    // nothing to mount
                    library.Mounted = false;
                }
            }
            return library;
		}

		/// <summary>
		/// Reads Name, Description, AutoWatches and the inherited options from the INI file, then
		/// closes it without writing. It returns true after a complete read; an exception from the
		/// INI reader is passed on to the caller once the file has been closed.
		/// </summary>
		bool LoadOptions()
		{
            WELRINOR_Ini i = new WELRINOR_Ini( mPropertiesInfo );
            if( i != null )
            {
                try
                {
                    mName = i.GetString( "Library", "Name" );
                    mDescription = i.GetString( "Library", "Description" );

                    // AutoWatches are just a , delimited string list, so parse them for the enums
                    string autoWatches = i.GetString( "Library", "AutoWatches", "" );
                    // The list is cleared first so that a reload replaces the entries rather than
                    // adding to them.
                    mAutoWatches.Clear();
                    if( autoWatches.Length > 0 )
                    {
                        // Save writes a trailing comma, so "Desktop,Music," splits into "Desktop",
                        // "Music" and "", and the empty last entry is skipped below.
                        string[] autoWatchList = autoWatches.Split( ",".ToCharArray() );
                        foreach( string autoWatch in autoWatchList )
                        {
                            if( autoWatch.Length > 0 )
                            {
                                try
                                {
                                    // Enum.Parse matches case-sensitively here and also accepts
                                    // numeric text such as "2" for Music; a name it cannot parse
                                    // throws and is skipped.
                                    Object autoWatchType = Enum.Parse( typeof( AutoWatchTypes ), autoWatch );
                                    mAutoWatches.Add( (AutoWatchTypes) autoWatchType );
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    LoadInheritedOptions( i, "Library" );
                    return true;
                }
                finally
                {
                    i.CloseNoSave();
                }
            }
            return false;
        }

		/// <summary>
		/// Builds a fresh INI file in memory and writes it over Library.Info, so any keys not
		/// written here are dropped. AutoWatches [Desktop, Pictures] is stored as
		/// "Desktop,Pictures,". The path is rebuilt from Location in the finally block, so the file
		/// always goes to the library folder, and the method returns true whenever it completes.
		/// </summary>
		public override bool Save()
		{
            WELRINOR_Ini i = new WELRINOR_Ini();
            if( i != null )
            {
                try
                {
                    i.PutString( "Library", "Name", mName );
                    i.PutString( "Library", "Description", mDescription );

                    // AutoWatches are just a , delimited string list, so put them together
                    string autoWatches = "";
                    foreach( AutoWatchTypes type in mAutoWatches )
                    {
                        autoWatches += type.ToString() + ",";
                    }
                    i.PutString( "Library", "AutoWatches", autoWatches );

                    SaveInheritedOptions( i, "Library" );
                }
                finally
                {
                    mPropertiesInfo = Location + "\\Library.Info";
                    i.Save( mPropertiesInfo );
                    i.Close();
                }
            }
            return true;
		}

		/// <summary>
		/// Adds the given item without checking for duplicates, then registers its file watch and
		/// raises WatchItemUpdated, not WatchItemCreated.
		/// </summary>
		public bool AddWatchItem( WatchItem watchItem )
		{
			if( watchItem != null )
			{
				// add it to the end of the list
				mWatchItems.Add( watchItem );
                watchItem.RegisterSystemFileWatch();
                GetLibraryManager().WatchEvents.DoEvent_WatchItemUpdated( watchItem );
			}
			return true;
		}

        /// <summary>
        /// Same as the overload below with bSilentCreation set to false.
        /// </summary>
        public WatchItem AddWatchItem( string fullFilename, string description )
        {
            return AddWatchItem( fullFilename, description, false );
        }

        /// <summary>
        /// If an item with the same FullFilename (ignoring case) already exists, a message is shown
        /// and that existing item is returned. Otherwise the item is created, flagged with
        /// bSilentCreation, appended, given a file watch and announced with WatchItemCreated.
        /// Returns null if CreateWatchItem returns null.
        /// </summary>
        public WatchItem AddWatchItem( string fullFilename, string description, bool bSilentCreation )
		{
            WatchItem watchItem = GetWatchItem( fullFilename );
            if( watchItem == null )
            {
                // create the new WatchItem
                watchItem = WatchItem.CreateWatchItem(this, fullFilename, description);
				if (watchItem != null)
				{
					watchItem.SilentCreation = bSilentCreation;

					// add it to the end of the list
					mWatchItems.Add(watchItem);
					watchItem.RegisterSystemFileWatch();
					GetLibraryManager().WatchEvents.DoEvent_WatchItemCreated(watchItem);
				}
            }
            else
            {
                CyroRen.WELRINORResponse.MWResponse.TellMessage("Add Watch", "Watch already added within the system", fullFilename);
            }
			return watchItem;
		}

        /// <summary>
        /// Returns false only when the progress dialog ends with Cancel; if ConfirmNetworkDelete
        /// returns false, nothing is deleted and true is returned.
        /// </summary>
        public bool DeleteLibrary()
        {
            if( Utilities.ConfirmNetworkDelete( this ) )
            {

                // The user's answer reaches DeleteLibrary_Worker through e.Argument; the worker
                // reads it as args[0].
                List<bool> deleteArgs = new List<bool>();
                bool deleteBackups = false;
                if( CyroRen.WELRINORResponse.MWResponse.AskYesNo( "Do you also want to remove the backup files from the library?" ) == DialogResult.Yes )
                {
                    deleteBackups = true;
                }
                deleteArgs.Add( deleteBackups );              

                DelayedProgressDialog pd = new ZalriNix.Forms.DelayedProgressDialog(
                    "Remove Library",
                    "Please wait while FileHamster removes and deletes the library",
                    new System.ComponentModel.DoWorkEventHandler( DeleteLibrary_Worker ),
                    deleteArgs, false );
                DialogResult result = pd.ShowDialog();
                if( result == DialogResult.Cancel )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on the progress dialog's worker. It removes the library from the manager first, and
        /// optionally deletes each watch item's backups, stopping between items if cancellation is
        /// requested. If not cancelled, it deletes Library.Info and then the folder only if the
        /// folder is empty. e.Result is true only when both deletions succeed; an exception shows
        /// an error and leaves it false.
        /// </summary>
        internal void DeleteLibrary_Worker( object sender, System.ComponentModel.DoWorkEventArgs e )
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            List<bool> args = e.Argument as List<bool>;
            bool deleteBackups = args[0];
           

            // do it before we destroy our data, so that the listeners can get details
            if( mParent != null )
            {
                mParent.RemoveLibrary( this );
            }

            try
            {
                // delete the objects
                bool bCancelled = false;

                if( deleteBackups )
                {
                    // Enumerating a copy keeps the foreach valid if mWatchItems changes while
                    // items are being deleted.
                    List<WatchItem> watchItems = GetWatchItems();
                    if( watchItems != null )
                    {
                        // make sure we don't iterate over our own mWatchItems
                        if( watchItems == mWatchItems )
                        {
                            watchItems = new List<WatchItem>( mWatchItems );
                        }

                        foreach( WatchItem item in watchItems )
                        {
                            if( worker.CancellationPending )
                            {
                                bCancelled = true;
                                break;
                            }

                            // Each item gets the same sender and e, so it sees the same
                            // cancellation flag; any e.Result it sets is overwritten below on
                            // every path.
                            item.DeleteWatchItem_Worker( sender, e );
                        }
                    }
                }

                if( !bCancelled )
                {
                    mWatchItems.Clear();
                    // With &&, the folder is only removed after the file is deleted, and a folder
                    // that still holds files makes the result false.
                    if( FileIO.DeleteFile( mLocation + "\\Library.Info" ) && FileIO.DeleteDirectoryIfEmpty( mLocation ) )
                    {
                        e.Result = true;
                        return;
                    }
                }
            }
            catch
            {
                string errorMsg = "    Name: " + mName + "\n    Location: " + mLocation;
                CyroRen.WELRINORResponse.MWResponse.TellError( "Failed to delete the library", errorMsg );
            }
            e.Result = false;
        }


        /// <summary>
        /// Returns a copy, so callers can enumerate or change it without affecting mWatchItems.
        /// </summary>
        public List<WatchItem> GetWatchItems()
        {
            return new List<WatchItem>( mWatchItems );
        }

        /// <summary>
        /// Returns the first item whose FullFilename equals the argument, ignoring case, or null if
        /// none does.
        /// </summary>
        public WatchItem GetWatchItem( string fullFilename )
        {
            foreach( WatchItem item in mWatchItems )
            {
                if( string.Compare( item.FullFilename, fullFilename, true ) == 0 )
                {
                    return item;
                }
            }
            return null;
        }

		/// <summary>
		/// Always returns true; a null item is ignored.
		/// </summary>
		internal bool RemoveWatchItem( WatchItem item )
		{
			if( item != null )
			{
                // must do this first or the lists will be empty!
                item.Unmount();

                // now we can remove it from our list
				mWatchItems.Remove( item );

                // Tell the harness
				GetLibraryManager().WatchEvents.DoEvent_WatchItemDeleted( item );
			}
			return true;
		}

		/// <summary>
		/// Every item is processed even after one fails; the result is false if any item failed and
		/// true for an empty list.
		/// </summary>
		public override bool ExpireOldRevisions()
		{
			bool bError = false;
			foreach( WatchItem watchItem in mWatchItems )
			{
				if( !watchItem.ExpireOldRevisions() )
				{
					bError = true;
				}
			}
			if( !bError )
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Asks each item whose FullFilename is a case-insensitive prefix of the path, in list
        /// order, and returns the first non-null document. For example, an item for C:\Docs is also
        /// asked about C:\Docs2\a.txt, and its GetDocument decides whether it matches.
        /// </summary>
        public Document GetDocument( string sourceFullFilename )
        {
            Document document = null;
            foreach( WatchItem watchItem in mWatchItems )
            {
                if( sourceFullFilename.StartsWith( watchItem.FullFilename, StringComparison.CurrentCultureIgnoreCase ) )
                {
                    document = watchItem.GetDocument( sourceFullFilename );
                    if( document != null )
                        break;
                }
            }
            return document;
        }

        /// <summary>
        /// Revisions are concatenated in watch-item order; an empty library gives an empty list.
        /// </summary>
        public override List<Revision> GetContainedRevisions()
		{
            List<Revision> combinedList = new List<Revision>();
            List<Revision> itemList;
			foreach( WatchItem watchItem in mWatchItems )
			{
                itemList = watchItem.GetContainedRevisions();
                foreach( Revision item in itemList )
                {
                    combinedList.Add( item );
                }
			}
            return combinedList;
		}

		/// <summary>
		/// Registers every item even after a failure; the result is false if any registration
		/// failed.
		/// </summary>
		public bool RegisterSystemFileWatch()
		{
			bool bError = false;
			foreach( WatchItem watchItem in mWatchItems )
			{
				if( !watchItem.RegisterSystemFileWatch() )
				{
					bError = true;
				}
			}
			if( !bError )
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Handles four cases. If the file is present and the library is unmounted, it re-reads the
        /// file, loads new watch folders and refreshes known ones, raises the event and sets
        /// Mounted to true. If the file is present and the library is already mounted, nothing
        /// changes. If the file is gone and the library is mounted, it raises the event and sets
        /// Mounted to false. If the file is gone and the library is unmounted, nothing changes. It
        /// returns the resulting Mounted value.
        /// </summary>
        public bool CheckMountedStatus( LibraryManager parent )
        {
            if( FileIO.FileExists( mLocation + "\\Library.Info" ) )
            {
                if( !this.Mounted )
                {
                    // just re-read the file to absorb new changes
                    WELRINOR_Ini i = new WELRINOR_Ini( mLocation + "\\Library.Info" );
                    if( i != null )
                    {
                        try
                        {
                            mRegistered = true;

                            // as opposed to LoadOptions, don't change the mLocation
                            mName = i.GetString( "Library", "Name" );
                            mDescription = i.GetString( "Library", "Description" );
                            LoadInheritedOptions( i, "Library" );

                            // parse the directory for WatchItems
                            foreach( string dir in Directory.GetDirectories( mLocation ) )
                            {
                                // we need this check
                                WatchItem watchItem = GetWatchItem( Utilities.GetOriginalFilename( dir ) );
                                if( watchItem == null )
                                {
                                    if( FileIO.FileExists( dir + "\\Watch.Info" ) )
                                    {
                                        watchItem = WatchItem.Load( this, dir );
                                        if( watchItem != null )
                                        {
                                            watchItem.RegisterSystemFileWatch();
                                            try
                                            {
                                                mWatchItems.Add( watchItem );
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A known item that reappears gets an update event, has its
                                    // delayed watches forced, and starts a delayed revision update
                                    // if UpdateRevisionsOnStartup is set.
                                    parent.WatchEvents.DoEvent_WatchItemUpdated( watchItem );
                                    Utilities.ForceRevisionOfAllDelayedWatches( watchItem );

                                    if( watchItem.UpdateRevisionsOnStartup )
                                    {
                                        watchItem.InitiateDelayedUpdateRevisions();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs even if reading fails: the event and OfflineBackupResolve
                            // happen before Mounted becomes true, so both still see the library as
                            // unmounted.
                            i.CloseNoSave();
                            parent.WatchEvents.DoEvent_LibraryMountStatusChanged( this );
                            parent.OfflineBackupResolve( this );
                            Mounted = true;
                        }
                        return Mounted;
                    }
                }
                return Mounted;
            }
            else
            {
                if( Mounted )
                {
                    parent.WatchEvents.DoEvent_LibraryMountStatusChanged( this );
                    Mounted = false;
                }
                return Mounted;
            }
        }

        internal void Notify_DriveRemoved( string driveLetter )
        {
            // Path.GetPathRoot("E:\\Backups") gives "E:\\", so driveLetter must have that form, in
            // any case, to match; the watch items are notified whether or not it matches.
            if( String.Compare( Path.GetPathRoot( mLocation ), driveLetter, true ) == 0 )
            {
                CheckMountedStatus( GetLibraryManager() );
            }

            foreach( WatchItem item in mWatchItems )
            {
                item.Notify_DriveRemoved( driveLetter );
            }
        }

        internal void Notify_DriveArrived( string driveLetter )
        {
            // Same root match as in Notify_DriveRemoved; CheckMountedStatus mounts the library if
            // Library.Info is now reachable.
            if( String.Compare( Path.GetPathRoot( mLocation ), driveLetter, true ) == 0 )
            {
                CheckMountedStatus( GetLibraryManager() );
            }

            foreach( WatchItem item in mWatchItems )
            {
                item.Notify_DriveArrived( driveLetter );
            }
        }


        /// <summary>
        /// Unmounts only the watch items; the library's own Mounted flag is left as it is.
        /// </summary>
        internal void Unmount()
        {
            foreach( WatchItem item in mWatchItems )
            {
                item.Unmount();
            }
        }

        internal void FreeMemory()
        {
            foreach( WatchItem watchItem in mWatchItems )
            {
                watchItem.FreeMemory();
            }
        }

        /// <summary>
        /// The library's own file is checked first. Otherwise the first watch item that claims the
        /// filename stops the search. Returns true when some object reloaded, for example
        /// D:\Lib\Library.Info (ignoring case) reloads this library.
        /// </summary>
        internal bool ReloadOptions( string optionsFilename )
        {
            if( String.Compare( mPropertiesInfo, optionsFilename, true ) == 0 )
            {
                TraceMessage.TraceLevel3( "Reloading object options", mPropertiesInfo );
                return LoadOptions();
            }

            foreach( WatchItem item in mWatchItems )
            {
                if( item.ReloadOptions( optionsFilename ) )
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Adds a watch item for each listed type whose folder is not already watched, with a
        /// description such as "&lt;user&gt;'s Music"; items for types removed from the list are
        /// not deleted.
        /// </summary>
        public void RefreshAutoWatches(bool bSilentCreation)
        {
            // recreate list
            if( mAutoWatches != null && mAutoWatches.Count > 0 )
            {
                string specialFolder;
                foreach( AutoWatchTypes type in mAutoWatches )
                {
                    specialFolder = GetSpecialFolder(type);
                    if( GetWatchItem( specialFolder ) == null )
                    {
                        // doesn't exist, so add it
                        string description = string.Format( "{0}'s {1}", Utilities.GetNTUserName(), type.ToString() );
                        AddWatchItem( specialFolder, description, bSilentCreation );
                    }
                }
            }
        }

        string GetSpecialFolder( AutoWatchTypes autoType )
        {
            string specialFolder = "";
            switch( autoType )
            {
                case AutoWatchTypes.Desktop:
                    specialFolder = Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory );
                    break;
                case AutoWatchTypes.Documents:
                    // SpecialFolder.Personal is the user's documents folder.
                    specialFolder = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
                    break;
                case AutoWatchTypes.Music:
                    specialFolder = Environment.GetFolderPath( Environment.SpecialFolder.MyMusic );
                    break;
                case AutoWatchTypes.Pictures:
                    specialFolder = Environment.GetFolderPath( Environment.SpecialFolder.MyPictures );
                    break;
            }
            return specialFolder;
        }

        /// <summary>
        /// Returns the first item whose FullFilename is a case-insensitive prefix of the filename,
        /// without asking the item whether the document exists.
        /// </summary>
        internal WatchItem GetWatchItemFromDocument( string offlineRevisionFilename )
        {
            foreach( WatchItem watchItem in mWatchItems )
            {
                if( offlineRevisionFilename.StartsWith( watchItem.FullFilename, StringComparison.CurrentCultureIgnoreCase ) )
                {
                    return watchItem;
                }
            }
            return null;
        }
    }
}
