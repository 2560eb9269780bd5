using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalveRen.Forms
{
	/// <summary>
	/// A button offered on a bubble (see BubbleEvent).
	/// </summary>
	public class ButtonInfo
	{
	}

	/// <summary>
	/// Small borderless top-most window in the lower right of the screen. The BubbleAnimator
	/// stacks it and hides it once its linger time is up.
	/// </summary>
	public class Bubble : Form
	{
		#region Private member fields
		private Panel		mPanel;
		private Label		mTitleLabel;
		private Label		mMessageLabel;
		#endregion


		#region Constructors
		/// <summary>
		/// Empty bubble; a derived bubble builds its own content.
		/// </summary>
		protected Bubble()
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.TopMost = true;
		}

		/// <summary>
		/// Bubble showing a title and a message.
		/// </summary>
		public Bubble(string title, string message) : this()
		{
			InitializeComponent();
			mTitleLabel.Text = title;
			mMessageLabel.Text = message;
		}
		#endregion


		#region Public methods
		/// <summary>
		/// Shows the bubble above the bubbles already shown, without taking the focus.
		/// </summary>
		public virtual void ShowBubble()
		{
			BubbleAnimator.Instance.SetNextBubbleLocation(this);
			Show();
		}

		/// <summary>
		/// Closes the bubble and takes it from the animator. Returns true when it was hidden.
		/// </summary>
		internal virtual bool HideBubble()
		{
			BubbleAnimator.Instance.RemoveBubble(this);
			Close();
			// Mono refuses the close while a modal dialog runs, so the bubble is disposed instead.
			if (!IsDisposed)
				Dispose();
			return true;
		}

		/// <summary>
		/// Moves the form inside the working area of the primary screen.
		/// </summary>
		public static void EnsureOnScreen(Form form)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			int x = Math.Max(area.Left, Math.Min(form.Left, area.Right - form.Width));
			int y = Math.Max(area.Top, Math.Min(form.Top, area.Bottom - form.Height));
			form.Location = new Point(x, y);
		}
		#endregion


		#region Protected methods
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		/// <summary>
		/// A bubble that becomes visible (by ShowBubble, or by Visible = true as AdBubble does)
		/// is handed to the animator.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible)
				BubbleAnimator.Instance.AddBubble(this);
		}
		#endregion


		private void InitializeComponent()
		{
			this.mPanel = new Panel();
			this.mTitleLabel = new Label();
			this.mMessageLabel = new Label();
			this.mPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mTitleLabel
			// 
			this.mTitleLabel.Dock = DockStyle.Top;
			this.mTitleLabel.Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold);
			this.mTitleLabel.Name = "mTitleLabel";
			this.mTitleLabel.Size = new Size(238, 20);
			this.mTitleLabel.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// mMessageLabel
			// 
			this.mMessageLabel.Dock = DockStyle.Fill;
			this.mMessageLabel.Name = "mMessageLabel";
			// 
			// mPanel
			// 
			this.mPanel.BackColor = SystemColors.Info;
			this.mPanel.BorderStyle = BorderStyle.FixedSingle;
			this.mPanel.Controls.Add(this.mMessageLabel);
			this.mPanel.Controls.Add(this.mTitleLabel);
			this.mPanel.Dock = DockStyle.Fill;
			this.mPanel.Name = "mPanel";
			this.mPanel.Padding = new Padding(4);
			// 
			// Bubble
			// 
			this.ClientSize = new Size(240, 70);
			this.Controls.Add(this.mPanel);
			this.Name = "Bubble";
			this.Text = "Bubble";
			this.mPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
