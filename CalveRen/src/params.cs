/*
 * Declares the delegate signatures used for events. Context menu hooks receive the menu being
 * built and the selected items of one kind. There is also a bubble hook taking buttons and a
 * revision, selection callbacks, a library manager callback, and a drive detector handler in the
 * ZalriNix namespace.
 */
namespace CalveRen
{
    using System.Collections.Generic;

    using ZalriNix;
    using global::CalveRen.Forms;

//////////////////////////////
    //////////////////////////////

    public delegate void DocumentMenuEvent(System.Windows.Forms.ContextMenuStrip menu, List<Document> documents);
    public delegate void RevisionMenuEvent(System.Windows.Forms.ContextMenuStrip menu, List<Revision> revisions);
    public delegate void LibraryMenuEvent(System.Windows.Forms.ContextMenuStrip menu, List<Library> librarys);
    public delegate void LibraryManagerMenuEvent(System.Windows.Forms.ContextMenuStrip menu, List<LibraryManager> libraryManagers);
    public delegate void WatchItemMenuEvent(System.Windows.Forms.ContextMenuStrip menu, List<WatchItem> watchItems);
    /// <summary>
    /// Generic form of the typed menu events above, limited to types deriving from
    /// CoreInheritedOptions.
    /// </summary>
    public delegate void MenuEvent<T>(System.Windows.Forms.ContextMenuStrip menu, List<T> list) where T : CoreInheritedOptions;
    public delegate void BubbleEvent(List<ButtonInfo> buttons, Revision revision);

    public delegate void Event_ObjectSelected(object sender, object obj);
    public delegate void Event_MultiObjectSelected(object sender, object obj);

    public delegate void LibraryManagerEvent(LibraryManager libraryManager);
}

namespace ZalriNix
{
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);
}
