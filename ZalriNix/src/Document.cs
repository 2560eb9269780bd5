using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using ZalriNix.Forms;

namespace ZalriNix
{
	/// <summary>
	/// Summary description for Backup Item.
	/// </summary>
	public class Document : DocumentInheritedOptions
	{
        private ZalriNix.Subfolder mParent;
        private string mSourceFullFilename = "";
        private string mShortFullFilename = "";
        private string mRenamedTempFilename = "";
        private long mLastKnownFileSize;
        private bool mObjectExistsInLibrary;
        private string mDescription = "";
        private DateTime mLastRevisionTimestamp = new DateTime(1,1,1);
        private DateTime mLastFileInfoTimestamp = new DateTime(1,1,1);
        private int mNewRevisionTimerRestartRequest = 0;
        private System.Threading.Timer mNewRevisionTimer;
        private object mNewRevisionTimerLock = new object();
        private System.Threading.Timer mDeleteTimer;
        private System.Threading.Timer mEnableEventsTimer;
        private bool mHaltEvents = false;

        [Browsable(false)]
        public bool ObjectExistsInLibrary
        {
            get { return mObjectExistsInLibrary; }
            set {
                mObjectExistsInLibrary = value;
                if(mObjectExistsInLibrary && mParent != null)
                    mParent.ObjectExistsInLibrary = true;
            }
        }
        [Browsable(false)]
        public bool IsLocked { get { return GetLibraryManager().IsLockedCallback != null ? GetLibraryManager().IsLockedCallback(this.SourceFullFilename) : false; } }
        [Browsable(false)]
        public bool IsLockedByMe { get { return GetLibraryManager().IsLockedByMeCallback != null ? GetLibraryManager().IsLockedByMeCallback(this.SourceFullFilename) : false; } }
        [Browsable(false)]
        public Subfolder Parent { get { return mParent; } }

        public LibraryManager GetLibraryManager()
        {
        	return mParent.GetLibraryManager();
        }
        public Library GetLibrary()
        {
        	return mParent.GetLibrary();
        }
        public WatchItem GetWatchItem()
        {
        	return mParent.GetWatchItem();
        }
        public Subfolder GetSubfolder()
        {
        	return mParent;
        }

        [Category("Document"), Description("Original source file of this document.")]
        public string SourceFullFilename { get { return mSourceFullFilename; } }
        [Browsable(false)]
        internal string ShortFullFilename
		{
			get { return mShortFullFilename; }
			set
			{
				string shortFullFilename = mShortFullFilename;
				this.SetShortFullFilename(value);
				// Saved only when the stored name changed: the watcher sets it on every change event,
				// also while a restore or a revision writes the info file.
				if(mShortFullFilename != shortFullFilename)
					Save();
			}
		}
        [Browsable(false)]
        public string DetectedTempFilename
        {
            get { return mRenamedTempFilename; }
            set { mRenamedTempFilename = value; }
        }
        [Browsable(false)]
        public bool DelayedRevisionPending
        {
            // True only while a timer is pending and a minimum spacing between revisions is in
            // force.
            get { return this.TimeDelayBetweenRevisions != TimeSpan.Zero && mNewRevisionTimer != null; }
        }
        
        [Category("Document"), Description("Timestamp of the most recent revision.")]
        public DateTime LastRevisionTimestamp { get { return mLastRevisionTimestamp; } }
        [Category("Document"), Description("Timestamp of the most recent revision file.")]
        public DateTime LastFileInfoTimestamp { get { return mLastFileInfoTimestamp; } }
        [Category("Document"), Description("Description of this document. This will be the displayed name in the tree view.")]
        public string Description
        {
			get { return mDescription; }
			set
			{
				mDescription = value;
				Save();
			}
        }
        [Category("Document"), Description("Indicates if the source file exists.")]
        public bool SourceFileExists {
			get { return FileIO.FileExists(mSourceFullFilename); }
        }

        private string mPropertiesInfo;
        [Browsable(false)]
        public string PropertiesInfo
        {
			get { return mPropertiesInfo; }
			set { mPropertiesInfo = value; }
        }

        public Document(Subfolder parent) : base(parent)
		{
            mParent = parent;
            mNewRevisionTimer = null;
            mDeleteTimer = null;
            mEnableEventsTimer = null;
        }
        internal void Shutdown()
        {
            this.ForceRevisionOfAllDelayedWatches();
        }

		public static Document CreateDocument(Subfolder parent, string sourceFullFilename)
		{
			return CreateDocument(parent, sourceFullFilename, "");
		}

