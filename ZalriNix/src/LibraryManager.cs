/*
 * Keeps the program's list of libraries and hands work to them. Load reads each library location
 * from the Libraries.Info preference file and loads it. It then replays that library's queued
 * offline backups from offlineFiles.ini and resolves them if the library is mounted. Mounting,
 * unmounting, creating and removing a library each change the in-memory list, rewrite
 * Libraries.Info through Save and then raise an event on WatchEvents. Drive, plugin,
 * revision-expiry, memory and file-watch requests go to every library in list order.
 * OfflineBackupSchedule and OfflineBackupResolve share the per-library queue, and
 * OpenPreferenceFile picks where every preference file is read from.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

using ZalriNix.Forms;

using CyroRen.WELRINORResponse;
using CyroRen.Utilities;


namespace ZalriNix
{
    /// <summary>
    /// Owns all mounted libraries. It saves their locations to Libraries.Info and queues offline
    /// backups for each library in offlineFiles.ini so they survive a restart.
    /// </summary>
    public class LibraryManager : LibraryManagerInheritedOptions
    {
        /// <summary>
        /// Lets callers plug in a lock query for a document filename. The two callbacks below are
        /// stored here but nothing in this class calls them.
        /// </summary>
        public delegate bool IsLocked(string documentFilename);

        public IsLocked IsLockedCallback = null;
        public IsLocked IsLockedByMeCallback = null;

        /////////////////////////////////////////////////////////////////////
        //// Delete To RecycleBin
        [Browsable(false)]
        static bool mDeleteToRecycleBin = false;




        /// <summary>
        /// Browsable(false) keeps this property out of property-grid style editors, which list only
        /// browsable public properties.
        /// </summary>
        [Browsable(false)]
        public ZalriNix.WatchEvents WatchEvents
        {
            get { return mWatchEvents; }
        }
        /// <summary>
        /// Created once with the manager and never replaced, so handlers attached to WatchEvents
        /// stay attached for the manager's lifetime. MountLibrary, NewLibrary, UnMountLibrary and
        /// RemoveLibrary raise their events through it.
        /// </summary>
        ZalriNix.WatchEvents mWatchEvents = new WatchEvents();

        /// <summary>
        /// Static, so the setting is shared by every LibraryManager in the process, not stored per
        /// manager.
        /// </summary>
        public static bool DeleteToRecycleBin
        {	get
            {
                return mDeleteToRecycleBin;
            }
            set
            {
                // Non-Plus builds keep this option false and show an upgrade message instead of
                // storing the value.
                if (Plus.IsPlusVersion)
                {
                    mDeleteToRecycleBin = value;
                    return;
                }
                MWResponse.TellUpgradeMessage("Send deleted files to the Recycle Bin", "You have attempted to set the 'send files to recycle bin option'.", "Upgrading to FileHamster +Plus will allow you to send deleted files to the recycle bin.");
            }
        }
        /////////////////////////////////////////////////////////////////////
        //// Registered
        bool mRegistered = false;
        /// <summary>
        /// Read-only from outside. Only RegisterSystemFileWatch sets it, and nothing here ever
        /// resets it to false.
        /// </summary>
        [Browsable(false)]
        public bool Registered
        {
            get { return mRegistered; }
        }
        /////////////////////////////////////////////////////////////////////
        //// IsRunningAsService
        bool mPaused = false;
        [Browsable(false)]
        public bool Paused
        {
            get
            {
                return mPaused;
            }
            set
            {
                mPaused = value;
            }
        }

        private bool mIsRunningAsService = false;
        [Browsable(false)]
        public bool IsRunningAsService
        {
            get
            {
                return mIsRunningAsService;
            }
            set
            {
                mIsRunningAsService = value;
            }
        }

        /// <summary>
        /// Holds the libraries in insertion order: Load adds them in the order their keys appear in
        /// the Libraries section, and mounting or creating a library appends it. Lookups and
        /// fan-out calls visit libraries in this order, so the first match wins.
        /// </summary>
        List<Library> mLibraries = new List<Library>();
        /// <summary>
        /// For each library, maps the upper-cased path to the original path, so that scheduling the
        /// same document twice with different case is a no-op.
        /// </summary>
        SortedDictionary<Library, SortedDictionary<string, string>> mOfflineBackups = new SortedDictionary<Library, SortedDictionary<string, string>>();

        //////////////////////////////////////////////////////////////////////////
        //// Methods

        public LibraryManager() : base(new DefaultInheritedOptions()) { }


        /// <summary>
        /// Only forwards to each library. The list is kept, and no Save or event follows.
        /// </summary>
        public void Shutdown()
        {
            foreach (Library library in mLibraries)
            {
                library.Shutdown();
            }
        }

        //////////////////////////////////////////////////////////////////////////
        //// Static Methods
        //////////////////////////////////////////////////////////////////////////
        public static string ExecutablePath
        {
            get
            {
                return Application.ExecutablePath;
            }
        }
        public static bool IsInstalled
        {
            // InstalledPath reads the registry on each access, and this getter touches it three
            // times per call. Example: install location C:\Apps\X with executable c:\apps\x\x.exe
            // gives true, because the prefix test ignores case.
            get
            {
                // Installed means the running executable lives under the InstallLocation recorded
                // in the registry. An empty or missing value counts as not installed.
                if (InstalledPath != null && InstalledPath.Length > 0 
                    && LibraryManager.ExecutablePath.StartsWith(InstalledPath, StringComparison.CurrentCultureIgnoreCase))
                    return true;

                return false;
            }
        }



        public static string InstalledPath
        {
            get
            {
                Microsoft.Win32.RegistryKey rootKey = Microsoft.Win32.Registry.LocalMachine;
                try
                {
                    // OpenSubKey returns null when the key is absent, which falls through to the
                    // empty string. Only read access to the subtree is requested.
                    Microsoft.Win32.RegistryKey installKey = rootKey.OpenSubKey(@"SOFTWARE\SyvoTo\FileHamster", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);

                    if (installKey != null)
                    {
                        // using disposes the subkey after the read. A missing value, or one that
                        // isn't a string, comes back as null rather than "", which is why
                        // IsInstalled tests for null.
                        using (installKey)
                            return installKey.GetValue("InstallLocation") as string;
                    }
                }
                catch (Exception ex)
                {
                    TraceMessage.TraceLevel3("Could not set the AutoStart Reg key", ex.Message);
                }
                finally
                {
                    // Runs on every path, including the return from inside the using block, so the
                    // LocalMachine handle is always closed.
                    rootKey.Close();
                }
               
               // Reached when the key is missing or opening it threw.
               return "";
            }
        }

        /// <summary>
        /// force true selects per-user app data whatever the install state.
        /// BuildDefaultPreferenceFilename always passes false.
        /// </summary>
        public static string GetPreferancesPath(bool force)
        {
            string path = "";
            bool bUserAppData = IsInstalled || force;
            // Installed or Program Files builds store preferences in per-user app data. Other
            // builds store them beside the executable.
            if (bUserAppData || Application.StartupPath.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)))
            {
                // Application.UserAppDataPath ends in a product-version folder. Taking its
                // directory drops that level, so the same preference folder is used across
                // versions.
                path = Path.GetDirectoryName(Application.UserAppDataPath);
            }
            else
            {
                path = Application.StartupPath;
            }
            return path;
        }

        public static string GetAppDataPath(string applicationName, string version)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return String.Format(@"{0}\{1}\{2}", path, applicationName, version);
        }
        public static string BuildDefaultPreferenceFilename(string name)
        {
            return Path.Combine(GetPreferancesPath(false), name);
        }
        /// <summary>
        /// A file beside the executable takes priority over the per-user default location.
        /// </summary>
        public static WELRINOR_Ini OpenPreferenceFile(string name)
        {
            string filename = "";
            string file = Path.Combine(Application.StartupPath, name);
            // Example: if Libraries.Info exists beside the executable, that copy is used even in
            // an installed build. Otherwise the name is placed in the folder from
            // GetPreferancesPath(false), whether or not the file exists there yet.
            if (FileIO.FileExists(file))
            {
                filename = file;
            }
            else
            {
                filename = BuildDefaultPreferenceFilename(name);
            }

            return new WELRINOR_Ini(filename);
        }
        /// <summary>
        /// Tolerates null, so finally blocks can call it without checking. The return value says
        /// whether anything was closed.
        /// </summary>
        public static bool ClosePreferenceFile(WELRINOR_Ini preferenceFile)
        {
            if (preferenceFile != null)
            {
                preferenceFile.Close();
                return true;
            }
            return false;
        }

        public List<Library> GetLibraries()
        {
            // Returns a new list holding the same Library objects. Callers can add or remove
            // entries without touching mLibraries, but changes made to a library itself are
            // shared.
            return new List<Library>(mLibraries);
        }


        /// <summary>
        /// Matches on location or name, each compared without case, so one call catches a clash on
        /// either. The first library in list order that matches either test is returned.
        /// </summary>
        public Library GetLibrary(string name, string location)
        {
            foreach (Library library in mLibraries)
            {
                if (String.Compare(library.Location, location, true) == 0 || String.Compare(library.Name, name, true) == 0)
                {
                    return library;
                }
            }
            return null;
        }

        public Library GetLibraryByLocation(string location)
        {
            foreach (Library library in mLibraries)
            {
                if (String.Compare(library.Location, location, true) == 0)
                {
                    return library;
                }
            }
            return null;
        }
        public Library GetLibraryByName(string name)
        {
            foreach (Library library in mLibraries)
            {
                if (String.Compare(library.Name, name, true) == 0)
                {
                    return library;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null only if the preference file can't be opened. Offline backups from a
        /// previous run are queued before the library is resolved, so mounted libraries catch up on
        /// them immediately.
        /// </summary>
        public static LibraryManager Load()
        {
            LibraryManager manager = null;
            // Its Libraries section lists one library location per key name, as written by Save.
            WELRINOR_Ini preferenceFile = OpenPreferenceFile("Libraries.Info");
            if(preferenceFile != null)
            {
                try
                {
                    manager = new LibraryManager();
                    // The manager's own options are read from the LibraryManager section before
                    // any library is created with this manager.
                    manager.LoadInheritedOptions( preferenceFile, "LibraryManager");
                    if (preferenceFile.SectionExist("Libraries"))
                    {
                        // CountKeys is evaluated again on every pass of the loop.
                        for (int j = 0; j < preferenceFile.CountKeys("Libraries"); j++)
                        {
                            string location = preferenceFile.GetKeyNameByIndex("Libraries", j);
                            // A location whose library fails to load is skipped silently. Because
                            // Save writes only mLibraries, that location disappears from
                            // Libraries.Info at the next Save.
                            Library library = Library.Load(manager, location);
                            if (library != null)
                            {
                                manager.mLibraries.Add(library);

                                //Application Restart Offline Backup for this Library
                                WELRINOR_Ini offlinefileList = LibraryManager.OpenPreferenceFile("offlineFiles.ini");
                                if (offlinefileList != null && offlinefileList.SectionExist(library.Location))
                                {
                                    for (int x = 0; x < offlinefileList.CountKeys(library.Location); x++)
                                    {
                                        // False stops the entries being written back to the ini
                                        // they were just read from.
                                        manager.OfflineBackupSchedule(library, offlinefileList.GetKeyNameByIndex(library.Location, x), false);
                                    }
                                }
                                if (offlinefileList != null)
                                {
                                    LibraryManager.ClosePreferenceFile(offlinefileList);
                                }

                                // An unmounted library keeps its queue both in memory and in the
                                // ini. Load doesn't resolve it later.
                                if (library.Mounted)
                                {
                                    manager.OfflineBackupResolve(library);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Closing in finally releases the file if a library load throws, but the
                    // exception still leaves Load, so no partial manager is returned.
                    LibraryManager.ClosePreferenceFile(preferenceFile);
                }
            }
            return manager;
        }

        /// <summary>
        /// The write goes to the same path OpenPreferenceFile would read from, so Load finds what
        /// Save wrote.
        /// </summary>
        public override bool Save()
        {

            // Starts from a new, empty in-memory ini instead of opening the existing file, so what
            // is written comes only from the current options and library list.
            WELRINOR_Ini preferenceFile = new WELRINOR_Ini();
            if (preferenceFile != null)
            {
                try
                {
                    SaveInheritedOptions(preferenceFile, "LibraryManager");
                    foreach (Library library in mLibraries)
                    {
                        // Each location goes into the Libraries section, which Load walks by key
                        // index.
                        preferenceFile.PutSectionString("Libraries", library.Location);
                    }
                }
                finally
                {
                    // The target path is chosen and written inside finally. The file is therefore
                    // saved even if writing options or locations throws partway, and the exception
                    // then continues to the caller.
                    string pathname = "";
                    string name = "Libraries.Info";
                    string file = Path.Combine(Application.StartupPath, name);
                    if (FileIO.FileExists(file))
                    {
                        pathname = file;
                    }
                    else
                    {
                        pathname = BuildDefaultPreferenceFilename(name);
                    }

                    preferenceFile.Save(pathname);

                    preferenceFile.Close();

                }
            }
            // Every path that completes returns true.
            return true;
        }

        private string ModifyLibraryLocationForRemovableDrives(string location)
        {
            // Only locations on the same drive as the executable are changed. On a removable
            // drive, the drive letter is dropped (e.g. E:\Lib becomes \Lib) so the path still
            // resolves if the drive letter changes.
            if (String.Compare(Path.GetPathRoot(location), Path.GetPathRoot(Application.StartupPath), true) == 0)
            {
                try
                {
                    // Errors from the removable-drive check are swallowed, and the location is
                    // kept as given.
                    if (WinIOAPI.IsRemovableDrive(location) == true)
                    {
                        string root = Path.GetPathRoot(location);
                        // Substring starts after the root, e.g. length 3 for "E:\", and the
                        // leading backslash is put back.
                        location = '\\' + location.Substring(root.Length);
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
            return location;
        }

        public Library MountLibrary(string location)
        {
            // Normalise before the lookup so the key matches how NewLibrary stored the location.
            location = ModifyLibraryLocationForRemovableDrives(location);
            // A library that is already listed is returned as it is, with no save, watch
            // registration or event.
            Library library = GetLibraryByLocation(location);
            if (library == null)
            {
                library = Library.Load(this, location);

                if (library != null)
                {
                    // don't allow mounting the Library if the name clashes with another existing Library name..
                    if (GetLibraryByName(library.Name) == null)
                    {
                        // The library is listed before Save so that its location is persisted.
                        // File watching starts once it is recorded, and the event fires last. A
                        // name clash returns null just as a failed load does, so callers can't
                        // tell the two apart.
                        mLibraries.Add(library);
                        Save();
                        library.RegisterSystemFileWatch();
                        mWatchEvents.DoEvent_LibraryUpdated(library);
                    }
                    else
                        library = null;
                }
            }
            return library;
        }

        public void UnMountLibrary(Library library)
        {
            // Same steps as RemoveLibrary, but without the null check. The library is unmounted
            // before removal, and the event receives it after it has left the list.
            library.Unmount();
            mLibraries.Remove(library);
            Save();
            mWatchEvents.DoEvent_LibraryDeleted(library);
        }

        public void MountPluginOptions(Plugin plugin)
        {
            if (plugin != null)
            {
                // Only plugins flagged for the LibraryManager level take part. If CreateOptions
                // returns null, the libraries are skipped as well, so manager and libraries stay
                // in step.
                if ((plugin.PluginLevel & PluginLevel.LibraryManager) != 0)
                {
                    PluginOptions options = plugin.CreateOptions(null, this);
                    if (options != null)
                    {
                        AddPluginOptions(options);
                        foreach (Library library in mLibraries)
                        {
                            library.MountPluginOptions(plugin, this);
                        }
                    }
                }
            }
        }
        public void UnmountPluginOptions(Plugin plugin)
        {
            if (plugin != null)
            {
                if ((plugin.PluginLevel & PluginLevel.LibraryManager) != 0)
                {
                    // Options are removed by their Type rather than by instance, so the plugin
                    // only needs to report which options type it uses.
                    Type optionType = plugin.GetOptionsType();
                    if (optionType != null)
                    {
                        RemovePluginOptions(optionType);
                        foreach (Library library in mLibraries)
                        {
                            library.UnmountPluginOptions(plugin);
                        }
                    }
                }
            }
        }



        public Library NewLibrary(string name, string location, string description)
        {
            string errorMessage;

            // Normalised before the clash check, so a removable-drive path compares equal to the
            // stored form.
            location = ModifyLibraryLocationForRemovableDrives(location);

            // make sure we don't add an existing library
            if (GetLibrary(name, location) != null)
            {
                errorMessage = "Unable to create library because another with the same name already exists.\n" + 
                               "Please specify a different name for this library.";
                MWResponse.TellError("Library name already exists", errorMessage);
                return null;
            }

            // If CreateLibrary returns null, nothing is listed or saved, and null goes back to the
            // caller as it does for a clash.
            Library library = Library.CreateLibrary(this, name, location, description);
            if (library != null)
            {
                // Unlike MountLibrary, this path sets Mounted itself and does not call
                // RegisterSystemFileWatch.
                library.Mounted = true;
                mLibraries.Add(library);
                Save();
                mWatchEvents.DoEvent_LibraryUpdated(library);
            }
            return library;
        }

        internal bool RemoveLibrary(Library library)
        {
            // A null library does nothing, and true is still returned.
            if (library != null)
            {
                library.Unmount();
                mLibraries.Remove(library);
                Save();
                mWatchEvents.DoEvent_LibraryDeleted(library);
            }
            return true;
        }

        /// <summary>
        /// For each library, deletes revisions based on each WatchPath's individual RevisionOption.
        /// </summary>
        public override bool ExpireOldRevisions()
        {
            bool bHasError = false;
            // Every library is processed even after one fails, and the result is false if any
            // library failed.
            foreach (Library library in mLibraries)
            {
                if (library.ExpireOldRevisions() == false)
                {
                    bHasError = true;
                }
            }

            if (!bHasError)
            {
                return true;
            }
            return false;
        }

        public Document GetDocument(string sourceFullFilename)
        {
            Document document = null;
            // The first library in list order that knows the source path supplies the document.
            // The result is null if no library does.
            foreach (Library library in mLibraries)
            {
                document = library.GetDocument(sourceFullFilename);
                if (document != null)
                    break;
            }
            return document;
        }
        public override List<Revision> GetContainedRevisions()
        {
            List<Revision> containedRevisions = new List<Revision>();
            List<Revision> revisions;
            foreach (Library library in mLibraries)
            {
                // Revisions are appended into a new list in library order, so the caller never
                // holds a library's own list.
                revisions = library.GetContainedRevisions();
                foreach (Revision revision in revisions)
                {
                    containedRevisions.Add(revision);
                }

            }
            return containedRevisions;
        }




        public bool DeleteDocuments(List<Document> documents)
        {
            // The dialog runs DeleteDocuments_Worker with the document list as its argument.
            DelayedProgressDialog dialog = new DelayedProgressDialog("Removing Documents",
                "Please wait while FileHamster removes the stored documents", new DoWorkEventHandler(DeleteDocuments_Worker), documents, true);

            DialogResult dialogResult = dialog.ShowDialog();

            // Success is judged only by the dialog result: Cancel gives false and any other result
            // gives true. e.Result is not read here.
            if (dialogResult == DialogResult.Cancel)
                return false;
            else return true;
        }

        internal void DeleteDocuments_Worker(object sender, DoWorkEventArgs e)
        {
            bool cancel = false;
            // Precondition: sender must be a BackgroundWorker, because worker is used without a
            // null check once the list is non-null.
            BackgroundWorker worker = sender as BackgroundWorker;
            // An argument that isn't a List<Document> becomes null and ends with Result false. An
            // empty list gives Result true.
            List<Document> documents = e.Argument as List<Document>;
            if (documents != null)
            {
                foreach (Document document in documents)
                {
                    // Cancellation is checked before each document, so the document being deleted
                    // finishes and the remaining ones are skipped.
                    if (worker.CancellationPending)
                    {
                        cancel = true;
                        break;
                    }
                    // Each document's worker reads the same DoWorkEventArgs, so e.Result is set
                    // here only after all documents have been handled.
                    document.DeleteDocument_Worker(sender, e);
                }
                if (cancel == false)
                {
                    e.Result = true;
                    return;
                }
            }
            e.Result = false;
        }

        public bool RegisterSystemFileWatch()
        {
            bool bHasError = false;
            // Every library is attempted even after one fails.
            foreach (Library library in mLibraries)
            {
                if (library.RegisterSystemFileWatch() == false)
                {
                    bHasError = true;
                }
            }
            // Set even if some libraries failed, so Registered does not mean every watch
            // succeeded.
            mRegistered = true;
            if (!bHasError)
            {
                return true;
            }

            return false;
        }




        public void Notify_DriveRemoved(string driveLetter)
        {
            // Matching is a case-insensitive prefix test on the library location, so "E" or "E:"
            // matches "e:\Lib". A location stored as "\Lib" by
            // ModifyLibraryLocationForRemovableDrives starts with a backslash and matches no drive
            // letter.
            foreach (Library library in mLibraries)
            {
                // A library on the removed drive is handled as a whole. Otherwise, Plus builds let
                // each watch item react on its own.
                if (library.Location.StartsWith(driveLetter, StringComparison.CurrentCultureIgnoreCase))
                {
                    library.Notify_DriveRemoved(driveLetter);
                }
                else if(Plus.IsPlusVersion)
                {
                    foreach (WatchItem watchItem in library.GetWatchItems())
                    {
                        watchItem.Notify_DriveRemoved(driveLetter);
                    }
                }
                // Non-Plus builds still run the whole-library notify above. This only adds one
                // message per library on the removed drive.
                if (!Plus.IsPlusVersion && library.Location.StartsWith(driveLetter, StringComparison.CurrentCultureIgnoreCase))
                {
                    MWResponse.TellUpgradeMessage("Drive Removed", "FileHamster has dectected that the (" + driveLetter + ") drive has just been removed and will automatically unmount this volume.", "Upgrading to FileHamster +Plus allows automatic unmountaing and remounting of removable drives.");
                }
            }
        }

        public void Notify_DriveArrived(string driveLetter)
        {
            foreach (Library library in mLibraries)
            {
                // Unlike drive removal, a library on the arriving drive is notified only in Plus
                // builds. Non-Plus builds just show the message, and their other libraries are
                // left alone.
                if (Plus.IsPlusVersion && library.Location.StartsWith(driveLetter, StringComparison.CurrentCultureIgnoreCase))
                {
                    library.Notify_DriveArrived(driveLetter);
                }
                else
                {
                    if (Plus.IsPlusVersion)
                    {
                        foreach (WatchItem watchItem in library.GetWatchItems())
                        {
                            watchItem.Notify_DriveArrived(driveLetter);
                        }
                    }
                    else if(!Plus.IsPlusVersion && library.Location.StartsWith(driveLetter, StringComparison.CurrentCultureIgnoreCase))
                    {
                        MWResponse.TellUpgradeMessage("New Drive Detected", "FileHamster has dectected that the (" + driveLetter + ") drive has just been mounted.", "Upgrading to FileHamster +Plus allows automatic remounting of drives.  This works great for when you need to disconnect or reconnect removable drives.");
                    }
                }
            }
        }
        public void FreeMemory()
        {
            // Forwards to each library and keeps the list.
            foreach (Library library in mLibraries)
            {
                library.FreeMemory();
            }
        }

        public void ReloadOptions(string optionsFilename)
        {
            // GetLibraryIOPath turns the options filename into the path compared against library
            // locations. If a matching library returns false, later matches are tried. If none
            // accepts, the call does nothing.
            foreach (Library library in mLibraries)
            {
                // The first matching library that accepts the reload ends the search.
                if (library.Location.StartsWith(FileHamsterFilename.GetLibraryIOPath(optionsFilename), StringComparison.CurrentCultureIgnoreCase))
                {
                    if (library.ReloadOptions(optionsFilename))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Queues a document for backup once its library comes back. Duplicates (ignoring case) are
        /// neither queued nor persisted again.
        /// </summary>
        internal void OfflineBackupSchedule(Library library, string offlineDocumentFullPath, bool saveToIni)
        {
            try
            {
                bool success = false;
                // The key uses ToUpper with the current culture. Example: "c:\Doc.txt" and
                // "C:\DOC.TXT" share the key "C:\DOC.TXT", and the spelling scheduled first is
                // kept as the value.
                string offlineDocumentKey = offlineDocumentFullPath.ToUpper();
                // mOfflineBackups is a SortedDictionary, so finding a library's queue relies on
                // the default comparer for Library rather than on reference identity.
                if (!mOfflineBackups.ContainsKey(library))
                {
                    SortedDictionary<string, string> list = new SortedDictionary<string, string>();
                    list.Add(offlineDocumentKey, offlineDocumentFullPath);
                    mOfflineBackups.Add(library, list);
                    success = true;
                }
                else
                {
                    if (mOfflineBackups[library].ContainsKey(offlineDocumentKey) == false)
                    {
                        mOfflineBackups[library].Add(offlineDocumentKey, offlineDocumentFullPath);
                        success = true;
                    }
                }
                if (success)
                {
                    // Load passes false when replaying paths already in the ini.
                    if (saveToIni)
                    {
                        WELRINOR_Ini preferenceFile = LibraryManager.OpenPreferenceFile("offlineFiles.ini");
                        if (preferenceFile != null)
                        {
                            // The ini is opened, written and closed for each newly queued path,
                            // under the section named by the library location that Load and
                            // OfflineBackupResolve also use.
                            preferenceFile.PutSectionString(library.Location, offlineDocumentFullPath);
                            LibraryManager.ClosePreferenceFile(preferenceFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null path reaching ToUpper, is traced and swallowed, and
                // the path is not queued.
                TraceMessage.TraceLevel1(offlineDocumentFullPath, ex.Message);
            }
        }
        internal void OfflineBackupResolve(Library library)
        {
            // A library with no queue entry returns at once.
            if (mOfflineBackups.ContainsKey(library))
            {
                // The ini section is cleared only when every queued path maps to a watch item.
                // Otherwise the whole list stays, and later retries back up the resolved documents
                // again.
                bool cleanup = true;
                foreach (string offlineDocumentFullPath in mOfflineBackups[library].Values)
                {
                    try
                    {
                        // An existing document handle is used first. Otherwise the watch item
                        // covering the path creates one, and a path outside every watch item is
                        // skipped.
                        Document document = library.GetDocument(offlineDocumentFullPath);

                        if (document == null)
                        {
                            WatchItem watchItem = library.GetWatchItemFromDocument(offlineDocumentFullPath);
                            if (watchItem != null)
                            {
                                document = watchItem.GetOrCreateDocumentHandle(offlineDocumentFullPath);
                            }
                            else
                                cleanup = false;
                        }
                        if (document != null)
                        {
                            // Backup failures are only traced, so a document that fails is still
                            // removed from the queue if cleanup is true.
                            document.NewRevision(document.ShowBubble);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown while resolving a path lands here before cleanup can
                        // be set to false. That path is therefore cleared with the rest unless
                        // another path clears the flag.
                        TraceMessage.TraceLevel1(offlineDocumentFullPath, ex.Message);
                    }
                }
                if (cleanup)
                {
                    // Clear empties the list but keeps the library's entry, so later scheduling
                    // for it takes the ContainsKey branch.
                    mOfflineBackups[library].Clear();
                    WELRINOR_Ini preferenceFile = LibraryManager.OpenPreferenceFile("offlineFiles.ini");
                    if (preferenceFile != null)
                    {
                        // The in-memory list and the ini section are cleared together, so a
                        // restart doesn't replay backups that have already been taken.
                        preferenceFile.RemoveSection(library.Location);
                        LibraryManager.ClosePreferenceFile(preferenceFile);
                    }
                }
            }
        }
    }
}
