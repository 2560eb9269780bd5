using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalriNix.Forms
{
	/// <summary>
	/// Runs a piece of work on a BackgroundWorker while it shows a progress bar, and closes itself
	/// when the work ends. The worker reports with ReportProgress(percent[, text]); a string
	/// userState is shown under the bar. ShowDialog returns OK when the work is done (its e.Result
	/// is then WorkerResult) and Cancel when it was cancelled or failed; a failure is shown with
	/// ErrorReportForm first.
	/// </summary>
	public class ProgressDialog : Form
	{
		private BackgroundWorker mWorker;
		private object mArgument;
		private bool mCanCancel;
		private bool mWorkDone = false;
		private bool mCancelRequested = false;
		private object mWorkerResult = null;

		private Label mDescriptionLabel;
		private ProgressBar mProgressBar;
		private Label mStatusLabel;
		private Button mCancelButton;

		/// <summary>
		/// The worker's e.Result; null until the work has finished without error or cancellation.
		/// </summary>
		public object WorkerResult
		{
			get { return mWorkerResult; }
		}

		public ProgressDialog(string title, string description, DoWorkEventHandler worker, object argument, bool canCancel)
		{
			InitializeComponent();

			Text = title;
			mDescriptionLabel.Text = description;
			mCancelButton.Visible = canCancel;

			mArgument = argument;
			mCanCancel = canCancel;

			mWorker = new BackgroundWorker();
			mWorker.WorkerReportsProgress = true;
			mWorker.WorkerSupportsCancellation = canCancel;
			mWorker.DoWork += worker;
			mWorker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
			mWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
		}

		/// <summary>
		/// The work starts once the dialog is loaded, so its progress and completion events come
		/// back to the thread that shows the dialog.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			mWorker.RunWorkerAsync(mArgument);
		}

		/// <summary>
		/// The dialog stays open while the work runs; closing it then asks the work to cancel
		/// where that is allowed.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!mWorkDone)
			{
				e.Cancel = true;
				if (mCanCancel)
				{
					CancelWork();
				}
			}
			base.OnFormClosing(e);
		}

		private void CancelWork()
		{
			if (!mCancelRequested)
			{
				mCancelRequested = true;
				mWorker.CancelAsync();
				mCancelButton.Enabled = false;
				mStatusLabel.Text = "Cancelling...";
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			CancelWork();
		}

		private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			mProgressBar.Value = Math.Max(mProgressBar.Minimum, Math.Min(mProgressBar.Maximum, e.ProgressPercentage));

			string text = e.UserState as string;
			if (text != null)
			{
				mStatusLabel.Text = text;
			}
		}

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			mWorkDone = true;

			if (e.Error != null)
			{
				ErrorReportForm errorReport = new ErrorReportForm(e.Error, "Continue", Text);
				errorReport.ShowDialog(this);
				DialogResult = DialogResult.Cancel;
			}
			else if (e.Cancelled || mCancelRequested)
			{
				DialogResult = DialogResult.Cancel;
			}
			else
			{
				mWorkerResult = e.Result;
				DialogResult = DialogResult.OK;
			}
		}

		private void InitializeComponent()
		{
			this.mDescriptionLabel = new Label();
			this.mProgressBar = new ProgressBar();
			this.mStatusLabel = new Label();
			this.mCancelButton = new Button();
			this.SuspendLayout();
			// 
			// mDescriptionLabel
			// 
			this.mDescriptionLabel.Location = new Point(12, 12);
			this.mDescriptionLabel.Name = "mDescriptionLabel";
			this.mDescriptionLabel.Size = new Size(376, 42);
			this.mDescriptionLabel.TabIndex = 0;
			// 
			// mProgressBar
			// 
			this.mProgressBar.Location = new Point(12, 58);
			this.mProgressBar.Maximum = 100;
			this.mProgressBar.Minimum = 0;
			this.mProgressBar.Name = "mProgressBar";
			this.mProgressBar.Size = new Size(376, 20);
			this.mProgressBar.TabIndex = 1;
			// 
			// mStatusLabel
			// 
			this.mStatusLabel.AutoEllipsis = true;
			this.mStatusLabel.Location = new Point(12, 84);
			this.mStatusLabel.Name = "mStatusLabel";
			this.mStatusLabel.Size = new Size(376, 18);
			this.mStatusLabel.TabIndex = 2;
			// 
			// mCancelButton
			// 
			this.mCancelButton.Location = new Point(313, 108);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new Size(75, 23);
			this.mCancelButton.TabIndex = 3;
			this.mCancelButton.Text = "Cancel";
			this.mCancelButton.Click += new EventHandler(CancelButton_Click);
			// 
			// ProgressDialog
			// 
			this.ClientSize = new Size(400, 140);
			this.ControlBox = false;
			this.Controls.Add(this.mDescriptionLabel);
			this.Controls.Add(this.mProgressBar);
			this.Controls.Add(this.mStatusLabel);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
	}

	/// <summary>
	/// A ProgressDialog that stays invisible for its first half second, so work that ends sooner
	/// shows no window at all.
	/// </summary>
	public class DelayedProgressDialog : ProgressDialog
	{
		private const int ShowDelay = 500;

		private Timer mShowTimer;

		public DelayedProgressDialog(string title, string description, DoWorkEventHandler worker, object argument, bool canCancel)
			: base(title, description, worker, argument, canCancel)
		{
			Opacity = 0;

			mShowTimer = new Timer();
			mShowTimer.Interval = ShowDelay;
			mShowTimer.Tick += new EventHandler(ShowTimer_Tick);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			mShowTimer.Start();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			mShowTimer.Stop();
			base.OnFormClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mShowTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		private void ShowTimer_Tick(object sender, EventArgs e)
		{
			mShowTimer.Stop();
			Opacity = 1;
		}
	}
}