		public static Document CreateDocument(Subfolder parent, string sourceFullFilename, string description)
		{
			// Make sure source file is within the subfolder
			if (sourceFullFilename.StartsWith(parent.FullPath, StringComparison.CurrentCultureIgnoreCase))
			{
	            FileInfo fi = new FileInfo(sourceFullFilename);
	            if (fi.Exists)
	            {
	                // Zero-length files and files marked Hidden, Temporary or System are rejected
	                // unless the watch item allows hidden and system files, which lifts both
	                // rules.
	                if(fi.Length > 0 || parent.GetWatchItem().RevisionHiddenAndSystemFiles)
	                {
	                    FileAttributes attributes = FileAttributes.Hidden | FileAttributes.Temporary | FileAttributes.System;
	                    bool revisionFile = (attributes & fi.Attributes) == 0;
	                    revisionFile |= parent.GetWatchItem().RevisionHiddenAndSystemFiles;
	                    
	                    if(revisionFile)
	                    {
							Document newDocument = new Document(parent);
							newDocument.PropertiesInfo = GenerateDocumentInfoFilename(parent, sourceFullFilename);
							newDocument.mSourceFullFilename = sourceFullFilename;
							newDocument.mShortFullFilename = "";
							newDocument.mDescription = description;
							newDocument.mLastRevisionTimestamp = new DateTime(1,1,1);
							newDocument.mLastFileInfoTimestamp = new DateTime(1,1,1);

							// If Document properties is too large to fit into the repository, we can't do it.
							if(newDocument.VerifyDocumentRepositoryPath())
							{
								newDocument.Save();
								return newDocument;
							}
							
						}
						else
						{
							TraceMessage.TraceLevel2(sourceFullFilename,"Not revisioned because file is {Hidden, System, or Temporary}");
						}
					}
					else
					{
						TraceMessage.TraceLevel2(sourceFullFilename,"Not revisioned because the file is zero length");
					}
				}
				else
				{
					TraceMessage.TraceLevel2(sourceFullFilename,"Not revisioned because file is missing");
				}
			}
			else
			{
				TraceMessage.TraceLevel2(sourceFullFilename,"Not revisioned because it is not within the path of the watch");
			}
			return null;
		}
		public void SetShortFullFilename(string shortFullFilename)
		{
			// Stored only when both names are non-empty and differ, ignoring case, from the source
			// name; otherwise the previous value stays.
			if(mSourceFullFilename.Length > 0 && shortFullFilename.Length > 0 && string.Compare(shortFullFilename,mSourceFullFilename,true) != 0)
			{
				mShortFullFilename = shortFullFilename;
			}
		}

		internal void MountPluginOptions(Plugin plugin, CoreInheritedOptions fallback)
		{
			if(plugin != null && ((plugin.PluginLevel & PluginLevel.Document) != 0))
			{
				PluginOptions options = plugin.CreateOptions(fallback, this);
				if(options != null)
				{
					this.AddPluginOptions(options);
				}
			}
		}

        internal void UnmountPluginOptions(Plugin plugin)
        {
            if (plugin != null && ((plugin.PluginLevel & PluginLevel.Document) != 0))
            {
                System.Type pluginOptionsType = plugin.GetOptionsType();
                if (pluginOptionsType != null)
                {
                    this.RemovePluginOptions(pluginOptionsType);
                }
            }
        }

        public static Document Load(Subfolder parent, string DocumentInfoFullFilename)
		{
			Document newDocument = Load(parent, DocumentInfoFullFilename, "Document");
			parent.AddDocument(newDocument, false);
			return newDocument;
		}
		
		private static Document Load(Subfolder parent, string DocumentInfoFullFilename, string documentSection)
		{
			Document newDocument = new Document(parent);
			newDocument.PropertiesInfo = DocumentInfoFullFilename;

			if(newDocument.LoadOptions())
				newDocument.ObjectExistsInLibrary = true;
			
			return newDocument;
		}
		internal bool LoadOptions()
		{
			if(this.VerifyDocumentRepositoryPath() && File.Exists(mPropertiesInfo))
			{
				WELRINOR_Ini iniDocumentInfo = new WELRINOR_Ini(mPropertiesInfo);
				if(iniDocumentInfo != null)
				{
					try
					{
						// Only the file name is taken from the ini file and joined to the parent's
						// path, so the stored directory part is ignored.
						mSourceFullFilename = Path.Combine(mParent.FullPath, Path.GetFileName(iniDocumentInfo.GetString("Document", "SourceFullFilename")));
						if(iniDocumentInfo.KeyExist("Document", "ShortFullFilename"))
							mShortFullFilename = Path.Combine(mParent.FullPath, Path.GetFileName(iniDocumentInfo.GetString("Document", "ShortFullFilename")));
						
						mDescription = iniDocumentInfo.GetString("Document", "Description");
						if(iniDocumentInfo.KeyExist("Document", "LastRevisionTimestamp"))
						{
							try
							{
								mLastRevisionTimestamp = Convert.ToDateTime(iniDocumentInfo.GetString("Document", "LastRevisionTimestamp"));

                                if (iniDocumentInfo.KeyExist("Document", "LastFileInfoTimestamp"))
                                    mLastFileInfoTimestamp = Convert.ToDateTime(iniDocumentInfo.GetString("Document", "LastFileInfoTimestamp"));
                                else
                                    mLastFileInfoTimestamp = new DateTime(1,1,1);
							}
							catch
							{
								mLastRevisionTimestamp = new DateTime(1,1,1);
								mLastFileInfoTimestamp = new DateTime(1,1,1);
							}
						}
	                    
						LoadInheritedOptions(iniDocumentInfo, "Document");
	
						return true;
					}
					finally
					{
						iniDocumentInfo.CloseNoSave();
					}
				}
			}
			else
				mSourceFullFilename = Utilities.GetOriginalDocumentFilename(this.PropertiesInfo);

			return false;
		}
        public bool VerifyDocumentRepositoryPath()
        {
	        // 260 is the Windows MAX_PATH limit. The info file, a sample revision name and its
	        // comment name must all stay under it.
	        if (mPropertiesInfo.Length >= 260)
	        {
				TraceMessage.TraceLevel1(mPropertiesInfo, "Error - DocumentInfo will exceed 260 characters");
				return false;
	        }

            RevisionFilename rf = RevisionFilename.CreateRevisionFilename(this, Protected, DateTime.Now);
			if (rf != null)
			{
				if (rf.FullFilename.Length >= 260)
				{
					TraceMessage.TraceLevel1(rf.FullFilename, "Error - Revision filename will exceed 260 characters");
					return false;
				}
	
				if (rf.GetCommentFilename().Length >= 260)
				{
					TraceMessage.TraceLevel1(rf.GetCommentFilename(), "Error - Revision comment will exceed 260 characters");
					return false;
				}
			}
			else
				return false;

			return true;
        }

