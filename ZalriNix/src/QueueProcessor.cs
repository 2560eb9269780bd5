/*
 * Queues items for background processing with a single BackgroundWorker that runs the caller's
 * DoWork handler, receiving this processor as e.Argument. Enqueue creates the queue and starts a
 * worker when there is no queue or no worker. The handler is expected to call Dequeue while
 * IsEmpty is false and then DetachQueue, which drops the queue only when it is empty, so the next
 * Enqueue starts a new worker. mQueueLock guards creating and dropping the queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalriNix
{
    public class QueueProcessor<T>
    {
        private BackgroundWorker mWorker;
        private DoWorkEventHandler mDoWork;
        private Queue<T> mQueue;
        /// <summary>
        /// Held while the queue is created or detached, so an Enqueue cannot add to a queue that
        /// DetachQueue is dropping at the same moment.
        /// </summary>
        private Object mQueueLock = new Object();

        /// <summary>
        /// Treats a detached (null) queue the same as an empty one; it takes no lock.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if( mQueue == null || mQueue.Count == 0 )
                    return true;
                else
                    return false;
            }
        }

        public QueueProcessor( DoWorkEventHandler DoWork )
        {
            mDoWork = DoWork;
        }

        public void Enqueue( T data )
        {
            // A worker is started when this call creates the queue, or when WorkerComplete cleared
            // mWorker after an error.
            bool bStartJob = false;

            // if the queue doesn't exist, create it
            lock(mQueueLock)
            {
                if( mQueue == null )
                {
                    mQueue = new Queue<T>();
                    bStartJob = true;
                }

                // save it
                lock( mQueue )
                {
                    mQueue.Enqueue( data );
                }

                // is the worker already processing the queue?
                if( bStartJob || mWorker == null )
                {
                    // create the thread
                    mWorker = new BackgroundWorker();
                    mWorker.DoWork += mDoWork;
                    mWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( WorkerComplete );
                    mWorker.WorkerSupportsCancellation = true;
                    // The processor itself is the argument, giving the handler access to Dequeue,
                    // IsEmpty and DetachQueue.
                    mWorker.RunWorkerAsync( this );
                }
            }
        }

        /// <summary>
        /// Only errors are handled: mWorker is cleared so the next Enqueue starts a new worker for
        /// the items still queued, and the error is shown in a dialog.
        /// </summary>
        void WorkerComplete( object sender, RunWorkerCompletedEventArgs e )
        {
            if( e.Error != null )
            {
                mWorker = null;
                ErrorReportForm errorReport = new ErrorReportForm( e.Error, "Continue", "" );
                errorReport.ShowDialog();
            }    

        }

        /// <summary>
        /// Returns default(T) when the queue is detached; Queue&lt;T&gt;.Dequeue throws
        /// InvalidOperationException on an empty queue, so callers check IsEmpty first.
        /// </summary>
        public T Dequeue()
        {
            T data = default( T );
            if( mQueue != null )
            {
                lock( mQueue )
                {
                    data = mQueue.Dequeue();
                }
            }
            return data;
        }

        /// <summary>
        /// Returns true and drops the queue only if it is empty; false means items arrived
        /// meanwhile and still need processing.
        /// </summary>
        public bool DetachQueue()
        {
            lock( mQueueLock )
            {
                if( mQueue.Count == 0 )
                {
                    mQueue = null;
                    return true;
                }
            }
            return false;
        }
    }
}
