/*
 * Measures how long a block runs between construction and disposal and reports it through
 * Dbg.Trace. Each constructor records the caller's file, line and method from Dbg, the creating
 * thread and a message, and stamps the start time last. Dispose traces the elapsed time and names
 * the creating thread when disposal happens on another thread. Finalization only marks the
 * instance disposed and traces nothing.
 */
using System;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Threading;
using System.Management;
using System.ServiceModel.Channels;

namespace TORLEVO.Enterprise
{
    public class TimeThis : IDisposable
    {
        public bool IsDisposed { get; private set; }
        private string callerFile;
        private int callerLine;
        private int callerThreadId;
        private string callerMethod;
        private string callerMessage;
        /// <summary>
        /// Local clock time taken at the end of construction; elapsed time is measured from it.
        /// </summary>
        private DateTime callerInvoked;

       /// <summary>
       /// Record how much time elapses before disposal
       /// </summary>
        public TimeThis()
            :this(String.Empty, new string[1] { string.Empty })
        {
            // Replaces the caller details already set by the chained constructor, so the values
            // read in this outer body are kept.
            this.callerFile = Dbg.CallersFile;
            this.callerLine = Dbg.CallersLine;
            this.callerMethod = Dbg.CallersMethod;
         }

        /// <summary>
        /// Record how much time elapses before disposal with tracking message
        /// </summary>
        public TimeThis(string message)
            :this("{0}", message) 
        {
            this.callerFile = Dbg.CallersFile;
            this.callerLine = Dbg.CallersLine;
            this.callerMethod = Dbg.CallersMethod;
        }

        public TimeThis(string format, params object[] varArgs)
        {
            this.callerFile = Dbg.CallersFile;
            this.callerLine = Dbg.CallersLine;
            this.callerMethod = Dbg.CallersMethod;
            this.callerThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // If there are no arguments or formatting throws, the raw format string stays as the
            // message.
            this.callerMessage = format;
            try
            {
                // The parameterless constructor passes one empty-string argument, which formats to
                // an empty message; the message constructor formats "{0}", giving the message
                // itself.
                if (varArgs != null && varArgs.Length != 0)
                {
                    this.callerMessage = String.Format(format, varArgs);
                }
            }
            catch (Exception formatExceptoin)
            {
                Dbg.ReportException(formatExceptoin, "formatting TimeThis( \"{0}\", varArgs)", format);
            }
            this.callerInvoked = System.DateTime.Now;
        }

       /// <summary>
       /// Passes false, which skips tracing, and reports any exception instead of letting it
       /// escape.
       /// </summary>
       ~TimeThis()
        {
            try
            {
 	            Dispose(false);
            }
            catch (Exception exceptionIgnored)
            {
                Dbg.ReportException(exceptionIgnored, "Ignored in {0} finalizer", this.GetType().FullName);
            }           
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool safeToDisposeManaged)
        {
            // Makes repeated Dispose calls no-ops, so each instance traces at most once.
            if (this.IsDisposed)
                return;
            this.IsDisposed = true;
            if (safeToDisposeManaged)
            {
                // For example, 6.2 seconds elapsed gives warning and exactly 5 gives info; in the
                // template, {0} is the creating thread id and {1} the message.
                Dbg.Trace(
                    (System.DateTime.Now - callerInvoked).TotalSeconds > 5 ? Dbg.TraceLevel.warning : Dbg.TraceLevel.info,
                    callerFile, callerLine,
                    String.Format("time: {0}", System.DateTime.Now - callerInvoked),
                    callerMethod,
                    this.callerThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId ? "{1}" : "on thread: [{0}]: {1}",
                    this.callerThreadId,
                    this.callerMessage
                    );
                callerFile = null;
                callerMessage = null;
                callerMethod = null;
            }   
        }                  
    }
}
