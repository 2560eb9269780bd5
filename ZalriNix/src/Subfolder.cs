/*
 * Models one directory inside a watch as a node in a tree of Subfolder objects, pairing the source
 * directory on disk with a matching location in the library that holds a SubFolder.Info options
 * file and document info files. Child folders and documents load lazily: Load reads this folder's
 * options, and LoadFolders and LoadDocuments each call Load first and then merge what exists on
 * disk with what exists only in the library. Three flags record which stage has run; Reload,
 * FreeMemory and RenameFolder clear them so the next GetFolders or GetDocuments rebuilds the
 * lists. DrillSubfolderTree resolves any path under the watch to its node, optionally creating
 * missing nodes, and the revision, plugin-option and deletion operations walk the same tree.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalriNix
{
	public class Subfolder : SubfolderInheritedOptions
	{
		/// <summary>
		/// Owning watch; every library lookup and event goes through it, so it must be set before
		/// the ObjectExistsInLibrary setter runs.
		/// </summary>
		WatchItem		mParentWatchItem		= null;
		/// <summary>
		/// Parent node, or null for the root folder of a watch.
		/// </summary>
		Subfolder		mParentSubfolder		= null;
		
		/// <summary>
		/// Absolute source path; the root takes the watch path and RenameFolder can replace it
		/// later.
		/// </summary>
		String mFullPath = "";
		/// <summary>
		/// Path below the watch path with separators trimmed, e.g. "A\B"; it stays empty for the
		/// root or when the full path does not start with the watch path.
		/// </summary>
		String mRelativePath = "";

		[System.ComponentModel.Category("Subfolder"), System.ComponentModel.Description("Full path of the subfolder within a watch.")]		public String FullPath		{ get { return mFullPath; } }
		/// <summary>
		/// Queries the disk on every read, so the value can change between two reads.
		/// </summary>
		[System.ComponentModel.Category("Subfolder"), System.ComponentModel.Description("Indicates if the source path exists.")]		public Boolean SourcePathExists		{ get { return FileIO.DirectoryExists(mFullPath); } }
		[System.ComponentModel.Category("Subfolder"), System.ComponentModel.Description("relative path within the watch.")]		public String SubFolder		{ get { return mRelativePath; }}

		[System.ComponentModel.Browsable(false)]
		public Boolean ObjectExistsInLibrary
		{
			get
			{
				return mObjectExistsInLibrary;
			}
			// Each assignment raises SubfolderUpdated, even when the value does not change.
			set
			{
				mObjectExistsInLibrary = value;
				GetLibraryManager().WatchEvents.DoEvent_SubfolderUpdated(this);

				// Only true propagates to the parent, and recursively up to the root, so a folder
				// present in the library marks all its ancestors present; false is never pushed
				// upward.
				if (mObjectExistsInLibrary && mParentSubfolder != null)
				{
					mParentSubfolder.ObjectExistsInLibrary = true;
				}
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public Subfolder Owner
		{
			get { return mParentSubfolder; }
		}

		public LibraryManager GetLibraryManager()
		{
			return mParentWatchItem.GetLibraryManager();
		}

		public Library GetLibrary()
		{
			return mParentWatchItem.GetLibrary();
		}

		public WatchItem GetWatchItem()
		{
			return mParentWatchItem;
		}

		public Subfolder GetWatchItemFolder()
		{
			return mParentSubfolder;
		}

		/// <summary>
		/// Children filled by LoadFolders, DrillSubfolderTree and AddSubFolder; code elsewhere in
		/// this class locks the list before changing it.
		/// </summary>
		private List<Subfolder>		mSubFolders		= new List<Subfolder>();
		private List<Document>		mDocuments		= new List<Document>();

		private Boolean mObjectExistsInLibrary	= false;
		/// <summary>
		/// Load stages; IsFullyLoaded requires all three, and each is set even when its loader
		/// throws, so a failed load is not retried until the flags are cleared.
		/// </summary>
		private Boolean mLoaded					= false;
		private Boolean mLoadedFolders			= false;
		private Boolean mLoadedDocuments		= false;

		[System.ComponentModel.Browsable(false)]
		public String PropertiesInfo
		{
			get { return mPropertiesInfo; }
			set { mPropertiesInfo = value; }
		}
		/// <summary>
		/// Path of this folder's SubFolder.Info file in the library.
		/// </summary>
		private String mPropertiesInfo			= "";

		#region Constructors

		/// <summary>
		/// Root constructor; a null watch leaves every field at its default.
		/// </summary>
		public Subfolder( WatchItem parentWatchItem)
			: base( parentWatchItem )
		{
			// Relative path is empty because the root sits exactly at the watch path.
			if (parentWatchItem != null)
			{
				mParentWatchItem	= parentWatchItem;
				mFullPath			= parentWatchItem.WatchPath;
				mRelativePath		= "";
			}
		}

		/// <summary>
		/// Child constructor. The parent subfolder, not the watch, goes to the base, and
		/// fullFilename is the directory path of the new node.
		/// </summary>
		public Subfolder( WatchItem parentWatchItem, Subfolder parentSubfolder, string fullFilename)
			: base( parentSubfolder )
		{
			if (parentWatchItem != null)
			{
				mParentWatchItem	= parentWatchItem;
				mParentSubfolder	= parentSubfolder;
				mFullPath			= fullFilename;
				mRelativePath		= "";

				// Example: watch path "C:\Docs" and fullFilename "C:\Docs\A\B" give Substring
				// "\A\B", trimmed to "A\B". A path outside the watch keeps an empty relative path.
				if( fullFilename.StartsWith( parentWatchItem.WatchPath, StringComparison.CurrentCultureIgnoreCase ) )
				{
					mRelativePath		= fullFilename.Substring( parentWatchItem.WatchPath.Length ).Trim(Path.DirectorySeparatorChar);
				}
				
				// Needs mParentWatchItem and mFullPath, which is why it runs after they are
				// assigned.
				mPropertiesInfo		= GenerateSubFolderInfoFilename(this);

				// Paths of 260 characters or more are not probed. When the info directory already
				// exists the setter fires SubfolderUpdated during construction and marks every
				// ancestor as present.
				if (mPropertiesInfo.Length < 260 && FileIO.DirectoryExists(Path.GetDirectoryName(mPropertiesInfo)))
				{
					ObjectExistsInLibrary = true;
				}
			}
		}

		#endregion

		/// <summary>
		/// Recurses only into children that are currently loaded; unloaded parts of the tree are
		/// not visited.
		/// </summary>
		internal void Shutdown()
		{
			foreach (Subfolder folder in mSubFolders)
				folder.Shutdown();

			foreach (Document document in mDocuments)
				document.Shutdown();
		}

		#region Overrides

		public override string ToString()
		{
			return FullPath;
		}

		#endregion

		#region Loaders

		/// <summary>
		/// Performs loading of this folder object.
		/// </summary>
		/// <param name="directory"></param>
		/// <returns></returns>
		public Boolean Load( String directory )
		{
			// The first caller does the work and later callers see mLoaded already set.
			// LoadFolders and LoadDocuments call this before taking their own list lock, so this
			// lock is always taken first.
			lock (this)
			{
				if (mLoaded == false)
				{
					try
					{
						// A directory outside the watch skips all loading, yet mLoaded is still
						// set below, so the call still returns true.
						if (directory.StartsWith(GetWatchItem().WatchPath, StringComparison.CurrentCultureIgnoreCase))
						{
							// Regenerated here because RenameFolder changes mFullPath and clears
							// mLoaded, so the info path must follow the new location.
							mPropertiesInfo = GenerateSubFolderInfoFilename(this);
							
							if (LoadOptions())
							{
								ObjectExistsInLibrary = true;
							}

							// Clears any stale children; they are rebuilt by LoadFolders and
							// LoadDocuments, whose own flags were cleared along with mLoaded.
							lock (mSubFolders)
								mSubFolders.Clear();
							lock (mDocuments)
								mDocuments.Clear();
						}
					}
					catch (Exception e)
					{
						TraceMessage.TraceLevel1( FullPath, e.Message );
					}

					mLoaded = true;
				}
			}
			// After a call this is true in every case, including after a logged exception.
			return mLoaded;
		}

		/// <summary>
		/// Loads all folders in the directory
		/// </summary>
		/// <returns></returns>
		public Boolean LoadFolders()
		{
			// Load must run first so mPropertiesInfo points at the current library location before
			// it is used below.
			Load(FullPath);

			lock (mSubFolders)
			{

				if (mLoadedFolders == false)
				{
					try
					{
						mSubFolders.Clear();
						// Names, not paths, of the children found on disk, used to skip duplicates
						// in the library pass.
						System.Collections.ArrayList aFoundFolders = new System.Collections.ArrayList();

						// With an info path of 260 characters or more, no children are listed at
						// all, yet the stage is still marked loaded.
						if (mPropertiesInfo.Length < 260)
						{
							string infoDirectory = System.IO.Path.GetDirectoryName(mPropertiesInfo);

							//load directories if this is a watch path
							if (GetWatchItem().IsDirectoryWatch)
							{


								System.IO.DirectoryInfo info = new DirectoryInfo(FullPath);

								if (info.Exists)
								{
									//get list of directories
									System.IO.DirectoryInfo[] dirList = info.GetDirectories("*.*", SearchOption.TopDirectoryOnly);

									//add directories to sub folder list
									foreach (System.IO.DirectoryInfo directory in dirList)
									{
										// Reparse points such as junctions and symbolic links are
										// skipped, so the walk does not follow links.
										if ((directory.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
										{
											if (!GetWatchItem().IgnoreDirectory(directory.FullName))
											{
												mSubFolders.Add(new Subfolder(GetWatchItem(), this, directory.FullName));
												aFoundFolders.Add(directory.Name);
											}
										}
									}
								}

								System.IO.DirectoryInfo infoInLibrary = new DirectoryInfo(infoDirectory);

								// Second pass: folders that exist in the library but not on disk,
								// e.g. a deleted source folder whose revisions remain, are still
								// listed. Their path is built under FullPath even though that
								// directory does not exist.
								if (infoInLibrary.Exists)
								{
									System.IO.DirectoryInfo[] dirListInLibrary = infoInLibrary.GetDirectories("*.*", SearchOption.TopDirectoryOnly);

									//add directories to sub folder list
									foreach (System.IO.DirectoryInfo directory in dirListInLibrary)
									{
										// Skips names already added from disk so a folder found in
										// both places appears once. ArrayList.Contains compares
										// with string equality, which is case-sensitive.
										if (!aFoundFolders.Contains(directory.Name))
										{
											string subfolderFullPath = System.IO.Path.Combine(FullPath, directory.Name);
											mSubFolders.Add(new Subfolder(GetWatchItem(), this, subfolderFullPath));
										}
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						TraceMessage.TraceLevel1( FullPath, e.Message );
					}

					mLoadedFolders = true;
				}
			}
			return mLoadedFolders;
		}

		public Boolean LoadDocuments()
		{
			// Same ordering as LoadFolders: Load refreshes mPropertiesInfo before this method
			// reads it.
			Load(FullPath);

			lock (mDocuments)
			{

				if (mLoadedDocuments == false)
				{
					try
					{
						mDocuments.Clear();
						// Info filenames of documents loaded from disk, checked by the library
						// pass.
						System.Collections.ArrayList aFiles = new System.Collections.ArrayList();

						if (mPropertiesInfo.Length < 260)
						{
							string infoDirectory = System.IO.Path.GetDirectoryName(mPropertiesInfo);

							//load directories if this is a watch path
							if (GetWatchItem().IsDirectoryWatch)
							{
								System.IO.DirectoryInfo info = new DirectoryInfo(FullPath);

								if (info.Exists)
								{
									// Only files matching the watch filter and IsIncludedFile are
									// loaded; each is recorded by its info filename, not its
									// source path.
									System.IO.FileInfo[] fileList = info.GetFiles(GetWatchItem().WatchFilter, SearchOption.TopDirectoryOnly);

									//add files to list
									foreach (System.IO.FileInfo file in fileList)
									{

										if (IsIncludedFile(file.FullName))
										{
											string documentInfoFilename = Document.GenerateDocumentInfoFilename(this, file.FullName);
											Document.Load(this, documentInfoFilename);
											aFiles.Add(documentInfoFilename);
										}
									}
								}

								System.IO.DirectoryInfo infoInLibrary = new DirectoryInfo(infoDirectory );

								if (infoInLibrary.Exists)
								{
									// Picks up documents that have info files in the library but
									// no matching source file on disk.
									System.IO.FileInfo[] fileListInLibrary = infoInLibrary.GetFiles("*.DocumentInfo", SearchOption.TopDirectoryOnly);

									//add files to list
									foreach (System.IO.FileInfo file in fileListInLibrary)
									{

										if (!aFiles.Contains(file.FullName))
										{
											Document.Load(this, file.FullName);
										}
									}
								}
							}
							else
							{
								// A watch that is not a directory watch maps to one document, the
								// watch's own file.
								string documentInfoFilename = Document.GenerateDocumentInfoFilename(this, GetWatchItem().FullFilename);
								Document.Load(this, documentInfoFilename);
							}
						}
					}
					catch (Exception e)
					{
						TraceMessage.TraceLevel1( FullPath, e.Message );
					}

					mLoadedDocuments = true;
				}
			}
			return mLoadedDocuments;
		}

		/// <summary>
		/// Returns true only when the info directory exists and the inherited options were read
		/// without throwing; the ini is closed without saving whether or not reading succeeded.
		/// </summary>
		private Boolean LoadOptions()
		{
			if (mPropertiesInfo.Length < 260 && FileIO.DirectoryExists(Path.GetDirectoryName(mPropertiesInfo)))
			{
				// The ini is created from the info path even if the file itself is missing; only
				// its directory is checked above.
				WELRINOR_Ini ini = new WELRINOR_Ini(mPropertiesInfo);

				if (ini != null)
				{
					try
					{
						LoadInheritedOptions(ini, "Subfolder");

						return true;
					}
					finally
					{
						ini.CloseNoSave();
					}
				}
			}

			return false;
		}

		#endregion

		#region Core

		/// <summary>
		/// Example: library location "L", watch container "W" and FullPath equal to the watch path
		/// plus "\A\B" give "L\W\A\B"; the root gives "L\W". A FullPath outside the watch also
		/// yields "L\W".
		/// </summary>
		public String GetLocationWithinLibrary()
		{
			string watchLocation = RevisionFilename.GenerateLibraryWatchContainer(GetWatchItem().FullFilename);
			string revisionLocation = Path.Combine(GetLibrary().Location, watchLocation);
			string revisionLocationForSubFolder = revisionLocation;

			if (FullPath.StartsWith(GetWatchItem().WatchPath, StringComparison.CurrentCultureIgnoreCase))
			{
				string subfolderPath = FullPath.Substring(GetWatchItem().WatchPath.Length).Trim(Path.DirectorySeparatorChar);
				if (subfolderPath.Length > 0)
					revisionLocationForSubFolder = Path.Combine(revisionLocationForSubFolder, subfolderPath);
			}
			return revisionLocationForSubFolder;
		}

		/// <summary>
		/// Used by both constructors and Load; the result depends on FullPath, so it must be
		/// regenerated after a rename.
		/// </summary>
		internal static string GenerateSubFolderInfoFilename(Subfolder subfolder)
		{
			return Path.Combine(subfolder.GetLocationWithinLibrary(), "SubFolder.Info");
		}

		/// <summary>
		/// Writes this folder's options to SubFolder.Info in the library location and then marks
		/// the folder, and every ancestor, as present in the library.
		/// </summary>
		override public Boolean Save()
		{
			string watchLocation = RevisionFilename.GenerateLibraryWatchContainer(GetWatchItem().FullFilename);
			string revisionLocation = Path.Combine(GetLibrary().Location, watchLocation);

			//save sepcific folder settings
			string subfolderPath = mFullPath.Substring(GetWatchItem().WatchPath.Length).Trim(Path.DirectorySeparatorChar);
			if (subfolderPath.Length > 0)
				revisionLocation = Path.Combine(revisionLocation, subfolderPath);

			WELRINOR_Ini subfolderIni = new WELRINOR_Ini();

			if (subfolderIni != null)
			{
				try
				{
					SaveInheritedOptions(subfolderIni, "Subfolder");
				}
				finally
				{
					mPropertiesInfo = revisionLocation + "\\SubFolder.Info";
					subfolderIni.Save(mPropertiesInfo);
					subfolderIni.Close();
				}
			}

			ObjectExistsInLibrary = true;
			return true;
		}

		public bool IsFullyLoaded()
		{
			bool bReturn = false;

			if (mLoaded && mLoadedFolders && mLoadedDocuments)
				bReturn = true;

			return bReturn;
		}

		/// <summary>
		/// Recursively clears the whole loaded subtree and its three flags, so the next GetFolders
		/// or GetDocuments rebuilds everything from disk and library.
		/// </summary>
		internal void FreeMemory()
		{
			mLoaded = false;

			lock (mSubFolders)
			{
				foreach (Subfolder folder in mSubFolders)
				{
					folder.FreeMemory();
				}
				mSubFolders.Clear();
				mLoadedFolders = false;
			}

			lock (mDocuments)
			{
				foreach (Document document in mDocuments)
				{
					document.FreeMemory();
				}
				mDocuments.Clear();
				mLoadedDocuments = false;
			}

		}

		/// <summary>
		/// Clears the flags but keeps the current lists; they are emptied only when the next Load
		/// runs.
		/// </summary>
		public override void Reload()
		{
			mLoaded = false;
			mLoadedFolders = false;
			mLoadedDocuments = false;
			GetLibraryManager().WatchEvents.DoEvent_SubfolderUpdated(this);
		}

		#endregion

		#region Folder and Document Management

		/// <summary>
		/// Returns false only when the progress dialog reports Cancel; it also returns true when
		/// Utilities.ConfirmNetworkDelete declines and nothing runs.
		/// </summary>
		public Boolean DeleteFolder()
		{
			if (Utilities.ConfirmNetworkDelete(this))
			{
				ZalriNix.Forms.ProgressDialog deleteFolder = new ZalriNix.Forms.ProgressDialog( "Removing Folder", "Please wait while FileHamster removes the folder", DeleteFolder_Worker, null, false);
				System.Windows.Forms.DialogResult r = deleteFolder.ShowDialog();

				if (r == System.Windows.Forms.DialogResult.Cancel)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs on the dialog's BackgroundWorker. When the source folder is gone the node is
		/// removed from its parent; when it still exists the node stays but is marked absent from
		/// the library and unloaded.
		/// </summary>
		public void DeleteFolder_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
			try
			{
				if (!FileIO.DirectoryExists(mFullPath))
				{
					//remove from list
					if (mParentSubfolder != null)
					{
						mParentSubfolder.RemoveSubFolder(this);
					}
				}
				else
				{
					// Setting false does not propagate, so ancestors stay marked as present.
					ObjectExistsInLibrary = false;
					mLoaded = false;
				}
				try
				{
					string watchFolder = GetWatchItem().FullFilename;
					// Progress text is the path relative to the watch, or the watch's FullFilename
					// for the root. Any failure while reporting is swallowed so it cannot stop the
					// delete.
					if (mFullPath.Length > GetWatchItem().WatchPath.Length)
					{
						watchFolder = mFullPath.Substring(GetWatchItem().WatchPath.Length);
					}
					worker.ReportProgress(0, watchFolder);
				}
				catch
				{
				}
				// Deletes the library storage for this folder; a throw here jumps to the catch,
				// which shows an error and sets the result to false.
				FileIO.DeleteDirectory(RevisionFilename.GenerateRevisionStorageLocation(this));

				lock (mSubFolders)
					mSubFolders.Clear();
				lock (mDocuments)
					mDocuments.Clear();

				GetLibraryManager().WatchEvents.DoEvent_SubfolderUpdated(this);
				
				e.Result = true;
			}
			catch
			{
				string description = "Location: " + RevisionFilename.GenerateLibraryWatchContainer(mFullPath);
				CyroRen.WELRINORResponse.MWResponse.TellError( "Failed to delete the watch's backup documents.", description);
				e.Result = false;
			}
		}

		/// <summary>
		/// Renames a folder
		/// </summary>
		/// <param name="newFullPath"></param>
		/// <returns></returns>
		public bool RenameFolder(string newFullPath)
		{
			// Only a failed storage move makes this method return false; the rename event is
			// raised either way.
			bool failed = false;

			//get old values
			string oldFullPath = mFullPath;
			// Taken while mFullPath still holds the old path; the call after mFullPath changes
			// gives the new storage path.
			string oldRevisionStoragePath = RevisionFilename.GenerateRevisionStorageLocation(this);

			//rename the folder
			mFullPath = newFullPath;

			//source path has been renamed
			mRelativePath = newFullPath.Substring(GetWatchItem().WatchPath.Length).Trim(Path.DirectorySeparatorChar);

			//flag as unloaded - means that new stuff will get initialized the next time it gets touched
			mLoaded = false;
			// Children are not renamed individually; clearing the flags makes the next access
			// rebuild them under the new path.
			mLoadedFolders = false;
			mLoadedDocuments = false;

			// Library storage is moved only for folders marked present and only when the old
			// storage directory exists.
			if (ObjectExistsInLibrary)
			{
				//get values for new path
				string newRevisionStoragePath = RevisionFilename.GenerateRevisionStorageLocation(this);

				//rename the old revision storage folder if it exists
				if (FileIO.DirectoryExists(oldRevisionStoragePath))
					if (!FileIO.RenameDirectory(oldRevisionStoragePath, newRevisionStoragePath, true))
						failed = true;
			}

			GetLibraryManager().WatchEvents.DoEvent_SubfolderRenamed(this, oldFullPath, newFullPath);

			if (failed == false)
			{
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Adds options only for plugins with the WatchItem level bit. Each child gets this folder
		/// as its fallback, so options chain from the watch down the tree; only loaded children are
		/// reached.
		/// </summary>
		internal void MountPluginOptions(Plugin plugin, CoreInheritedOptions fallback)
		{
			if (plugin != null &&
					0 != (plugin.PluginLevel & PluginLevel.WatchItem))
			{
				PluginOptions pluginOptions = plugin.CreateOptions(fallback, this);

				// Plug-ins are not required to provide an options 
				if (pluginOptions != null)
				{
					AddPluginOptions(pluginOptions);

					foreach (Subfolder child in mSubFolders)
						child.MountPluginOptions(plugin, this);
					foreach (Document child in mDocuments)
						child.MountPluginOptions(plugin, this);
				}
			}
		}

		/// <summary>
		/// Mirrors MountPluginOptions: removes the plugin's options type here and in each loaded
		/// child.
		/// </summary>
		internal void UnmountPluginOptions(Plugin plugin)
		{
			if (plugin != null &&
					0 != (plugin.PluginLevel & PluginLevel.WatchItem))
			{
				Type optionsType = plugin.GetOptionsType();

				// Plug-ins are not required to provide an options
				if (optionsType != null)
				{
					RemovePluginOptions(optionsType);

					foreach (Subfolder child in mSubFolders)
						child.UnmountPluginOptions(plugin);
					foreach (Document child in mDocuments)
						child.UnmountPluginOptions(plugin);
				}
			}
		}

		#region Document Managament

		/// <summary>
		/// The file's directory is resolved with CreateSubfolderTree, so missing intermediate nodes
		/// are created and announced before the document is added to the deepest node.
		/// </summary>
		internal Document CreateDocument(String documentFullFilename)
		{
			if (documentFullFilename.StartsWith(FullPath, StringComparison.CurrentCultureIgnoreCase))
			{
				Subfolder subfolder = CreateSubfolderTree(Path.GetDirectoryName(documentFullFilename));
				if (subfolder != null)
				{
					Document document = Document.CreateDocument(subfolder, documentFullFilename);
					if (document != null)
					{
						subfolder.mDocuments.Add(document);
						GetLibraryManager().WatchEvents.DoEvent_DocumentAdded(document);
						return document;
					}
				}
			}
			else
			{
				TraceMessage.TraceLevel1(documentFullFilename, "Failed to create document - The document's path is not within the watch.");
			}
			return null;
		}

		/// <summary>
		/// Loads folders in this directory
		/// </summary>
		/// <returns></returns>
		public List<Subfolder> GetFolders()
		{
			return GetFolders( true );
		}

		public List<Subfolder> GetLoadedFolders()
		{
			return GetFolders( false );
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can iterate while the live list changes.
		/// With false no loading happens and only current children are returned.
		/// </summary>
		public List<Subfolder> GetFolders( bool bPerformFullLoad)
		{
			if( bPerformFullLoad )
				LoadFolders();

			lock (mSubFolders)
				return new List<Subfolder>(mSubFolders);
		}

		public List<Document> GetDocuments()
		{
			return GetDocuments(true);
		}

		public List<Document> GetLoadedDocuments()
		{
			return GetDocuments(false);
		}

		public List<Document> GetDocuments( bool bPerformFullLoad)
		{
			if (bPerformFullLoad)
				LoadDocuments();

			List<Document> documents = new List<Document>();
			lock (mDocuments)
				documents.AddRange(mDocuments);
			return documents;
		}
		/// <summary>
		/// Returns the contains revisions in the entire subfolder tree.
		/// </summary>
		/// <returns></returns>
		public override List<Revision> GetContainedRevisions()
		{
			List<Revision> revisionList = new List<Revision>();

			foreach (Subfolder folder in GetFolders())
			{
				List<Revision> list = folder.GetContainedRevisions();
				foreach (Revision item in list)
					revisionList.Add(item);
			}

			foreach (Document document in GetDocuments())
			{
				List<Revision> list = document.GetContainedRevisions();
				foreach (Revision item in list)
					revisionList.Add(item);
			}

			return revisionList;
		}


		/// <summary>
		/// Gets a document from this path
		/// </summary>
		/// <param name="fullFilename"></param>
		/// <returns></returns>
		public Document GetDocument(string fullFilename)
		{
			foreach (Document document in mDocuments)
			{
				//search by source name
				if (String.Compare(document.SourceFullFilename, fullFilename, true) == 0)
				{
					return document;
				}

				//search by short source name
				if (String.Compare(document.ShortFullFilename, fullFilename, true) == 0)
				{
					return document;
				}
			}

			//see if this document maps to a document object
			Subfolder subFolder = GetSubfolderTree(Path.GetDirectoryName(fullFilename));
			// Falls back to the info file only when the file's directory resolves to this exact
			// folder and that info file exists.
			if (subFolder == this)
			{
				string documentFullFilename = Document.GenerateDocumentInfoFilename(this, fullFilename);
				if (File.Exists(documentFullFilename))
					return Document.Load(this, documentFullFilename);
			}

			return null;
		}

		/// <summary>
		/// Gets a document from the path with the same tempfile filename
		/// </summary>
		/// <param name="tempFilename"></param>
		/// <returns></returns>
		public Document GetDocumentByDetectedTempFile(string tempFilename)
		{
			//check the current folder
			foreach (Document document in mDocuments)
			{
				if (document.DetectedTempFilename.Length > 0 && String.Compare(document.DetectedTempFilename, tempFilename, true) == 0)
				{
					return document;
				}
			}

			//ok, try our sub folders
			foreach (Subfolder subFolder in mSubFolders)
			{
				Document document = subFolder.GetDocumentByDetectedTempFile(tempFilename);
				if (document != null)
					return document;
			}

			return null;
		}

		public void UpdateRevisions()
		{
			// Locks on a string literal; literals are interned, so this serializes the call across
			// every Subfolder instance, not just this one.
			lock( "UpdateRevisions")
			{
				WatchItem watchItem = GetWatchItem();
				List<string> list = watchItem.GenerateFullDocumentList(FullPath);
				UpdateRevisions(list);
			}
		}

		/// <summary>
		/// Runs UpdateRevisions_Worker behind a delayed progress dialog and returns false only when
		/// the dialog reports Cancel.
		/// </summary>
		public bool UpdateRevisions( List<string> sourceFullFilenames )
		{
			ZalriNix.Forms.DelayedProgressDialog updateRevisions = new ZalriNix.Forms.DelayedProgressDialog("Updating revisions for watch (" + GetWatchItem().WatchPath + ")...", "Please wait while FileHamster scans revisions", UpdateRevisions_Worker, sourceFullFilenames, true);
			System.Windows.Forms.DialogResult r = updateRevisions.ShowDialog();

			if (r == System.Windows.Forms.DialogResult.Cancel)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// update revisions background worker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal void UpdateRevisions_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
			List<string> sourceFullFilenames = e.Argument as List<string>;
			bool cancelled = false;

			//we don't want to see a bunch of prompts if we are doing this, so let's turn it off for a bit
			bool bOldPrompt = ShowCommentPrompt;
			ShowCommentPrompt = false;

			try
			{
				if (sourceFullFilenames != null && sourceFullFilenames.Count > 0)
				{
					double count = 0;
					foreach (string sourceFullFilename in sourceFullFilenames)
					{
						//handle long file names
						if (FileIO.Verify(sourceFullFilename))
						{
							// Cancellation is checked only before a verified file, so trailing
							// unverifiable files still run their trace step.
							if (worker.CancellationPending)
							{
								cancelled = true;
								break;
							}

							//report progress
							int percent = (int)((count / sourceFullFilenames.Count) * 100);
							worker.ReportProgress(percent, Path.GetFileName(sourceFullFilename));
							count++;

							//handle update revision
							Subfolder subFolder = CreateSubfolderTree(Path.GetDirectoryName(sourceFullFilename));
							if (subFolder != null)
							{
								// A false result marks the run as cancelled but the loop continues
								// with the next file.
								if (!subFolder.UpdateRevisions(sourceFullFilename))
								{
									cancelled = true;
								}
							}

							//yield some time
							System.Threading.Thread.Sleep(1);
						}
						else
						{
							TraceMessage.TraceLevel1(sourceFullFilename, "Could not create a revision because this file exceeded filename length requirements");
						}
					}
				}
			}
			finally
			{
				//restore prompting
				ShowCommentPrompt = bOldPrompt;
			}

			//generate results
			if (cancelled)
				e.Result = false;
			else
				e.Result = true;
		}

		/// <summary>
		/// Update revisions for a single file
		/// </summary>
		/// <param name="sourceFullFilename"></param>
		/// <returns></returns>
		public bool UpdateRevisions(string sourceFullFilename)
		{
			bool bReturn = false;

			if (!IsIgnoredFile(sourceFullFilename))
			{
				//get the manager
				Document document = GetDocument(sourceFullFilename);
				if (document != null)
				{
					document.NewRevision(false);
					bReturn = true;
				}
				else
				{
					//allow users to add new watches if not specifically ignored
					if( AskMeAsIGoPrompt && !IsIncludedFile( sourceFullFilename ) )
						GetLibraryManager().WatchEvents.DoEvent_AskMeAsIGoFile(GetWatchItem(), sourceFullFilename);

					//allow users to add new watches if not specifically ignored
					if (IsIncludedFile(sourceFullFilename))
					{
						document = CreateDocument(sourceFullFilename);
						if (document != null)
						{
							document.NewRevision(false);
							bReturn = true;
						}
					}
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Expires old revisions
		/// </summary>
		/// <returns></returns>
		public override bool ExpireOldRevisions()
		{
			bool bReturn = false;

			foreach (Subfolder folder in GetFolders())
			{
				if (!folder.ExpireOldRevisions())
				{
					bReturn = true;
				}
			}

			foreach (Document document in GetDocuments())
			{
				document.ExpireOldRevisions();
			}

			if (bReturn == false)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null when the path is outside this folder or any level is missing.
		/// </summary>
		public Subfolder GetSubfolderTree( string path)
		{
			return DrillSubfolderTree( path, false, false);
		}

		/// <summary>
		/// Like GetSubfolderTree, but returns the deepest existing ancestor instead of null when a
		/// lower level is missing.
		/// </summary>
		public Subfolder GetClosestSubfolderTree( string path)
		{
			return DrillSubfolderTree( path, false, true);
		}

		/// <summary>
		/// Creates and announces every missing level along the path.
		/// </summary>
		public Subfolder CreateSubfolderTree( string path)
		{
			return DrillSubfolderTree( path, true, false);
		}

		/// <summary>
		/// Walks down one level per call. For example, this folder is "C:\Docs" and path is
		/// "C:\Docs\A\B". Then sCheck is "C:\Docs\", sPath is "C:\Docs\A\B\" and newFolder is
		/// "C:\Docs\A". That child is found or created, and the walk repeats from it.
		/// </summary>
		private Subfolder DrillSubfolderTree(string path, bool bCreateNewFolders, bool bFindClosest)
		{
			Subfolder folder = null;

			if (path != null)
			{
				//see if we are the root, then return us - this is to avoid trailing back slash differences
				if (String.Compare(path, FullPath, true) == 0)
				{
					folder = this;
				}
				else
				{
					//make sure both are terminated with slashes
					String sCheck = FullPath;
					if (sCheck.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
						sCheck += Path.DirectorySeparatorChar;

					String sPath = path;
					if (sPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
						sPath += Path.DirectorySeparatorChar;

					//see if the relative path starts with the returned path
					if (sPath.StartsWith(sCheck, StringComparison.CurrentCultureIgnoreCase))
					{
						//seek deeper down the tree
						string newFolder = "";

						// newFolder keeps only the first segment below this folder. Because sPath
						// ends with a separator, IndexOf always finds one when sPath is longer
						// than sCheck.
						if( sPath.Length > sCheck.Length )
						{
							newFolder = sPath;
							int index = sPath.IndexOf( Path.DirectorySeparatorChar, sCheck.Length );
							if( index > 0 )
								newFolder = newFolder.Remove(index);
						}

						// GetFolders loads this level's children from disk and library before
						// matching.
						foreach (Subfolder folderCheck in GetFolders())
						{
							if (String.Compare( folderCheck.FullPath, newFolder, true ) == 0)
							{
								folder = folderCheck;
								break;
							}
						}

						//try creating it, if we couldn't find it
						if (folder == null)
						{
							if (bCreateNewFolders)
							{
								folder = new Subfolder( mParentWatchItem, this, newFolder);
								AddSubFolder(folder);
							}
						}

						//fail over
						if (folder != null)
						{
							// Recurses from the child with the original path; the child either
							// matches exactly or drills one level further.
							folder = folder.DrillSubfolderTree(path, bCreateNewFolders, bFindClosest);
						}

						if (folder == null)
						{
							// Applies at every level, so the deepest node that could be resolved
							// is returned.
							if (bFindClosest)
								folder = this;
						}
					}
				}
			}

			return folder;
		}

		/// <summary>
		/// Always returns true; SubfolderDeleted fires only for a non-null folder, whether or not
		/// it was in the list.
		/// </summary>
		internal Boolean RemoveSubFolder(Subfolder folder)
		{
			if (folder != null)
			{
				lock(mSubFolders)
					mSubFolders.Remove(folder);
				GetLibraryManager().WatchEvents.DoEvent_SubfolderDeleted(folder);
			}
			return true;
		}

		internal Boolean AddSubFolder(Subfolder folder)
		{
			if (folder != null)
			{
				lock (mSubFolders)
					mSubFolders.Add(folder);
				GetLibraryManager().WatchEvents.DoEvent_SubfolderAdded(folder);
			}
			return true;
		}

		internal Boolean RemoveDocument(Document document)
		{
			if (document != null)
			{
				lock (mDocuments)
					mDocuments.Remove(document);
				
				GetLibraryManager().WatchEvents.DoEvent_DocumentDeleted(document);
			}

			return true;
		}

		internal Boolean AddDocument(Document document)
		{
			return AddDocument(document, true);
		}

		/// <summary>
		/// The event can be suppressed, e.g. when documents are added in bulk.
		/// </summary>
		internal Boolean AddDocument(Document document, bool bSendEvent)
		{
			if (document != null)
			{
				lock (mDocuments)
					mDocuments.Add(document);

				if (bSendEvent)
					GetLibraryManager().WatchEvents.DoEvent_DocumentAdded(document);
			}

			return true;
		}

		/// <summary>
		/// A file is included only when its directory is not ignored by the watch, its name matches
		/// an include pattern and it matches no ignore pattern.
		/// </summary>
		public bool IsIncludedFile( string fullFilename )
		{
			bool bReturn = false;

			if (GetWatchItem().IgnoreDirectory(Path.GetDirectoryName(fullFilename)) == false &&
					mIncludeFilePatterns.Value.IsFilePatternMatch(Path.GetFileName(fullFilename)) &&
					mIgnoreFilePatterns.Value.IsFilePatternMatch(Path.GetFileName(fullFilename)) == false)
			{
				bReturn = true;
			}

			return bReturn;
		}

		/// <summary>
		/// Checks the watch's default ignore patterns, then this folder's ignore patterns; any
		/// exception during matching counts as ignored.
		/// </summary>
		public bool IsIgnoredFile(string fullFilename)
		{
			try
			{
				//check to see if its a no no desktop or backup config file
				if (GetWatchItem().mDefaultIgnorePatterns.Value.IsFilePatternMatch(Path.GetFileName(fullFilename)))
				{
					return true;
				}

				//ok, now check user list
				if (mIgnoreFilePatterns.Value.IsFilePatternMatch(Path.GetFileName(fullFilename)))
				{
					return true;
				}
			}
			catch
			{
				return true;
			}

			return false;
		}

		#endregion

		#region Status

		/// <summary>
		/// Reloads this folder's options when optionsFilename is exactly its info file. Otherwise,
		/// when the info path lies under the same watch IO path, it forwards to each document,
		/// which loads documents first, and stops at the first that accepts.
		/// </summary>
		internal Boolean ReloadOptions( String optionsFilename )
		{
			// Is this our options?
			if (String.Compare(mPropertiesInfo, optionsFilename, true) == 0)
			{
				TraceMessage.TraceLevel3("Reloading object options", mPropertiesInfo);
				return LoadOptions();
			}

			if (mPropertiesInfo.StartsWith(FileHamsterFilename.GetWatchIOPath(optionsFilename), StringComparison.CurrentCultureIgnoreCase))
			{
				foreach( Document document in GetDocuments() )
				{
					if( document.ReloadOptions(optionsFilename) )
						return true;
				}
			}

			return false;
		}

		#endregion

	}

}
