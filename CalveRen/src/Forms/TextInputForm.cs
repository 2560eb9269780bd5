/*
 * A modal one-line text prompt: the caller sets title, prompt and starting text, shows it, and
 * reads InputText once OK (or Enter through AcceptButton) closed it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalveRen.Forms
{
	/// <summary>
	/// Small dialog asking for one line of text (a revision comment, a template name).
	/// </summary>
	public class TextInputForm : Form
	{
		private Label		mPromptLabel;
		private TextBox		mInputTextBox;
		private Button		mOkButton;
		private Button		mCancelButton;

		/// <summary>
		/// The text as typed; read it after ShowDialog returned OK.
		/// </summary>
		public string InputText
		{
			get { return mInputTextBox.Text; }
		}

		public TextInputForm(string title, string prompt, string text)
		{
			InitializeComponent();

			this.Text = title;
			mPromptLabel.Text = prompt;
			mInputTextBox.Text = text;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.mPromptLabel = new Label();
			this.mInputTextBox = new TextBox();
			this.mOkButton = new Button();
			this.mCancelButton = new Button();
			this.SuspendLayout();
			// 
			// mPromptLabel
			// 
			this.mPromptLabel.AutoSize = true;
			this.mPromptLabel.Location = new Point(12, 12);
			this.mPromptLabel.Name = "mPromptLabel";
			this.mPromptLabel.TabIndex = 0;
			// 
			// mInputTextBox
			// 
			this.mInputTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.mInputTextBox.Location = new Point(12, 32);
			this.mInputTextBox.Name = "mInputTextBox";
			this.mInputTextBox.Size = new Size(376, 20);
			this.mInputTextBox.TabIndex = 1;
			// 
			// mOkButton
			// 
			this.mOkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.mOkButton.DialogResult = DialogResult.OK;
			this.mOkButton.Location = new Point(232, 64);
			this.mOkButton.Name = "mOkButton";
			this.mOkButton.Size = new Size(75, 23);
			this.mOkButton.TabIndex = 2;
			this.mOkButton.Text = "OK";
			this.mOkButton.UseVisualStyleBackColor = true;
			// 
			// mCancelButton
			// 
			this.mCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.mCancelButton.DialogResult = DialogResult.Cancel;
			this.mCancelButton.Location = new Point(313, 64);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new Size(75, 23);
			this.mCancelButton.TabIndex = 3;
			this.mCancelButton.Text = "Cancel";
			this.mCancelButton.UseVisualStyleBackColor = true;
			// 
			// TextInputForm
			// 
			this.AcceptButton = this.mOkButton;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new Size(400, 99);
			this.Controls.Add(this.mPromptLabel);
			this.Controls.Add(this.mInputTextBox);
			this.Controls.Add(this.mOkButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TextInputForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
