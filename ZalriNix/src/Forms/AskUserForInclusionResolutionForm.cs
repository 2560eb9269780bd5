/*
 * Asks the user to watch or ignore one file or every file with its extension, and exposes the
 * answer through four read-only flags. The constructor preselects a button from settings.ini,
 * labels the buttons with the file name and extension, then fits the width to the file-name text.
 * Each CheckedChanged handler mirrors its button into a flag, and the close handler saves the
 * checked button's Name back to settings.ini.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using CyroRen.WELRINORResponse;
using CyroRen.Utils;

namespace ZalriNix.Forms
{
	/// <summary>
	/// Asks whether to watch or ignore a file or its extension. The chosen button's Name is stored
	/// as PRC/AskWatchTypeDefault in settings.ini and preselected next time.
	/// </summary>
	public class AskUserForInclusionResolutionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Mirrors of the four buttons' Checked states, read by the public properties and by the
		/// close handler.
		/// </summary>
		bool bWatchFile = false;
		bool bWatchFileType = false;
		bool bIgnoreFile = false;
		bool bIgnoreFileType = false;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox AskActionGroupBox;
		private System.Windows.Forms.RadioButton AskWatchFileTypeRadioButton;
		private System.Windows.Forms.RadioButton AskWatchFileRadioButton;
		private System.Windows.Forms.RadioButton AskIgnoreFileTypeRadioButton;
		private System.Windows.Forms.RadioButton AskIgnoreFileRadioButton;
		private System.Windows.Forms.Button AskOkButton;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Read these after the dialog closes; each holds the last Checked state of its button.
		/// </summary>
		public bool AskWatchFile { get{ return bWatchFile; } }
		public bool AskWatchFileType { get{ return bWatchFileType; } }
		public bool AskIgnoreFile { get{ return bIgnoreFile; } }
		public bool AskIgnoreFileType { get{ return bIgnoreFileType; } }

		/// <summary>
		/// The path is used only to build the button labels.
		/// </summary>
		public AskUserForInclusionResolutionForm( string documentFullFilename )
		{
			InitializeComponent();
			// Order matters. Defaults must be checked before InitializeStrings copies the radio
			// states into the flags, and sizing must follow the text change because preferred
			// width depends on it.
			InitializeDefaults();
			InitializeStrings( documentFullFilename );
			InitializeSizes();
		}

		private void InitializeStrings( string documentFullFilename )
		{
			// This copy is needed because the designer checks watch-file before its handler is
			// attached, so with no later change bWatchFile would stay false.
			bIgnoreFileType = AskIgnoreFileTypeRadioButton.Checked;
			bIgnoreFile = AskIgnoreFileRadioButton.Checked;
			bWatchFileType = AskWatchFileTypeRadioButton.Checked;
			bWatchFile = AskWatchFileRadioButton.Checked;


			// GetFileName drops the folder, so "C:\docs\report.txt" shows as "report.txt" on both
			// file buttons.
			string file = Path.GetFileName( documentFullFilename );
			// The extension includes the dot: "report.txt" shows "*.txt", and a file without one
			// shows "*".
			string fileTypeString = Path.GetExtension( documentFullFilename );

			AskWatchFileRadioButton.Text = file;
			AskWatchFileTypeRadioButton.Text = "*" + fileTypeString;
			AskIgnoreFileRadioButton.Text = file;
			AskIgnoreFileTypeRadioButton.Text = "*" + fileTypeString;
		}

		private void InitializeSizes()
		{
			// Net effect: Width becomes the watch-file button's preferred width, e.g. 184 becomes
			// 250, subject to the form's MinimumSize.
			if( AskWatchFileRadioButton.PreferredSize.Width > Width )
			{
				Width = Width + (AskWatchFileRadioButton.PreferredSize.Width - Width);
			}
			else if( AskWatchFileRadioButton.PreferredSize.Width < Width )
			{
				Width = Width - ( Width - AskWatchFileRadioButton.PreferredSize.Width );
			}
		}

		private void InitializeDefaults()
		{
			// With no stored preference, watch-file-type is preselected. A stored name matching no
			// case leaves the designer default, watch-file.
			string name = AskWatchFileTypeRadioButton.Name;

			// A null result skips reading, leaving watch-file-type as the choice.
			WELRINOR_Ini ini = LibraryManager.OpenPreferenceFile("settings.ini");
			
			if( ini != null )
			{
				if( ini.KeyExist( "PRC", "AskWatchTypeDefault" ) == true )
				{
					name = ini.GetString( "PRC", "AskWatchTypeDefault" );
				}

				// Closed only when it was opened, and only after the stored name has been read.
				LibraryManager.ClosePreferenceFile( ini );
			}
			
			// Checking one button unchecks the others in the group box, and their CheckedChanged
			// handlers fire for both changes.
			switch( name )
			{
				case "AskIgnoreFileRadioButton":
					AskIgnoreFileRadioButton.Checked = true;
					break;
				case "AskIgnoreFileTypeRadioButton":
					AskIgnoreFileTypeRadioButton.Checked = true;
					break;
				case "AskWatchFileRadioButton":
					AskWatchFileRadioButton.Checked = true;
					break;
				case "AskWatchFileTypeRadioButton":
					AskWatchFileTypeRadioButton.Checked = true;
					break;
			}
		}

		//gets whether we should watch this file.
		private void AskWatchFileRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			// This fires on uncheck too, so the flag goes false when another button takes the
			// check.
			bWatchFile = AskWatchFileRadioButton.Checked;
		}

		//gets whether we should watch this filetype.
		private void AskWatchFileTypeRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			bWatchFileType = AskWatchFileTypeRadioButton.Checked;
		}
		
		//gets whether we should ignore this file.
		private void AskIgnoreFileRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			bIgnoreFile = AskIgnoreFileRadioButton.Checked;
		}

		//gets whether we should ignore this filetype.
		private void AskIgnoreFileTypeRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			bIgnoreFileType = AskIgnoreFileTypeRadioButton.Checked;
		}

		/// <summary>
		/// Runs on every close, however the dialog was dismissed. The buttons share one group, so
		/// normally one write happens. If several flags were set, the last write wins.
		/// </summary>
		private void AskUserForInclusionResolutionForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			// If the file cannot be opened nothing is saved and the previous default remains.
			WELRINOR_Ini ini = LibraryManager.OpenPreferenceFile("settings.ini");

			if( ini != null )
			{
				if( this.AskIgnoreFile == true )
				{
					// The control Name is what gets stored, so renaming a button stops old
					// settings from matching in InitializeDefaults.
					ini.PutString( "PRC", "AskWatchTypeDefault", AskIgnoreFileRadioButton.Name );
				}

				if( this.AskIgnoreFileType == true )
				{
					ini.PutString( "PRC", "AskWatchTypeDefault", AskIgnoreFileTypeRadioButton.Name );
				}

				if( this.AskWatchFile == true )
				{
					ini.PutString( "PRC", "AskWatchTypeDefault", AskWatchFileRadioButton.Name );
				}

				if( this.AskWatchFileType == true )
				{
					ini.PutString( "PRC", "AskWatchTypeDefault", AskWatchFileTypeRadioButton.Name );
				}

				// Closing after all writes keeps the four checks in a single open and close.
				LibraryManager.ClosePreferenceFile( ini );
			}
		}

		/// <summary>
		/// components is never assigned in this form, so only the base disposal does work here.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( AskUserForInclusionResolutionForm ) );
			this.AskActionGroupBox = new System.Windows.Forms.GroupBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.AskIgnoreFileTypeRadioButton = new System.Windows.Forms.RadioButton();
			this.AskWatchFileTypeRadioButton = new System.Windows.Forms.RadioButton();
			this.AskIgnoreFileRadioButton = new System.Windows.Forms.RadioButton();
			this.AskWatchFileRadioButton = new System.Windows.Forms.RadioButton();
			this.AskOkButton = new System.Windows.Forms.Button();
			this.AskActionGroupBox.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize)( this.pictureBox2 ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.pictureBox1 ) ).BeginInit();
			this.SuspendLayout();
			// 
			// AskActionGroupBox
			// 
			this.AskActionGroupBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
				| System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.AskActionGroupBox.AutoSize = true;
			this.AskActionGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.AskActionGroupBox.Controls.Add( this.pictureBox2 );
			this.AskActionGroupBox.Controls.Add( this.pictureBox1 );
			this.AskActionGroupBox.Controls.Add( this.label2 );
			this.AskActionGroupBox.Controls.Add( this.label1 );
			this.AskActionGroupBox.Controls.Add( this.AskIgnoreFileTypeRadioButton );
			this.AskActionGroupBox.Controls.Add( this.AskWatchFileTypeRadioButton );
			this.AskActionGroupBox.Controls.Add( this.AskIgnoreFileRadioButton );
			this.AskActionGroupBox.Controls.Add( this.AskWatchFileRadioButton );
			this.AskActionGroupBox.Location = new System.Drawing.Point( 11, 3 );
			this.AskActionGroupBox.MinimumSize = new System.Drawing.Size( 165, 0 );
			this.AskActionGroupBox.Name = "AskActionGroupBox";
			this.AskActionGroupBox.Size = new System.Drawing.Size( 165, 179 );
			this.AskActionGroupBox.TabIndex = 0;
			this.AskActionGroupBox.TabStop = false;
			this.AskActionGroupBox.Text = "Please claify what should be done with this file?";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = global::ZalriNix.Properties.Resources.Ignore;
			this.pictureBox2.Location = new System.Drawing.Point( 6, 123 );
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size( 32, 32 );
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox2.TabIndex = 5;
			this.pictureBox2.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::ZalriNix.Properties.Resources.Watch_Large;
			this.pictureBox1.Location = new System.Drawing.Point( 6, 55 );
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size( 32, 32 );
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label2.Location = new System.Drawing.Point( 35, 34 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 44, 13 );
			this.label2.TabIndex = 3;
			this.label2.Text = "Watch";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label1.Location = new System.Drawing.Point( 35, 104 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 43, 13 );
			this.label1.TabIndex = 2;
			this.label1.Text = "Ignore";
			// 
			// AskIgnoreFileTypeRadioButton
			// 
			this.AskIgnoreFileTypeRadioButton.AutoSize = true;
			this.AskIgnoreFileTypeRadioButton.Location = new System.Drawing.Point( 52, 143 );
			this.AskIgnoreFileTypeRadioButton.Name = "AskIgnoreFileTypeRadioButton";
			this.AskIgnoreFileTypeRadioButton.Size = new System.Drawing.Size( 54, 17 );
			this.AskIgnoreFileTypeRadioButton.TabIndex = 1;
			this.AskIgnoreFileTypeRadioButton.Text = "type ()";
			this.AskIgnoreFileTypeRadioButton.UseVisualStyleBackColor = true;
			this.AskIgnoreFileTypeRadioButton.CheckedChanged += new System.EventHandler( this.AskIgnoreFileTypeRadioButton_CheckedChanged );
			// 
			// AskWatchFileTypeRadioButton
			// 
			this.AskWatchFileTypeRadioButton.AutoSize = true;
			this.AskWatchFileTypeRadioButton.Location = new System.Drawing.Point( 52, 73 );
			this.AskWatchFileTypeRadioButton.Name = "AskWatchFileTypeRadioButton";
			this.AskWatchFileTypeRadioButton.Size = new System.Drawing.Size( 54, 17 );
			this.AskWatchFileTypeRadioButton.TabIndex = 1;
			this.AskWatchFileTypeRadioButton.Text = "type ()";
			this.AskWatchFileTypeRadioButton.UseVisualStyleBackColor = true;
			this.AskWatchFileTypeRadioButton.CheckedChanged += new System.EventHandler( this.AskWatchFileTypeRadioButton_CheckedChanged );
			// 
			// AskIgnoreFileRadioButton
			// 
			this.AskIgnoreFileRadioButton.AutoSize = true;
			this.AskIgnoreFileRadioButton.Location = new System.Drawing.Point( 52, 120 );
			this.AskIgnoreFileRadioButton.Name = "AskIgnoreFileRadioButton";
			this.AskIgnoreFileRadioButton.Size = new System.Drawing.Size( 47, 17 );
			this.AskIgnoreFileRadioButton.TabIndex = 0;
			this.AskIgnoreFileRadioButton.Text = "file ()";
			this.AskIgnoreFileRadioButton.UseVisualStyleBackColor = true;
			this.AskIgnoreFileRadioButton.CheckedChanged += new System.EventHandler( this.AskIgnoreFileRadioButton_CheckedChanged );
			// 
			// AskWatchFileRadioButton
			// 
			this.AskWatchFileRadioButton.AutoSize = true;
			this.AskWatchFileRadioButton.Checked = true;
			this.AskWatchFileRadioButton.Location = new System.Drawing.Point( 52, 50 );
			this.AskWatchFileRadioButton.Name = "AskWatchFileRadioButton";
			this.AskWatchFileRadioButton.Size = new System.Drawing.Size( 107, 17 );
			this.AskWatchFileRadioButton.TabIndex = 0;
			this.AskWatchFileRadioButton.TabStop = true;
			this.AskWatchFileRadioButton.Text = "file () asdfaas ytte";
			this.AskWatchFileRadioButton.UseVisualStyleBackColor = true;
			this.AskWatchFileRadioButton.CheckedChanged += new System.EventHandler( this.AskWatchFileRadioButton_CheckedChanged );
			// 
			// AskOkButton
			// 
			this.AskOkButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.AskOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.AskOkButton.Location = new System.Drawing.Point( 103, 185 );
			this.AskOkButton.Name = "AskOkButton";
			this.AskOkButton.Size = new System.Drawing.Size( 75, 23 );
			this.AskOkButton.TabIndex = 2;
			this.AskOkButton.Text = "OK";
			this.AskOkButton.UseVisualStyleBackColor = true;
			// 
			// AskUserForInclusionResolutionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size( 184, 210 );
			this.Controls.Add( this.AskOkButton );
			this.Controls.Add( this.AskActionGroupBox );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size( 190, 24 );
			this.Name = "AskUserForInclusionResolutionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FileHamster";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.AskUserForInclusionResolutionForm_FormClosing );
			this.AskActionGroupBox.ResumeLayout( false );
			this.AskActionGroupBox.PerformLayout();
			( (System.ComponentModel.ISupportInitialize)( this.pictureBox2 ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.pictureBox1 ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion
	}
}