        internal static string GenerateDocumentInfoFilename(Subfolder subfolder, string sourceFullFilename)
		{
			string rootLocation = subfolder.GetLibrary().Location;
			string watchContainerPath = RevisionFilename.GenerateLibraryWatchContainer(subfolder.GetWatchItem().FullFilename);
			string location = Path.Combine(rootLocation,watchContainerPath);
			// The info file mirrors the source's path relative to the watch root; e.g. watch C:\w
			// and source C:\w\a\b.txt give a\b.txt.DocumentInfo under the watch container.
			string relativeSourcePath = sourceFullFilename.Substring(subfolder.GetWatchItem().WatchPath.Length).Trim(Path.DirectorySeparatorChar);
			string documentInfoFile = relativeSourcePath + ".DocumentInfo";
            return Path.Combine(location,documentInfoFile);
		}

		public override bool Save()
		{
			if(this.VerifyDocumentRepositoryPath())
			{
				WELRINOR_Ini iniDocumentInfo = new WELRINOR_Ini();
				if(iniDocumentInfo != null)
				{
					try
					{
						this.Save(iniDocumentInfo, "Document");
					}
					finally
					{
						// Written in finally, so the file is saved even if filling the ini throws,
						// possibly with partial content.
						iniDocumentInfo.Save(GenerateDocumentInfoFilename(GetSubfolder(), SourceFullFilename));
						iniDocumentInfo.Close();
					}
				}
				ObjectExistsInLibrary = true;
			}
			return true;
		}

		public bool Save(WELRINOR_Ini ini, string documentSection)
		{
			ini.PutString(documentSection, "SourceFullFilename", mSourceFullFilename);
			if(mShortFullFilename.Length > 0)
				ini.PutString(documentSection, "ShortFullFilename", mShortFullFilename);

			ini.PutString(documentSection, "Description", mDescription);
			ini.PutString(documentSection, "LastRevisionTimestamp", mLastRevisionTimestamp.ToString());
            ini.PutString(documentSection, "LastFileInfoTimestamp", mLastFileInfoTimestamp.ToString());

            this.SaveInheritedOptions(ini, documentSection);
			return true;
		}

		internal bool ShutdownAllTimers()
		{
			bool rval = false;

			if(this.ShutdownNewRevisionTimer())
				rval = true;
			
			if(this.ShutdownDeleteTimer())
				rval = true;

			if(this.ShutdownEnableEventsTimer())
				rval = true;
			
			return rval;
		}
		internal bool ShutdownNewRevisionTimer()
		{
			lock(mNewRevisionTimerLock)
			{
				if(mNewRevisionTimer != null)
				{
					mNewRevisionTimer.Dispose();
					mNewRevisionTimer = null;
					return true;
				}
			}
			return false;
		}
		internal bool ShutdownDeleteTimer()
		{
			if(mDeleteTimer != null)
			{
				mDeleteTimer.Dispose();
				mDeleteTimer = null;
				return true;
			}
			return false;
		}
		internal bool ShutdownEnableEventsTimer()
		{
			if(mEnableEventsTimer != null)
			{
				mEnableEventsTimer.Dispose();
				mEnableEventsTimer = null;
				mHaltEvents = false;
				return true;
			}
			return false;
		}

