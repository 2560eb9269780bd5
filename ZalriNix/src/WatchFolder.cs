/*
 * Models one folder inside a watch as a node in a tree of subfolders and documents, whose settings
 * come from its parent folder or, for the root, from the watch item. Each folder's saved state
 * lives under the library's storage location in a mirror of the source path. Load reads that
 * mirror the first time the folder is browsed, and DrillWatchFolderTree walks or grows the tree
 * one path segment at a time. Revision creation, deletion and renaming run as background work
 * behind a progress dialog, and each tree change raises a library watch event.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using ZalriNix.Forms;
using CyroRen.WELRINORResponse;
using CyroRen.Utility;

namespace ZalriNix
{
	public class WatchFolder : WatchItemInheritedOptions
	{
		/// <summary>
		/// Null in a folder built with a null watch item, since both constructors then skip every
		/// field assignment.
		/// </summary>
		private WatchItem mParentWatchItem = null;
		/// <summary>
		/// Null for the root folder of a watch; Owner and GetWatchItemFolder both return this
		/// field.
		/// </summary>
		private WatchFolder mParentWatchFolder = null;
		/// <summary>
		/// Set only once Load has found the storage folder, so GetFolders and GetDocuments keep
		/// retrying Load until then; RenameFolder clears it so the next browse reads from the new
		/// location.
		/// </summary>
		private bool mLoaded = false;

		/// <summary>
		/// Root constructor: the folder stands for the watch path itself, so its relative path is
		/// empty and its inherited options come straight from the watch item.
		/// </summary>
		public WatchFolder( WatchItem parentWatchItem ) : base( parentWatchItem )
		{
			if( parentWatchItem != null )
			{
				mParentWatchItem = parentWatchItem;
				mFullPath = parentWatchItem.WatchPath;
				mRelativePath = "";
			}
		}

		/// <summary>
		/// Child constructor: options inherit from the parent folder. The relative path is the text
		/// after the watch path with backslashes trimmed, e.g. watch path C:\W and fullFilename
		/// C:\W\A\B give "A\B".
		/// </summary>
		public WatchFolder( WatchItem parentWatchItem, WatchFolder parentWatchFolder, string fullFilename ) : base( parentWatchFolder )
		{
			if( parentWatchItem != null )
			{
				mParentWatchItem = parentWatchItem;
				mParentWatchFolder = parentWatchFolder;
				mFullPath = fullFilename;
				mRelativePath = fullFilename.Substring( parentWatchItem.WatchPath.Length ).Trim( "\\".ToCharArray() );
			}
		}

		[Browsable(false)]
		public WatchFolder Owner
		{
			get
			{
				return mParentWatchFolder;
			}
		}

		private string mFullPath = "";
		[Description("Full path of the subfolder within a watch."), Category("Watch")]
		public string FullPath
		{
			get
			{
				return mFullPath;
			}
		}

		private string mRelativePath = "";
		[Description("relative path within the watch."), Category("Watch")]
		public string SubFolder
		{
			get
			{
				return mRelativePath;
			}
		}

		private List<WatchFolder> mSubFolders = new List<WatchFolder>();
		private List<Document> mDocuments = new List<Document>();

		/// <summary>
		/// This function is used to flag all containing items as disabled, typically used during removal events and shutdown events.
		/// </summary>
		internal void Shutdown()
		{
			// Recurses depth first so every loaded descendant is shut down; children that were
			// never loaded are not reached.
			foreach( WatchFolder folder in mSubFolders ) { folder.Shutdown(); }
			foreach( Document document in mDocuments ) { document.Shutdown(); }
		}

		public bool Load( string directory )
		{
			// After a successful load this method does nothing and returns false, so callers such
			// as GetFolders can call it on every access.
			if( mLoaded == false )
			{
				if( directory.StartsWith( GetWatchItem().WatchPath, StringComparison.CurrentCultureIgnoreCase ) )
				{
					string watchDirectory = RevisionFilename.GenerateLibraryWatchContainer( GetWatchItem().FullFilename);
					// The storage path mirrors the source path: library location, then the watch
					// container, then the relative subfolder when there is one.
					string fullyQualifiedPath = Path.Combine( GetLibrary().Location, watchDirectory );
					string subFolderPath = directory.Substring( GetWatchItem().WatchPath.Length ).Trim( "\\".ToCharArray() );
					if( subFolderPath.Length > 0 )
						fullyQualifiedPath = Path.Combine( fullyQualifiedPath, subFolderPath );

					WELRINOR_Ini fileIni = new WELRINOR_Ini( fullyQualifiedPath + "\\WatchFolder.Info" );
					if( fileIni != null )
					{
						try
						{
							// Options are read before the storage folder is checked for existence,
							// and CloseNoSave in the finally block closes the ini without writing
							// it back even if reading throws.
							LoadInheritedOptions( fileIni, "WatchFolder" );
						}
						finally
						{
							fileIni.CloseNoSave();
						}
					}

					if( Directory.Exists( fullyQualifiedPath ) )
					{
						// The lists are rebuilt from disk, so any entries added before the first
						// load are replaced.
						mDocuments = new List<Document>();
						mSubFolders = new List<WatchFolder>();

						// Find sub folders
						string[] folders = Directory.GetDirectories( fullyQualifiedPath, "*.*", SearchOption.TopDirectoryOnly );
						foreach( string folder in folders )
						{
							// Child folders are named by their source path (watch path plus
							// relative path plus folder name), not by their storage path, so later
							// path comparisons work against source paths.
							string parentPart = Path.Combine( GetWatchItem().WatchPath, subFolderPath );
							string fullFilename = Path.Combine( parentPart, Path.GetFileName( folder ) );
							mSubFolders.Add( new WatchFolder( GetWatchItem(), this, fullFilename ) );
						}

						// Find documents
						string[] files = Directory.GetFiles( fullyQualifiedPath, "*.DocumentInfo", SearchOption.TopDirectoryOnly );
						foreach( string file in files )
						{
							// The loaded document is not added here; mDocuments gets entries only
							// through the add methods further down.
							Document.Load( this, file );
						}

						mLoaded = true;
					}
					// Returns true whenever the directory lies under the watch path, even if no
					// storage folder exists yet.
					return true;
				}
			}
			return false;
		}

		public override bool Save()
		{
			string watchDirectory = RevisionFilename.GenerateLibraryWatchContainer( GetWatchItem().FullFilename);
			string fullyQualifiedPath = Path.Combine( GetLibrary().Location, watchDirectory );
			// The relative part is worked out again from mFullPath rather than read from
			// mRelativePath.
			string subFolderPath = mFullPath.Substring( GetWatchItem().WatchPath.Length ).Trim( "\\".ToCharArray() );

			if( subFolderPath.Length > 0 )
				fullyQualifiedPath = Path.Combine( fullyQualifiedPath, subFolderPath );

			WELRINOR_Ini fileIni = new WELRINOR_Ini();
			if( fileIni != null )
			{
				try
				{
					SaveInheritedOptions( fileIni, "WatchFolder" );
				}
				finally
				{
					// Writing happens in the finally block, so the ini file is saved and closed
					// even if SaveInheritedOptions throws.
					fileIni.Save( fullyQualifiedPath + "\\WatchFolder.Info" );
					fileIni.Close();
				}
			}

			return true;
		}

		public bool DeleteFolder()
		{
			ProgressDialog dlg = new ProgressDialog(
				"Removing Folder",
				"Please wait while FileHamster removes the folder",
				new DoWorkEventHandler(DeleteFolder_Worker),
				null,
				false
				);

			DialogResult result = dlg.ShowDialog();
			// Only a Cancel dialog result gives false; the worker's e.Result is not read here.
			if( result == DialogResult.Cancel )
				return false;
			return true;
		}

		public void DeleteFolder_Worker( object sender, DoWorkEventArgs e )
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			try
			{
				// Progress reporting has its own empty catch so that a failure while building or
				// sending the label cannot stop the deletion.
				try
				{
					string progressReport = GetWatchItem().FullFilename;
					// Shows the path relative to the watch, e.g. "\A\B", and falls back to the
					// watch's file name for the root folder.
					if( mFullPath.Length > GetWatchItem().WatchPath.Length )
						progressReport = mFullPath.Substring( GetWatchItem().WatchPath.Length );
					worker.ReportProgress( 0, progressReport );
				}
				catch {}

				// The folder is first taken out of its parent's list, which raises the deleted
				// event, and only then is its storage removed.
				if( mParentWatchFolder != null )
					mParentWatchFolder.RemoveSubFolder( this );
				FileIO.DeleteDirectory( RevisionFilename.GenerateRevisionStorageLocation( this ) );

				mSubFolders.Clear();
				mDocuments.Clear();

				e.Result = true;
			}
			catch
			{
				// Any failure in the removal or deletion steps lands here, is shown to the user,
				// and sets the worker result to false.
				string location = "Location: " + RevisionFilename.GenerateLibraryWatchContainer( mFullPath );
				MWResponse.TellError( "Failed to delete the watch's backup documents.", location );
				e.Result = false;
			}
		}

		public bool RenameFolder( string newFullPath )
		{
			bool problems = false;

			string oldFullPath = mFullPath;
			// The old storage location must be computed before the path fields change, and the new
			// one after, because both come from this folder's current state.
			string oldStorageLocation = RevisionFilename.GenerateRevisionStorageLocation( this );

			mFullPath = newFullPath;
			mRelativePath = newFullPath.Substring( GetWatchItem().WatchPath.Length ).Trim( "\\".ToCharArray() );
			mLoaded = false;

			string newStorageLocation = RevisionFilename.GenerateRevisionStorageLocation( this );
			if( FileIO.RenameDirectory( oldStorageLocation, newStorageLocation, true ) == false )
				problems = true;

			// The renamed event fires even when moving the storage directory failed; only the
			// return value reports that failure.
			GetLibraryManager().WatchEvents.DoEvent_WatchFolderRenamed( this, oldFullPath, newFullPath );

			if( problems )
				return false;

			return true;
		}

		internal void MountPluginOptions( Plugin plugin, CoreInheritedOptions fallback )
		{
			// Only plugins that apply to folders
			if( ( plugin != null ) && ( ( plugin.PluginLevel & ePluginLevel.Folders ) != 0 ) )
			{
				PluginOptions options = plugin.CreateOptions( fallback );
				if( options != null )
				{
					AddPluginOptions( options );

					// Recurse
					foreach( WatchFolder subFolder in mSubFolders )
						subFolder.MountPluginOptions( plugin, this );
					foreach( Document subDocument in mDocuments )
						subDocument.MountPluginOptions( plugin, this );
				}
			}
		}

		internal void UnmountPluginOptions( Plugin plugin )
		{
			// Only plugins that apply to folders
			if( ( plugin != null ) && ( ( plugin.PluginLevel & ePluginLevel.Folders ) != 0 ) )
			{
				Type t = plugin.GetOptionsType();
				if( t != null )
				{
					// Removal is by options type, mirroring MountPluginOptions, and the same
					// folder-level check applies.
					RemovePluginOptions( t );

					// Recurse
					foreach( WatchFolder subFolder in mSubFolders )
						subFolder.UnmountPluginOptions( plugin );
					foreach( Document subDocument in mDocuments )
						subDocument.UnmountPluginOptions( plugin );
				}
			}
		}

		internal Document CreateDocument( string documentFullFilename )
		{
			if( documentFullFilename.StartsWith( FullPath, StringComparison.CurrentCultureIgnoreCase ) )
			{
				// Any missing intermediate folders are created and added, each raising its own
				// added event, before the document is attached.
				WatchFolder owningFolder = CreateWatchFolderTree( Path.GetDirectoryName( documentFullFilename ) );
				if( owningFolder != null )
				{
					Document document = Document.CreateDocument( owningFolder, documentFullFilename );
					if( document != null )
					{
						// The document joins the list of the folder that owns it, which may be a
						// descendant of this one rather than this folder.
						owningFolder.mDocuments.Add( document );
						GetLibraryManager().WatchEvents.DoEvent_DocumentAdded( document );
						return document;
					}
				}
			}
			else
			{
				// Only the path-prefix failure is traced; a null owning folder or document simply
				// returns null.
				TraceMessage.TraceLevel1( documentFullFilename, "Failed to create document - The document's path is not within the watch." );
			}
			return null;
		}

		public List<WatchFolder> GetFolders()
		{
			Load( FullPath );
			// Returns a copy, so callers can iterate it while the tree changes underneath.
			return new List<WatchFolder>( mSubFolders );
		}

		public List<Document> GetDocuments()
		{
			Load( mFullPath );

			List<Document> documents = new List<Document>();
			documents.AddRange( mDocuments );
			return documents;
		}

		/// <summary>
		/// Used for querying our revisions for displaying the revisions.
		/// </summary>
		public override List<Revision> GetContainedRevisions()
		{
			List<Revision> revisions = new List<Revision>();

			// Try to add all of our sub folder revisions
			foreach( WatchFolder wf in mSubFolders )
			{
				List<Revision> subList = wf.GetContainedRevisions();
				foreach( Revision r in subList )
					revisions.Add( r );
			}

			// Try to add all of our revisions
			foreach( Document d in mDocuments )
			{
				List<Revision> subList = d.GetContainedRevisions();
				foreach( Revision r in subList )
					revisions.Add( r );
			}

			return revisions;
		}

		public Document GetDocument( string fullFilename )
		{
			// The first pass matches only documents already in memory, by either the source or the
			// short name, ignoring case.
			foreach( Document document in mDocuments )
			{
				if( string.Compare( document.SourceFullFilename, fullFilename, true ) == 0 )
					return document;
				if ( string.Compare(document.ShortFullFilename, fullFilename, true ) == 0 )
					return document;
			}

			WatchFolder owningFolder = GetWatchFolderTree( Path.GetDirectoryName( fullFilename ) );
			// The disk fallback applies only when the file sits directly in this folder; files in
			// subfolders are not looked up from here.
			if( owningFolder == this )
			{
				string query = Document.GenerateDocumentInfoFilename( this, fullFilename );
				if( FileIO.FileExists( query ) )
				{
					return Document.Load( this, query );
				}
			}

			return null;
		}
		
		public Document GetDocumentByDetectedTempFile( string tempFilename )
		{
			foreach( Document document in mDocuments )
			{
				// Documents with no detected temp name are skipped, so an empty query never
				// matches them. The search then continues depth first through loaded subfolders.
				if( document.DetectedTempFilename.Length > 0 )
				{
					if( string.Compare( document.DetectedTempFilename, tempFilename, true ) == 0 )
						return document;
				}
			}

			foreach( WatchFolder subFolder in mSubFolders )
			{
				Document document = subFolder.GetDocumentByDetectedTempFile( tempFilename );
				if( document != null )
					return document;
			}

			return null;
		}

		/// <summary>
		/// Called when a watch folder is to be updated (Takes place on a background thread))
		/// </summary>
		/// <param name="sourceFullFilenames"></param>
		public bool CreateInitialRevision( List<string> sourceFullFilenames )
		{
			DelayedProgressDialog dlg = new DelayedProgressDialog(
				"Updating revisions...",
				"Please wait while FileHamster creates the initial revisions",
				new DoWorkEventHandler( CreateInitialRevision_Worker ),
				sourceFullFilenames,
				true
				);

			DialogResult result = dlg.ShowDialog();
			if( result == DialogResult.Cancel )
				return false;
			return true;
		}

		internal void CreateInitialRevision_Worker( object sender, DoWorkEventArgs e )
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			List<string> sourceFullFilenames = e.Argument as List<string>;

			bool cancelled = false;
			GetLibraryManager().WatchEvents.DoEvent_WatchFolderInitialRevisionBefore( this );
			bool previousPromptOption = ShowCommentPrompt;
			ShowCommentPrompt = false;

			try
			{
				double sentFiles = 0;
				foreach( string sourceFilename in sourceFullFilenames )
				{
					if( FileIO.Verify( sourceFilename ) )
					{
						if( worker.CancellationPending == true )
						{
							cancelled = true;
							break;
						}
						// sentFiles is a double, so this is a fractional division: the third of
						// four files reports 2/4*100 = 50. Files that fail Verify still count in
						// the total but never advance sentFiles.
						int progressPercent = (int)( ( sentFiles / ( sourceFullFilenames.Count ) ) * 100 );
						worker.ReportProgress( progressPercent, Path.GetFileName( sourceFilename ) );

						sentFiles++;

						WatchFolder owningFolder = CreateWatchFolderTree( Path.GetDirectoryName( sourceFilename ) );
						if( owningFolder != null )
						{
							// A false result from the owning folder, such as for an ignored or
							// unwatched file, also marks the run as cancelled, but the loop goes
							// on to the remaining files.
							if( owningFolder.CreateInitialRevision( sourceFilename ) == false )
								cancelled = true;
						}
					}
					else
					{
						TraceMessage.TraceLevel1( sourceFilename, "Could not create a revision because this file exceeded filename length requirements" );
					}
				}
			}
			finally
			{
				ShowCommentPrompt = previousPromptOption;
				GetLibraryManager().WatchEvents.DoEvent_WatchFolderInitialRevisionAfter( this );
			}

			if( cancelled )
			{
				e.Result = false;
				return;
			}

			e.Result = true;
		}

		public bool CreateInitialRevision( string sourceFullFilename )
		{
			// Ignored files always return false. A known document gets a new, saved revision only
			// when the file on disk is newer than its last revision, and returns true either way.
			if( IsIgnoredFile( sourceFullFilename ) == false )
			{
				Document document = GetDocument( sourceFullFilename );
				if( document != null )
				{
					FileInfo fi = new FileInfo( sourceFullFilename );
					if( ( fi.Exists == true ) && ( fi.LastWriteTime > document.LastRevisionTimestamp ) )
					{
						document.NewRevision();
						document.Save();
					}
					else
					{
						TraceMessage.TraceLevel2( sourceFullFilename, "CreateInitialRevision ignored due to intial revision already existing" );
					}
					return true;
				}
				else if( ( IsWatchedFile( sourceFullFilename ) == false ) && ( AskMeAsIGoPrompt == true ) )
				{
					// For an unwatched file with the prompt enabled, the event is raised first and
					// the watch check below is then run again.
					GetLibraryManager().WatchEvents.DoEvent_AskMeAsIGoFile( GetWatchItem(), sourceFullFilename );
				}

				if( IsWatchedFile( sourceFullFilename ) == true )
				{
					document = CreateDocument( sourceFullFilename );
					if( document != null )
					{
						// A newly created document gets its first revision here without a Save
						// call in this method.
						document.NewRevision();
						return true;
					}
				}
			}

			return false;
		}

		public override bool ExpireOldRevisions()
		{
			bool problems = false;

			// GetFolders loads subfolders as needed, while documents come from the current list;
			// only the subfolder results feed the returned value.
			foreach( WatchFolder subFolder in GetFolders() )
			{
				if( subFolder.ExpireOldRevisions() == false )
					problems = true;
			}

			foreach( Document document in mDocuments )
			{
				document.ExpireOldRevisions();
			}

			if( problems )
				return false;
			return true;
		}

		public WatchFolder GetWatchFolderTree( string path )
		{
			return DrillWatchFolderTree( path, false );
		}

		public WatchFolder CreateWatchFolderTree( string path )
		{
			return DrillWatchFolderTree( path, true );
		}

		private WatchFolder DrillWatchFolderTree( string path, bool bCreateNewFolders )
		{
			WatchFolder foundWatchFolder = null;
			if( path != null )
			{
				// Worked example: with FullPath C:\W\A and path C:\W\A\B\C, the prefix is C:\W\A\
				// (7 characters). The next backslash, at index 8, cuts the query to C:\W\A\B. That
				// child is found or, when creating is allowed, made and added, and the search
				// repeats from it until a folder's FullPath equals the path.
				if( string.Compare( path, FullPath, true ) == 0 )
				{
					foundWatchFolder = this;
				}
				else
				{
					string prefix = FullPath + "\\";
					if( path.StartsWith( prefix, StringComparison.CurrentCultureIgnoreCase ) )
					{
						string query = path;
						int atPos = path.IndexOf( "\\", prefix.Length );
						// With no further backslash the whole path is the next segment, so the
						// child found or made at this step ends the search on its next call.
						if( atPos > 0 )
							query = query.Remove( atPos );

						foreach( WatchFolder subTree in GetFolders() )
						{
							if( string.Compare( subTree.FullPath, query, true ) == 0 )
							{
								foundWatchFolder = subTree;
								break;
							}
						}

						// In lookup mode a missing segment leaves the result null, so the whole
						// search returns null.
						if( foundWatchFolder == null )
						{
							if( bCreateNewFolders == true )
							{
								foundWatchFolder = new WatchFolder( mParentWatchItem, this, query );
								AddSubFolder( foundWatchFolder );
							}
						}
						if( foundWatchFolder != null )
							foundWatchFolder = foundWatchFolder.DrillWatchFolderTree( path, bCreateNewFolders );
					}
				}
			}

			return foundWatchFolder;
		}

		internal bool RemoveSubFolder( WatchFolder folder )
		{
			if( folder != null )
			{
				mSubFolders.Remove( folder );
				// The deleted event is raised even if the folder was not in the list.
				GetLibraryManager().WatchEvents.DoEvent_WatchFolderDeleted( folder );
			}
			return true;
		}

		internal bool AddSubFolder( WatchFolder folder )
		{
			if( folder != null )
			{
				mSubFolders.Add( folder );
				GetLibraryManager().WatchEvents.DoEvent_WatchFolderAdded( folder );
			}
			return true;
		}

		internal bool RemoveDocument( Document document )
		{
			if( document != null )
			{
				mDocuments.Remove( document );
				GetLibraryManager().WatchEvents.DoEvent_DocumentDeleted( document );
			}
			return true;
		}

		internal bool AddDocument( Document document )
		{
			return AddDocument( document, true );
		}

		internal bool AddDocument( Document document, bool bSendEvent )
		{
			if ( document != null )
			{
				// No duplicate check is made; adding the same document twice lists it twice.
				mDocuments.Add( document );
				if ( bSendEvent )
					GetLibraryManager().WatchEvents.DoEvent_DocumentAdded( document );
			}
			return true;
		}		

		internal bool IsWatchedFile( string fullFilename )
		{
			// Matches on the file name alone, not on the directory.
			return mWatchFilePatterns.Value.IsFilePatternMatch( Path.GetFileName( fullFilename ) );
		}

		internal bool IsIgnoredFile( string fullFilename )
		{
			// If our default ignore patterns match, then immediately say this is an ignored file
			if( mDefaultIgnorePatterns.Value.IsFilePatternMatch( Path.GetFileName( fullFilename ) ) )
				return true;

			// If our ignore patterns match, then immediately say this is an ignored file
			if( mIgnoreFilePatterns.Value.IsFilePatternMatch( Path.GetFileName( fullFilename ) ) )
				return true;

			return false;
		}

		/// <summary>
		/// Returns back the library manager that this watch folder is attached to
		/// </summary>
		public LibraryManager GetLibraryManager()
		{
			return mParentWatchItem.GetLibraryManager();
		}

		/// <summary>
		/// Returns back the GetLibrary that we are associated with.
		/// </summary>
		public Library GetLibrary()
		{
			return mParentWatchItem.GetLibrary();
		}

		/// <summary>
		/// Returns back the watch item that this folder is part of
		/// </summary>
		public WatchItem GetWatchItem()
		{
			return mParentWatchItem;
		}

		/// <summary>
		/// Grabs our parent "owning" folder, can be null if its the root folder of the watch folder
		/// </summary>
		public WatchFolder GetWatchItemFolder()
		{
			return mParentWatchFolder;
		}
	}
}
