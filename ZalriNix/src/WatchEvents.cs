/*
 * A hub of events for revisions, documents, watch items, subfolders, libraries and the library
 * manager, each raised by a matching DoEvent_ method. Notification raisers run every subscriber
 * and return true, or false when there is none, so callers learn whether anyone listened. The four
 * validate raisers instead AND the subscribers' answers and return true when nobody is subscribed,
 * so any one handler can veto. The constructor attaches Revision.CopyRevision and
 * Revision.RestoreRevision to the copy and restore events, so those raisers have a handler from
 * the start.
 */
using System;

namespace ZalriNix
{
	public class WatchEvents
	{
		/// <summary>
		/// Shared by the six revision events; copy and restore carry the Revision handlers attached
		/// in the constructor, the rest only notify.
		/// </summary>
		public delegate void RevisionEvent(Revision revsion);
		public event RevisionEvent mEvent_RevisionCreated;
		public event RevisionEvent mEvent_RevisionUpdated;
		public event RevisionEvent mEvent_RevisionDeleted;
		public event RevisionEvent mEvent_RevisionRestored;
		public event RevisionEvent mEvent_RevisionCopy;
		public event RevisionEvent mEvent_RevisionRestore;

		public delegate void DocumentEvent(Document document);
		public event DocumentEvent mEvent_DocumentAdded;
		public event DocumentEvent mEvent_DocumentDeleted;
		public event DocumentEvent mEvent_DocumentUpdated;

		public delegate void DocumentRenamedEvent(Document document, string oldFilename, string newFilename);
		public event DocumentRenamedEvent mEvent_DocumentRenamed;

		public delegate void WatchItemEvent(WatchItem watchItem);
		public event WatchItemEvent mEvent_WatchItemCreated;
		public event WatchItemEvent mEvent_WatchItemUpdated;
		public event WatchItemEvent mEvent_WatchItemDeleted;

		/// <summary>
		/// Validate handlers return a vote; one false makes the matching raiser return false.
		/// </summary>
		public delegate bool EventHandlerEvent(WatchItem watchItem, string filename);
		/// <summary>
		/// Argument order is new name then old name, the reverse of DocumentRenamedEvent and
		/// SubfolderRenamedEvent.
		/// </summary>
		public delegate bool EventHandlerRenamedEvent(WatchItem watchItem, string newFilename, string oldFilename);

		public event EventHandlerEvent mEvent_EventHandler_OnChanged_Validate;
		public event EventHandlerEvent mEvent_EventHandler_OnCreated_Validate;
		public event EventHandlerEvent mEvent_EventHandler_OnDeleted_Validate;
		public event EventHandlerRenamedEvent mEvent_EventHandler_OnRenamed_Validate;

		public delegate void SubfolderEvent(Subfolder subfolder);
		public event SubfolderEvent mEvent_SubfolderAdded;
		public event SubfolderEvent mEvent_SubfolderUpdated;
		public event SubfolderEvent mEvent_SubfolderCreated;
		public event SubfolderEvent mEvent_SubfolderDeleted;

		public delegate void SubfolderRenamedEvent(Subfolder subfolder, string oldDirectory, string newDirectory);
		public event SubfolderRenamedEvent mEvent_SubfolderRenamed;

		public delegate void LibraryEvent(Library library);
		public event LibraryEvent mEvent_LibraryUpdated;
		public event LibraryEvent mEvent_LibraryDeleted;
		public event LibraryEvent mEvent_LibraryRenamed;
		public event LibraryEvent mEvent_LibraryMountStatusChanged;

		public delegate void LibraryManagerEvent(LibraryManager libraryManager);
		public event LibraryManagerEvent mEvent_LibraryManagerStatus;

		public delegate void DocumentFileDeletedEvent(Document document);
		public event DocumentFileDeletedEvent mEvent_DocumentFileDeleted;

		public delegate void AskMeAsIGoFileEvent( WatchItem watchItem, string fullFilename );
		public event AskMeAsIGoFileEvent mEvent_AskMeAsIGoFile;

