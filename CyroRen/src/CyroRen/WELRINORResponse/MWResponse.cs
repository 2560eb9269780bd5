/*
 * Static shortcuts over the message dialog: each call creates a CyroRen.Forms.WELRINORResponse,
 * shows it modally without an owner with Button1 as the default, and disposes it once the user
 * answers. The Tell methods differ only in title, icon and how they build the details text.
 */
using System;
using System.Windows.Forms;

namespace CyroRen.WELRINORResponse
{
    /// <summary>
    /// Message dialogs: each call shows a new CyroRen.Forms.WELRINORResponse.
    /// Tell* show an OK dialog; Ask* return the button the user clicked.
    /// </summary>
    public static class MWResponse
    {
        private static DialogResult Show(string title, string message, string details, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // global:: resolves the form's name from the root namespace rather than relative to
            // the enclosing CyroRen.WELRINORResponse namespace, which has the same name.
            using (global::CyroRen.Forms.WELRINORResponse form = new global::CyroRen.Forms.WELRINORResponse())
            {
                return form.GetResponse(null, title, message, details, buttons, MessageBoxDefaultButton.Button1, icon);
            }
        }

        public static void TellError(string message)
        {
            // Empty details hide the details box.
            TellError(message, "");
        }

        public static void TellError(string message, string details)
        {
            Show("Error", message, details, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void TellError(string message, string details, string moreDetails)
        {
            // Joins the two texts with a blank line, so ("m", "a", "b") gives the details a, an
            // empty line, then b. The box then always shows, even when both texts are empty.
            TellError(message, details + Environment.NewLine + Environment.NewLine + moreDetails);
        }

        public static void TellWarning(string title, string message, string details)
        {
            Show(title, message, details, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void TellMessage(string title, string message, string details)
        {
            Show(title, message, details, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Tells the user that a feature needs the Plus version.
        /// </summary>
        public static void TellUpgradeMessage(string title, string message, string details)
        {
            // Shows the same Information dialog as TellMessage.
            Show(title, message, details, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult AskYesNo(string question)
        {
            // Returns Yes or No; closing the window returns Cancel, which a check for Yes treats
            // like No.
            return AskYesNo("Question", question, "");
        }

        public static DialogResult AskYesNo(string title, string message, string details)
        {
            return Show(title, message, details, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public static DialogResult AskYesNoCancel(string title, string message, string details)
        {
            return Show(title, message, details, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }
    }
}
