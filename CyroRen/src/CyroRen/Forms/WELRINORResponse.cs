/*
 * Shows a modal message box assembled from WinForms controls, with a read-only details box that
 * appears only when there is details text. The constructor builds the controls once. GetResponse
 * fills them, stacks them top to bottom with a running y offset, has AddButtons build the button
 * row, picks the default button and then calls ShowDialog. Each button carries a DialogResult, so
 * clicking it closes the form and that value is returned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyroRen.Forms
{
    /// <summary>
    /// The message dialog: a title, a message, an optional details text, and the buttons
    /// named by a MessageBoxButtons value. GetResponse returns the DialogResult of the button clicked.
    /// </summary>
    public class WELRINORResponse : Form
    {
        private PictureBox mIcon;
        private Label mMessage;
        private TextBox mDetails;
        private FlowLayoutPanel mButtons;

        public WELRINORResponse()
        {
            mIcon = new PictureBox();
            mIcon.Location = new Point(12, 12);
            mIcon.Size = new Size(32, 32);

            mMessage = new Label();
            mMessage.Location = new Point(56, 12);
            mMessage.AutoSize = false;

            mDetails = new TextBox();
            mDetails.Multiline = true;
            mDetails.ReadOnly = true;
            mDetails.ScrollBars = ScrollBars.Vertical;

            mButtons = new FlowLayoutPanel();
            mButtons.FlowDirection = FlowDirection.RightToLeft;

            Controls.Add(mIcon);
            Controls.Add(mMessage);
            Controls.Add(mDetails);
            Controls.Add(mButtons);

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Shows the dialog modally and returns the DialogResult of the button clicked.
        /// </summary>
        /// <param name="owner">Owner window, or null</param>
        public DialogResult GetResponse(IWin32Window owner, string title, string message, string details, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, MessageBoxIcon icon)
        {
            Text = title;
            mMessage.Text = message;
            // Collapsing \r\n to \n first and then expanding every \n turns both kinds of break
            // into exactly one Environment.NewLine; in the other order \r\n would become \r
            // followed by a newline. Null details become empty, which hides the box below.
            mDetails.Text = details == null ? "" : details.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            mIcon.Image = GetIconImage(icon);

            // Layout: message beside the icon, details below, buttons at the bottom.
            int width = 420;
            // Asks for the label's preferred size at the fixed width 420 - 68 = 352, which leaves
            // a 12-pixel right margin after x = 56.
            Size messageSize = mMessage.GetPreferredSize(new Size(width - 68, 0));
            // The height is at least 32 so the next row starts below the icon: a one-line message
            // has Bottom 12 + 32 = 44, so y becomes 56.
            mMessage.Size = new Size(width - 68, Math.Max(messageSize.Height, 32));
            int y = mMessage.Bottom + 12;

            bool showDetails = mDetails.Text.Length > 0;
            mDetails.Visible = showDetails;
            if (showDetails)
            {
                mDetails.SetBounds(12, y, width - 24, 90);
                y = mDetails.Bottom + 12;
            }

            AddButtons(buttons);
            // Without details the buttons take y 56 to 87, so the client area becomes 420 by 95.
            mButtons.SetBounds(12, y, width - 24, 31);
            ClientSize = new Size(width, mButtons.Bottom + 8);

            // Buttons were added right to left, so the first one is the last control.
            int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
            if (defaultIndex >= mButtons.Controls.Count)
                defaultIndex = 0;
            // Example: YesNoCancel holds Cancel, No, Yes in Controls, and Button1 gives index 3 -
            // 1 - 0 = 2, the Yes button.
            Button accept = (Button)mButtons.Controls[mButtons.Controls.Count - 1 - defaultIndex];
            AcceptButton = accept;
            ActiveControl = accept;

            // Closing through the title-bar button instead of a button returns Cancel, even when
            // no Cancel button is shown.
            return owner == null ? ShowDialog() : ShowDialog(owner);
        }

        /// <summary>
        /// Maps the enum to labels and results; OK and any value not listed get a single OK button.
        /// An ampersand makes the following letter the Alt access key.
        /// </summary>
        private void AddButtons(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    AddButtons(new string[] { "OK", "Cancel" }, new DialogResult[] { DialogResult.OK, DialogResult.Cancel });
                    break;
                case MessageBoxButtons.YesNo:
                    AddButtons(new string[] { "&Yes", "&No" }, new DialogResult[] { DialogResult.Yes, DialogResult.No });
                    break;
                case MessageBoxButtons.YesNoCancel:
                    AddButtons(new string[] { "&Yes", "&No", "Cancel" }, new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel });
                    break;
                case MessageBoxButtons.RetryCancel:
                    AddButtons(new string[] { "&Retry", "Cancel" }, new DialogResult[] { DialogResult.Retry, DialogResult.Cancel });
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    AddButtons(new string[] { "&Abort", "&Retry", "&Ignore" }, new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore });
                    break;
                default:
                    AddButtons(new string[] { "OK" }, new DialogResult[] { DialogResult.OK });
                    break;
            }
        }

        private void AddButtons(string[] texts, DialogResult[] results)
        {
            mButtons.Controls.Clear();
            // Adding in reverse with right-to-left flow leaves texts[0] leftmost: for OKCancel,
            // Cancel is added first and sits at the right edge.
            for (int i = texts.Length - 1; i >= 0; i--)
            {
                Button button = new Button();
                button.Text = texts[i];
                button.DialogResult = results[i];
                button.Size = new Size(80, 25);
                mButtons.Controls.Add(button);

                // Escape gives Cancel where there is one, else OK when it is the only button.
                if (results[i] == DialogResult.Cancel || texts.Length == 1)
                    CancelButton = button;
            }
        }

        /// <summary>
        /// Returns a new bitmap of the system icon, or null for None and any other value, which
        /// leaves the icon slot empty. Aliases such as Hand and Exclamation share the listed values
        /// and match them.
        /// </summary>
        private static Image GetIconImage(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                case MessageBoxIcon.Information:
                    return SystemIcons.Information.ToBitmap();
                default:
                    return null;
            }
        }
    }
}