		/// <summary>
		/// Attached here so DoEvent_RevisionCopy and DoEvent_RevisionRestore return true even
		/// before any other code subscribes.
		/// </summary>
		public WatchEvents()
		{
			this.mEvent_RevisionCopy += new RevisionEvent(Revision.CopyRevision);
			this.mEvent_RevisionRestore += new RevisionEvent(Revision.RestoreRevision);
		}
		/// <summary>
		/// A field-like event is null with no subscribers, hence the check; if a handler throws,
		/// the exception escapes and later handlers in the list are not called.
		/// </summary>
		public bool DoEvent_RevisionCreated( Revision revision )
		{
			if( mEvent_RevisionCreated != null )
			{
				mEvent_RevisionCreated(revision);
				return true;
			}
			return false;
		}
		public bool DoEvent_RevisionUpdated( Revision revision )
		{
			if( mEvent_RevisionUpdated != null )
			{
				mEvent_RevisionUpdated(revision);
				return true;
			}
			return false;
		}
		public bool DoEvent_RevisionRestored( Revision revision )
		{
			if( mEvent_RevisionRestored != null )
			{
				mEvent_RevisionRestored(revision);
				return true;
			}
			return false;
		}
		public bool DoEvent_DocumentAdded( Document document )
		{
			if( mEvent_DocumentAdded != null )
			{
				mEvent_DocumentAdded(document);
				return true;
			}
			return false;
		}
		public bool DoEvent_RevisionDeleted( Revision revision )
		{
			if( mEvent_RevisionDeleted != null )
			{
				mEvent_RevisionDeleted( revision );
				return true;
			}
			return false;
		}
		public bool DoEvent_DocumentDeleted( Document document )
		{
			if( mEvent_DocumentDeleted != null )
			{
				mEvent_DocumentDeleted(document);
				return true;
			}
			return false;
		}
		public bool DoEvent_DocumentUpdated( Document document )
		{
			if( mEvent_DocumentUpdated != null )
			{
				mEvent_DocumentUpdated(document);
				return true;
			}
			return false;
		}
		public bool DoEvent_DocumentRenamed( Document document, string oldFilename, string newFilename )
		{
			if( mEvent_DocumentRenamed != null )
			{
				mEvent_DocumentRenamed( document, oldFilename, newFilename );
				return true;
			}
			return false;
		}
		public bool DoEvent_WatchItemCreated( WatchItem watchItem )
		{
			if( mEvent_WatchItemCreated != null )
			{
				mEvent_WatchItemCreated( watchItem );
				return true;
			}
			return false;
		}
		public bool DoEvent_WatchItemUpdated( WatchItem watchItem )
		{
			if( mEvent_WatchItemUpdated != null )
			{
				mEvent_WatchItemUpdated( watchItem );
				return true;
			}
			return false;
		}
		public bool DoEvent_WatchItemDeleted( WatchItem watchItem )
		{
			if( mEvent_WatchItemDeleted != null )
			{
				mEvent_WatchItemDeleted( watchItem );
				return true;
			}
			return false;
		}
		public bool DoEvent_EventHandler_OnChanged_Validate( WatchItem watchItem, string filename )
		{
			if( mEvent_EventHandler_OnChanged_Validate != null )
			{
				bool bResult = true;
				// Each handler is called separately so every bool is collected; invoking the
				// multicast delegate directly would yield only the last handler's result.
				Delegate []delegates = mEvent_EventHandler_OnChanged_Validate.GetInvocationList();
				foreach( EventHandlerEvent e in delegates )
				{
					// The non-short-circuit &= still runs later handlers after a false; answers
					// true, false, true give false with all three called.
					bResult &= e(watchItem, filename);
				}
				return bResult;
			}
			// With no subscriber nothing objects, so the change is allowed.
			return true;
		}
		public bool DoEvent_EventHandler_OnCreated_Validate( WatchItem watchItem, string filename )
		{
			// Same AND-of-votes rule as the changed check, here for created files.
			if( mEvent_EventHandler_OnCreated_Validate != null )
			{
				bool bResult = true;
				Delegate []delegates = mEvent_EventHandler_OnCreated_Validate.GetInvocationList();
				foreach( EventHandlerEvent e in delegates )
				{
					bResult &= e(watchItem, filename);
				}
				return bResult;
			}
			return true;
		}
		public bool DoEvent_EventHandler_OnDeleted_Validate( WatchItem watchItem, string filename )
		{
			// Same AND-of-votes rule, here for deleted files.
			if( mEvent_EventHandler_OnDeleted_Validate != null )
			{
				bool bResult = true;
				Delegate []delegates = mEvent_EventHandler_OnDeleted_Validate.GetInvocationList();
				foreach( EventHandlerEvent e in delegates )
				{
					bResult &= e(watchItem, filename);
				}
				return bResult;
			}
			return true;
		}
		/// <summary>
		/// The arguments are passed on in the delegate's declared order, (new, old).
		/// </summary>
		public bool DoEvent_EventHandler_OnRenamed_Validate( WatchItem watchItem,string newFilename, string oldFilename)
		{
			if( mEvent_EventHandler_OnRenamed_Validate != null )
			{
				bool bResult = true;
				Delegate []delegates = mEvent_EventHandler_OnRenamed_Validate.GetInvocationList();
				foreach( EventHandlerRenamedEvent e in delegates )
				{
					bResult &= e(watchItem, newFilename, oldFilename);
				}
				return bResult;
			}
			return true;
		}
		public bool DoEvent_SubfolderAdded( Subfolder subfolder )
		{
			if( mEvent_SubfolderAdded != null )
			{
				mEvent_SubfolderAdded( subfolder );
				return true;
			}
			return false;
		}
		public bool DoEvent_SubfolderUpdated( Subfolder subfolder )
		{
			if( mEvent_SubfolderUpdated != null )
			{
				mEvent_SubfolderUpdated( subfolder );
				return true;
			}
			return false;
		}
		public bool DoEvent_SubfolderCreated( Subfolder subfolder )
		{
			if( mEvent_SubfolderCreated != null )
			{
				mEvent_SubfolderCreated( subfolder );
				return true;
			}
			return false;
		}
		public bool DoEvent_SubfolderDeleted( Subfolder subfolder )
		{
			if( mEvent_SubfolderDeleted != null )
			{
				mEvent_SubfolderDeleted(subfolder);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Forwarded old directory first, then new, unlike the renamed validate event.
		/// </summary>
		public bool DoEvent_SubfolderRenamed( Subfolder subfolder, string oldDirectory, string newDirectory )
		{
			if( mEvent_SubfolderRenamed != null )
			{
				mEvent_SubfolderRenamed( subfolder, oldDirectory, newDirectory );
				return true;
			}
			return false;
		}
		public bool DoEvent_LibraryUpdated( Library library )
		{
			if( mEvent_LibraryUpdated != null )
			{
				mEvent_LibraryUpdated( library );
				return true;
			}
			return false;
		}
		public bool DoEvent_LibraryRenamed( Library library )
		{
			if( mEvent_LibraryRenamed != null )
			{
				mEvent_LibraryRenamed( library );
				return true;
			}
			return false;
		}
		public bool DoEvent_LibraryMountStatusChanged( Library library )
		{
			if( mEvent_LibraryMountStatusChanged != null )
			{
				mEvent_LibraryMountStatusChanged( library );
				return true;
			}
			return false;
		}
		/// <summary>
		/// Hands over the whole library manager rather than a single library.
		/// </summary>
		public bool DoEvent_LibraryManagerStatus( LibraryManager libraryManager )
		{
			if( mEvent_LibraryManagerStatus != null )
			{
				mEvent_LibraryManagerStatus( libraryManager );
				return true;
			}
			return false;
		}
		public bool DoEvent_LibraryDeleted( Library library )
		{
			if( mEvent_LibraryDeleted != null )
			{
				mEvent_LibraryDeleted( library );
				return true;
			}
			return false;
		}
		/// <summary>
		/// Has its own subscriber list, separate from DoEvent_DocumentDeleted's, so each event
		/// reaches only its own handlers.
		/// </summary>
		public bool DoEvent_DocumentFileDeleted( Document document )
		{
			if( mEvent_DocumentFileDeleted != null )
			{
				mEvent_DocumentFileDeleted( document );
				return true;
			}
			return false;
		}
		public bool DoEvent_AskMeAsIGoFile( WatchItem watchItem, string fullFilename )
		{
			// The watch item is asked first and unconditionally, so watchItem must not be null and
			// the return value only tells whether subscribers were also notified.
			watchItem.AskUserConcerningDetectedDocument( fullFilename );
			if( mEvent_AskMeAsIGoFile != null )
			{
				mEvent_AskMeAsIGoFile( watchItem, fullFilename );
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns true while the Revision.CopyRevision handler attached in the constructor is
		/// still subscribed.
		/// </summary>
		public bool DoEvent_RevisionCopy( Revision revision )
		{
			if( mEvent_RevisionCopy != null )
			{
				mEvent_RevisionCopy(revision);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns true while Revision.RestoreRevision, attached in the constructor, is still
		/// subscribed.
		/// </summary>
		public bool DoEvent_RevisionRestore( Revision revision )
		{
			if( mEvent_RevisionRestore != null )
			{
				mEvent_RevisionRestore(revision);
				return true;
			}
			return false;
		}
	}

}