        public bool DeleteDocument()
        {
            if (Utilities.ConfirmNetworkDelete(this))
            {
                this.ShutdownAllTimers();
                DelayedProgressDialog dlg = new DelayedProgressDialog("Removing Document",
                    "Please wait while FileHamster removes the document\n" + this.SourceFullFilename,
                    new DoWorkEventHandler(DeleteDocument_Worker), null, false);

                DialogResult result = dlg.ShowDialog();
                if (result == DialogResult.Cancel)
                    return false;
            }
            return true;
        }
		/// <summary>
		/// Backgound Thread
		/// </summary>
		public void DeleteDocument_Worker(Object sender, DoWorkEventArgs e)
		{
			BackgroundWorker bw = sender as BackgroundWorker;

			try
			{
				bool cancelSignaled = false;
			
				// Delete the original too if it doesn't exist. This should never be necessary,
				// but it seems like people manage to get it missing occasionally
				// It shouldn't be able to remove the document from the library if the original still exists....
				if(!FileIO.FileExists(mSourceFullFilename))
				{
					if(mParent != null)
						mParent.RemoveDocument(this);
				}
				else
				{
					// However - this is important to notify the library that the original backup no longer resides in the library!
					this.ObjectExistsInLibrary = false;
					mLastRevisionTimestamp = new DateTime(1,1,1);
					mLastFileInfoTimestamp = new DateTime(1,1,1);
				}
				
				
				List<Revision> revisions = this.GetRevisions();
				if(revisions != null)
				{
					foreach(Revision rev in revisions)
					{
						if(bw.CancellationPending)
						{
							cancelSignaled = true;
							break;
						}
						rev.DeleteRevision();
					}
					
					if(!cancelSignaled)
					{
		                FileIO.DeleteFile(GenerateDocumentInfoFilename(this.Parent, this.SourceFullFilename));
						
						// Delete any orphaned directory watch folders
						WatchItem wi = this.GetWatchItem();
						if( wi != null && !wi.IsDirectoryWatch)
						{
							wi.DeleteWatchItem();
						}

                        e.Result = true;    // return value
					}
				}

				GetLibraryManager().WatchEvents.DoEvent_DocumentUpdated(this);
			}
			catch
			{
				string comment = "Location: " + RevisionFilename.GenerateRevisionStorageLocation(this);
				CyroRen.WELRINORResponse.MWResponse.TellError("Failed to remove the document's backups from FileHamster", comment);
				e.Result = false;   // return value
			}
        }
        public bool RenameDocument(string newFullFilename)
        {
            bool anyRevisionRenamesFailed = false;
            try
            {
                // Events stay halted through the rename so the watcher does not treat the renamed
                // file as a new or deleted document; the finally block re-enables them only after
                // a 100 ms timer.
                mHaltEvents = true;
                List<Revision> revisions = GetRevisions();

                string oldDocumentInfo = GenerateDocumentInfoFilename(this.GetSubfolder(), mSourceFullFilename);
                string oldFilename = this.mSourceFullFilename;
                // The old DocumentInfo path is captured before the source name changes, because
                // the path is derived from the source filename and Save writes to the new
                // location.
                mSourceFullFilename = newFullFilename;
                mShortFullFilename = "";

                Save();

				GetLibraryManager().WatchEvents.DoEvent_DocumentRenamed(this, oldFilename, newFullFilename);
             
				// Now rename the revisions to match
                foreach (Revision rev in revisions)
                {
                    if (!rev.RenameRevision())
                        anyRevisionRenamesFailed = true;
                }

                // Delete the original document info since it won't be more reachable
                FileIO.DeleteFile(oldDocumentInfo);
                
            }
            finally
            {
                // Presense of the rename timer signals that we should not process events.
                // We don't turn off the timer right away here because later is seems we get notifications
                // of change occuring _after_ the rename.  The UI thread is really the only to check
                // for when this particuler operation has completed because that's where the important
                // change notifications are received (before we even get here).
                // Allow for a certain amount of time to pass before we enable event handling again.
                // Of course if we have to prompt the user about failed renames, this won't matter since
                // since the user can take a long time to answer the prompt.  What about a missing file that
                // causes a freeze and a long delay in generating/ack notification?
                EnableEvents_StartTimer();
            }

			if(anyRevisionRenamesFailed)
		        return false;			

            return true;
        }

		public bool NewRevision(bool bShowBubble)
		{
			return NewRevision("",bShowBubble);
		}
		public bool NewRevision(string comment, bool bShowBubble)
		{
			bool rval = false;
			try
			{
				if(!mHaltEvents)
				{
					FileInfo fi = new FileInfo(mSourceFullFilename);
					
					if(IsFileSizeWithinMaxSize(fi))
	                {
		                // Skips the copy unless the file was written after the last revision, so
		                // repeated change events for one save make one revision.
		                if(fi.Exists && fi.LastWriteTime > this.LastRevisionTimestamp)
		                {
		                    Revision rev = Revision.CreateRevision(this, comment, bShowBubble);
		                    if(rev != null)
		                    {
		                        rval = true;
		                        mLastRevisionTimestamp = rev.RevisionTimestamp;
		                        mLastFileInfoTimestamp = rev.FileInfo.LastWriteTime;
		                        // Save runs before ExpireOldRevisions, so the stored timestamps
		                        // already point at the new revision when older ones are pruned.
		                        Save();   // Exclusive mutex generation
		                        ExpireOldRevisions(); // Exclusive mutex generation
		                        rval = true;
		                    }
		                }
		                else
		            	{
		            		TraceMessage.TraceLevel2(mSourceFullFilename, "Revision Skipped because it is already up-to-date.");		            		
		            	}
		            }
		            else
		            {
						TraceMessage.TraceLevel3(mSourceFullFilename,"Revision Ignored because it exceeds MaxSize.");		            	
		            }
				}
				else
				{
					TraceMessage.TraceLevel3(mSourceFullFilename,"Revision Ignored because HaltEvents has been enabled.");
				}
			}
			finally
			{
				// Following block is no longer an exclusive mutex, it's reactivating the revision timer
	            // Have to make sure it's not generated until after it's complete
	            // Atomically, on exit of this code block, I'm checking to see if there is a lock on
	            // mNewRevisionTimer - if so, someone has attempted to use the timer while the mutex
	            // was held and they may have missed a potential signaling.
	            // That is, they tried to re-up the timer when we were still checking to see what the
	            // state of the world was.  This function is smart enough to do that - but we have to be
	            // aware that this has happened so we can restart the timer.  Obviously shutting the timer
	            // back down would not be helpful at this point.  Since we'll get another chance to spend
	            // some time in this function - we can safely bail out right now.
				lock(mNewRevisionTimerLock)
				{
					// A restart request recorded while this lock was held is applied here instead
					// of shutting the timer down; it is cleared after use so the next pass falls
					// through to shutdown.
					if(mNewRevisionTimer != null && mNewRevisionTimerRestartRequest != 0)
					{
				        mNewRevisionTimer.Change(mNewRevisionTimerRestartRequest, 0);
						TraceMessage.TraceLevel3(mSourceFullFilename,"Revision timer(" + (mNewRevisionTimerRestartRequest).ToString() + "ms) Delayed Restart Granted");
				        mNewRevisionTimerRestartRequest = 0;
					}
					else
					{
						// Otherwise, wrap up the revision timer.
						this.ShutdownNewRevisionTimer();
					}
				}
			}
			
			return rval;
		}

