using System;
using System.IO;
using System.Windows.Forms;

using CyroRen.WELRINORResponse;

namespace CalveRen.Forms
{
	/// <summary>
	/// New name form for drag drop
	/// </summary>
	public partial class DragDropNameForm : Form
	{
		private string mPath;
		private string mExtension;
		private string mAssetName;

		#region Getters

		/// <summary>
		/// Gets asset name.
		/// </summary>
		/// <value>The name of the asset.</value>
		public string AssetName
		{
			get
			{
				return mAssetName;
			}
		}
		
		/// <summary>
		/// Gets asset's full name (filename and path).
		/// </summary>
		/// <value>The full name of the asset.</value>
		public string AssetFullName
		{
			get
			{
				// The user edits only the base name; folder and extension come from the dropped
				// file. Example: default "C:\w\Report.txt" with name "Draft" gives
				// "C:\w\Draft.txt".
				return Path.Combine(mPath, mAssetName) + mExtension;
			}
		}

		#endregion
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DragDropNameForm"/> class.
		/// </summary>
		/// <param name="defaultFullName">Default full name.</param>
		/// <param name="revisionFilename">Revision filename.</param>
		public DragDropNameForm(string defaultFullName, string revisionFilename)
		{
			InitializeComponent();

			NewNameTextBox.Text = Path.GetFileNameWithoutExtension(defaultFullName);
			mAssetName = NewNameTextBox.Text;
			NewNameRevisionFilenameLabel.Text = revisionFilename;
			// The folder and extension are fixed here and are not editable in the dialog.
			mPath = Path.GetDirectoryName(defaultFullName);
			mExtension = Path.GetExtension(defaultFullName);

			// Widens the form to fit the label so the full revision path shows, with the label's
			// left margin on its right too; a short path keeps the designed width.
			this.Width = Math.Max(this.Width, this.Width - this.ClientSize.Width + 2 * NewNameRevisionFilenameLabel.Left + NewNameRevisionFilenameLabel.PreferredWidth);
		}

		/// <summary>
		/// Handles the TextChanged event of the NewNameTextBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void NewNameTextBox_TextChanged(object sender, EventArgs e)
		{
		
			mAssetName = NewNameTextBox.Text;
		
		}
		
		/// <summary>
		/// Handles the FormClosing event of the DragDropNameForm control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
		private void DragDropNameForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Any invalid character splits the name into more than one piece, e.g. "a:b" gives
			// ["a","b"]. A clean name, including an empty one, gives one piece and passes.
			string[] illegalStrings = AssetName.Split(Path.GetInvalidFileNameChars());
			if(1 < illegalStrings.Length)
			{
				MWResponse.TellError("Filename has illegal characters");
				// Cancelling keeps the dialog open so the user can correct the name.
				e.Cancel = true;
			}
		}
	}
}
