using System;
using System.Windows.Forms;

namespace CalveRen.Forms
{
    public partial class BannerForm : Form
    {
        #region Constructors

        /// <summary>
        /// Constructor for the BannerForm.
        /// </summary>
        public BannerForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OnLoad override, used to animate the form into view.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // AnimateWindow is called only on the thread that owns the handle.
            if (!InvokeRequired)
            {
                // This animates for 200 ms. With AW_CENTER, the horizontal direction flag has no
                // effect.
                Int32 animationFlags = WinAPI.AW_ACTIVATE | WinAPI.AW_CENTER | WinAPI.AW_HOR_NEGATIVE;
                WinAPI.AnimateWindow(this.Handle, 200, animationFlags);
            }

            // AnimateWindow blocks, so the five seconds count from the end of the animation.
            StayTimer.Start();
        }

        /// <summary>
        /// Hides the form.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!InvokeRequired)
            {
                // The window is hidden before base raises FormClosing.
                Int32 animationFlags = WinAPI.AW_HIDE | WinAPI.AW_CENTER | WinAPI.AW_HOR_POSITIVE;
                WinAPI.AnimateWindow(this.Handle, 200, animationFlags);
            }
            base.OnFormClosing(e);
        }
        #endregion

        private void StayTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so no further tick fires after Close.
            StayTimer.Stop();
            Close();
            // Mono refuses the close while a modal dialog runs, so the banner is disposed instead.
            if (!IsDisposed)
                Dispose();
        }
    }
}
