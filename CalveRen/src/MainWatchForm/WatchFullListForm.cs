/*
 * Shows the libraries as a tree whose node Tags hold the engine objects (library, watch,
 * subfolder, document), with the revision list hosted in the right panel. Choosing a node stores
 * its object as the selection and reports it through the main window's DoObjectSelected, and the
 * tree menu's commands all act on that stored object. Engine events arrive on worker threads and
 * are posted through RunOnWindowThread onto the main window's thread with tree updates held. There
 * they patch single nodes (AddPathNode, RemoveNode) or rebuild a whole watch or library node and
 * look up the selection again. Dropped files are copied into the folder of a subfolder or
 * folder-watch node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CalveRen.Forms;
using CalveRen.MainWatchOptions;
using CalveRen.Utilities;
using CyroRen.WELRINORResponse;
using ZalriNix;

namespace CalveRen.MainWatchForm
{
    /// <summary>
    /// The panel filling the main window: the tree of libraries, watches, subfolders and documents
    /// on the left, the revision list (MainWatchItemListView) on the right. Engine events update
    /// both on the window's thread.
    /// </summary>
    public class WatchFullListForm : Form
    {
        #region Variables
        /// <summary>
        /// The main window: its LibraryManager feeds the tree, DoObjectSelected reports the
        /// selection, and its thread runs the engine event handlers.
        /// </summary>
        internal CalveRen mMain;
        private MainWatchItemListView mListView;
        /// <summary>
        /// The Tag of the selected node, kept apart from SelectedNode: it changes only in
        /// AfterSelect and ClearSelection. It can be a library, watch, subfolder, document or null.
        /// </summary>
        private object mSelectedObject;

        private SplitContainer mSplitContainer;
        private TreeView mTreeView;
        private ContextMenuStrip mTreeContextMenuStrip;
        private ToolStripMenuItem mOpenMenuItem;
        private ToolStripMenuItem mOpenWithMenuItem;
        private ToolStripMenuItem mExploreMenuItem;
        private ToolStripMenuItem mOptionsMenuItem;
        private ToolStripMenuItem mReInheritMenuItem;
        private ToolStripMenuItem mProtectMenuItem;
        private ToolStripMenuItem mUnProtectMenuItem;
        private ToolStripMenuItem mRemoveUnProtectedMenuItem;
        private ToolStripMenuItem mRemoveMissingMenuItem;
        private ToolStripMenuItem mIgnoreFolderMenuItem;
        private ToolStripMenuItem mIgnoreFileMenuItem;
        private ToolStripMenuItem mIgnoreFileTypeMenuItem;
        private ToolStripMenuItem mWatchFileMenuItem;
        private ToolStripMenuItem mWatchFileTypeMenuItem;
        private ToolStripMenuItem mForceDelayedMenuItem;
        private ToolStripMenuItem mSendPropertiesMenuItem;
        private ToolStripMenuItem mCreateTemplateMenuItem;
        private ToolStripMenuItem mUnmountLibraryMenuItem;
        private ToolStripMenuItem mRemoveMenuItem;
        #endregion

        public WatchFullListForm(CalveRen main)
        {
            mMain = main;
            InitializeComponent();

            mListView = new MainWatchItemListView(this);
            // Like the panel itself in the main window, the list view must stop being top level
            // before it can be added to a control.
            mListView.TopLevel = false;
            mListView.FormBorderStyle = FormBorderStyle.None;
            mListView.Dock = DockStyle.Fill;
            mSplitContainer.Panel2.Controls.Add(mListView);
            mListView.Show();
        }

        /// <summary>
        /// The engine object of the selected tree node, or null.
        /// </summary>
        internal object SelectedObject
        {
            get { return mSelectedObject; }
        }

        #region Tree
        /// <summary>
        /// Builds the whole tree from the libraries of the main window's library manager.
        /// </summary>
        internal void RefreshTree()
        {
            mTreeView.BeginUpdate();
            // Every node is rebuilt from scratch; BeginUpdate makes the tree redraw once, at
            // EndUpdate.
            mTreeView.Nodes.Clear();
            foreach (Library library in mMain.LibraryManager.GetLibraries())
            {
                AddLibraryNode(library);
            }
            mTreeView.EndUpdate();
        }

        private TreeNode AddLibraryNode(Library library)
        {
            TreeNode libraryNode = new TreeNode(library.Name);
            libraryNode.Tag = library;
            mTreeView.Nodes.Add(libraryNode);
            FillLibraryNode(libraryNode, library);
            // Expanded so that the library's watches show at once.
            libraryNode.Expand();
            return libraryNode;
        }

        private void FillLibraryNode(TreeNode libraryNode, Library library)
        {
            // Also sets the text again, so a renamed library shows its new name when
            // LibraryChanged refills the node.
            libraryNode.Text = library.Name;
            libraryNode.Nodes.Clear();
            foreach (WatchItem watchItem in library.GetWatchItems())
            {
                TreeNode watchNode = new TreeNode(watchItem.FullFilename);
                watchNode.Tag = watchItem;
                libraryNode.Nodes.Add(watchNode);
                FillWatchNode(watchNode, watchItem);
            }
        }

        /// <summary>
        /// Fills a watch node with the watch's subfolders and documents, one node per path part.
        /// </summary>
        private void FillWatchNode(TreeNode watchNode, WatchItem watchItem)
        {
            watchNode.Nodes.Clear();

            // Keys are full paths compared without case, so the callback finds an object even when
            // the path of a node differs only in case; nodes whose path has no object keep a null
            // Tag.
            Dictionary<string, object> objects = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
            List<string> paths = new List<string>();
            // paths gets every subfolder and document path, each folder before its own contents.
            CollectFolder(watchItem.GetRootFolder(), objects, paths);

            Utils_TreeViewAddNodes treeNodes = new Utils_TreeViewAddNodes();
            treeNodes.NewNodeCallback += delegate(string fullName, string relativeFolder, TreeNode newNode)
            {
                object obj;
                if (objects.TryGetValue(relativeFolder, out obj))
                    newNode.Tag = obj;
            };
            // The watch path is the root the node parts are made under, so it gets no node of its
            // own.
            treeNodes.IntializeFileTree(watchNode, paths, watchItem.WatchPath, null);
        }

        /// <summary>
        /// Walks depth first: each subfolder is recorded, then everything under it, and the
        /// documents of a folder come after all its subfolders. For a path that occurs twice, the
        /// dictionary keeps the last object while the list holds the path twice.
        /// </summary>
        private void CollectFolder(Subfolder folder, Dictionary<string, object> objects, List<string> paths)
        {
            foreach (Subfolder subfolder in folder.GetFolders())
            {
                objects[subfolder.FullPath] = subfolder;
                paths.Add(subfolder.FullPath);
                CollectFolder(subfolder, objects, paths);
            }
            foreach (Document document in folder.GetDocuments())
            {
                objects[document.SourceFullFilename] = document;
                paths.Add(document.SourceFullFilename);
            }
        }

        /// <summary>
        /// Adds the node of a subfolder or document (and of its missing parent folders) under its
        /// watch node; a node already there only gets the object as its Tag.
        /// </summary>
        private void AddPathNode(WatchItem watchItem, string fullPath, object obj)
        {
            TreeNode watchNode = FindNode(mTreeView.Nodes, watchItem);
            // A watch with no node yet, such as one still being set up, gets no child nodes here;
            // WatchItemChanged adds the watch with its contents once it is in its library.
            if (watchNode == null)
                return;

            Utils_TreeViewAddNodes treeNodes = new Utils_TreeViewAddNodes();
            treeNodes.NewNodeCallback += delegate(string fullName, string relativeFolder, TreeNode newNode)
            {
                // Parent folders that had no node get their Subfolder, looked up from the watch's
                // root folder by relative path.
                newNode.Tag = watchItem.GetRootFolder().GetSubfolderTree(relativeFolder);
            };
            TreeNode node = treeNodes.InitializeFileTreeNode(watchNode, watchItem.WatchPath, fullPath, null);
            // A path equal to the watch path returns the watch node, which keeps its WatchItem
            // Tag.
            if (node != null && node != watchNode)
                node.Tag = obj;
        }

        private TreeNode FindNode(TreeNodeCollection nodes, object obj)
        {
            // Matches only by reference, so a reloaded object that is equal but new is not found;
            // WatchItemChanged adds a second search for that case.
            return FindNode(nodes, delegate(object tag) { return tag == obj; });
        }

        /// <summary>
        /// The first node, depth first, whose object matches.
        /// </summary>
        private TreeNode FindNode(TreeNodeCollection nodes, Predicate<object> match)
        {
            // Pre-order: a node is tested before its children, so a library is found before
            // anything under it.
            foreach (TreeNode node in nodes)
            {
                if (match(node.Tag))
                    return node;
                TreeNode found = FindNode(node.Nodes, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        private void RemoveNode(object obj)
        {
            TreeNode node = FindNode(mTreeView.Nodes, obj);
            if (node != null)
                node.Remove();

            // The selected object may have sat under the removed node; for example, deleting a
            // watch while one of its subfolders is selected finds no node left for that subfolder,
            // so the selection is cleared.
            if (mSelectedObject != null && FindNode(mTreeView.Nodes, mSelectedObject) == null)
                ClearSelection();
        }

        /// <summary>
        /// A selection with no node any more: no node stays selected (Mono leaves a neighbour highlighted,
        /// whose click would then raise no AfterSelect) and the revision list is emptied.
        /// </summary>
        private void ClearSelection()
        {
            mTreeView.SelectedNode = null;
            mSelectedObject = null;
            mMain.DoObjectSelected(this, null);
        }

        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A node made for a path with no object has a null Tag, so null is stored and passed
            // on just as for a cleared selection.
            mSelectedObject = e.Node.Tag;
            mMain.DoObjectSelected(this, mSelectedObject);
        }

        #endregion

        #region Drop of revision files
        /// <summary>
        /// The folder a file dropped on the node goes to: a folder watch or a subfolder.
        /// </summary>
        private string GetDropFolder(int screenX, int screenY)
        {
            // DragEventArgs gives screen coordinates, and GetNodeAt needs tree client coordinates.
            TreeNode node = mTreeView.GetNodeAt(mTreeView.PointToClient(new Point(screenX, screenY)));
            if (node != null)
            {
                Subfolder subfolder = node.Tag as Subfolder;
                if (subfolder != null)
                    return subfolder.FullPath;

                WatchItem watchItem = node.Tag as WatchItem;
                // A file watch, a document or a library is no drop target, so null is returned and
                // the drop is refused.
                if (watchItem != null && watchItem.IsDirectoryWatch)
                    return watchItem.WatchPath;
            }
            return null;
        }

        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            // Copy is shown only when files are dragged over a valid folder node; any other data
            // or target shows no drop.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && GetDropFolder(e.X, e.Y) != null)
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Each dropped file is copied into the folder under the name asked by DragDropNameForm.
        /// </summary>
        private void TreeView_DragDrop(object sender, DragEventArgs e)
        {
            // The folder is looked up again from the drop point, because the node under the mouse
            // may differ from the last DragOver.
            string folder = GetDropFolder(e.X, e.Y);
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (folder == null || files == null)
                return;

            foreach (string file in files)
            {
                // The proposed name is the revision name turned back into a file name, placed in
                // the target folder; each file gets its own dialog, and cancelling skips only that
                // file.
                string defaultFullName = Path.Combine(folder, RevisionFilename.GetRevisionFilename(Path.GetFileName(file)));
                DragDropNameForm nameForm = new DragDropNameForm(defaultFullName, file);
                if (nameForm.ShowDialog(this) == DialogResult.OK)
                {
                    // Revision files are read-only; the copy is a working file again.
                    if (FileIO.CopyFile(file, nameForm.AssetFullName, false))
                        FileIO.ClearReadOnly(nameForm.AssetFullName);
                }
            }
        }
        #endregion

        #region Commands (also called by MainWatchItemListView)
        public string FormatComment(Revision revision)
        {
            string comment = revision.Comment;
            // A null comment shows as an empty string rather than failing.
            if (comment == null)
                return "";
            // CRLF is replaced before a lone LF, so "a\r\nb" becomes "a b" with one space rather
            // than two, and the comment fits on one list line.
            return comment.Replace("\r\n", " ").Replace('\n', ' ');
        }

        public void OpenCurrentVersion(object item)
        {
            ZalriNix.Utilities.OpenObject(item, true);
        }

        public void OpenSelectedRevision(object item)
        {
            ZalriNix.Utilities.OpenObject(item, false);
        }

        /// <summary>
        /// Removes the object; with askConfirmation the user is asked first.
        /// </summary>
        public void DeleteSelectedVersion(object item, bool askConfirmation)
        {
            if (askConfirmation)
            {
                // ObjToString fills in the object's name and a word for its kind, which make up
                // the question.
                string filename = "";
                string type = "";
                ZalriNix.Utilities.ObjToString(item, ref filename, ref type);
                // Anything but Yes, including closing the box, leaves the object in place.
                if (MWResponse.AskYesNo("Remove", "Do you want to remove this " + type + "?", filename) != DialogResult.Yes)
                    return;
            }
            ZalriNix.Utilities.DeleteObject(item);
        }

        public void RestoreSelectedRevision(object item)
        {
            ZalriNix.Utilities.RestoreObject(item, DateTime.Now);
        }

        public void OpenSelectedDirectory(object item)
        {
            ZalriNix.Utilities.ExploreObject(item);
        }

        public void OpenOptions(object item)
        {
            // Objects with no options, such as revisions, are ignored without a message.
            CoreInheritedOptions options = item as CoreInheritedOptions;
            if (options != null)
            {
                MainOptions optionsForm = new MainOptions(options);
                // The options dialog is modal and owned by the main window.
                optionsForm.ShowDialog(mMain);
            }
        }

        /// <summary>
        /// Enables or disables the menu items whose text starts with itemText.
        /// </summary>
        public void EnableMenuItem(ContextMenuStrip menu, string itemText, bool enabled)
        {
            foreach (ToolStripItem item in menu.Items)
            {
                // A prefix match that is culture-sensitive and case-sensitive, on top-level items
                // only: "Open" matches both "Open" and "Open with...". Items with null text are
                // skipped.
                if (item.Text != null && item.Text.StartsWith(itemText))
                    item.Enabled = enabled;
            }
        }
        #endregion

        #region Tree context menu
        private void TreeContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The node under the mouse is selected first, so the menu works on the clicked node.
            TreeNode node = mTreeView.GetNodeAt(mTreeView.PointToClient(Cursor.Position));
            // Setting SelectedNode raises AfterSelect, which updates mSelectedObject before it is
            // read below. A right-click on empty space keeps the previous selection.
            if (node != null)
                mTreeView.SelectedNode = node;

            object obj = mSelectedObject;
            bool isLibrary = obj is Library;
            // Libraries can't be opened or explored; only watches, subfolders and documents can.
            bool isContent = obj is WatchItem || obj is Subfolder || obj is Document;

            mOpenMenuItem.Enabled = isContent;
            mOpenWithMenuItem.Enabled = isContent;
            mExploreMenuItem.Enabled = isContent;
            mOptionsMenuItem.Enabled = obj != null;
            mReInheritMenuItem.Enabled = obj != null;
            mProtectMenuItem.Enabled = obj != null;
            mUnProtectMenuItem.Enabled = obj != null;
            mRemoveUnProtectedMenuItem.Enabled = obj != null;
            mRemoveMissingMenuItem.Enabled = obj != null;
            mIgnoreFolderMenuItem.Enabled = obj is Subfolder;
            mIgnoreFileMenuItem.Enabled = obj is Document;
            mIgnoreFileTypeMenuItem.Enabled = obj is Document;
            mWatchFileMenuItem.Enabled = obj is Document;
            mWatchFileTypeMenuItem.Enabled = obj is Document;
            mForceDelayedMenuItem.Enabled = obj != null;
            mSendPropertiesMenuItem.Enabled = obj != null;
            // Templates are made only from a watch; unmounting applies only to a library.
            mCreateTemplateMenuItem.Enabled = obj is WatchItem;
            mUnmountLibraryMenuItem.Enabled = isLibrary;
            mRemoveMenuItem.Enabled = obj != null;
        }

        private void OpenMenuItem_Click(object sender, EventArgs e)
        {
            OpenCurrentVersion(mSelectedObject);
        }

        private void OpenWithMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog programDialog = new OpenFileDialog();
            programDialog.Title = "Open with";
            // Any file chosen in the dialog is passed on as the program to open with.
            if (programDialog.ShowDialog(this) == DialogResult.OK)
                ZalriNix.Utilities.OpenObjectWith(mSelectedObject, programDialog.FileName, true);
        }

        private void ExploreMenuItem_Click(object sender, EventArgs e)
        {
            OpenSelectedDirectory(mSelectedObject);
        }

        private void OptionsMenuItem_Click(object sender, EventArgs e)
        {
            OpenOptions(mSelectedObject);
        }

        private void ReInheritMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.ReInheritProperties(mSelectedObject);
        }

        private void ProtectMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.ProtectObject(mSelectedObject);
        }

        private void UnProtectMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.UnProtectObject(mSelectedObject);
        }

        private void RemoveUnProtectedMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.DeleteUnProtected(mSelectedObject, true);
        }

        private void RemoveMissingMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.DeleteMissing(mSelectedObject, true);
        }

        private void IgnoreFolderMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.IgnoreThisFolder(mSelectedObject);
        }

        private void IgnoreFileMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.IgnoreThisFile(mSelectedObject);
        }

        private void IgnoreFileTypeMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.IgnoreThisFileType(mSelectedObject);
        }

        private void WatchFileMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.WatchThisFile(mSelectedObject);
        }

        private void WatchFileTypeMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.WatchThisFileType(mSelectedObject);
        }

        private void ForceDelayedMenuItem_Click(object sender, EventArgs e)
        {
            ZalriNix.Utilities.ForceRevisionOfAllDelayedWatches(mSelectedObject);
        }

        private void SendPropertiesMenuItem_Click(object sender, EventArgs e)
        {
            object obj = mSelectedObject;
            string attachment = ZalriNix.Utilities.SaveObjectInfoToFile(obj);
            // When no properties file was written, nothing is sent and no message is shown.
            if (attachment != null && attachment.Length > 0)
            {
                if (ZalriNix.Utilities.CreateMessageWithAttachment("Properties sent to support", attachment, obj))
                    MWResponse.TellMessage("Send properties to support", "The properties were sent.", attachment);
                else
                    MWResponse.TellError("The properties could not be sent.", attachment);
            }
        }

        private void CreateTemplateMenuItem_Click(object sender, EventArgs e)
        {
            TextInputForm nameForm = new TextInputForm("Create template", "Name of the new template:", "");
            // An empty name is ignored even after OK.
            if (nameForm.ShowDialog(this) == DialogResult.OK && nameForm.InputText.Length > 0)
            {
                ZalriNix.Utilities.CreateTemplate(mSelectedObject, nameForm.InputText);
            }
        }

        private void UnmountLibraryMenuItem_Click(object sender, EventArgs e)
        {
            Library library = mSelectedObject as Library;
            if (library != null)
                mMain.LibraryManager.UnMountLibrary(library);
        }

        private void RemoveMenuItem_Click(object sender, EventArgs e)
        {
            // Always asks for confirmation first.
            DeleteSelectedVersion(mSelectedObject, true);
        }
        #endregion

        #region Engine events
        /// <summary>
        /// Engine events come from worker threads; the handlers run on the main window's thread.
        /// </summary>
        private void RunOnWindowThread(MethodInvoker action)
        {
            // Under Mono a tree that scrolls (as Expand does) waits for an X event that the loop of a
            // dialog shown on an engine thread can take first; with updates held it only redraws.
            if (mMain.IsHandleCreated && !mMain.IsDisposed)
                mMain.BeginInvoke((MethodInvoker)delegate
                {
                    mTreeView.BeginUpdate();
                    try { action(); }
                    finally { mTreeView.EndUpdate(); }
                });
        }

        internal void RegisterWatchEvents(WatchEvents watchEvents)
        {
            // Several engine events share one handler: a document update is handled like an add, a
            // created subfolder like an added one, a created watch like an updated one, and a
            // library rename like a mount change. Each call adds the handlers again, so register
            // one WatchEvents only once.
            watchEvents.mEvent_RevisionCreated += WatchEvents_RevisionCreated;
            watchEvents.mEvent_RevisionUpdated += WatchEvents_RevisionUpdated;
            watchEvents.mEvent_RevisionDeleted += WatchEvents_RevisionDeleted;
            watchEvents.mEvent_DocumentAdded += WatchEvents_DocumentAdded;
            watchEvents.mEvent_DocumentUpdated += WatchEvents_DocumentAdded;
            watchEvents.mEvent_DocumentDeleted += WatchEvents_DocumentDeleted;
            watchEvents.mEvent_DocumentRenamed += WatchEvents_DocumentRenamed;
            watchEvents.mEvent_SubfolderAdded += WatchEvents_SubfolderAdded;
            watchEvents.mEvent_SubfolderCreated += WatchEvents_SubfolderAdded;
            watchEvents.mEvent_SubfolderDeleted += WatchEvents_SubfolderDeleted;
            watchEvents.mEvent_SubfolderRenamed += WatchEvents_SubfolderRenamed;
            watchEvents.mEvent_WatchItemCreated += WatchEvents_WatchItemUpdated;
            watchEvents.mEvent_WatchItemUpdated += WatchEvents_WatchItemUpdated;
            watchEvents.mEvent_WatchItemDeleted += WatchEvents_WatchItemDeleted;
            watchEvents.mEvent_LibraryUpdated += WatchEvents_LibraryUpdated;
            watchEvents.mEvent_LibraryMountStatusChanged += WatchEvents_LibraryMountStatusChanged;
            watchEvents.mEvent_LibraryRenamed += WatchEvents_LibraryMountStatusChanged;
            watchEvents.mEvent_LibraryDeleted += WatchEvents_LibraryDeleted;
        }

        /// <summary>
        /// True when the revision list shows the documents of the selected object directly, so a
        /// new document there gets its group.
        /// </summary>
        private bool IsListedDocument(Document document)
        {
            // A library selection, or none at all, never lists documents directly, so false is
            // returned.
            if (mSelectedObject is Document)
                return mSelectedObject == document;
            if (mSelectedObject is Subfolder)
                return mSelectedObject == document.GetSubfolder();
            // A watch lists only the documents of its root folder; documents in its subfolders
            // return false.
            if (mSelectedObject is WatchItem)
                return ((WatchItem)mSelectedObject).GetRootFolder() == document.GetSubfolder();
            return false;
        }

        private bool HasGroup(Document document)
        {
            foreach (ListViewGroup group in mListView.MainWatchListView.Groups)
            {
                // Groups are matched to documents by reference through their Tag.
                if (group.Tag == document)
                    return true;
            }
            return false;
        }

        private void WatchEvents_RevisionCreated(Revision revision)
        {
            RunOnWindowThread(delegate
            {
                Document document = revision.GetDocument();
                // A document already shown as a group gets the revision appended. A document that
                // belongs to the current view but has no group yet is refreshed, which makes the
                // group. Any other document is left out of the list.
                if (HasGroup(document))
                    mListView.AddRevision(revision);
                else if (IsListedDocument(document))
                    mListView.RefreshWatch(document, false);

                // The bubble shows for a flagged revision whatever is selected: the document's
                // file name and the revision time.
                if (revision.ShowBubble)
                {
                    Bubble bubble = new Bubble(Path.GetFileName(document.SourceFullFilename), revision.RevisionTimestamp.ToString());
                    bubble.ShowBubble();

                    AdBubble adBubble = AdBubble.GetAdBubble();
                    // GetAdBubble can return null, and then only the first bubble is shown.
                    if (adBubble != null)
                        adBubble.ShowBubble();
                }
            });
        }

        private void WatchEvents_RevisionUpdated(Revision revision)
        {
            // An updated revision goes through the same AddRevision call as a new one.
            RunOnWindowThread(delegate { mListView.AddRevision(revision); });
        }

        private void WatchEvents_RevisionDeleted(Revision revision)
        {
            RunOnWindowThread(delegate { mListView.RemoveRevision(revision); });
        }

        private void WatchEvents_DocumentAdded(Document document)
        {
            // DocumentUpdated also follows the removal of a document; one no longer in its folder gets no node.
            RunOnWindowThread(delegate
            {
                // A document with no subfolder is still added.
                if (document.GetSubfolder() == null || document.GetSubfolder().GetLoadedDocuments().Contains(document))
                    AddPathNode(document.GetWatchItem(), document.SourceFullFilename, document);
            });
        }

        private void WatchEvents_DocumentDeleted(Document document)
        {
            RunOnWindowThread(delegate { RemoveNode(document); });
        }

        private void WatchEvents_DocumentRenamed(Document document, string oldFilename, string newFilename)
        {
            // A rename changes the paths of the node and of everything under it, so the whole
            // watch is rebuilt instead of patched.
            RunOnWindowThread(delegate { WatchItemChanged(document.GetWatchItem()); });
        }

        private void WatchEvents_SubfolderAdded(Subfolder subfolder)
        {
            // AddPathNode also makes the nodes of any missing parent folders.
            RunOnWindowThread(delegate { AddPathNode(subfolder.GetWatchItem(), subfolder.FullPath, subfolder); });
        }

        private void WatchEvents_SubfolderDeleted(Subfolder subfolder)
        {
            RunOnWindowThread(delegate { RemoveNode(subfolder); });
        }

        private void WatchEvents_SubfolderRenamed(Subfolder subfolder, string oldDirectory, string newDirectory)
        {
            RunOnWindowThread(delegate { WatchItemChanged(subfolder.GetWatchItem()); });
        }

        private void WatchEvents_WatchItemUpdated(WatchItem watchItem)
        {
            RunOnWindowThread(delegate { WatchItemChanged(watchItem); });
        }

        /// <summary>
        /// Adds the watch's node under its library, or fills it again.
        /// </summary>
        private void WatchItemChanged(WatchItem watchItem)
        {
            TreeNode watchNode = FindNode(mTreeView.Nodes, watchItem);
            if (watchNode == null)
            {
                // A watch still being set up in NewWatchForm is not in its library yet.
                TreeNode libraryNode = FindNode(mTreeView.Nodes, watchItem.GetLibrary());
                // IsInLibrary compares by reference, so a watch that only shares its path with one
                // in the library is not added either.
                if (libraryNode == null || !IsInLibrary(watchItem))
                    return;
                watchNode = new TreeNode(watchItem.FullFilename);
                watchNode.Tag = watchItem;
                libraryNode.Nodes.Add(watchNode);
                libraryNode.Expand();
            }
            // Clearing the nodes lets Mono select a neighbour, and a reload of the watch makes new objects:
            // the node of the object selected before, or of its new object, is selected again.
            object selected = mSelectedObject;
            FillWatchNode(watchNode, watchItem);
            // The object is first looked for by reference in the whole tree, then among the new
            // nodes of this watch. Subfolders match by full path without case: a selected
            // subfolder "C:\Docs\Old" finds a reloaded one at "c:\docs\old". Other objects match
            // through Equals.
            TreeNode selectedNode = selected == null ? null : FindNode(mTreeView.Nodes, selected) ?? FindNode(watchNode.Nodes, delegate(object tag)
            {
                // A document or subfolder with the same path (see Document.Equals).
                return tag is Subfolder && selected is Subfolder ? string.Compare(((Subfolder)tag).FullPath, ((Subfolder)selected).FullPath, true) == 0 : selected.Equals(tag);
            });
            // The watch's own node stays selected and raises no AfterSelect: its documents are listed again here.
            if (selectedNode == watchNode)
                mMain.DoObjectSelected(this, selected);
            else if (selectedNode != null)
                mTreeView.SelectedNode = selectedNode;
            else if (mSelectedObject != null)
                ClearSelection();
        }

        private bool IsInLibrary(WatchItem watchItem)
        {
            // A linear scan by reference over the library's watches.
            foreach (WatchItem libraryWatchItem in watchItem.GetLibrary().GetWatchItems())
            {
                if (libraryWatchItem == watchItem)
                    return true;
            }
            return false;
        }

        private void WatchEvents_WatchItemDeleted(WatchItem watchItem)
        {
            RunOnWindowThread(delegate { RemoveNode(watchItem); });
        }

        private void WatchEvents_LibraryUpdated(Library library)
        {
            RunOnWindowThread(delegate
            {
                LibraryChanged(library);
                // Runs on the window thread after the library node is rebuilt; the false flag is
                // passed through unchanged.
                library.RefreshAutoWatches(false);
            });
        }

        private void WatchEvents_LibraryMountStatusChanged(Library library)
        {
            RunOnWindowThread(delegate { LibraryChanged(library); });
        }

        private void LibraryChanged(Library library)
        {
            TreeNode libraryNode = FindNode(mTreeView.Nodes, library);
            // A library with no node yet, such as one just mounted or made, is appended with its
            // watches; otherwise its node is refilled in place.
            if (libraryNode == null)
                AddLibraryNode(library);
            else
                FillLibraryNode(libraryNode, library);
        }

        private void WatchEvents_LibraryDeleted(Library library)
        {
            // RemoveNode also clears the selection when the selected object was inside the removed
            // library.
            RunOnWindowThread(delegate { RemoveNode(library); });
        }
        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mSplitContainer = new SplitContainer();
            this.mTreeView = new TreeView();
            this.mTreeContextMenuStrip = new ContextMenuStrip();
            this.mOpenMenuItem = new ToolStripMenuItem();
            this.mOpenWithMenuItem = new ToolStripMenuItem();
            this.mExploreMenuItem = new ToolStripMenuItem();
            this.mOptionsMenuItem = new ToolStripMenuItem();
            this.mReInheritMenuItem = new ToolStripMenuItem();
            this.mProtectMenuItem = new ToolStripMenuItem();
            this.mUnProtectMenuItem = new ToolStripMenuItem();
            this.mRemoveUnProtectedMenuItem = new ToolStripMenuItem();
            this.mRemoveMissingMenuItem = new ToolStripMenuItem();
            this.mIgnoreFolderMenuItem = new ToolStripMenuItem();
            this.mIgnoreFileMenuItem = new ToolStripMenuItem();
            this.mIgnoreFileTypeMenuItem = new ToolStripMenuItem();
            this.mWatchFileMenuItem = new ToolStripMenuItem();
            this.mWatchFileTypeMenuItem = new ToolStripMenuItem();
            this.mForceDelayedMenuItem = new ToolStripMenuItem();
            this.mSendPropertiesMenuItem = new ToolStripMenuItem();
            this.mCreateTemplateMenuItem = new ToolStripMenuItem();
            this.mUnmountLibraryMenuItem = new ToolStripMenuItem();
            this.mRemoveMenuItem = new ToolStripMenuItem();
            this.mSplitContainer.Panel1.SuspendLayout();
            this.mSplitContainer.SuspendLayout();
            this.mTreeContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // mSplitContainer
            // 
            this.mSplitContainer.Dock = DockStyle.Fill;
            this.mSplitContainer.Name = "mSplitContainer";
            this.mSplitContainer.Panel1.Controls.Add(this.mTreeView);
            this.mSplitContainer.Size = new Size(800, 500);
            this.mSplitContainer.SplitterDistance = 280;
            this.mSplitContainer.TabIndex = 0;
            // 
            // mTreeView
            // 
            this.mTreeView.AllowDrop = true;
            this.mTreeView.ContextMenuStrip = this.mTreeContextMenuStrip;
            this.mTreeView.Dock = DockStyle.Fill;
            this.mTreeView.HideSelection = false;
            this.mTreeView.Name = "mTreeView";
            this.mTreeView.TabIndex = 0;
            this.mTreeView.AfterSelect += new TreeViewEventHandler(this.TreeView_AfterSelect);
            this.mTreeView.DragOver += new DragEventHandler(this.TreeView_DragOver);
            this.mTreeView.DragDrop += new DragEventHandler(this.TreeView_DragDrop);
            // 
            // mTreeContextMenuStrip
            // 
            this.mTreeContextMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.mOpenMenuItem,
            this.mOpenWithMenuItem,
            this.mExploreMenuItem,
            new ToolStripSeparator(),
            this.mOptionsMenuItem,
            this.mReInheritMenuItem,
            new ToolStripSeparator(),
            this.mProtectMenuItem,
            this.mUnProtectMenuItem,
            this.mRemoveUnProtectedMenuItem,
            this.mRemoveMissingMenuItem,
            new ToolStripSeparator(),
            this.mIgnoreFolderMenuItem,
            this.mIgnoreFileMenuItem,
            this.mIgnoreFileTypeMenuItem,
            this.mWatchFileMenuItem,
            this.mWatchFileTypeMenuItem,
            new ToolStripSeparator(),
            this.mForceDelayedMenuItem,
            this.mSendPropertiesMenuItem,
            this.mCreateTemplateMenuItem,
            new ToolStripSeparator(),
            this.mUnmountLibraryMenuItem,
            this.mRemoveMenuItem});
            this.mTreeContextMenuStrip.Name = "mTreeContextMenuStrip";
            this.mTreeContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.TreeContextMenuStrip_Opening);
            // 
            // mOpenMenuItem
            // 
            this.mOpenMenuItem.Image = global::CalveRen.Properties.Resources.Open;
            this.mOpenMenuItem.Name = "mOpenMenuItem";
            this.mOpenMenuItem.Text = "Open";
            this.mOpenMenuItem.Click += new EventHandler(this.OpenMenuItem_Click);
            // 
            // mOpenWithMenuItem
            // 
            this.mOpenWithMenuItem.Name = "mOpenWithMenuItem";
            this.mOpenWithMenuItem.Text = "Open with...";
            this.mOpenWithMenuItem.Click += new EventHandler(this.OpenWithMenuItem_Click);
            // 
            // mExploreMenuItem
            // 
            this.mExploreMenuItem.Image = global::CalveRen.Properties.Resources.Folder;
            this.mExploreMenuItem.Name = "mExploreMenuItem";
            this.mExploreMenuItem.Text = "Explore";
            this.mExploreMenuItem.Click += new EventHandler(this.ExploreMenuItem_Click);
            // 
            // mOptionsMenuItem
            // 
            this.mOptionsMenuItem.Image = global::CalveRen.Properties.Resources.Properties;
            this.mOptionsMenuItem.Name = "mOptionsMenuItem";
            this.mOptionsMenuItem.Text = "Options...";
            this.mOptionsMenuItem.Click += new EventHandler(this.OptionsMenuItem_Click);
            // 
            // mReInheritMenuItem
            // 
            this.mReInheritMenuItem.Image = global::CalveRen.Properties.Resources.ResetFilters;
            this.mReInheritMenuItem.Name = "mReInheritMenuItem";
            this.mReInheritMenuItem.Text = "Re-inherit options";
            this.mReInheritMenuItem.Click += new EventHandler(this.ReInheritMenuItem_Click);
            // 
            // mProtectMenuItem
            // 
            this.mProtectMenuItem.Image = global::CalveRen.Properties.Resources.Protected;
            this.mProtectMenuItem.Name = "mProtectMenuItem";
            this.mProtectMenuItem.Text = "Protect";
            this.mProtectMenuItem.Click += new EventHandler(this.ProtectMenuItem_Click);
            // 
            // mUnProtectMenuItem
            // 
            this.mUnProtectMenuItem.Image = global::CalveRen.Properties.Resources.UnProtect;
            this.mUnProtectMenuItem.Name = "mUnProtectMenuItem";
            this.mUnProtectMenuItem.Text = "UnProtect";
            this.mUnProtectMenuItem.Click += new EventHandler(this.UnProtectMenuItem_Click);
            // 
            // mRemoveUnProtectedMenuItem
            // 
            this.mRemoveUnProtectedMenuItem.Image = global::CalveRen.Properties.Resources.RemoveUnProtected;
            this.mRemoveUnProtectedMenuItem.Name = "mRemoveUnProtectedMenuItem";
            this.mRemoveUnProtectedMenuItem.Text = "Remove unprotected";
            this.mRemoveUnProtectedMenuItem.Click += new EventHandler(this.RemoveUnProtectedMenuItem_Click);
            // 
            // mRemoveMissingMenuItem
            // 
            this.mRemoveMissingMenuItem.Image = global::CalveRen.Properties.Resources.PurgeMissing;
            this.mRemoveMissingMenuItem.Name = "mRemoveMissingMenuItem";
            this.mRemoveMissingMenuItem.Text = "Remove missing";
            this.mRemoveMissingMenuItem.Click += new EventHandler(this.RemoveMissingMenuItem_Click);
            // 
            // mIgnoreFolderMenuItem
            // 
            this.mIgnoreFolderMenuItem.Image = global::CalveRen.Properties.Resources.IgnoreFolder;
            this.mIgnoreFolderMenuItem.Name = "mIgnoreFolderMenuItem";
            this.mIgnoreFolderMenuItem.Text = "Ignore this folder";
            this.mIgnoreFolderMenuItem.Click += new EventHandler(this.IgnoreFolderMenuItem_Click);
            // 
            // mIgnoreFileMenuItem
            // 
            this.mIgnoreFileMenuItem.Image = global::CalveRen.Properties.Resources.IgnoreFile;
            this.mIgnoreFileMenuItem.Name = "mIgnoreFileMenuItem";
            this.mIgnoreFileMenuItem.Text = "Ignore this file";
            this.mIgnoreFileMenuItem.Click += new EventHandler(this.IgnoreFileMenuItem_Click);
            // 
            // mIgnoreFileTypeMenuItem
            // 
            this.mIgnoreFileTypeMenuItem.Image = global::CalveRen.Properties.Resources.IgnoreFileType;
            this.mIgnoreFileTypeMenuItem.Name = "mIgnoreFileTypeMenuItem";
            this.mIgnoreFileTypeMenuItem.Text = "Ignore this file type";
            this.mIgnoreFileTypeMenuItem.Click += new EventHandler(this.IgnoreFileTypeMenuItem_Click);
            // 
            // mWatchFileMenuItem
            // 
            this.mWatchFileMenuItem.Image = global::CalveRen.Properties.Resources.Watch;
            this.mWatchFileMenuItem.Name = "mWatchFileMenuItem";
            this.mWatchFileMenuItem.Text = "Watch this file";
            this.mWatchFileMenuItem.Click += new EventHandler(this.WatchFileMenuItem_Click);
            // 
            // mWatchFileTypeMenuItem
            // 
            this.mWatchFileTypeMenuItem.Name = "mWatchFileTypeMenuItem";
            this.mWatchFileTypeMenuItem.Text = "Watch this file type";
            this.mWatchFileTypeMenuItem.Click += new EventHandler(this.WatchFileTypeMenuItem_Click);
            // 
            // mForceDelayedMenuItem
            // 
            this.mForceDelayedMenuItem.Image = global::CalveRen.Properties.Resources.TriggerDelayedRevision;
            this.mForceDelayedMenuItem.Name = "mForceDelayedMenuItem";
            this.mForceDelayedMenuItem.Text = "Force delayed revisions";
            this.mForceDelayedMenuItem.Click += new EventHandler(this.ForceDelayedMenuItem_Click);
            // 
            // mSendPropertiesMenuItem
            // 
            this.mSendPropertiesMenuItem.Image = global::CalveRen.Properties.Resources.SendProperties;
            this.mSendPropertiesMenuItem.Name = "mSendPropertiesMenuItem";
            this.mSendPropertiesMenuItem.Text = "Send properties to support";
            this.mSendPropertiesMenuItem.Click += new EventHandler(this.SendPropertiesMenuItem_Click);
            // 
            // mCreateTemplateMenuItem
            // 
            this.mCreateTemplateMenuItem.Name = "mCreateTemplateMenuItem";
            this.mCreateTemplateMenuItem.Text = "Create template...";
            this.mCreateTemplateMenuItem.Click += new EventHandler(this.CreateTemplateMenuItem_Click);
            // 
            // mUnmountLibraryMenuItem
            // 
            this.mUnmountLibraryMenuItem.Name = "mUnmountLibraryMenuItem";
            this.mUnmountLibraryMenuItem.Text = "Unmount library";
            this.mUnmountLibraryMenuItem.Click += new EventHandler(this.UnmountLibraryMenuItem_Click);
            // 
            // mRemoveMenuItem
            // 
            this.mRemoveMenuItem.Image = global::CalveRen.Properties.Resources.Delete;
            this.mRemoveMenuItem.Name = "mRemoveMenuItem";
            this.mRemoveMenuItem.Text = "Remove";
            this.mRemoveMenuItem.Click += new EventHandler(this.RemoveMenuItem_Click);
            // 
            // WatchFullListForm
            // 
            this.ClientSize = new Size(800, 500);
            this.Controls.Add(this.mSplitContainer);
            this.Name = "WatchFullListForm";
            this.Text = "WatchFullListForm";
            this.mSplitContainer.Panel1.ResumeLayout(false);
            this.mSplitContainer.ResumeLayout(false);
            this.mTreeContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
