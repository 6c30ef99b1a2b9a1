namespace TORLEVO.Enterprise
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Keep track of all Threads created by the application
    /// Force the abort of any threads that still "exist" when the
    /// application attempts to close
    /// </summary>
    public class ThreadManager
        : IDisposable
    {
        #region properties

        /// <summary>
        /// Get the singleton for this class
        /// Should only be one instance of a thread manager per
        /// application
        /// </summary>
        public static ThreadManager Singleton
        {
            get
            {
                // Created lazily under _sync so concurrent first callers share one instance. Only
                // the finalizer clears _singleton, so after an explicit Dispose this keeps
                // returning the disposed manager.
                lock(_sync)
                {
                    if(null == _singleton)
                    {
                        _singleton = new ThreadManager();
                    }
                }
                return _singleton;
            }
        }
                
        #endregion

        #region constructors

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected ThreadManager()
        {
        }

        /// <summary>
        /// Finalizer for the object
        /// </summary>
        ~ThreadManager()
        {
            // On the finalizer path no thread is aborted and the fields are only dropped. Clearing
            // the slot lets a later Singleton call build a fresh manager.
            this.Dispose(false);
            lock(_sync)
            {
                _singleton = null;
            }
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// Dispose of the object
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the object
        /// </summary>
        /// <param name="safeToDisposemanaged">can safely disposed of managed resources</param>
        protected virtual void Dispose(bool safeToDisposemanaged)
        {
            if(this.IsDisposed)
            {
                return;
            }
            // Set before draining so that Add and Remove turn away new threads during shutdown.
            this.IsDisposed = true;
            if(safeToDisposemanaged && null != this._syncThreads)
            {
                while(0 < this._threads.Count)
                {
                    Thread processThread = null;
                    // One thread is taken per lock, so Abort runs outside the lock and Add or
                    // Remove callers are not held while a thread is aborted.
                    lock(this._syncThreads)
                    {
                        if(0 < this._threads.Count)
                        {
                            processThread = this._threads[0];
                            this._threads.RemoveAt(0);
                        }
                    }
                    // Threads that have already finished are simply dropped from the list.
                    if(null != processThread && processThread.IsAlive)
                    {
                        processThread.Abort();
                    }
                }
            }
            this._threads = null;
            this._syncThreads = null;
        }

        /// <summary>
        /// Is the object Disposed already
        /// </summary>
        public bool IsDisposed { get; private set; }

        #endregion

        #region methods

        /// <summary>
        /// Add a new thread to the thread list
        /// </summary>
        /// <param name="aThread">the thread to add to the list</param>
        public void Add(Thread aThread)
        {
            if(this.IsDisposed)
            {
                Dbg.ErrorTrace("ObjectDisposedException: ThreadManager");
                return;
            }
            // A null thread is ignored.
            if(null != aThread)
            {
                lock(this._syncThreads)
                {
                    // Checked again under the lock because Dispose may have started between the
                    // first check and taking the lock.
                    if (this.IsDisposed)
                    {
                        Dbg.WarningTrace("ObjectDisposedException: ThreadManager: inside .Add .lock");
                        return;
                    }
                    // Each thread is kept at most once, so adding the same thread again is a
                    // no-op.
                    if(!this._threads.Any(X=> X == aThread))
                    {
                        this._threads.Add(aThread);
                    }
                }
            }
        }

        /// <summary>
        /// Remove a thread from the list when it completes
        /// </summary>
        /// <param name="aThread">the thread to remove from the list</param>
        public void Remove(Thread aThread)
        {
            if(this.IsDisposed)
            {
                Dbg.ErrorTrace("ObjectDisposedException: ThreadManager");
                return;
            }
            if(null != aThread)
            {
                lock(this._syncThreads)
                {
                    if (this.IsDisposed)
                    {
                        Dbg.WarningTrace("ObjectDisposedException: ThreadManager: inside .Remove .lock");
                        return;
                    }
                    // Removes one entry. A thread not in the list is ignored.
                    this._threads.Remove(aThread);
                }
            }
        }
        
        #endregion

        #region data

        /// <summary>
        /// Sync object used to lock around the singleton
        /// </summary>
        private static object _sync = new object();

        /// <summary>
        /// Singleton instance of this class
        /// </summary>
        private static ThreadManager _singleton;

        /// <summary>
        /// List of all threads tracked by this instance
        /// </summary>
        private List<Thread> _threads = new List<Thread>();
        
        /// <summary>
        /// Sync object for the _threads member
        /// </summary>
        private object _syncThreads = new object();
        
        #endregion
    }    
}
