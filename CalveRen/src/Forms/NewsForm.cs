/*
 * Shows news from an RTF file in the update folder and decides when to pop it up. NewsCheck
 * compares the file's last write time with a timestamp kept under PRC/NewsDate in settings.ini. It
 * opens the form only for newer, non-empty news, then stores the new timestamp. When the form
 * loads, Initialize fills the rich text box from the same file. Clicked links open in the browser
 * and Escape closes the window.
 */
using System;
using System.Windows.Forms;
using CyroRen.Utilities;
using ZalriNix;
using CyroRen.WELRINORResponse;
using System.IO;

namespace CalveRen.Forms
{
    public partial class NewsForm : Form
    {
        public NewsForm()
        {
            InitializeComponent();
        }

        private void NewsForm_Load(object sender, EventArgs e)
        {
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                string path = MPath.PathCombine(FtpWebUpdater.UpdatePath, "FileHamsterNews.rtf", false);
                FileInfo thisInfo = new FileInfo(path);
                // A missing file leaves the box empty. Only a failed load shows the fallback text.
                if (thisInfo.Exists) NewsRichTextBox.LoadFile(thisInfo.FullName);
            }
            catch
            {
                NewsRichTextBox.Text = "No current news";
            }

        }

        /// <summary>
        /// Static, so it runs without an open form. Every failure is swallowed, including a
        /// NewsDate value that is not a number, and then nothing is shown.
        /// </summary>
        public static void NewsCheck()
        {
            try
            {

                string newsPath = MPath.PathCombine(FtpWebUpdater.UpdatePath, "FileHamsterNews.rtf", false);
                FileInfo info = new FileInfo(newsPath);

                bool showNews = false;

                if (info.Exists)
                {
                    // Stays 0 when the section or key is missing, so any existing news file counts
                    // as new on first run.
                    long newsdate = 0;


                    // Read the date of the last news shown
                    WELRINOR_Ini newsfile = LibraryManager.OpenPreferenceFile("settings.ini");

                    if (null != newsfile)
                    {
                        if (newsfile.SectionExist("PRC"))
                        {
                            if (newsfile.KeyExist("PRC", "NewsDate"))
                                newsdate = Convert.ToInt64(newsfile.GetString("PRC", "NewsDate"));
                        }


                        // first test to see if newsdate is older than news date

                        if (info.LastWriteTime.ToFileTimeUtc() > newsdate)
                            showNews = true;
                    

                        // Both branches store the file's timestamp. An empty or already seen file
                        // is therefore marked as seen without opening the form.
                        if (showNews && info.Length > 0)
                        {
                            NewsForm news = new NewsForm();
                            // Show is non-modal, so the timestamp is written while the form is
                            // still open.
                            news.Show();

                            // remember the date so the news is not shown again.
                            newsfile.PutString("PRC", "NewsDate", info.LastWriteTime.ToFileTimeUtc().ToString());
                        }

                        else
                        {
                            newsfile.PutString("PRC", "NewsDate", info.LastWriteTime.ToFileTimeUtc().ToString());

                        }

                        LibraryManager.ClosePreferenceFile(newsfile);

                    }
                }
            }



            catch 
            {
                                                
            }
            
        }




        private void NewsRichTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            string url = e.LinkText;
            if (url == null || !(url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                url = "http://" + url;

            try
            {
                
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
                MWResponse.TellError("FileHamster could not open web browser to URL", url);
            }
             
        }

        private void NewsForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Reached even when the rich text box has focus, because the designer sets KeyPreview.
            if (e.KeyData == Keys.Escape) Close();
        }

    }
}
