namespace CalveRen.Forms
{
    partial class NewsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewsForm));
            this.NewsRichTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // NewsRichTextBox
            // 
            this.NewsRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NewsRichTextBox.Location = new System.Drawing.Point(0, 0);
            this.NewsRichTextBox.Name = "NewsRichTextBox";
            this.NewsRichTextBox.Size = new System.Drawing.Size(348, 484);
            this.NewsRichTextBox.TabIndex = 0;
            this.NewsRichTextBox.Text = "";
            this.NewsRichTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.NewsRichTextBox_LinkClicked);
            // 
            // NewsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(348, 484);
            this.Controls.Add(this.NewsRichTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "NewsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FileHamster News";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.NewsForm_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.NewsForm_KeyUp);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RichTextBox NewsRichTextBox;
    }
}
