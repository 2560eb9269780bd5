/*
 * Builds a WinForms folder tree from a list of file paths. IntializeFileTree feeds each path to
 * InitializeFileTreeNode, always starting from the stored root, and reports percent progress after
 * each file. InitializeFileTreeNode splits a path into pieces, reuses matching child nodes and
 * creates missing ones, raising NewNodeCallback for each new node. InsertNode keeps each level
 * ordered, with Subfolder-tagged nodes first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using ZalriNix;

namespace CalveRen.Utilities
{
    class Utils_TreeViewAddNodes
    {
        public delegate void NodeCreated_Event(string fullName, string relativeFolder, TreeNode newNode);
        public event NodeCreated_Event NewNodeCallback;

        public delegate void TreePopulateProgress(int percent);
        public event TreePopulateProgress TreeProgress;

        /// <summary>
        /// Start point of the current fill; every file's walk restarts from here.
        /// </summary>
        TreeNode mRootNode;

        public void IntializeFileTree(TreeNode root, List<string> fullFileList, string optionalRootFolder, object tag)
        {
            try
            {
                int i = 1;

                mRootNode = root;

                long progress;
                foreach (string file in fullFileList)
                {
                    root = InitializeFileTreeNode(root, optionalRootFolder, file, tag);
                    // The returned deepest node is discarded so the next path is matched from the
                    // top again.
                    root = mRootNode;
                    // Done as long so i * 100 cannot overflow int; file 3 of 4 gives 300 / 4 = 75,
                    // and the last file gives 100.
                    progress = (long)i++ * 100 / fullFileList.Count;
                    if (TreeProgress != null)
                    {
                        TreeProgress(Convert.ToInt32(progress));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the fill; later files are skipped and nodes already added
                // stay. The error is traced.
                ZalriNix.TraceMessage.TraceLevel3("Could not fill the file tree", e.ToString());
            }
        }

        public TreeNode InitializeFileTreeNode(TreeNode rootNode, string optionalRootFolder, string file, object tag)
        {
            // A lone child with empty text makes the whole path be skipped, returning null.
            if (rootNode.Nodes.Count == 1 && rootNode.Nodes[0].Text == "") return null;

            string cleanFile;
            if (optionalRootFolder != null && optionalRootFolder.Length > 0)
            {
                // Only the prefix length is used; its text is not compared with the file path.
                cleanFile = file.Substring(optionalRootFolder.Length);
            }
            else
            {
                cleanFile = file;
            }
            

            string[] fileBreakout = cleanFile.Split(Path.DirectorySeparatorChar);
            string nodePath = optionalRootFolder ?? "";
            foreach (string s in fileBreakout)
            {
                // Empty pieces, from a leading or doubled separator, add no level.
                if (s.Length > 0)
                {
                    // Accumulated path up to this piece, passed to the callback as the node's
                    // folder.
                    nodePath = Path.Combine(nodePath, s);

                    TreeNode node = FindNodeInTree(rootNode.Nodes, s);

                    if (node == null)
                    {
                        //// build node
                        node = new TreeNode();
                        node.Text = s;
                        node.Tag = tag;
                        if (NewNodeCallback != null)
                        {
                            // Raised before insertion, so the node has no parent yet.
                            NewNodeCallback(file, nodePath, node);
                        }
                        InsertNode(rootNode, node);
                        rootNode = node;
                    }
                    else
                    {
                        rootNode = node;
                    }
                }
            }

            // Deepest node reached; for a path with no pieces, the starting node.
            return rootNode;
        }

        public void InsertNode(TreeNode parentNode, TreeNode newNode)
        {
            int i = 0;

            // Example: with children [Subfolder "b", file "a", file "c"], new file "b" passes
            // index 0 and "a", stops before "c", and lands at index 2.
            for (i = 0; i < parentNode.Nodes.Count; i++)
            {
                if (newNode.Tag is Subfolder)
                {
                    if (!(parentNode.Nodes[i].Tag is Subfolder))
                    {
                        break;
                    }
                    else if (string.Compare(parentNode.Nodes[i].Text, newNode.Text, true) > 0)
                    {
                        break;
                    }
                }
                else
                {
                    if (!(parentNode.Nodes[i].Tag is Subfolder))
                    {
                        if (string.Compare(newNode.Text, parentNode.Nodes[i].Text, true) < 0)
                        {
                            break;
                        }
                        else if (string.Compare(newNode.Text, parentNode.Nodes[i].Text, true) == 0)
                        {
                            // A non-Subfolder node whose text matches, ignoring case, is not
                            // added.
                            return;
                        }
                    }
                }
            }

            // With no break, i equals the count and the node is appended.
            parentNode.Nodes.Insert(i, newNode);
        }

        public TreeNode FindNodeInTree(TreeNodeCollection treeNodeCollection, string pathComponent)
        {
            foreach (TreeNode node in treeNodeCollection)
            {
                // Case-insensitive; the first match wins whatever its tag.
                if (String.Compare(node.Text, pathComponent, true) == 0)
                {
                    return node;
                }
            }
            return null;
        }


    }
}
