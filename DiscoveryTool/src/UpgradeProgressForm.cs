/*
 * Shows a modal progress dialog for a firmware upgrade that runs on a given worker thread, and
 * advances a bar once per second while the dialog is visible. Each timer tick ends the dialog as
 * soon as the worker's state includes Stopped. After 180 ticks the tick instead aborts the worker,
 * records that in ThreadAborted for the caller to read, and ends the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DiscoveryTool {
    public class UpgradeProgressForm : Form {
        /// <summary>
        /// With one step per 1000 ms tick, the bar reaches TimerMaximum after 180 ticks, and that
        /// count is the timeout that triggers KillThread.
        /// </summary>
        const int TimerStepSize = 1;
        const int TimerInterval = 1000; // msec
        const int TimerMaximum = 180;   // max 3 minutes (180 seconds)
        Thread upgradeThread = null;
        /// <summary>
        /// Set to true only in KillThread, just before Abort, so it stays false when the worker
        /// finished on its own.
        /// </summary>
        bool threadAborted = false;
        public bool ThreadAborted { get { return threadAborted; } }

        public UpgradeProgressForm( string ipAddress, Thread upgradeWorkerThread ) {
            InitializeComponent();
            Program.ApplyCultureInfo( this );

            this.progressBar1.Maximum = TimerMaximum;
            this.progressBar1.Step = TimerStepSize;
            this.timer1.Interval = TimerInterval;
            // Without the control box the user has no close button, so the dialog ends only
            // through StopProgressIndicator.
            ControlBox = false;

            this.label1.Text       = string.Format( Properties.Resources.FIRMWARE_UPGRADE_IP_PROGRESS, ipAddress );
            this.upgradeThread     = upgradeWorkerThread;
        }

        void StartProgressIndicator() {
            this.progressBar1.Value = 0;
            this.timer1.Start();
        }

        public void StopProgressIndicator() {
            this.timer1.Stop();
            // Ends the dialog as hiding it does on Windows. The resulting VisibleChanged with Visible
            // false does not restart the timer. Mono: a modal form only hidden never raises FormClosed,
            // where Mono enables again the forms its ShowDialog disabled (the firmware form for good).
            this.DialogResult = DialogResult.Cancel;
        }

        private void timer1_Tick( object sender, EventArgs e ) {
            this.progressBar1.PerformStep();

            // Value reaches 180 on the 180th tick, about three minutes after the form became
            // visible; the worker is aborted before the dialog ends.
            if( TimerMaximum <= this.progressBar1.Value ) {
                KillThread();
                StopProgressIndicator();
            } else { // Check for completion
                // ThreadState is a flag set, so Stopped is tested with a mask; a stopped
                // background thread reports Background plus Stopped and still matches.
                if(       upgradeThread != null
                    && ( System.Threading.ThreadState.Stopped == ( System.Threading.ThreadState.Stopped & this.upgradeThread.ThreadState ) )
                    ) {
                    StopProgressIndicator();
                }
            }
        }

        /// <summary>
        /// Aborts the worker only if it has not stopped yet; an exception from reading the state or
        /// from Abort is reported and not rethrown, so the tick goes on to end the dialog.
        /// </summary>
        void KillThread() {
            try {
                // is the USB upgrade still running?
                if( System.Threading.ThreadState.Stopped != ( System.Threading.ThreadState.Stopped & this.upgradeThread.ThreadState ) ) {
                    DiagnosticHelper.WriteLine( "WARNING: Upgrade firmware thread state is: " + this.upgradeThread.ThreadState.ToString( ) );
                    try {
                        this.threadAborted = true;
                        this.upgradeThread.Abort();
                    }
                    catch( ThreadAbortException ex ) {
                        DiagnosticHelper.ReportException( ex, "in KillThread" );
                    }
                    catch( Exception ex ) {
                        DiagnosticHelper.ReportException( ex, "in KillThread" );
                    }
                }
            } catch( Exception ex ) {
                DiagnosticHelper.ReportException( ex, "in KillThread" );
            }

        } // KillThread

        /// <summary>
        /// The timer starts only when the form is shown; hiding the form does not stop it, only
        /// StopProgressIndicator does.
        /// </summary>
        private void UpgradeProgressForm_VisibleChanged( object sender, EventArgs e ) {
            if( this.Visible ) {
                StartProgressIndicator();
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;

        protected override void Dispose( bool disposing ) {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradeProgressForm));
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // UpgradeProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.VisibleChanged += new System.EventHandler(this.UpgradeProgressForm_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
