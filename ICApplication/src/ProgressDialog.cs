/*
 * Fixed-size, centered progress window. Callers set a description and push percentages. Cancel, or
 * a direct call to OnUserAborted, locks the form, fills the bar and raises UserAborted so the
 * running work can stop.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ICApplication
{
	public class ProgressDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private EventHandler userAborted = null;
		public event EventHandler UserAborted {
			add { userAborted += value; }
			remove { userAborted -= value; }
		}

		public ProgressDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Fixes the bar's range at 0 to 100, so the values passed to UpdateProgressPercentage
			// are read as percentages.
			progressBar1.Maximum = 100;
			progressBar1.Minimum = 0;
		}
		
		/// <summary>
		/// A value outside 0 to 100 makes ProgressBar throw ArgumentOutOfRangeException.
		/// </summary>
		public void UpdateProgressPercentage(int progressPercentage) {
			progressBar1.Value = progressPercentage;
		}

		/// <summary>
		/// The controls are disabled and the bar is filled before subscribers run. Each call adds
		/// "...Aborting" to the label again.
		/// </summary>
		public virtual void OnUserAborted() {
			Text = "Aborting...";
			labelDescription.Text += "...Aborting";
			Enabled = false;
			buttonCancel.Enabled = false;
			labelDescription.Enabled = false;
			progressBar1.Enabled = false;
			progressBar1.Value = 100;
			if (userAborted != null) userAborted(this, EventArgs.Empty);
		}

		public string Description {
			get { return labelDescription.Text; }
			set { labelDescription.Text = value; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal. Base cleanup runs either
			// way.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.labelDescription = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(32, 32);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(288, 23);
			this.progressBar1.TabIndex = 0;
			// 
			// labelDescription
			// 
			this.labelDescription.Location = new System.Drawing.Point(32, 8);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(280, 16);
			this.labelDescription.TabIndex = 1;
			this.labelDescription.Text = "Description:";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(128, 64);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(96, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// ProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 95);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.progressBar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Working...";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The Cancel button goes through the same abort path that code can call directly.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e) {
			OnUserAborted();
		}

	}
}
