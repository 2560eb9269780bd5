using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using CyroRen.WELRINORResponse;
using System.Runtime.InteropServices;
using ZalriNix.Properties;

namespace ZalriNix
{
  /// <summary>
  /// The Revision class is used to store a copy of an Document.  These will be unique
  /// each time created as the full path and filename contain a marker with the current system date and timestamp.  It
  /// is stored in a library's storage during a revision save.  If duplicate revision
  /// names are generated, the marker will be incremented by 1 millisecond until
  /// a unique marker is found.
  /// </summary>
  /// <accessRights accessor="friend">
  /// <link target="Document">
  /// <link target="WatchItem">
  /// <link target="Library">
  /// <link target="LibraryManager">
  /// </accessRights>
  public class Revision : RevisionInheritedOptions
  {
    #region Properties

    Document mParent;
    [Browsable(false)]
    public Document Parent
    {
      get { return mParent; }
    }

    RevisionFilename mRevisionFilename;
    /// <summary>
    /// Filename of this revision.
    /// </summary>
    [Category("Revision"),
    Description("Filename of this revision.")]
    public RevisionFilename RevisionFilename
    {
      get { return mRevisionFilename; }
    }

    DateTime mRevisionTimestamp = DateTime.Now;
    /// <summary>
    /// Timestamp of when this revision was created.
    /// </summary>
    [Category("Revision"),
    Description("Timestamp of when this revision was created.")]
    public DateTime RevisionTimestamp
    {
      get { return mRevisionTimestamp; }
    }

    /// <summary>
    /// Timestamp of this revision's file.
    /// </summary>
    [Category("Revision"),
    Description("Timestamp of this revision's file.")]
    public DateTime FileTimestamp
    {
      get { return FileInfo.LastWriteTime; }
    }

    string mComment;
    /// <summary>
    /// Comment of this revision.
    /// </summary>
    [Category("Revision"),
    Description("Comment of this revision.")]
    public string Comment
    {
      get { return GetComment(); }
      set { SetComment(value); }
    }

    bool mShowBubble;
    /// <summary>
    /// When true, an balloon tip appears in the system tray during a revision save
    /// </summary>
    [Browsable(false)]
    public bool ShowBubble
    {
      get { return mShowBubble; }
      set { mShowBubble = value; }
    }

    System.IO.FileInfo mFileInfo = null;
    /// <summary>
    /// Revision's revision FileInfo
    /// </summary>
    [Browsable(false)]
    public System.IO.FileInfo FileInfo
    {
      get { return GetFileInfo(); }
    }

    /// <summary>
    /// Protect/unprotect this revision
    /// </summary>
    public override bool Protected
    {
      set { SetProtected(value); Save(); }
    }

    #endregion Properties
    #region Constructor/Destructor

    /// <summary>
    /// Defines a Revision from a Document
    /// </summary>
    /// <param name="parent">
    /// Document object containing this Document
    /// </param>
    /// <param name="bShowBubble">
    /// True if bubble tips should be shown.
    /// </param>
    public Revision(Document parent, DateTime revisionTimestamp, bool bShowBubble)
      : base(parent)
    {
      mParent = parent;
      mRevisionTimestamp = revisionTimestamp;
      mRevisionFilename = RevisionFilename.CreateRevisionFilename(parent, Protected, revisionTimestamp);
      mComment = null;
      mShowBubble = bShowBubble;
    }

