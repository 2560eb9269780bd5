using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyroRen.Utilities
{
	/// <summary>
	/// Asks whether the downloaded updates are installed now: ShowDialog returns Yes or No.
	/// </summary>
	public class FtpWebUpdateQuestionForm : Form
	{
		public FtpWebUpdateQuestionForm()
		{
			Label question = new Label();
			question.Text = "New updates have been downloaded. Do you want to install them now?\n\nThe program closes while the updates are installed.";
			question.SetBounds(12, 12, 336, 60);

			Button yes = new Button();
			yes.Text = "&Yes";
			yes.DialogResult = DialogResult.Yes;
			yes.SetBounds(182, 80, 80, 25);

			Button no = new Button();
			no.Text = "&No";
			no.DialogResult = DialogResult.No;
			no.SetBounds(268, 80, 80, 25);

			Controls.Add(question);
			Controls.Add(yes);
			Controls.Add(no);

			Text = "Install updates";
			ClientSize = new Size(360, 117);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			AcceptButton = yes;
			CancelButton = no;
		}

		/// <summary>
		/// Closing the window without a button answers No.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.Yes)
				DialogResult = DialogResult.No;
			base.OnFormClosing(e);
		}
	}
}
