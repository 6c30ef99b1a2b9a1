/*
 * Displays a marquee progress dialog while work runs. When given a BackgroundWorker, a timer
 * started on Load polls it every 500 ms and closes the form once the worker is no longer busy.
 * Cancel requests cancellation and closes the form at once. Without a worker, Cancel is hidden,
 * the timer never starts, and the owner must close the form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DiscoveryTool
{
	public class WaitForDeviceListToLoad : Form
	{
		BackgroundWorker bgThreadToWaitOn;

		const int TIMER_INTERVALT = 500;
		const int DIALOG_HEIGHT_WITHOUT_BUTTON = 111;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.ProgressBar progressBar2;
		private System.Windows.Forms.Label label_Description;
		private System.Windows.Forms.Button btn_Cancel;
		
		public WaitForDeviceListToLoad(string pTitle, string pDescription)
		{
			InitializeComponent();
			this.label_Description.Text = pDescription;
			this.Text = pTitle;
			
			ControlBox = true;

			// Shrinks the dialog so the area of the hidden Cancel button is cut off.
			this.Height = DIALOG_HEIGHT_WITHOUT_BUTTON;
			
			this.btn_Cancel.Visible = false;
		}

		public WaitForDeviceListToLoad(string pTitle, string pDescription, BackgroundWorker processConflictBGThread)
		{
			InitializeComponent();
			this.timer.Interval = TIMER_INTERVALT;
			
			bgThreadToWaitOn = processConflictBGThread;
			
			this.label_Description.Text = pDescription;
			this.Text = pTitle;
			
			ControlBox = true;
		}

		void WaitForDeviceListToLoad_Load(object sender, EventArgs e)
		{
			if(bgThreadToWaitOn != null)
			{
				timer.Start();
			}
			// Hiding the control box removes the title-bar close button, so the form ends only
			// through StopTimer or its owner.
			ControlBox = false;
		}

		void StopTimer()
		{
			timer.Stop();
			ControlBox = false;
			this.Close();
		}

		void timer_Tick(object sender, EventArgs e)
		{
			if (bgThreadToWaitOn != null)
				if (!bgThreadToWaitOn.IsBusy)
					this.StopTimer();
		}

		void btn_Cancel_Click(object sender, EventArgs e)
		{
			try
			{
				if(bgThreadToWaitOn != null)
				{
					lock (bgThreadToWaitOn)
					{
						// Cancellation and closing happen only if the worker supports
						// cancellation; otherwise the click does nothing and the dialog stays
						// open.
						if(bgThreadToWaitOn != null && bgThreadToWaitOn.WorkerSupportsCancellation)
						{
							bgThreadToWaitOn.CancelAsync();
							this.StopTimer();
						}
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.label_Description = new System.Windows.Forms.Label();
			this.progressBar2 = new System.Windows.Forms.ProgressBar();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Tag = "";
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// progressBar2
			// 
			this.progressBar2.Location = new System.Drawing.Point(12, 36);
			this.progressBar2.Name = "progressBar2";
			this.progressBar2.Size = new System.Drawing.Size(386, 23);
			this.progressBar2.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar2.TabIndex = 4;
			// 
			// label_Description
			// 
			this.label_Description.AutoSize = true;
			this.label_Description.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label_Description.Location = new System.Drawing.Point(12, 9);
			this.label_Description.Name = "label_Description";
			this.label_Description.Size = new System.Drawing.Size(243, 13);
			this.label_Description.TabIndex = 5;
			this.label_Description.Text = "Please wait until all devices will be listed.";
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Location = new System.Drawing.Point(163, 64);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_Cancel.TabIndex = 6;
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// WaitForDeviceListToLoad
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(410, 99);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.label_Description);
			this.Controls.Add(this.progressBar2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WaitForDeviceListToLoad";
			this.Text = "Loading...";
			this.Load += new System.EventHandler(this.WaitForDeviceListToLoad_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