		internal bool IsFileSizeWithinMaxSize(FileInfo fileInfo)
		{
			// Use the max size filter (if enabled) to decide if we should create the revision.
			if(MaxSize > 0)
			{
				if(fileInfo == null)
					fileInfo = new FileInfo(mSourceFullFilename);
				
				// MaxSize is in megabytes; e.g. MaxSize 5 allows up to 5,242,880 bytes. The cast
				// to long keeps the multiply from overflowing int. A MaxSize of 0 or less disables
				// the check.
				if(fileInfo.Exists && fileInfo.Length > (long)MaxSize * 1024 * 1024)
				{
					TraceMessage.TraceLevel1(mSourceFullFilename,"Revision skipped because its size (" + fileInfo.Length.ToString() + ") Exceeds MaxSize (" + this.MaxSize.ToString() + "MB)");
					// An oversized file also cancels any pending revision timer, so it does not
					// fire again for the same change.
					this.ShutdownNewRevisionTimer();
					return false;
				}
			}
			return true;
		}
		
		public void NewRevision_StartTimer()
		{
            // Shut down the existing delete timer if any.
            ShutdownDeleteTimer();

            // Make sure we are supposed to process events.
            if (!mHaltEvents)
            {
                int delayMilliseconds = (int)this.Delay_CreateRevision.TotalMilliseconds;

				DateTime now;
				DateTime then;
				TimeSpan timeDelayBetweenRevisions;
				int delaySeconds;
				// When a minimum spacing is set, the delay runs until LastRevisionTimestamp +
				// TimeDelayBetweenRevisions. If that moment has passed, the plain
				// Delay_CreateRevision value is kept, and the temp-file event style branch below
				// is skipped.
				if(TimeDelayBetweenRevisions > TimeSpan.Zero)
				{
					now = DateTime.Now;
					then = this.LastRevisionTimestamp + this.TimeDelayBetweenRevisions;
					if(now < then)
					{
                        // Max delaySeconds for Timer() to accept basically.
						timeDelayBetweenRevisions = then - now;
						// Caps seconds at int.MaxValue / 1000 so that multiplying by 1000 still
						// fits in an int for the Timer constructor; e.g. a 30 day wait gives
						// 2,592,000 s, which is capped to 2,147,483 s (about 24.8 days).
						delaySeconds = Math.Min((int)timeDelayBetweenRevisions.TotalSeconds, int.MaxValue / 1000);
						delayMilliseconds = delaySeconds * 1000;
						TraceMessage.TraceLevel2(mSourceFullFilename,"Extending Revision timer (" + timeDelayBetweenRevisions.ToString() + ") due to 'TimeDelayBetweenRevisions'");

                        // We have to notify the UI thread so it can update the RevisionTimeLeft (now extended) it sucks to make this call inside
                        // of this function below a mutex so pull the call back out please....            
                        if (GetLibraryManager() != null && GetLibraryManager().WatchEvents != null)
						    GetLibraryManager().WatchEvents.DoEvent_DocumentUpdated(this);
                        else
                        {
                            TraceMessage.TraceLevel2(mSourceFullFilename, "Unable to inform UI of change due to NULL Library manager or WatchEvents!");            
                        }
					}
				}
				else if(this.DetectedTempFilename != null && this.DetectedTempFilename.Length > 0)
				{
					switch(this.EventStyle)
					{
						case ZalriNix.EventStyle.RenameToTemp_Save_DelTemp:
						{
							TraceMessage.TraceLevel3(mSourceFullFilename, "Skipped revision timer due to event style 'RenameToTemp_Save_DelTemp'");
							return;
						}
						case ZalriNix.EventStyle.RenameToNew_Save_ShortDelay:
						{
							if(delayMilliseconds < 1000)
								delayMilliseconds = 1000;
							break;
						}
						case ZalriNix.EventStyle.RenameToNew_Save_LongDelay:
						{
							if(delayMilliseconds < 3000)
								delayMilliseconds = 3000;
							break;
						}
						case ZalriNix.EventStyle.AutoDetect:
						case ZalriNix.EventStyle.SaveToTemp_Rename:
						default:
						{
							if(delayMilliseconds < 10000)
								delayMilliseconds = 10000;
							break;
						}
					}
				}
				
				
                if (mNewRevisionTimer != null)
                {
                    // If we're able to reset the existing timer, do so - and exit the function.
                    // Otherwise, we're currently executing the timer callback and we've been asked
                    // to start it over again.  We can't just create a new timer, we need to let
                    // the atomic lock complete below by timer callback.
                    if(Monitor.TryEnter(mNewRevisionTimerLock))
                    {
                    	try
                    	{
	                        mNewRevisionTimer.Change(delayMilliseconds, 0);
							TraceMessage.TraceLevel3(mSourceFullFilename,"Revision timer(" + (delayMilliseconds).ToString() + "ms) Re-started");
	                    }
	                    finally
	                    {
	                    	Monitor.Exit(mNewRevisionTimerLock);
	                    }
                    }
                    else
                    {
                        // This is rare, when we're within the timer callback - we need to re-up the timer
                        // but because the callback is our current context, and I don't want to lock all this
                        // up, I'm just setting a flag here and we'll come back into this function near the end of the
                        // timer callback.
                        mNewRevisionTimerRestartRequest = delayMilliseconds;
						TraceMessage.TraceLevel3(mSourceFullFilename,"Revision timer(" + (mNewRevisionTimerRestartRequest).ToString() + "ms) Delayed Restart Requested");
                        return;
                    }
                }
                else
                {
                	// Make sure we aren't successfully grabbing the mNewRevisionTimer variable while
                	// we're recreating it!

					lock(mNewRevisionTimerLock)
					{
		                // One-shot timer: a period of 0 means it fires once, and later restarts go
		                // through Change rather than creating a new timer.
		                mNewRevisionTimer = new System.Threading.Timer(new TimerCallback(this.TimerCallback_NewRevision), null, delayMilliseconds, 0);
						TraceMessage.TraceLevel2(mSourceFullFilename,"Revision timer(" + (delayMilliseconds).ToString() + "ms) started");
					}
                }			
            }
		}

