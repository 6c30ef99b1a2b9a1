/*
 * Provides a scoped wait cursor. Constructing an instance pushes the current
 * Application.UseWaitCursor value onto a static stack shared by every instance and thread, then
 * turns the wait cursor on. Disposing pops the top value and restores it, and traces how long the
 * instance lived. The stack stores values, not owners, so nested instances restore correctly only
 * when they are disposed in reverse order of creation. The Enabled setter also sends WM_SETCURSOR
 * so the cursor changes without waiting for a mouse move.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace DiscoveryTool
{
    internal class SpinCursor : IDisposable
    {
        #region Data members...

        /// <summary>
        /// The Win32 message asking a window to set its cursor. Only the Enabled setter sends it.
        /// </summary>
        private const int WM_SETCURSOR = 0x0020;

        private string callerLocation;
        private string callerMethod;
        /// <summary>
        /// Dispose compares this with the disposing thread, so the trace names the creation thread
        /// only when they differ.
        /// </summary>
        private int callerThreadId;
        private DateTime created;
        private string callerMessage;

        #endregion

        #region Private methods...

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        #endregion
        #region IDisposable implementation...

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose passes true and pops the stack. The finalizer passes false and
        /// merely marks the instance disposed, so an instance that is never disposed leaves its
        /// saved value on the stack. IsDisposed makes repeated calls no-ops, so each instance pops
        /// at most once.
        /// </summary>
        protected virtual void Dispose(bool safeToDisposeManaged)
        {
            if (this.IsDisposed) { return; }
            this.IsDisposed = true;

            if (safeToDisposeManaged)
            {
                int oldHowMany = 0;
                bool oldValue = false;

                lock (_old)
                {
                    oldHowMany = _old.Count;
                    TimeSpan howLong = (DateTime.Now - this.created);

                    // The trace shows the depth before popping, for example "#2" when an inner
                    // spin nested in an outer one is disposed. It also shows the elapsed lifetime,
                    // with the "> 1s" marker appended when that exceeds one second.
                    TORLEVO.Enterprise.Dbg.Trace(
                        TORLEVO.Enterprise.Dbg.TraceLevel.Verbose,
                        this.callerLocation,
                        -1,
                        $"spin: #{oldHowMany}: {howLong} {((howLong.TotalSeconds > 1) ? "### > 1s ###" : string.Empty)}",
                        this.callerMethod,
                        Thread.CurrentThread.ManagedThreadId == this.callerThreadId ? "{1}" : "on thread: [{0}]: {1}",
                        new object[] { this.callerThreadId, this.callerMessage }
                    );

                    // An empty stack means more pops than pushes. The cursor is then forced off
                    // and an error is logged.
                    if (_old.Count > 0)
                    {
                        oldValue = _old[_old.Count - 1];
                        _old.RemoveAt(_old.Count - 1);
                    }
                    else
                    {
                        oldValue = false;
                        TORLEVO.Enterprise.Dbg.ErrorTrace($"SpinCursor stack should never be this empty!");
                    }
                }

                // The restore happens after the lock is released, so the setter's window message
                // is sent outside it.
                SpinCursor.Enabled = oldValue;
                this.callerLocation = null;
                this.callerMessage = null;
                this.callerMethod = null;
            }
        }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Constructors...

        public SpinCursor()
        {
            this.created = DateTime.Now;
            this.callerLocation = TORLEVO.Enterprise.Dbg.CallersLocation;
            this.callerMethod = TORLEVO.Enterprise.Dbg.CallersMethod;
            this.callerThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            this.callerMessage = string.Empty;

            // Example: the outer spin pushes false and sets true, then an inner spin pushes true.
            // Disposing the inner pops true, so nothing changes. Disposing the outer pops false,
            // and the cursor turns off.
            var oldValue = SpinCursor.Enabled;
            var newValue = true;

            lock (_old)
            {
                _old.Add(oldValue);
            }

            SpinCursor.Enabled = newValue;
        }

        public SpinCursor(string format, params object[] varArgs)
        {
            this.created = DateTime.Now;
            this.callerLocation = TORLEVO.Enterprise.Dbg.CallersLocation;
            this.callerMethod = TORLEVO.Enterprise.Dbg.CallersMethod;
            this.callerThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            this.callerMessage = format;

            // A format with no arguments is kept verbatim, so any braces in it are not
            // interpreted.
            if (!string.IsNullOrEmpty(format) && varArgs != null && varArgs.Length > 0)
            {
                try
                {
                    this.callerMessage = string.Format(format, varArgs);
                }
                catch (Exception ex)
                {
                    // A bad format or mismatched arguments produce a descriptive message instead
                    // of an exception from the constructor.
                    this.callerMessage = $"{ex.GetType().Name}: {ex.Message}: SpinCursor( {format}, ... )";
                }
            }

            var oldValue = SpinCursor.Enabled;
            var newValue = true;

            lock (_old)
            {
                _old.Add(oldValue);
            }

            SpinCursor.Enabled = newValue;
        }

        ~SpinCursor()
        {
            try
            {
                // Exceptions are reported and swallowed so that none escape the finalizer.
                this.Dispose(false);
            }
            catch (Exception ex)
            {
                TORLEVO.Enterprise.Dbg.ReportException(ex, "Ignored in {0} finalizer", new object[] { this.GetType().FullName });
            }
        }

        #endregion

        #region static properties...

        public static bool Enabled
        {
            get
            {
                return System.Windows.Forms.Application.UseWaitCursor;
            }

            set
            {
                // An unchanged value returns early, skipping both the assignment and the message.
                if (value == System.Windows.Forms.Application.UseWaitCursor) { return; }
                System.Windows.Forms.Application.UseWaitCursor = value;

                {// Hack Attack! If you don't see the repeated wait-cursor changes based on MOUSE_MOVEs ... try this hack...
                    Form activeForm = Form.ActiveForm;
                    // InvokeRequired being false means the current thread owns the form, so
                    // reading its Handle here is valid. Otherwise the foreground window is used
                    // instead.
                    if (activeForm != null && !activeForm.InvokeRequired && activeForm.Handle != IntPtr.Zero)
                    {
                        const Int32 TRUE = 1;
                        // The lParam low word carries the hit-test code, and 1 is HTCLIENT.
                        SendMessage(activeForm.Handle, WM_SETCURSOR, activeForm.Handle, new IntPtr((int)TRUE));
                    }
                    else
                    {
                        IntPtr foregroundWindowHandle = GetForegroundWindow();
                        if (foregroundWindowHandle != IntPtr.Zero)
                        {
                            const Int32 TRUE = 1;
                            SendMessage(foregroundWindowHandle, WM_SETCURSOR, foregroundWindowHandle, new IntPtr((int)TRUE));
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Every access is made under a lock on this list, because instances may be created and
        /// disposed on different threads.
        /// </summary>
        private static List<bool> _old = new List<bool>();

    }
}
