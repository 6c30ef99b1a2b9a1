/*
 * Shows a modal wait dialog that polls a set of worker threads and closes itself once every one
 * has stopped. Load captures the designer layout and starts a 1618 ms poll timer, plus a cancel
 * timer that enables the Cancel button after maxTime ms. The poll removes stopped threads from the
 * shared list, which AddThread may extend from other threads under the same lock. Cancel can abort
 * and join all threads before closing. Text updates may come from any thread: off the UI thread
 * they are handed to a pool task that Invokes back, and every message change lays the form out
 * again to fit its line count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool {
    public class WaitOnThreadProgressForm : Form {
        /// <summary>
        /// Cap on how many lines the message box grows for, with more lines getting a scroll bar;
        /// also the number of 250 ms sleeps in FormClosing.
        /// </summary>
        const int maxSpecificLines          = 10;
        /// <summary>
        /// Shared between the UI thread and callers of AddThread, so every access locks it;
        /// AllThreadsComplete removes stopped entries from it.
        /// </summary>
        List<Thread> threadsToWaitOn        = new List<Thread>();
        /// <summary>
        /// Delay in ms before Cancel is enabled; 0 or less enables it as soon as the form loads.
        /// </summary>
        int totalTimeToWait                 = 0;    // msec
        bool _ignorePleaseWait              = false;

        bool abortThreadOnCancel            = true;
        /// <summary>
        /// Static, so the position a user drags one dialog to is reused by later instances; nothing
        /// here sets it back to false.
        /// </summary>
        private static bool userHasMoved    = false;
        private static Point userMovedTo    = default( Point );
        const int TimerInterval             = 1618;  // msec
        public bool UserCancelled { 
            get { return userCancelled; }
        }
        bool userCancelled                  = false;
        /// <summary>
        /// These layout values are captured in Load and used by internalSetMessage as the base that
        /// extra message height is added to.
        /// </summary>
        Point originalPosition              = default( Point );
        Size originalSize                   = default( Size );
        int originalHeightLabel             = 0;
        int originalTopLabel                = 0;
        int originalTopProgress             = 0;
        int originalTopCancelButton         = 0;
        string originalMessageText          = String.Empty;

        #region Implementation

        /// <summary>
        /// abortOnCancel decides whether Cancel aborts and joins the threads or only closes the
        /// dialog; maxTime is in milliseconds.
        /// </summary>
        public WaitOnThreadProgressForm( string title, string text, Thread workerThread, int maxTime, bool abortOnCancel ) {
            InitializeComponent();
            Program.ApplyCultureInfo( this );
            // Mono: InvokeRequired is false until the handle exists, so a worker's first update would lay
            // the form out on its own thread while ShowDialog builds it here; the handle is made first.
            IntPtr handle = this.Handle;

            timer1.Interval = (int)WaitOnThreadProgressForm.TimerInterval;
            this.threadsToWaitOn.Add( workerThread );
            this.totalTimeToWait = maxTime;

            this.Text = title;
            this.originalMessageText = text;
            this.specificMessage.Text = String.Empty;

            this.abortThreadOnCancel = abortOnCancel;

            this.progressBar.Step = 1;
            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = 100;
        }

        /// <summary>
        /// Several message lines are joined with newlines into one text. An empty thread list is
        /// traced, and with it a maxTime of 0 becomes 5000 ms.
        /// </summary>
        public WaitOnThreadProgressForm( string title, List<string> textLines, List<Thread> workerThreads, int maxTime, bool abortOnCancel, bool ignorePleaseWait = false ) {
            _ignorePleaseWait = ignorePleaseWait;
            if( workerThreads != null && workerThreads.Count == 0 ) {
                Dbg.ErrorTrace( "( ..., ..., #[]={0}, ..., ...)", workerThreads.Count );
                if( maxTime == 0 ) {
                    maxTime = 5000;
                }
            }

            InitializeComponent();
            Program.ApplyCultureInfo( this );
            // Mono: InvokeRequired is false until the handle exists, so a worker's first update would lay
            // the form out on its own thread while ShowDialog builds it here; the handle is made first.
            IntPtr handle = this.Handle;

            timer1.Interval = (int)WaitOnThreadProgressForm.TimerInterval;
            this.threadsToWaitOn.AddRange( workerThreads );
            this.totalTimeToWait = maxTime;

            this.Text = title;
            this.originalMessageText = string.Join( Environment.NewLine, textLines );
            this.specificMessage.Text = String.Empty;

            this.abortThreadOnCancel = abortOnCancel;

            this.progressBar.Step = 1;
            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = 100;
        }
        /// <summary>
        /// May run on any thread: the list is locked for the add, and the text goes through
        /// AppendToText, which passes it to the UI thread. The next poll picks up the new thread.
        /// </summary>
        public void AddThread( string text, Thread thread ) {
            lock( this.threadsToWaitOn ) {
                this.threadsToWaitOn.Add( thread );
            }
            AppendToText( text );
        } // AddThread

        /// <summary>
        /// Disables Cancel and, unless _ignorePleaseWait is set, shows the please-wait text. Update
        /// repaints it at once, because the UI thread then sleeps maxSpecificLines × 250 ms = 2500
        /// ms before the close continues.
        /// </summary>
        private void WaitOnThreadProgressForm_FormClosing(object sender, FormClosingEventArgs e) {
            cancelButton.Enabled = false;
            if( !_ignorePleaseWait ) {
                SetTitleAndText( "", DiscoveryTool.Properties.Resources.NTP_WAIT_DLG_TEXT );
                Update();
            }
            // Any position other than the one captured in Load marks the dialog as moved for later
            // instances.
            userMovedTo = new Point( Left, Top );
            if( userMovedTo != originalPosition ) {
                userHasMoved = true;
            }
            for( int i=0; i<WaitOnThreadProgressForm.maxSpecificLines; ++i ) {
                Thread.Sleep( 250 );
            }
        }

        /// <summary>
        /// Captures position and layout before any message change, places the dialog at the
        /// remembered spot or centred on the parent, then shows the initial text.
        /// </summary>
        private void ThreadProgressForm_Load(object sender, EventArgs e) {
            lock( this.threadsToWaitOn ) {
                Dbg.DebugTrace( "( ..., ... ) #[]={0}", this.threadsToWaitOn.Count );
            }
            this.originalPosition        = new Point( Left, Top );
            this.originalSize            = this.Size;
            this.originalHeightLabel     = specificMessage.Size.Height;
            this.originalTopLabel        = this.specificMessage.Location.Y;
            this.originalTopProgress     = this.progressBar.Location.Y;
            this.originalTopCancelButton = this.cancelButton.Location.Y;

            if( WaitOnThreadProgressForm.userHasMoved ) {
                this.StartPosition = FormStartPosition.Manual;
                this.Left = userMovedTo.X;
                this.Top = userMovedTo.Y;
            }
            else {
                this.StartPosition  = FormStartPosition.CenterParent;
            }
            // Must follow the layout capture, since the resize is computed from the captured
            // values.
            internalSetMessage( originalMessageText );
            ControlBox           = false; 
            // A very fast file access can make the threads complete before we can even open the wait form:
            if( this.AllThreadsComplete == true ) {
                lock( this.threadsToWaitOn ) {
                    Dbg.DebugTrace( "all {0} threads complete in Load, auto-Closing", this.threadsToWaitOn.Count );
                }
                // Closing here skips both timers; the FormClosing wait still runs.
                this.Close();
            }
            else {
                this.timer1.Start();
                // Example: maxTime 30000 enables Cancel after 30 s, while completion is still
                // polled every 1618 ms.
                if( 0 < this.totalTimeToWait ) {
                    this.cancelTimer.Interval = this.totalTimeToWait;
                    this.cancelTimer.Start();
                } else {
                    this.cancelButton.Enabled = true;
                }
            }
        }

        void StopTimer() {
            this.timer1.Stop();
            this.cancelTimer.Stop();
            this.Close();
        }

        /// <summary>
        /// Polls every 1618 ms; the form closes on the first tick that finds no thread still
        /// running.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            if( this.AllThreadsComplete == true ) {
                StopTimer();
            }
        }

        /// <summary>
        /// Stops both timers first, so a poll tick cannot close the form during the abort, and
        /// disables the button against a second click.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e) {
            try {
                this.timer1.Stop();
                this.cancelTimer.Stop();
                this.cancelButton.Enabled = false;
                SetTitleAndText( "", DiscoveryTool.Properties.Resources.NTP_WAIT_DLG_TEXT );
                Update();
                // UserCancelled reads true from here on, even if aborting later fails.
                this.userCancelled = true;
                if( this.abortThreadOnCancel == true) {
                    // The lock is held through both loops, so AddThread calls wait until every
                    // thread is joined. All threads get Abort first, then each is joined with no
                    // timeout, so the UI thread waits for the slowest one.
                    lock( this.threadsToWaitOn ) {
                        for( int i=0; i<this.threadsToWaitOn.Count; ++i ) {
                            if( this.threadsToWaitOn[i] != null ) {
                                try {
                                    Dbg.DebugTrace( "Aborting thread [{0}]", this.threadsToWaitOn[i].ManagedThreadId );
                                    this.threadsToWaitOn[i].Abort();
                                    Dbg.DebugTrace( "Aborting thread [{0}] : aborted", this.threadsToWaitOn[i].ManagedThreadId );
                                    Update();
                                } catch( ThreadAbortException ex ) {
                                    Dbg.ReportException( ex, "aborting child thread[{0}]", i );
                                }
                            }
                        }
                        for( int i=0; i<this.threadsToWaitOn.Count; ++i ) {
                            if( this.threadsToWaitOn[i] != null ) {
                                try {
                                    Dbg.DebugTrace( "Joining thread [{0}]", this.threadsToWaitOn[i].ManagedThreadId );
                                    this.threadsToWaitOn[i].Join();
                                    Dbg.DebugTrace( "Joining thread [{0}] : joined", this.threadsToWaitOn[i].ManagedThreadId );
                                    Update();
                                } catch( ThreadAbortException ex ) {
                                    Dbg.ReportException( ex, "joining child thread[{0}]", i );
                                }
                            }
                        }
                    }
                }
                // Any exception other than ThreadAbortException in the loops skips the remaining
                // threads and this Close, and goes to the outer catch.
                this.Close();
            } catch( Exception ex ) {
                Dbg.ReportException( ex, "aborting child threads" );
            }
        } // cancelButton_Click

        /// <summary>
        /// Fires once, totalTimeToWait ms after Load, then stops itself.
        /// </summary>
        private void cancelTimer_Tick(object sender, EventArgs e) {
            cancelButton.Enabled = true;
            this.cancelTimer.Stop();
        }

        /// <summary>
        /// A null or empty argument leaves that part unchanged, so passing an empty title replaces
        /// only the text.
        /// </summary>
        public void SetTitleAndText( string title, string text ) {
            if( this == null ) return;
            if( this.IsDisposed ) return;
            if( ! string.IsNullOrEmpty( title ) ) {
                internalSetTitle( title );
            }
            if( ! string.IsNullOrEmpty( text ) ) {
                internalSetMessage( text );
            }
        }

        /// <summary>
        /// Appends with no separator, while AppendLineToText adds the newline first; empty text
        /// does nothing.
        /// </summary>
        public void AppendToText( string text ) {
            if( this == null ) return;
            if( this.IsDisposed ) return;
            if( ! string.IsNullOrEmpty( text ) ) {
                internalExtendMessage( text );
            }
        }

        public void AppendLineToText( string text ) {
            if( this == null ) return;
            if( this.IsDisposed ) return;
            AppendToText( Environment.NewLine + text );
        }

        public void RemoveFromText( string line ) {
            if( this == null ) return;
            if( this.IsDisposed ) return;
            if( ! string.IsNullOrEmpty( line ) ) {
                internalExtractMessage( line );
            }
        }

        /// <summary>
        /// Off the UI thread the update is queued on a pool task that Invokes back, so the calling
        /// worker does not wait for the UI thread; inside Invoke the recursive call takes the
        /// direct branch. If the form is disposed in between, Invoke throws
        /// ObjectDisposedException, which is ignored.
        /// </summary>
        void internalSetTitle( string caption ) {
            if( this.IsDisposed ) return;
            if( this.InvokeRequired ) {
                Task.Factory.StartNew( () => {
                    try {
                        this.Invoke(
                            new Action<string>( (t) =>
                                internalSetTitle( t )
                            ), caption
                        );
                    } catch( ObjectDisposedException ) {
                    } catch( Exception ex ) {
                        Dbg.ReportException( ex );
                    }
                } );
            }
            else {
                this.Text = caption;
            }
        }

        void internalSetMessage( string message ) {
            if( this.IsDisposed ) return;
            if( this.InvokeRequired ) {
                // The task captures this copy of the message.
                string localMessage = new string( message.ToArray() );
                Task.Factory.StartNew( () => {
                    Dbg.DebugTrace( "( {0} )", localMessage );
                    try {
                        Thread.Sleep( 0 );  // flushes the messages
                        this.Invoke(
                            new Action<string>( ( t ) =>
                                internalSetMessage( t )
                            ), localMessage
                        );
                    } catch( ObjectDisposedException ) {
                    } catch( Exception ex ) {
                        Dbg.ReportException( ex );
                    }
                } );
            }
            else {
                // Lines are counted by \n after trimming, so a trailing newline adds no line.
                message = message.Trim();
                int nLines = message.Split( new string[] { "\n" }, StringSplitOptions.None ).Length;
                if( 1 < nLines ) {
                    // Each line adds originalHeightLabel - 7 pixels. Example: a 20 px label and 3
                    // lines add 13 × 3 = 39 px to the form and text box height and move the bar
                    // and button down 39 px; 12 lines are capped at 13 × 10 = 130 px with a
                    // vertical scroll bar.
                    int newSizeAddition = ( this.originalHeightLabel - 7 ) * nLines;
                    if( nLines > WaitOnThreadProgressForm.maxSpecificLines ) {
                        newSizeAddition = ( this.originalHeightLabel - 7 ) * WaitOnThreadProgressForm.maxSpecificLines;
                        specificMessage.ScrollBars = ScrollBars.Vertical;
                    }
                    else {
                        specificMessage.ScrollBars = ScrollBars.None;
                    }
                    this.Size = new Size( this.originalSize.Width, this.originalSize.Height + newSizeAddition );
                    this.specificMessage.Size = new Size( this.progressBar.Size.Width, newSizeAddition );
                    this.specificMessage.Multiline = true;
                    this.specificMessage.Location = new Point( this.progressBar.Location.X, this.originalTopLabel );
                    this.progressBar.Location = new Point( this.progressBar.Location.X, this.originalTopProgress + newSizeAddition );
                    this.cancelButton.Location = new Point( this.cancelButton.Location.X, this.originalTopCancelButton + newSizeAddition );
                } 
                else {
                    // A single line restores the layout captured in Load.
                    this.Size = new Size( this.originalSize.Width, this.originalSize.Height );
                    this.specificMessage.Multiline = false;
                    this.specificMessage.ScrollBars = ScrollBars.None;
                    this.specificMessage.Location = new Point( this.progressBar.Location.X, this.originalTopLabel );
                    this.specificMessage.Size = new Size( this.progressBar.Size.Width, this.originalHeightLabel );
                    this.progressBar.Location = new Point( this.progressBar.Location.X, this.originalTopProgress );
                    this.cancelButton.Location = new Point( this.cancelButton.Location.X, this.originalTopCancelButton );
                }
                this.StartPosition = FormStartPosition.CenterParent;
                this.specificMessage.Text = message;
                // Puts the caret at the start with nothing selected.
                this.specificMessage.Select( 0, 0 );
            }
        }

        void internalExtendMessage( string message ) {
            if( this.IsDisposed ) return;
            if( this.InvokeRequired ) {
              Task.Factory.StartNew( () => {
                    try {
                      Thread.Sleep( 0 );  // flushes the messages
                        this.Invoke(
                            new Action<string>( (t) =>
                                internalExtendMessage( t )
                                ), message
                            );
                    } catch( ObjectDisposedException )  {
                  } catch( Exception ex ) {
                     Dbg.ReportException( ex );
                  }
              } );
           }
            else {
                // Appends to the current text and sets the whole text again, so the layout is
                // recomputed for the new line count.
                internalSetMessage( this.specificMessage.Text + message );
            }
        }

        void internalExtractMessage( string message ) {
            string line = String.Empty + message;
            // If control is being accessed from a thread it was not create,
            // use Invoke to access the control instead.
            if( this.IsDisposed ) return;
            if( this.InvokeRequired ) {
                Task.Factory.StartNew( () => {
                    try {
                        Thread.Sleep( 0 );  // flushes the messages
                        this.Invoke(
                            new Action<string>( (t) =>
                                internalExtractMessage( t )
                            ), line
                        );
                    } catch( ObjectDisposedException ) {
                    } catch( Exception ex ) {
                        Dbg.ReportException( ex );
                    }
                } );
            }
            else {
                // Splitting on \r and \n with empty entries removed also drops any blank lines
                // already in the text.
                string[] lines = this.specificMessage.Text.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
                for( int ln=0; ln<lines.Length; ++ln ) {
                    // A line matches ignoring case, either exactly or against the trimmed
                    // argument; every matching line is removed, not just the first.
                    if( string.Compare( lines[ln], line, StringComparison.OrdinalIgnoreCase ) == 0
                     || string.Compare( lines[ln], line.Trim(), StringComparison.OrdinalIgnoreCase ) == 0
                     ) {
                        lines[ln] = string.Empty;
                    }
                }
                // Blanked lines leave empty entries, which the second split and join drop.
                // Example: removing "b " from lines A, B, C leaves lines A and C.
                string retVal = string.Join( Environment.NewLine, lines );
                lines = retVal.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
                retVal = string.Join( Environment.NewLine, lines );
                internalSetMessage( retVal );
            }
        }
        #endregion Implementation

        /// <summary>
        /// Walks the list backwards so RemoveAt does not skip entries. Stopped threads are removed
        /// as a side effect, so after each call the list holds only threads not yet stopped at that
        /// check. An empty list yields true.
        /// </summary>
        private bool AllThreadsComplete {
            get {
                bool allComplete = true;
                lock( this.threadsToWaitOn ) {
                    for( int i = this.threadsToWaitOn.Count-1; 0 <= i; --i ) {
                        if( System.Threading.ThreadState.Stopped == ( System.Threading.ThreadState.Stopped & this.threadsToWaitOn[i].ThreadState ) ) {
                            this.threadsToWaitOn.RemoveAt( i );
                        }
                        else {
                            allComplete = false;
                        }
                    }
                }
                if( allComplete == true ) {
                    Dbg.DebugTrace( "() == true");
                }
                return allComplete;
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Timer cancelTimer;
        private System.Windows.Forms.TextBox specificMessage;

        /// <summary>
        /// Disposing components also disposes both timers, which were created with it as their
        /// container.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitOnThreadProgressForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.cancelButton = new System.Windows.Forms.Button();
            this.cancelTimer = new System.Windows.Forms.Timer(this.components);
            this.specificMessage = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // cancelTimer
            // 
            this.cancelTimer.Tick += new System.EventHandler(this.cancelTimer_Tick);
            // 
            // specificMessage
            // 
            this.specificMessage.BackColor = System.Drawing.SystemColors.Menu;
            this.specificMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.specificMessage, "specificMessage");
            this.specificMessage.Name = "specificMessage";
            this.specificMessage.ReadOnly = true;
            // 
            // WaitOnThreadProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.specificMessage);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitOnThreadProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WaitOnThreadProgressForm_FormClosing);
            this.Load += new System.EventHandler(this.ThreadProgressForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
