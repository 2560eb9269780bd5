/*
 * Shows an exception in a resizable, always-on-top form: the message in a label, and the caller's
 * details plus the exception's full text in a scrollable, unwrapped text box. The one button
 * returns OK and also answers Enter and Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalriNix
{
	/// <summary>
	/// Reports an unexpected error: its message, the given details and the full exception text, with
	/// one button (labelled by the caller) that closes the form.
	/// </summary>
	public class ErrorReportForm : Form
	{
		private Label mMessageLabel;
		private TextBox mDetailsTextBox;
		private Button mCloseButton;

		public ErrorReportForm(Exception error, string buttonText, string details)
		{
			InitializeComponent();

			// error must not be null, because its Message is read first.
			mMessageLabel.Text = error.Message;
			mCloseButton.Text = buttonText;

			// The caller's details come first, then everything the exception holds (type, inner
			// exceptions and stack trace).
			string text = error.ToString();
			if (details != null && details.Length > 0)
			{
				text = details + Environment.NewLine + Environment.NewLine + text;
			}
			mDetailsTextBox.Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
		}

		private void InitializeComponent()
		{
			this.mMessageLabel = new Label();
			this.mDetailsTextBox = new TextBox();
			this.mCloseButton = new Button();
			this.SuspendLayout();
			// 
			// mMessageLabel
			// 
			this.mMessageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.mMessageLabel.Location = new Point(12, 12);
			this.mMessageLabel.Name = "mMessageLabel";
			this.mMessageLabel.Size = new Size(456, 40);
			this.mMessageLabel.TabIndex = 0;
			// 
			// mDetailsTextBox
			// 
			this.mDetailsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mDetailsTextBox.Location = new Point(12, 56);
			this.mDetailsTextBox.Multiline = true;
			this.mDetailsTextBox.Name = "mDetailsTextBox";
			this.mDetailsTextBox.ReadOnly = true;
			this.mDetailsTextBox.ScrollBars = ScrollBars.Both;
			this.mDetailsTextBox.WordWrap = false;
			this.mDetailsTextBox.Size = new Size(456, 210);
			this.mDetailsTextBox.TabIndex = 1;
			// 
			// mCloseButton
			// 
			this.mCloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.mCloseButton.DialogResult = DialogResult.OK;
			this.mCloseButton.Location = new Point(368, 276);
			this.mCloseButton.Name = "mCloseButton";
			this.mCloseButton.Size = new Size(100, 23);
			this.mCloseButton.TabIndex = 2;
			// 
			// ErrorReportForm
			// 
			this.AcceptButton = this.mCloseButton;
			this.CancelButton = this.mCloseButton;
			this.ClientSize = new Size(480, 311);
			this.Controls.Add(this.mMessageLabel);
			this.Controls.Add(this.mDetailsTextBox);
			this.Controls.Add(this.mCloseButton);
			this.MinimizeBox = false;
			this.Name = "ErrorReportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Error";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