		void TimerCallback_NewRevision(object state)
		{
			FileInfo fi;
			Exception error = null;
			
			// Atomic protection since we're messing with the flags that will determine if we need re-enable the timer.		
			lock(mNewRevisionTimerLock)
			{
				// Source file must exist - if it does, store current size and see if it changes.
				fi = new FileInfo(mSourceFullFilename);
				if(fi.Exists)
				{
					// A size that differs from the previous tick means the file is probably still
					// being written, so the revision is put off; the first tick after a timer
					// start compares against the last stored size.
					if(fi.Length != mLastKnownFileSize)
					{
						// If the file is growly, presumably is being saved to disk.  Keep the timer pending and try again later.
						TraceMessage.TraceLevel3(mSourceFullFilename,"Revision timer(" + (Delay_CreateRevision.TotalMilliseconds).ToString() + "ms) Re-started due to file still saving");
						mLastKnownFileSize = fi.Length;
	                    // Re-enters the start routine while this thread holds the lock. Monitor is
	                    // reentrant, so TryEnter succeeds and the existing timer is re-armed.
	                    this.NewRevision_StartTimer();
	                    // The mutex is released when we leave this block.
	                    return;
					}
					else
					{
						// Otherwise, wrap up the revision timer.
						this.ShutdownNewRevisionTimer();
	
						// File size didn't change, so create the revision file.
						if(IsFileSizeWithinMaxSize(fi))
						{						
		                    // If no revision could be created and none exist, remove this document.
							// Nothing on the timer's thread catches an error, so it is kept for the report below.
							try
							{
								if(!NewRevision(true) && GetRevisions().Count == 0)
									DeleteDocument();
							}
							catch(Exception ex)
							{
								error = ex;
							}
						}
						else
            			{
							TraceMessage.TraceLevel3(mSourceFullFilename,"Revision Ignored because it exceeds MaxSize.");		            		            	
						}
					}
				}
				else
				{
					TraceMessage.TraceLevel3(mSourceFullFilename,"Revision Ignored because source file was missing.");		            		            					
				}
			}

			// Reported as the watch queue reports its errors, once the lock is released.
			if(error != null)
			{
				ErrorReportForm errorReport = new ErrorReportForm(error, "Continue", "");
				errorReport.ShowDialog();
				// The form left its message-loop context on this pool thread, where nothing runs what
				// later work posts to it.
				SynchronizationContext.SetSynchronizationContext(null);
			}
		}

		public bool DeleteRevision(Revision revision)
		{
			if(Utilities.ConfirmNetworkDelete(this))
			{
		        // If we are deleting an active revision - remove the info about it.
		        if (mLastRevisionTimestamp.ToString() == revision.RevisionTimestamp.ToString())
		        {
		            mLastRevisionTimestamp = new DateTime(1, 1, 1);
		            mLastFileInfoTimestamp = new DateTime(1, 1, 1);
		            this.Save();
		        }
		        return revision.DeleteRevision();
			}
			return false;
		}

		public bool ForceRevisionOfAllDelayedWatches()
		{
            // Wrap up the revision timer.
            if (this.ShutdownNewRevisionTimer())
            {
                return this.NewRevision(true);
            }
            return false;
		}
		
		public void Delete_StartTimer()
		{
			// Request honored (ignored) if events are off
        	if(!mHaltEvents)
        	{
	            // Cancel the timer if it's executing already, we're rescheduling	            
	            if (mDeleteTimer != null)
	            {
	                mDeleteTimer.Dispose();
	                mDeleteTimer = null;
	            }

	            // Start up the delete timer.         
	            mDeleteTimer = new System.Threading.Timer(new TimerCallback(this.TimerCallback_Delete), null, (int)Delay_DeleteDocument.TotalMilliseconds, 0);
	        }
		}

        void TimerCallback_Delete(object state)
        {
            // Clears the field without disposing it; a one-shot timer does not fire again.
            mDeleteTimer = null;
            if (!FileIO.FileExists(mSourceFullFilename))
            {
                // A missing source that still has revisions is reported instead of deleted, so its
                // backups stay recoverable.
                if (GetRevisions().Count > 0)
                {
					GetLibraryManager().WatchEvents.DoEvent_DocumentFileDeleted(this);
                    return;
                }

                DeleteDocument();
				TraceMessage.TraceLevel1(mSourceFullFilename,"Document Deleted");
            }
        }
        
