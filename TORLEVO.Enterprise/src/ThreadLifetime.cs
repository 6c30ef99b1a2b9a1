namespace TORLEVO.Enterprise
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// wrap the life time of a thread
    /// </summary>
    public class ThreadLifetime
        : IDisposable
    {
        #region constructors

        /// <summary>
        /// Constructor
        /// Track the current thread with this object
        /// </summary>
        public ThreadLifetime()
            : this(Thread.CurrentThread)
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aThread">the thread to track</param>
        public ThreadLifetime(Thread aThread)
        {
            // A null thread is stored but never registered, and Dispose then leaves the manager
            // alone.
            this._theThread = aThread;
            if(null != this._theThread)
            {
                ThreadManager.Singleton.Add(aThread);
            }
        }
        
        /// <summary>
        /// Finalizer for the object
        /// </summary>
        ~ThreadLifetime()
        {
            // The finalizer path never calls Remove, so an undisposed ThreadLifetime leaves its
            // thread registered until the manager itself is disposed.
            this.Dispose(false);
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
            
            this.IsDisposed = true;
            if(safeToDisposemanaged && null != this._theThread)
            {
                // After this the manager no longer aborts this thread at shutdown.
                ThreadManager.Singleton.Remove(this._theThread);
            }
        }

        /// <summary>
        /// Is the object Disposed already
        /// </summary>
        public bool IsDisposed { get; private set; }
        #endregion
                
        #region data

        /// <summary>
        /// Instance of the thread being referenced
        /// </summary>
        private Thread _theThread;
        
        #endregion
    }
}
