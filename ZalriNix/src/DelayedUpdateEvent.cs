/*
 * Debounces change notifications per path: each call starts or restarts a 3-second one-shot timer
 * keyed by that path, so a burst of changes yields one callback. When a timer fires, its entry is
 * removed and the path is classified. An existing file is reported as an updated document, or
 * loaded and reported as added. An existing folder is reported as updated, or has its subtree
 * created under a known parent.
 */
using System.Collections.Specialized;
using System.Threading;

namespace ZalriNix
{
	public class DelayedUpdateEvent
	{
		/// <summary>
		/// Maps each path to its pending timer; every access is under a lock on this table because
		/// callbacks run on thread-pool threads.
		/// </summary>
		static HybridDictionary mDelayedUpdateTimers = new HybridDictionary();

		public static void DoEvent_DelayedUpdateEvent( WatchItem watch, string filename  )
		{
			StartUpdateEventTimer( watch, filename );
		}

		private static void StartUpdateEventTimer( WatchItem watch, string filename )
		{
			int delay_time = 3000;

			lock( mDelayedUpdateTimers )
			{
				Timer t = mDelayedUpdateTimers[ filename ] as Timer;

				if( t != null )
				{
					// Pushes firing to 3000 ms after the latest change, and period 0 keeps it
					// one-shot; the state keeps the watch item from the first call.
					t.Change( delay_time, 0 );
					TraceMessage.TraceLevel3( filename, "Delayed Update Event Timer("+delay_time.ToString()+"ms) Re-started" );
					return;
				}

				System.Collections.ArrayList array = new System.Collections.ArrayList();
				array.Add( watch );
				array.Add( filename );

				// The state list holds the watch item at index 0 and the path at index 1, the
				// layout the callback reads back.
				mDelayedUpdateTimers[ filename ] = new Timer( new TimerCallback( TimerCallback_DoUpdateEvent ), array, delay_time, 0 );
				TraceMessage.TraceLevel3( filename, "Delayed Update Event Timer("+delay_time.ToString()+"ms) Started" );
			}
		}

		private static void TimerCallback_DoUpdateEvent( object state )
		{
			System.Collections.ArrayList array = state as System.Collections.ArrayList;
			WatchItem watch = array[0] as WatchItem;
			string filename = array[1] as string;

			lock( mDelayedUpdateTimers )
			{
				// Removing the entry before processing means a change arriving meanwhile starts a
				// fresh timer instead of restarting this spent one.
				mDelayedUpdateTimers.Remove( filename );
			}

			TraceMessage.TraceLevel3( filename, "Delayed Update Event Timer Executed" );

			// A path that is neither an existing file nor folder, such as one deleted in the
			// meantime, raises no event.
			if( System.IO.File.Exists( filename ) )
			{
				Document doc = watch.GetDocument( filename );
				if( doc != null )
				{
					watch.GetLibraryManager().WatchEvents.DoEvent_DocumentUpdated( doc );
				}
				else
				{
					string parent_folder = System.IO.Path.GetDirectoryName( filename );
					Subfolder sf = watch.GetRootFolder().GetSubfolderTree( parent_folder );
					if( sf != null )
					{
						string docInfo_filename = Document.GenerateDocumentInfoFilename( sf, filename );
						doc = Document.Load(sf,docInfo_filename);
						if( doc != null )
						{
							watch.GetLibraryManager().WatchEvents.DoEvent_DocumentAdded( doc );
						}
					}
				}
			}
			else if( System.IO.Directory.Exists( filename ) )
			{
				string path = filename;

				Subfolder sf = watch.GetRootFolder().GetSubfolderTree( path );
				if( sf != null )
				{
					watch.GetLibraryManager().WatchEvents.DoEvent_SubfolderUpdated( sf );
				}
				else
				{
					string parent_folder = System.IO.Path.GetDirectoryName( path );
					Subfolder parent_sf = watch.GetRootFolder().GetSubfolderTree( parent_folder );
					if( parent_sf != null )
					{
						parent_sf.CreateSubfolderTree( path );
					}
				}
			}
		}
	}
}