        public void EnableEvents_StartTimer()
        {
			// Shut down the existing enable events timer if any (assumes these calls are from a seperate thread!)
	        if (mEnableEventsTimer != null)
	        {
				mEnableEventsTimer.Dispose();
				mEnableEventsTimer = null;
	        }
        
        	// Max out of 100 miliseconds.
        	mEnableEventsTimer = new System.Threading.Timer(new TimerCallback(this.TimerCallback_EnableEvents), null, 100, 0);
        }
        
        public void HaltEvents(bool value)
        { 
			if(value)
				mHaltEvents = true;
			else
				TimerCallback_EnableEvents(value);        	
        }

        void TimerCallback_EnableEvents(object state)
        {
        	try
        	{
	            mEnableEventsTimer = null;

	            // Presence of the rename timer signals that we should not process events.
	            mHaltEvents = false;
		    }
		    catch
		    {
		    }
        }
		
        public List<Revision> GetRevisions()
        {
            List<Revision> l = new List<Revision>();

            string revisionsFileLocation = RevisionFilename.GenerateRevisionStorageLocation(this);
            string basicFilename = Path.GetFileName(mSourceFullFilename);
            string extension = Path.GetExtension(mSourceFullFilename);
            
			try
			{
                if (FileIO.DirectoryExists(revisionsFileLocation))
                {
					// "filename.ext{*.*" - Gets all index files that belong to the source file.
					// Will not filter out '*.comment'
					
					string fileFilter = basicFilename + "{*.*";
					// But if we are close to MAX_PATH, this will crash!
					if(revisionsFileLocation.Length + 1 + fileFilter.Length < 260)
					{
	                    string[] s = Directory.GetFiles(revisionsFileLocation, fileFilter);
	                    for (int i = 0; i < s.Length; i++)
	                    {
	                        // Comment files share the "name{" prefix and must be left out of the
	                        // revision list.
	                        if (!s[i].EndsWith(".Comment", StringComparison.CurrentCultureIgnoreCase))
	                        {
	                        	Revision rev = new Revision(this, s[i]);
	                        	// Smash the filename to conform if possible
	                        	if(string.Compare(rev.RevisionFilename.FullFilename,s[i],true) != 0)
	                        	{
	                        		// If we are unable to rename the file, assume it's a true unique file and it will get listed properly anyways
	                        		if(FileIO.RenameFile(s[i],rev.RevisionFilename.FullFilename,false))
	                        		{
		                        		TraceMessage.TraceLevel3(s[i], "Fixedup bad revision filename(AM/PM)");
		                        	}
		                        }
		                        // Inserting at index 0 reverses directory order. SortRevisions
		                        // then orders the list by timestamp anyway.
		                        l.Insert(0, rev);
	                        }
	                    }
	                 }
                }
            }
            catch
            {
            }
                                 
            // Sort them now that we're all done.
            return SortRevisions(l);
        }

        List<Revision> SortRevisions(List<Revision> revisions)
        {
            // Special handling for the situation where the user has clock resets,
            // and the existing content in the backup dir is ahead of the clock.
            // Here we sort the revisions by date, so that the newest revision is first
            // and the older ones follow.
            List<Revision> rvrevs = new List<Revision>();
            bool inserted;
            int j;

            // Insertion sort by RevisionTimestamp, newest first; each item goes before the first
            // entry that is not newer than it, so equal timestamps keep the later item in front.
            foreach (Revision rev in revisions)
            {
                inserted = false;

                for (j = 0 ; j < rvrevs.Count ; j++)
                {
                    if (rev.RevisionTimestamp < rvrevs[j].RevisionTimestamp)
						continue;
						
				    rvrevs.Insert(j, rev);
                    inserted = true;
                    break;
                }

                if (inserted == false)
                    rvrevs.Add(rev);
            }

            return rvrevs;
        }


        public List<Revision> GetPreviousRevisions(Revision revision)
        {
            List<Revision> prevs = new List<Revision>();
            List<Revision> revs = revision.GetDocument().GetContainedRevisions();
            foreach (Revision r in revs)
            {
                if (r.RevisionTimestamp < revision.RevisionTimestamp)
                    prevs.Add(r);
            }
            return prevs;
        }

        public Revision GetNextRevision(Revision revision)
        {
            List<Revision> revs = revision.GetDocument().GetContainedRevisions();
            // Should be sorted pretty well by now...
            for(int i = revs.Count - 1 ; i >= 0 ; i--)
            {
                if(revs[i].RevisionTimestamp > revision.RevisionTimestamp)
                    return revs[i];
            }
            return null;
        }

