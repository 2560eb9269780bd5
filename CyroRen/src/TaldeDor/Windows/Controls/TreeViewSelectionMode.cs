/*
 * Declares a delegate that takes one TreeNode and returns nothing, plus an enum with six
 * selection-mode values.
 */
using System.Windows.Forms;

namespace TaldeDor.Windows.Controls {
    public delegate void TreeNodeEventHandler(TreeNode tn);

    #region Enums

    public enum TreeViewSelectionMode {
        SingleSelect,
        MultiSelect,
        MultiSelectSameRootBranch,
        MultiSelectSameLevel,
        MultiSelectSameLevelAndRootBranch,
        MultiSelectSameParent
    }

    #endregion
}