    /// <summary>
    /// Defines a Revision from a library's storage location
    /// </summary>
    /// <param name="parent">
    /// Document object containing this Document
    /// </param>
    ///<param name="revisionFile">
    /// Filename of the revision located in a library's storage area
    /// </param>
    public Revision(Document parent, string revisionFile)
      : base(parent)
    {
      mParent = parent;
      mRevisionTimestamp = RevisionFilename.GenerateDateTime(revisionFile);
      mProtected.Value = RevisionFilename.GenerateProtected(revisionFile);
      mRevisionFilename = RevisionFilename.CreateRevisionFilename(revisionFile);
      mComment = null;
    }
    /// <summary>
    /// Factory Method: Creates a Revision object and writes a copy of the revision
    /// to the library during a revision save
    /// </summary>
    /// <param name="parent">
    /// Document object containing the Revision
    /// </param>
    /// <param name="bShowBubble">
    /// True if bubble tips should be shown.
    /// </param>
    /// <returns>
    /// Revision object
    /// </returns>
    public static Revision CreateRevision(Document parent, string comment, bool bShowBubble)
    {
      System.IO.FileInfo fi = new System.IO.FileInfo(parent.SourceFullFilename);

      // Only existing files are revisioned. An empty file counts only when the watch item also
      // allows hidden and system files.
      if (fi.Exists && (fi.Length > 0 || parent.GetWatchItem().RevisionHiddenAndSystemFiles))
      {
        // A write time equal to the last recorded one means this content was already revisioned,
        // so no second copy is made.
        if (fi.LastWriteTime.CompareTo(parent.LastFileInfoTimestamp) != 0)
        {
          // A file is accepted when it has none of the hidden, system or temporary attributes. The
          // watch item setting below overrides this check.
          bool bPassesAttributeFilter =
            (fi.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) == 0;

          bPassesAttributeFilter |= parent.GetWatchItem().RevisionHiddenAndSystemFiles;

          if (bPassesAttributeFilter)
          {
            // must create revision with date stamp BEFORE copying to keep the dates synchronized
            Revision revision = new Revision(parent, DateTime.Now, bShowBubble);

            if (revision != null && revision.RevisionFilename != null)
            {
              bool bEnoughDriveSpace = true;
              string driveLetter = Path.GetPathRoot(revision.RevisionFilename.FullFilename);

              // We do not check drive space on a SAN mounted drive
              if (!driveLetter.StartsWith(@"\\"))
              {
                // Turns a root such as "C:\" into "C:" so DriveInfo can take it. Roots without a
                // colon skip the check.
                string driveName = driveLetter.TrimEnd(@"\".ToCharArray());

                if (driveName.Length > 0 && driveName.Contains(":"))
                {
                  DriveInfo driveInfo = new DriveInfo(driveName);
                  // Free space is compared only with the source file size. A copy that exactly
                  // fits still passes.
                  if (driveInfo.AvailableFreeSpace < fi.Length)
                    bEnoughDriveSpace = false;
                }
              }

              if (bEnoughDriveSpace)
              {
                // Set on the field directly, so nothing is written to a comment file here.
                revision.mComment = comment;

                // Locked on the document so that two saves of the same document cannot copy at the
                // same time.
                lock (parent)
                {
                  try
                  {
                    // Events are halted while the copy runs. The finally block resumes them on
                    // every path, including the early return and a thrown exception.
                    parent.HaltEvents(true);

                    // --- Callback event: WatchEventCallback.DoEvent_RevisionCopy
                    if (revision.GetLibraryManager().WatchEvents.DoEvent_RevisionCopy(revision))
                    {
                      TraceMessage.TraceLevel1(parent.SourceFullFilename, "Revisioned");
                      // The copy is made read-only so it cannot be edited in place. Rename, delete
                      // and overwrite go through FileIO.
                      FileIO.SetReadOnly(revision.mRevisionFilename.FullFilename);

                      // --- Callback event: WatchEventCallback.DoEvent_RevisionCreated
                      revision.GetLibraryManager().WatchEvents.DoEvent_RevisionCreated(revision);

                      // --- Callback event: WatchEventCallback.DoEvent_DocumentUpdated
                      revision.GetLibraryManager().WatchEvents.DoEvent_DocumentUpdated(revision.GetDocument());

                      return revision;
                    }
                  }
                  catch (Exception e)
                  {
                    // Copy failures are only traced, and the method returns null.
                    TraceMessage.TraceLevel3(parent.SourceFullFilename, "Copy of revision file failed:" + e.Message);
                  }
                  finally
                  {
                    parent.HaltEvents(false);
                  }
                }
              }
              else
              {
                // Out of drive space PopUp will be displayed
                MWResponse.TellMessage("Out of drive space",
                                       "The FileHamster library located on (" +
                                        driveLetter + ") is out of drive space",
                                       "\"" + parent.SourceFullFilename + "\" cannot be revisioned.  " +
                                       "\n\nClear some space and try again");

                TraceMessage.TraceLevel1(parent.SourceFullFilename, "NOT Revisioned! No drive space!");
              }
            }
          }
          else
          {
            TraceMessage.TraceLevel3(parent.SourceFullFilename, "Not revisioned because file is {Hidden, System, or Temporary}");
          }
        }
        else
        {
          TraceMessage.TraceLevel3(parent.SourceFullFilename, "Not revisioned because file has been previously revisioned");
        }
      }
      else
      {
        TraceMessage.TraceLevel3(parent.SourceFullFilename, "Not revisioned because size is zero");
      }

      // Null means no revision was made, for any of the reasons traced above.
      return null;
    }

    /// <summary>
    /// Renames the revision file
    /// </summary>
    /// <param name="newRevisionFilename">
    /// New filename of the revision
    /// </param>
    /// <param name="bOverwrite">
    /// True, overwrite file if target name already exists
    /// </param>
    public bool RenameRevision(RevisionFilename newRevisionFilename, bool bOverwrite)
    {
      // When the file is missing, the rename is skipped and only the stored name is updated. That
      // update still needs the new file to exist.
      if (FileIO.FileExists(mRevisionFilename.FullFilename))
      {
        // --- Callback event: FileIO.CallbackRenameFile
        if (!FileIO.RenameFile(mRevisionFilename.FullFilename, newRevisionFilename.FullFilename, bOverwrite))
          return false;
      }

      return SetRevisionFilename(newRevisionFilename);
    }

    /// <summary>
    /// Sets the revision filename
    /// </summary>
    /// <param name="newRevisionFilename">
    /// New filename of the revision
    /// </param>
    public bool SetRevisionFilename(RevisionFilename newRevisionFilename)
    {
      // The name is accepted only if the target file exists. Clearing the cached FileInfo makes
      // the next read use the new path.
      if (FileIO.FileExists(newRevisionFilename.FullFilename))
      {
        mRevisionFilename = newRevisionFilename;
        mFileInfo = null;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Copies the document file to the revision's filename
    /// </summary>
    ///<param name="revision">
    /// Revision to copy
    ///</param>
    public static void CopyRevision(Revision revision)
    {
      // Overwrites any file already at the revision path.
      FileIO.CopyFile(revision.GetDocument().SourceFullFilename, revision.RevisionFilename.FullFilename, true);
    }

    /// <summary>
    /// Copy the revision file to the same path and filename as the document
    /// </summary>
    ///<param name="revision">
    /// Revision to restore
    ///</param>
    public static void RestoreRevision(Revision revision)
    {
      // Overwrites the live document with the revision copy.
      FileIO.CopyFile(revision.RevisionFilename.FullFilename, revision.GetDocument().SourceFullFilename, true);
    }

    #endregion //Constructor/Destructor
    #region Methods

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
      return mParent.GetSubfolder();
    }

    public Document GetDocument()
    {
      return mParent;
    }

    #endregion Methods
    #region Operators

    public override bool Equals(object obj)
    {
      if (obj == null) return false;

      Revision revision = obj as Revision;

      if (revision == null) return false;

      // Two revisions are equal when both the revision file name and the marker match, ignoring
      // case. The directory is not compared, so copies in different folders can be equal.
      string fullFilename0 = mRevisionFilename.FullFilename;
      string fullFilename1 = revision.mRevisionFilename.FullFilename;

      string revisionFilename0 = RevisionFilename.GetRevisionFilename(fullFilename0);
      string revisionFilename1 = RevisionFilename.GetRevisionFilename(fullFilename1);

      if (string.Compare(revisionFilename0, revisionFilename1, true) == 0)
      {
        string revisionMarker0 = RevisionFilename.GetRevisionMarker(fullFilename0, false);
        string revisionMarker1 = RevisionFilename.GetRevisionMarker(fullFilename1, false);

        if (string.Compare(revisionMarker0, revisionMarker1, true) == 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Equals compares by file name ignoring case, so the hash is taken from that name too.
    /// </summary>
    public override int GetHashCode()
    {
      return RevisionFilename.GetRevisionFilename(mRevisionFilename.FullFilename).ToLower().GetHashCode();
    }

    #endregion Operators
    #region Instance Methods

    public bool RenameRevision()
    {
      RevisionFilename oldRevisionFilename = mRevisionFilename;

      // Rebuilds the name from the current storage location, the document name, the protected flag
      // and the original timestamp. The old extension is kept so packed copies stay packed.
      string revisionStorageLocation = RevisionFilename.GenerateRevisionStorageLocation(GetDocument());
      string sourceFilename = Path.GetFileName(GetDocument().SourceFullFilename);
      string revisionMarker = RevisionFilename.GenerateRevisionMarker(Protected, mRevisionTimestamp);
      string revisionExtension = RevisionFilename.GetFullExtension(oldRevisionFilename.FullFilename);

      mRevisionFilename = RevisionFilename.CreateRevisionFilename(revisionStorageLocation, 
                                                                 sourceFilename, 
                                                                 Protected,
                                                                 revisionMarker, 
                                                                 revisionExtension);
      if (mRevisionFilename != null)
      {
        // Both the revision file and its comment file are moved, overwriting any file at the
        // target. If the revision file cannot move, the revision keeps its old name.
        if (!FileIO.RenameFile(oldRevisionFilename.FullFilename, mRevisionFilename.FullFilename, true))
        {
          mRevisionFilename = oldRevisionFilename;
          return false;
        }
        FileIO.RenameFile(oldRevisionFilename.GetCommentFilename(), mRevisionFilename.GetCommentFilename(), true);
        mFileInfo = null;

        GetLibraryManager().WatchEvents.DoEvent_RevisionUpdated(this);

        return true;
      }
 
      return false;
    }

    /// <summary>
    /// Deletes the revision file from the library and raises the revision deleted event
    /// </summary>
    public bool DeleteRevision()
    {
      // --- Callback event: FileIO.DeleteFile
      if (!FileIO.DeleteFile(mRevisionFilename.FullFilename))
        return false;

      // --- Always try to delete the associated comment file, even if no longer saving comments...
      string commentFilename = mRevisionFilename.GetCommentFilename();
      // Comment paths of 260 characters or more are skipped. That is the classic Windows MAX_PATH
      // limit.
      if (commentFilename.Length < 260)
      {
        if (FileIO.FileExists(commentFilename))
        {
          // --- Callback event: FileIO.DeleteFile
          FileIO.DeleteFile(commentFilename);
        }
      }

      // The deleted event is raised once the revision file is gone.
      GetLibraryManager().WatchEvents.DoEvent_RevisionDeleted(this);

      return true;
    }

    /// <summary>
    /// Update the revision's storage location with the current library storage location
    /// </summary>
    /// <returns>True if success</returns>
    public bool UpdateStorageLocation()
    {
      string revisionDirectory = RevisionFilename.GenerateRevisionStorageLocation(GetDocument());

      // if the revisions exists in a different directory then the current storage location
      if (!RevisionFilename.FullFilename.StartsWith(revisionDirectory))
      {
        // Listeners are told the revision is gone before it moves. The updated event at the end
        // brings it back under the new name.
        GetLibraryManager().WatchEvents.DoEvent_RevisionDeleted(this);

        // build the new revision name from the new library storage location
        string revisionFilename = System.IO.Path.Combine(revisionDirectory, System.IO.Path.GetFileName(RevisionFilename.FullFilename));
        string revisionCommentFilename = System.IO.Path.Combine(revisionDirectory, System.IO.Path.GetFileName(RevisionFilename.GetCommentFilename()));

        // move the revision from its old location to the new location
        FileIO.MoveFile(RevisionFilename.FullFilename, revisionFilename, true);

        // move the comment from its old location to the new location
        FileIO.MoveFile(RevisionFilename.GetCommentFilename(), revisionCommentFilename, true);

        // if the document was local, attempt to clean the directory the revisions were stored in
        if (RevisionFilename.FullFilename.StartsWith(System.IO.Path.GetDirectoryName(GetDocument().SourceFullFilename)))
          FileIO.DeleteDirectoryIfEmpty(System.IO.Path.GetDirectoryName(RevisionFilename.FullFilename));

        // create a new RevisionFilename object based from the new location
        mRevisionFilename = RevisionFilename.CreateRevisionFilename(GetDocument(), RevisionFilename.FullFilename);

        if (mRevisionFilename == null)
          return false;

        mFileInfo = null;

        GetLibraryManager().WatchEvents.DoEvent_RevisionUpdated(this);
      }

      return true;
    }

    #endregion Instance Methods
    #region Private Methods

    /// <summary>
    /// Lazy loads the comment associated with the revision
    /// </summary>
    /// <returns>
    /// Associated comment
    /// </returns>
    private string GetComment()
    {
      if (mComment == null)
      {
        // Set to empty before loading, so a failed or missing load is cached and not retried.
        mComment = "";

        try
        {
          string commentFilename = mRevisionFilename.GetCommentFilename();
          // Same path length limit as in DeleteRevision. Longer comment paths read as no comment.
          if (commentFilename.Length < 260)
          {
            if (FileIO.FileExists(commentFilename))
            {
              // --- Callback event: FileIO.LoadFile
              mComment = FileIO.LoadFile(commentFilename);
            }
          }
        }
        catch
        { }
      }

      return mComment;
    }

    /// <summary>
    /// Set the comment associated with the revision
    /// </summary>
    /// <param name="comment">Comment string</param>
    /// <returns>True when successful</returns>
    private bool SetComment(string comment)
    {
      // A null comment throws here. An empty comment deletes the existing comment file, and it
      // only tries when a comment is present.
      if (comment.Length > 0)
      {
        // --- Callback event: FileIO.SaveFile
        if (!FileIO.SaveFile(mRevisionFilename.GetCommentFilename(), comment))
          return false;
      }
      else if (GetComment().Length > 0)
      {
        // --- Callback event: FileIO.DeleteFile
        if (!FileIO.DeleteFile(mRevisionFilename.GetCommentFilename()))
          return false;
      }

      // The cache changes only after the file write or delete succeeds.
      mComment = comment;
      return true;
    }

    /// <summary>
    /// Set the protected flag on the filename as well as the actual instance
    /// </summary>
    /// <param name="value">bool</param>
    public void SetProtected(bool value)
    {
      // The protected flag is part of the file name, so changing it renames both the revision and
      // its comment file.
      if (value != mProtected.Value)
      {
        // --- Callback event: RevisionFilename.CreateRevisionFilename
        RevisionFilename newRevisionFilename = RevisionFilename.CreateRevisionFilename(mRevisionFilename.FullFilename, value);

        if (newRevisionFilename != null)
        {
          // The old comment name is captured before the rename changes mRevisionFilename.
          string oldCommentFilename = mRevisionFilename.GetCommentFilename();
          if (RenameRevision(newRevisionFilename, true))
          {
            // --- Callback event: FileIO.RenameFile
            FileIO.RenameFile(oldCommentFilename, newRevisionFilename.GetCommentFilename(), true);

            // The flag is updated only after the revision file rename succeeds. The comment rename
            // result is ignored.
            mProtected.Value = value;
          }
        }
      }
    }

    /// <summary>
    /// Lazy loads FileInfo information for the library revision
    /// </summary>
    /// <returns>Complete FileInfo objecty</returns>
    private System.IO.FileInfo GetFileInfo()
    {
      // Cached until the filename changes. LastWriteTime reflects the disk only as of the first
      // access.
      if (mFileInfo == null)
        mFileInfo = new System.IO.FileInfo(mRevisionFilename.FullFilename);

      return mFileInfo;
    }

    #endregion Private Methods
    #region Compression

    /// <summary>
    /// Is the revision file compressed
    /// </summary>
    /// <returns>True if compressed</returns>
    public bool IsPacked()
    {
      return this.RevisionFilename.IsPacked();
    }

    /// <summary>
    /// Is the revision file of the specific compression type
    /// </summary>
    /// <param name="type">Compression Type</param>
    /// <returns>True if of the type specified</returns>
    public bool IsPacked(Compression type)
    {
      return this.RevisionFilename.IsPacked(type);
    }

    #endregion

    public override string ToString()
    {
      return this.RevisionFilename.ToString();
    }
  }
}