        public override bool ExpireOldRevisions()
        {
            // If none of the options are present - don't remove old revisions.
            if (!this.DynamicRevisionHistory && this.PreserveTimeSpan.Ticks == 0 && this.MaxRevisions == 0)
                return false;

            bool removedOldRevision = false;
            List<Revision> revisions = GetRevisions();

            int keptAccountableRevisions = 0;
            HybridDictionary agingBuckets = new HybridDictionary();

            // Revisions are newest first, so the count and bucket rules keep the newest ones.
            // Removing at i and then decrementing i keeps the loop index lined up with the
            // shrinking list.
            for (int i = 0; i < revisions.Count; i++)
            {
                Revision rev = revisions[i];

                // We don't want to delete protected revisions, so step over them.
                if (rev.Protected)
                    continue;
                    
                // Make sure that the document doesn't delete itself on us.
                if (revisions.Count <= 0)
                    break;

                // Delete all additional revisions if we've hit our maximum.
                if (MaxRevisions > 0 && keptAccountableRevisions >= MaxRevisions)
                {
                    // Returns early only when the delete succeeds. A failed delete falls through
                    // to the later rules and is then counted as kept.
                    if(DeleteRevision(rev))
                    {
                        removedOldRevision = true;
                        revisions.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // Delete revisions which preserve time is less than the current time.
                if (PreserveTimeSpan.Ticks > 0)
                {
                    TimeSpan preserveTimeToNow = DateTime.Now - rev.RevisionTimestamp;
                    // The i > 0 test stops the age rule from deleting the newest revision, however
                    // old it is.
                    if (preserveTimeToNow > PreserveTimeSpan && i > 0)
                    {
                        if(DeleteRevision(rev))
                        {
                            removedOldRevision = true;
                            revisions.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }

                // Change from uniform time-preserve protection to a dynamic sliding window.
                // Creates buckets of applicable preserve times.
                // Stable over multiple successive runings.
                if (DynamicRevisionHistory)
                {
                    TimeSpan preserveTimeToNow = DateTime.Now - rev.RevisionTimestamp;

                    // Leave today's revisions alone completely.
                    if (preserveTimeToNow > PreserveTimeSpan && preserveTimeToNow.Days > 0)
                    {
                        // Favor older revisions more, by only preservering specific
                        // revisions for each age bracket.
                        string ageKey = "";

                        // Bucket keys: within the current month, by day under 7 days old, else by
                        // whole weeks (e.g. 15 days gives "Week2"); earlier in this year, by
                        // month; older years, by year. The first revision seen in each bucket, the
                        // newest, is kept and the rest are deleted.
                        if (rev.RevisionTimestamp.Year == DateTime.Now.Year)
                        {
                            if (rev.RevisionTimestamp.Month == DateTime.Now.Month)
                            {
                                // Day or Weeks representation inside age bracket Month
                                if (preserveTimeToNow.Days < 7)
                                    ageKey = "Day" + preserveTimeToNow.Days.ToString();
                                else
                                {
                                    int v = preserveTimeToNow.Days / 7;
                                    ageKey = "Week" + v.ToString();
                                }
                            }
                            else
                            {
                                // Months representation inside age bracket Year
                                ageKey = "Month" + rev.RevisionTimestamp.Month.ToString();
                            }
                        }
                        else
                        {
                            ageKey = "Year" + rev.RevisionTimestamp.Year.ToString();
                        }

                        // Expire old reptitive revisions, that only last a month, etc.
                        if (!agingBuckets.Contains(ageKey))
                        {
                            // The more recent revision in this time hash, preserve it.
                            agingBuckets[ageKey] = rev;
                        }
                        else
                        {
                            if(DeleteRevision(rev))
                            {
                                removedOldRevision = true;
                                revisions.RemoveAt(i);
                                i--;
                                continue;
                            }
                        }
                    }
                }

                // We've kept around the latest protected revision, or a revision we previously didn't care about.
                keptAccountableRevisions++;
            }
            return removedOldRevision;
        }

        public bool RestoreRevision(DateTime timeStamp)
        {
            try
            {
                mHaltEvents = true;
                Revision revision = this.GetRevision(timeStamp);
                if (revision != null && GetLibraryManager().WatchEvents.DoEvent_RevisionRestore(revision))
                {
                    // Make sure we are able to write to the new file.
                    FileIO.ClearReadOnly(mSourceFullFilename);

                    // Storing the restored revision's timestamps means the write-back of its
                    // content is not newer than LastRevisionTimestamp, so it does not create a
                    // duplicate revision.
                    mLastRevisionTimestamp = revision.RevisionTimestamp;
                    mLastFileInfoTimestamp = revision.FileInfo.LastWriteTime;
                    this.Save();
					GetLibraryManager().WatchEvents.DoEvent_RevisionRestored(revision);
					return true;
                }
            }
            finally
            {
                // Events are resumed as soon as the restore returns, with no delay timer; contrast
                // RenameDocument.
                mHaltEvents = false;
            }

            return false;
        }

		public Revision GetRevision(DateTime timeStamp)
		{
            Revision foundRev = null;
			List<Revision> revisions = GetRevisions();
			foreach(Revision rev in revisions)
			{
				// Revisions are sorted newest first, so the first one at or before timeStamp is
				// the latest revision not after it; the result is null if every revision is newer.
				if(rev.RevisionTimestamp <= timeStamp)
				{
					foundRev = rev;
					break;
				}
			}
			return foundRev;
		}

		public override List<Revision> GetContainedRevisions()
        {
            return GetRevisions();
        }

		public override bool Equals(Object obj)
		{
             // Null instance is never equal to anything else.
			if(obj == null)
				return false;

			Document document = obj as Document;

			// If target isn't a document, it's not a match.
            if (document == null)
                return false;
            
			// Two documents are matched if source filenames match, by definition.
			if(	string.Compare(this.SourceFullFilename, document.SourceFullFilename, true) == 0)
			{	
				return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			// Equals compares source names ignoring case, so the hash does too.
			return SourceFullFilename.ToLower().GetHashCode();
		}

		internal void FreeMemory()
		{
			mParent = null;
		}
		
		internal bool ReloadOptions(string optionsFilename)
		{
			// Reloads only when the given path names this document's info file, compared ignoring
			// case.
			if(string.Compare(this.mPropertiesInfo, optionsFilename, true) == 0)
			{
				TraceMessage.TraceLevel3("Reloading object options", mPropertiesInfo);
				return this.LoadOptions();
			}
			return false;
		}
	}
}
