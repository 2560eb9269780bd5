/*
 * A docked panel that lists the saved revisions of documents in a details list view, with one
 * group per document. When the main window raises ObjectSelected, the list is rebuilt from the
 * documents contained in the selected object, or simply emptied when a Library is selected;
 * AddRevision and RemoveRevision change single rows by matching a group's Tag against the
 * revision's document. Each row's Tag holds its Revision, and the menu, double-click, selection
 * and drag handlers pass those Tags to the parent form, the main window or the utilities. Column
 * widths are read from settings.ini on Load and written back on later width changes, and the
 * ObjectSelected subscription made in the constructor is removed on FormClosed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using CyroRen.Utils;
using ZalriNix;

namespace CalveRen.MainWatchForm
{
    public partial class MainWatchItemListView : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        #region Overrides
        /// <summary>
        /// Releases the designer container, which owns the context menu and the state image list,
        /// before the base dock content is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion


        #region Variables
        //Parent (needed for tree manipulation)
        private WatchFullListForm mParent;
        /// <summary>
        /// Stays false until Load has finished restoring column widths. Setting a width there
        /// raises ColumnWidthChanged, and this flag keeps those restores from being written
        /// straight back to the settings file.
        /// </summary>
        private bool mLoaded;
        #endregion

        /// <summary>
        /// Subscribes to the main window's ObjectSelected event; FormClosed must remove that
        /// handler. The shared asset icon list is initialized before it is assigned as
        /// SmallImageList, because rows later take their ImageIndex from GetFileIconIndex into that
        /// list.
        /// </summary>
        public MainWatchItemListView(WatchFullListForm parent)
        {
            InitializeComponent();
            mParent = parent;
            mParent.mMain.ObjectSelected += MainWindow_ObjectSelected;
            WelrinorUtil_AssetIcons.Initialize();

            MainWatchListView.SmallImageList = WelrinorUtil_AssetIcons.SmallImages;

            Initialize();
        }

        /// <summary>
        /// Rebuilds the whole list for the newly selected object. Each document is passed with
        /// ClearList false; passing true would clear the list before every document, so with three
        /// documents only the third group would remain. BeginUpdate and EndUpdate hold back
        /// repainting while all groups and rows are added.
        /// </summary>
        private void MainWindow_ObjectSelected(object sender, object obj)
        {
            Library lib = obj as Library;
            if (lib != null)
            {
                MainWatchListView.Items.Clear();
                MainWatchListView.Groups.Clear();
                return;
            }
            MainWatchListView.Items.Clear();
            MainWatchListView.Groups.Clear();
            List<Document> documentList = ZalriNix.Utilities.GetContainedDocuments(obj, false);
            MainWatchListView.BeginUpdate();
            for (int documentIndex = 0; documentIndex < documentList.Count; documentIndex++)
            {
                RefreshWatch(documentList[documentIndex], false);
            }
            MainWatchListView.EndUpdate();
        }
        #region Methods

        /// <summary>
        /// Groups are cleared along with items; clearing only the items would leave empty group
        /// headers.
        /// </summary>
        public void Initialize()
        {
            MainWatchListView.Items.Clear();
            MainWatchListView.Groups.Clear();
        }

        /// <summary>
        /// With ClearList true the list is reset first. A null document adds nothing, so
        /// RefreshWatch(null, true) only empties the list.
        /// </summary>
        public void RefreshWatch(Document document, bool ClearList)
        {
            if (ClearList)
            {
                MainWatchListView.Items.Clear();
                MainWatchListView.Groups.Clear();
            }

            if (document != null)
                ListViewAddWatch(document);
        }

        /// <summary>
        /// Checks every group, comparing its Tag by reference with the revision's document. A
        /// revision that already has a row is rewritten in place, otherwise a new row is appended.
        /// If no group holds that document, the list is left unchanged.
        /// </summary>
        public void AddRevision(Revision revision)
        {
            foreach (ListViewGroup groupParentDoc in MainWatchListView.Groups)
            {
                if (groupParentDoc.Tag == revision.GetDocument())
                {
                    ListViewItem existingRevision = FindItem(groupParentDoc.Items, revision);
                    if (existingRevision == null)
                    {
                        ListViewItemAddRevision(groupParentDoc, revision);
                    }
                    else
                    {
                        ListViewItemUpdateRevision(existingRevision, revision);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the row the same way as AddRevision. When there is no matching group or row,
        /// nothing is removed.
        /// </summary>
        internal void RemoveRevision(Revision revision)
        {
            foreach (ListViewGroup groupParentDoc in MainWatchListView.Groups)
            {
                if (groupParentDoc.Tag == revision.GetDocument())
                {
                    ListViewItem existingRevision = FindItem(groupParentDoc.Items, revision);
                    if (existingRevision != null)
                    {
                        existingRevision.StateImageIndex = 0;
                        existingRevision.ImageKey = null;
                        existingRevision.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// SubItems 1 to 3 follow the Version, Comment and Size columns; SubItem 0 is the item text
        /// under the blank first column. The size reads "N/A" when the revision file no longer
        /// exists. The protected icon is looked up by key, so the image order in StateImageList
        /// does not matter, and -1 shows no state image.
        /// </summary>
        private void ListViewItemUpdateRevision(ListViewItem existingRevision, Revision revision)
        {
            existingRevision.SubItems[1].Text = RevisionFilename.GetRevisionMarkerGlobalizedTimestamp(revision.RevisionFilename.FullFilename);
            existingRevision.SubItems[2].Text = mParent.FormatComment(revision);
            existingRevision.SubItems[3].Text = revision.FileInfo.Exists ? FileIO.GetFileSizeString(revision.FileInfo.Length) : "N/A";

            existingRevision.Tag = revision;
            if (revision.Protected)
            {
                existingRevision.StateImageIndex = this.StateImageList.Images.IndexOfKey("Protected.bmp");
            }
            else
            {
                existingRevision.StateImageIndex = -1;
            }
            existingRevision.ImageIndex = WelrinorUtil_AssetIcons.GetFileIconIndex(revision.RevisionFilename.FullFilename);
            MainWatchListView.Refresh();
        }

        /// <summary>
        /// Linear scan that returns the first row whose Tag.Equals the revision, so equality is
        /// decided by the Revision type's Equals. Returns null when no row matches.
        /// </summary>
        private ListViewItem FindItem(ListView.ListViewItemCollection listViewItemCollection, Revision revision)
        {
            foreach (ListViewItem existingRevision in listViewItemCollection)
            {
                if (existingRevision.Tag.Equals(revision))
                {
                    return existingRevision;
                }
            }
            return null;
        }

        /// <summary>
        /// The group key is the full source path, while the header shows only the file name; for
        /// example, C:\docs\a.txt appears as "a.txt". The document is stored in the group Tag so
        /// that AddRevision and RemoveRevision can find this group. Rows follow the order that
        /// GetRevisions returns.
        /// </summary>
        private void ListViewAddWatch(Document document)
        {
            string displayFilename = Path.GetFileName(document.SourceFullFilename);

            ListViewGroup watchGroup = new ListViewGroup(document.SourceFullFilename, displayFilename);
            watchGroup.Tag = document;
            MainWatchListView.Groups.Add(watchGroup);

            List<Revision> revisions = document.GetRevisions();

            foreach (Revision revision in revisions)
            {
                this.ListViewItemAddRevision(watchGroup, revision);
            }
        }

        /// <summary>
        /// The item text stays empty, so the first column is blank. The three SubItems must be
        /// added in column order. Builds the same cells, state image and icon as
        /// ListViewItemUpdateRevision, so any change to one needs the same change in the other.
        /// </summary>
        private void ListViewItemAddRevision(ListViewGroup documentGroup, Revision revision)
        {
            ListViewItem newRevision = new ListViewItem();
            newRevision.Tag = revision;

            newRevision.SubItems.Add(RevisionFilename.GetRevisionMarkerGlobalizedTimestamp(revision.RevisionFilename.FullFilename));
            newRevision.SubItems.Add(mParent.FormatComment(revision));
            if (revision.FileInfo.Exists)
            {
                newRevision.SubItems.Add(FileIO.GetFileSizeString(revision.FileInfo.Length));
            }
            else
            {
                newRevision.SubItems.Add("N/A");
            }

            if (revision.Protected)
            {
                newRevision.StateImageIndex = this.StateImageList.Images.IndexOfKey("Protected.bmp");
            }
            else
            {
                newRevision.StateImageIndex = -1;
            }
            newRevision.ImageIndex = WelrinorUtil_AssetIcons.GetFileIconIndex(revision.RevisionFilename.FullFilename);
            newRevision.Group = documentGroup;
            MainWatchListView.Items.Add(newRevision);
            MainWatchListView.Refresh();
        }
        #endregion

        #region ContextMenuStrip actions

        /// <summary>
        /// Passes each selected row's Revision to the parent so that it opens the current version.
        /// </summary>
        private void openRootStripMenuItem_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                this.mParent.OpenCurrentVersion(watchItem.Tag);
            }
        }

        /// <summary>
        /// Opens each selected revision through the parent.
        /// </summary>
        private void openStripMenuItem_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                this.mParent.OpenSelectedRevision(watchItem.Tag);
            }
        }

        /// <summary>
        /// The prompt shows the selection count; with three rows it reads "( 3 ) revisions...".
        /// Rows are deleted only on Yes, each one through the parent with false as the second
        /// argument.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (CyroRen.WELRINORResponse.MWResponse.AskYesNo("Remove Revision","Do you want to remove all of the selected revisions from FileHamster?","( "+MainWatchListView.SelectedItems.Count.ToString()+" ) revisions...")== DialogResult.Yes)
            {
                foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
                {
                    this.mParent.DeleteSelectedVersion(watchItem.Tag,false);
                }
            }
        }

        /// <summary>
        /// More than one selected row shows an error and stops. With exactly one, the loop runs
        /// once and then breaks, and with none nothing happens.
        /// </summary>
        private void restoreToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (MainWatchListView.SelectedItems.Count > 1)
            {
                CyroRen.WELRINORResponse.MWResponse.TellError("Restore Revision","FileHamster can only restore one revision!");

                return;
            }
            
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                this.mParent.RestoreSelectedRevision(watchItem.Tag);
                break;
            }
        }

        /// <summary>
        /// Hands each selected Tag to the protect utility. This handler does not change the row
        /// icons itself.
        /// </summary>
        private void protectToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                ZalriNix.Utilities.ProtectObject(watchItem.Tag);
            }
        }

        /// <summary>
        /// Hands each selected Tag to the unprotect utility, one row at a time.
        /// </summary>
        private void unProtectToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                ZalriNix.Utilities.UnProtectObject(watchItem.Tag);
            }
        }

        /// <summary>
        /// Passes each selected Tag to DeleteUnProtected with false.
        /// </summary>
        private void deleteUnProtectedToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                ZalriNix.Utilities.DeleteUnProtected(watchItem.Tag, false);
            }
        }

        private void exploreToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                this.mParent.OpenSelectedDirectory(watchItem.Tag);
            }
        }
        #endregion

        /// <summary>
        /// A double-click opens every selected revision, the same way as the "Open version" menu
        /// item.
        /// </summary>
        private void MainWatchListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                mParent.OpenSelectedRevision(watchItem.Tag);
            }
        }

        /// <summary>
        /// Opens options for each selected row's Tag through the parent.
        /// </summary>
        private void optionsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {

            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                this.mParent.OpenOptions(watchItem.Tag);
            }
        }

        /// <summary>
        /// Tags are cast with as, so a Tag that is not a Revision adds a null entry. The comment
        /// window opens only when at least one row is selected.
        /// </summary>
        private void editCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            List<Revision> selectedRevisions = new List<Revision>();
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                selectedRevisions.Add(watchItem.Tag as Revision);
            }
            if (selectedRevisions.Count > 0)
            {
                mParent.mMain.ShowCommentWindow(selectedRevisions);
            }
        }

        /// <summary>
        /// First disables every menu item whose Tag is null. The designer sets no Tags, so all
        /// built-in items start disabled, while items with a Tag keep their state. When rows are
        /// selected, the built-in items are re-enabled by their display text through the parent,
        /// and then the main window's menu-opening event receives the menu and the selected
        /// revisions. With no selection the built-in items stay disabled and no event is raised.
        /// </summary>
        private void MainContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (ToolStripItem contextItem in MainContextMenuStrip.Items)
            {
                if (contextItem.Tag == null)
                {
                    contextItem.Enabled = false;
                }
            }

            if (MainWatchListView.SelectedItems.Count > 0)
            {
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Open latest version", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Open version", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Explore", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Remove", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Options", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Restore", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Protect", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "UnProtect", true);
                this.mParent.EnableMenuItem(this.MainContextMenuStrip, "Edit Comment...", true);
                List<Revision> selectedRevisions = new List<Revision>();
                foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
                {
                    selectedRevisions.Add(watchItem.Tag as Revision);
                }

                mParent.mMain.RaiseMenuOpeningEvent(MainContextMenuStrip, selectedRevisions);
            }
        }

        /// <summary>
        /// Sends the current full selection, not just the item that changed, to the main window's
        /// menu-opening and multi-object-selected events.
        /// </summary>
        private void MainWatchListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            List<Revision> selectedRevisions = new List<Revision>();
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                selectedRevisions.Add(watchItem.Tag as Revision);
            }
            mParent.mMain.RaiseMenuOpeningEvent(MainContextMenuStrip, selectedRevisions);
            mParent.mMain.DoMultiObjectSelected(sender, selectedRevisions);
        }

        /// <summary>
        /// Starts a drag only when rows are selected. The full revision file paths are offered as a
        /// file drop with the Copy effect.
        /// </summary>
        private void MainWatchListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            string[] selection = this.GetSelection();
            if (selection != null)
            {
                DataObject data = new DataObject(DataFormats.FileDrop, selection);
                base.DoDragDrop(data, DragDropEffects.Copy);
            }
        }
		
        /// <summary>
        /// Returns null for an empty selection. The array is sized to the selection count, but rows
        /// whose Tag is not a Revision are skipped; for example, with three selected rows and two
        /// Revisions, the last slot stays null.
        /// </summary>
        private string[] GetSelection()
        {
            if (MainWatchListView.SelectedItems.Count == 0)
                return null;

            string[] revisions = new string[MainWatchListView.SelectedItems.Count];     
            int i = 0;
            foreach (ListViewItem watchItem in MainWatchListView.SelectedItems)
            {
                Revision revision = watchItem.Tag as Revision;
                if (revision != null)
                {
                    revisions[i++] = revision.RevisionFilename.FullFilename;
                }
            }
            return revisions;
        }


        /// <summary>
        /// For each column index i it reads the key "Column_&lt;i&gt;Width" from the section named
        /// after the form's Name; the Comment column, for example, uses Column_2Width. A missing
        /// key leaves the designer width, and a value that is not a number makes Convert.ToInt32
        /// throw. mLoaded is set even when the settings file could not be opened.
        /// </summary>
        private void MainWatchItemListView_Load(object sender, System.EventArgs e)
        {
            WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
            if (settings != null)
            {
                int i=0;
                foreach (ColumnHeader column in MainWatchListView.Columns)
                {
                    if (settings.SectionExist(Name) && settings.KeyExist(Name,"Column_" + i.ToString()+"Width"))
                    {
                        int nWidth = Convert.ToInt32(settings.GetString(Name, "Column_" + i.ToString() + "Width"));
                        column.Width = nWidth;
                    }
                    i++;
                }
                LibraryManager.ClosePreferenceFile(settings);
            }
            mLoaded = true;
        }

        /// <summary>
        /// Any width change writes the widths of all columns, using the same keys that Load reads.
        /// Nothing is written before Load has finished.
        /// </summary>
        private void MainWatchListView_ColumnWidthChanged(object sender, System.Windows.Forms.ColumnWidthChangedEventArgs e)
        {
            if (mLoaded)
            {
                WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
                if (settings != null)
                {
                    int i=0;
                    foreach (ColumnHeader column in MainWatchListView.Columns)
                    {
                        settings.PutString(Name, "Column_" + i.ToString() + "Width", column.Width.ToString());
                        i++;
                    }
                    LibraryManager.ClosePreferenceFile(settings);
                }
            }
        }

        private void MainWatchListView_MouseUp(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Removes the handler added in the constructor, so the main window no longer raises
        /// ObjectSelected into this closed form.
        /// </summary>
        private void MainWatchItemListView_FormClosed(object sender, FormClosedEventArgs e)
        {
            mParent.mMain.ObjectSelected -= MainWindow_ObjectSelected;
        }

    }
}
