/*
 * Collects a name, description and backup folder for a library in a modal dialog. The constructor
 * fills the three text boxes. Each box's TextChanged handler then copies its text into a matching
 * field, which the read-only properties return. The browse button writes its pick into the
 * location box, so both ways of setting the location end in the same field. OK and Cancel close
 * the dialog only through their DialogResult settings, with no checks on the values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalveRen
{
    /// <summary>
    /// Dialog for naming a backup library and picking its folder. The properties keep the last
    /// edited values even after Cancel, so callers must check the DialogResult.
    /// </summary>
    public class NewLibraryForm : Form
    {
        /// <summary>
        /// These fields change on every edit, not only when OK is pressed.
        /// </summary>
        private string mLibraryLocation;
        private string mLibraryName;
        private string mLibraryDescription;

        private IContainer components = null;
        private FolderBrowserDialog NewFolderBrowserDialog;
        private Button NewBrowseButton;
        private TextBox NewBackupDirectoryTextBox;
        private Label label1;
        private Button NewOkButton;
        private TextBox NewNameTextBox;
        private Label label2;
        private Label label3;
        private TextBox NewDescriptionTextBox;
        private PictureBox pictureBox1;
        private Label label4;
        private Panel panel1;
        private Button NewCancelButton;

        public string LibraryLocation
        {
            get { return mLibraryLocation; }
        }

        public string LibraryName
        {
            get { return mLibraryName; }
        }

        public string LibraryDescription
        {
            get { return mLibraryDescription; }
        }

        public NewLibraryForm(string name, string location, string description)
        {
            // The designer text in the name and description boxes is replaced by the arguments
            // right after this call.
            InitializeComponent();

            // A value equal to a box's current text raises no TextChanged event, so the fields are
            // seeded from the boxes here and the handlers keep them up to date after.
            NewNameTextBox.Text = name;
            NewBackupDirectoryTextBox.Text = location;
            NewDescriptionTextBox.Text = description;
            mLibraryName = NewNameTextBox.Text;
            mLibraryLocation = NewBackupDirectoryTextBox.Text;
            mLibraryDescription = NewDescriptionTextBox.Text;
        }

        private void NewBrowseButton_Click(object sender, EventArgs e)
        {
            // Browsing always starts at this fixed folder, not at the typed path.
            NewFolderBrowserDialog.SelectedPath = "c:\\FH.Backups";
            // If the folder dialog is cancelled, both the field and the box keep their previous
            // values.
            if (NewFolderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                mLibraryLocation = NewFolderBrowserDialog.SelectedPath;
                // Setting the box raises TextChanged when the text differs, which stores the same
                // value in the field again.
                NewBackupDirectoryTextBox.Text = mLibraryLocation;
            }
        }

        /// <summary>
        /// Each handler mirrors one box into one field, so after construction that field always
        /// equals its box's text.
        /// </summary>
        private void NewBackupDirectoryTextBox_TextChanged(object sender, EventArgs e)
        {
            mLibraryLocation = NewBackupDirectoryTextBox.Text;
        }

        private void NewNameTextBox_TextChanged(object sender, EventArgs e)
        {
            mLibraryName = NewNameTextBox.Text;
        }

        private void NewDescriptionTextBox_TextChanged(object sender, EventArgs e)
        {
            mLibraryDescription = NewDescriptionTextBox.Text;
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null and this branch does
            // not run.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NewLibraryForm));
            this.NewFolderBrowserDialog = new FolderBrowserDialog();
            this.NewBrowseButton = new Button();
            this.NewBackupDirectoryTextBox = new TextBox();
            this.label1 = new Label();
            this.NewOkButton = new Button();
            this.NewNameTextBox = new TextBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.NewDescriptionTextBox = new TextBox();
            this.pictureBox1 = new PictureBox();
            this.label4 = new Label();
            this.panel1 = new Panel();
            this.NewCancelButton = new Button();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // NewFolderBrowserDialog
            // 
            this.NewFolderBrowserDialog.Description = "Select the location for your backups to be saved to:";
            // 
            // NewBrowseButton
            // 
            this.NewBrowseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.NewBrowseButton.Location = new Point(464, 104);
            this.NewBrowseButton.Name = "NewBrowseButton";
            this.NewBrowseButton.Size = new Size(24, 23);
            this.NewBrowseButton.TabIndex = 0;
            this.NewBrowseButton.Text = "...";
            this.NewBrowseButton.UseVisualStyleBackColor = true;
            this.NewBrowseButton.Click += new EventHandler(this.NewBrowseButton_Click);
            // 
            // NewBackupDirectoryTextBox
            // 
            this.NewBackupDirectoryTextBox.Location = new Point(3, 106);
            this.NewBackupDirectoryTextBox.Name = "NewBackupDirectoryTextBox";
            this.NewBackupDirectoryTextBox.Size = new Size(455, 20);
            this.NewBackupDirectoryTextBox.TabIndex = 1;
            this.NewBackupDirectoryTextBox.TextChanged += new EventHandler(this.NewBackupDirectoryTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(3, 83);
            this.label1.Name = "label1";
            this.label1.Size = new Size(254, 20);
            this.label1.TabIndex = 2;
            this.label1.Text = "New backup target directory:";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // NewOkButton
            // 
            this.NewOkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.NewOkButton.DialogResult = DialogResult.OK;
            this.NewOkButton.Location = new Point(426, 171);
            this.NewOkButton.Name = "NewOkButton";
            this.NewOkButton.Size = new Size(81, 23);
            this.NewOkButton.TabIndex = 3;
            this.NewOkButton.Text = "Ok";
            this.NewOkButton.UseVisualStyleBackColor = true;
            // 
            // NewNameTextBox
            // 
            this.NewNameTextBox.Location = new Point(61, 20);
            this.NewNameTextBox.Name = "NewNameTextBox";
            this.NewNameTextBox.Size = new Size(427, 20);
            this.NewNameTextBox.TabIndex = 4;
            this.NewNameTextBox.Text = "Default backpak name";
            this.NewNameTextBox.TextChanged += new EventHandler(this.NewNameTextBox_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(61, 4);
            this.label2.Name = "label2";
            this.label2.Size = new Size(43, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Name:";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(61, 44);
            this.label3.Name = "label3";
            this.label3.Size = new Size(75, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Description:";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // NewDescriptionTextBox
            // 
            this.NewDescriptionTextBox.Location = new Point(61, 60);
            this.NewDescriptionTextBox.Name = "NewDescriptionTextBox";
            this.NewDescriptionTextBox.Size = new Size(427, 20);
            this.NewDescriptionTextBox.TabIndex = 6;
            this.NewDescriptionTextBox.Text = "Default description";
            this.NewDescriptionTextBox.TextChanged += new EventHandler(this.NewDescriptionTextBox_TextChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(2, 20);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(53, 53);
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new Point(12, 9);
            this.label4.Name = "label4";
            this.label4.Size = new Size(306, 17);
            this.label4.TabIndex = 9;
            this.label4.Text = "Specify your backup library for revisions:";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.NewBackupDirectoryTextBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.NewBrowseButton);
            this.panel1.Controls.Add(this.NewNameTextBox);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.NewDescriptionTextBox);
            this.panel1.Location = new Point(15, 29);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(495, 137);
            this.panel1.TabIndex = 10;
            // 
            // NewCancelButton
            // 
            this.NewCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.NewCancelButton.DialogResult = DialogResult.Cancel;
            this.NewCancelButton.Location = new Point(339, 171);
            this.NewCancelButton.Name = "NewCancelButton";
            this.NewCancelButton.Size = new Size(81, 23);
            this.NewCancelButton.TabIndex = 11;
            this.NewCancelButton.Text = "Cancel";
            this.NewCancelButton.UseVisualStyleBackColor = true;
            // 
            // NewLibraryForm
            // 
            this.AcceptButton = this.NewOkButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.NewCancelButton;
            this.ClientSize = new Size(517, 196);
            this.Controls.Add(this.NewCancelButton);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.NewOkButton);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewLibraryForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Backup Library";
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
