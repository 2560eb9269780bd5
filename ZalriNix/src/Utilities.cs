/*
 * Static helpers that take a tree node picked in the UI (a library manager, library, watch item,
 * subfolder, document or revision) as a plain object, test its runtime type with 'as' casts, and
 * route the request to the matching type's own method. Most bulk actions first flatten a node into
 * documents or revisions through GetContainedDocuments, GetLoadedDocuments or
 * GetContainedRevisions, and ask the user to confirm when more than one item is affected. Longer
 * jobs run in a BackgroundWorker hosted by a modal ProgressDialog: the node goes in through
 * DoWorkEventArgs.Argument and the result comes back through WorkerResult. These jobs re-inherit
 * options, unprotect revisions, purge missing documents, pack info files into a zip and mail it.
 * The remaining helpers convert between source paths and their '~'-encoded repository names, and
 * edit include and ignore patterns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using System.Net;
using System.Net.Mail;
using System.Net.Mime;

using ZalriNix;
using CyroRen.WELRINORResponse;
using CyroRen.Forms;

namespace ZalriNix
{
    /// <summary>
    /// Holds no state; every member is static, so callers use it as Utilities.Method(node) with any
    /// tree object.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// This method determines wether or not the current executable is a 64 bit process or not.
        /// </summary>
        /// <returns>true if we are running as 64 bit</returns>
        public static bool is64Bit
        {
            get
            {
                // A pointer is 8 bytes in a 64-bit process and 4 in a 32-bit one, so this reports
                // how the running process was loaded, not the bitness of the operating system.
                return IntPtr.Size == 8;
            }
        }

        public static string AssemblyCompiler
        {
            get
            {
                // Display text built from is64Bit, so it describes the running process rather than
                // the machine.
                if (is64Bit)
                    return "64 Bit";
                else
                    return "32 Bit";
            }
        }

        // Get the current user's NT login name
        public static string GetNTUserName()
        {
            // WindowsIdentity names look like DOMAIN\name; only the part after the last backslash
            // is kept, so "DOMAIN\name" gives "name", and a name with no backslash comes back
            // whole.
            string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            if (userName.IndexOf("\\") != -1)
                userName = userName.Substring(userName.LastIndexOf("\\") + 1);

            return userName;
        }

        /// <summary>
        /// Given an object this will return the library that it belongs too.
        /// </summary>
        public static Library GetLibrary(object obj)
        {
            // Each test is an 'as' cast, so a null or unrelated object falls through every branch
            // and yields null; the first matching type returns at once.
            Library library = obj as Library;
            if (library != null)
                return library;

            WatchItem watchItem = obj as WatchItem;
            if (watchItem != null)
                return watchItem.GetLibrary();

            Subfolder folder = obj as Subfolder;
            if (folder != null)
                return folder.GetLibrary();

            Document doc = obj as Document;
            if (doc != null)
                return doc.GetLibrary();

            Revision rev = obj as Revision;
            if (rev != null)
                return rev.GetLibrary();

            return null;
        }

        /// <summary>
        /// Saves an object to the repository.
        /// </summary>
        /// <param name="obj">The Library, WatchItem, Subfolder, Document, or Revision object that we would like to save.</param>
        /// <returns>true if the save was successful.</returns>
        public static bool SaveObject(object obj)
        {
            // Same type dispatch as GetLibrary; an object of none of the five types is reported as
            // not saved (false) rather than throwing.
            Library library = obj as Library;
            if (library != null)
                return library.Save();

            WatchItem watchItem = obj as WatchItem;
            if (watchItem != null)
                return watchItem.Save();

            Subfolder subFolder = obj as Subfolder;
            if (subFolder != null)
                return subFolder.Save();

            Document doc = obj as Document;
            if (doc != null)
                return doc.Save();

            Revision rev = obj as Revision;
            if (rev != null)
                return rev.Save();

            return false;
        }

        public static void UpdateObject(object obj)
        {
            // There is no early return: each matching type raises its own updated event on its
            // library manager's WatchEvents. Only libraries, watch items, documents and revisions
            // have a branch here.
            Library library = obj as Library;
            if (library != null)
                library.GetLibraryManager().WatchEvents.DoEvent_LibraryUpdated(library);

            WatchItem watchItem = obj as WatchItem;
            if (watchItem != null)
                watchItem.GetLibraryManager().WatchEvents.DoEvent_WatchItemUpdated(watchItem);

            Document doc = obj as Document;
            if (doc != null)
                doc.GetLibraryManager().WatchEvents.DoEvent_DocumentUpdated(doc);

            Revision revision = obj as Revision;
            if (revision != null)
                revision.GetLibraryManager().WatchEvents.DoEvent_RevisionUpdated(revision);
        }

        public static bool ConfirmNetworkDelete(object obj)
        {
            // Get text representation of object
            string fullpath = "";
            string type = "";
            // ObjToFullpath supplies the on-disk location, which for a library is its Location
            // rather than its Name, as the network-drive test needs; type becomes "library" only
            // for a Library.
            ObjToFullpath(obj, ref fullpath, ref type);

            // Make sure we have a network library before we run the checks below
            if (CyroRen.Utilities.WinIOAPI.IsOnNetworkDrive(fullpath) && type == "library")
            {
                DialogResult confirmation = MWResponse.AskYesNo("Delete of a network library", "This library is located on a network drive. \nDo you want to just unmount this library?", fullpath);
                switch (confirmation)
                {
                    // Yes means unmount instead of delete: the library is unmounted here, and
                    // false stops the caller from deleting it.
                    case DialogResult.Yes:
                        Library lib = obj as Library;
                        if (lib != null)
                        {
                            lib.GetLibraryManager().UnMountLibrary(lib);
                            return false;
                        }
                        break;
                    // No starts a two-step confirmation; the delete goes ahead only if both later
                    // questions are answered Yes.
                    case DialogResult.No:
                        if (MWResponse.AskYesNo("Delete of a network library", "Do you want to delete this library?", fullpath) == DialogResult.Yes)
                        {
                            if (MWResponse.AskYesNo("Delete of a network library", "Are you sure you want to delete this library?", fullpath) == DialogResult.Yes)
                                return true;
                        }
                        break;
                }
                // Any other answer, or a No at either follow-up question, ends here and refuses
                // the delete.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes an object from the repository.
        /// </summary>
        /// <param name="obj">The Library, WatchItem, Subfolder, Document, or Revision object that we would like to delete.</param>
        /// <returns>true if the delete was successful.</returns>
        public static bool DeleteObject(object obj)
        {
            // Each type deletes itself through its own method, and that method's result is
            // returned; revisions differ because their owning document removes them.
            Library library = obj as Library;
            if (library != null)
                return library.DeleteLibrary();

            WatchItem watchItem = obj as WatchItem;
            if (watchItem != null)
                return watchItem.DeleteWatchItem();

            Subfolder subFolder = obj as Subfolder;
            if (subFolder != null)
                return subFolder.DeleteFolder();

            Document doc = obj as Document;
            if (doc != null)
                return doc.DeleteDocument();

            Revision rev = obj as Revision;
            if (rev != null)
            {
                bool OkToDelete = true;

                // A protected revision needs the user's consent. Only a No answer blocks the
                // delete; this method does not change the Protected flag before DeleteRevision is
                // called.
                if (rev.Protected == true)
                {
                    if (MWResponse.AskYesNo("Protected Revision", "Do you want to UnProtect this revision so it can be deleted?", rev.RevisionFilename.FullFilename) == DialogResult.No)
                        OkToDelete = false;
                }

                if (OkToDelete)
                {
                    // The document owns its revision list, so removal goes through it; a refused
                    // protected revision falls through to return false.
                    return rev.GetDocument().DeleteRevision(rev);
                }
            }

            return false;
        }

	    // Reinherit properties of one object only, or one and all of its children
        public static void ReInheritProperties(object obj)
        {
            // Get text representation of object
            string filename = "";
            string type = "";
            // ObjToString fills filename and type for the prompt; for an object of an unknown type
            // both stay empty strings.
            ObjToString(obj, ref filename, ref type);

            // Confirm user wants to actually reset the options
            bool walkChildren = false;
            // Three-way answer: Yes walks the whole subtree, No resets only this node, and Cancel
            // leaves without doing anything.
            DialogResult confirmation = MWResponse.AskYesNoCancel("Do you want to walk through all the child nodes?", string.Format("Reset options of the following ({0}) node:", type), string.Format("{0}", filename));
            if (confirmation == DialogResult.Yes)
                walkChildren = true;
            else if (confirmation == DialogResult.Cancel)
                return;

            if (walkChildren)
            {
                // The ProgressDialog runs the worker with obj as e.Argument and stays modal until
                // the worker finishes rewriting and saving the fields.
                ZalriNix.Forms.ProgressDialog pd = new ZalriNix.Forms.ProgressDialog("Reseting options...", "Please wait while we reset the options", new System.ComponentModel.DoWorkEventHandler(ReInheritPropertiesRecursive_Worker), obj, false);
                DialogResult DR = pd.ShowDialog();
                if (DR == DialogResult.Cancel)
                    return;
            }
            else
            {
                ZalriNix.Forms.ProgressDialog pd = new ZalriNix.Forms.ProgressDialog("Reseting options...", "Please wait while we reset the options", new System.ComponentModel.DoWorkEventHandler(ReInheritProperties_Worker), obj, false);
                pd.ShowDialog();
            }

        }

        /// <summary>
        /// Runs on the BackgroundWorker; sender is that worker, which the recursion needs for
        /// progress reports. Any exception from the walk is caught here, shown as an error and
        /// turned into a false result.
        /// </summary>
        private static void ReInheritPropertiesRecursive_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            try
            {
                ReInheritPropertiesRecursive(e.Argument, worker);
                e.Result = true;
            }
            catch
            {
                MWResponse.TellError("Failed to ReInheritPropertiesRecursive.");
                e.Result = false;
            }
        }

        /// <summary>
        /// Single-node variant: it reports no progress and handles failure the same way as the
        /// recursive worker.
        /// </summary>
        private static void ReInheritProperties_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                ReInheritPropertiesObject(e.Argument);
                e.Result = true;
            }
            catch
            {
                MWResponse.TellError("Failed to ReInheritPropertiesRecursive.");
                e.Result = false;
            }
        }

        /// <summary>
        /// Depth-first walk: a library descends to its watch items, and watch items and subfolders
        /// descend to their subfolders and then their documents. Each node is reset before its
        /// children. A Revision or any other type is only reported, not changed.
        /// </summary>
        private static void ReInheritPropertiesRecursive(object obj, System.ComponentModel.BackgroundWorker worker)
        {
            // Get text representation of object
            string filename = "";
            string type = "";
            ObjToString(obj, ref filename, ref type);

            // Reset options and report progress
            worker.ReportProgress(50, filename);

            if (obj is Library)
            {
                ReInheritPropertiesObject(obj);

                Library library = obj as Library;
                // Each watch item then resets its own folders and documents through the recursive
                // call.
                foreach (WatchItem watchItem in library.GetWatchItems())
                {
                    ReInheritPropertiesRecursive(watchItem, worker);
                }
            }

            if (obj is Subfolder)
            {
                ReInheritPropertiesObject(obj);

                Subfolder subFolder = obj as Subfolder;

                List<Subfolder> subfolders = subFolder.GetFolders();
                foreach (Subfolder folder in subfolders)
                {
                    ReInheritPropertiesRecursive(folder, worker);
                }

                List<Document> docs = subFolder.GetDocuments();
                foreach (Document doc in docs)
                {
                    ReInheritPropertiesRecursive(doc, worker);
                }
            }

            // A watch item holds its own top-level folders and documents, so it is walked the same
            // way as a subfolder.
            if (obj is WatchItem)
            {
                ReInheritPropertiesObject(obj);

                WatchItem watchItem = obj as WatchItem;
                List<Subfolder> subfolders = watchItem.GetFolders();
                foreach (Subfolder folder in subfolders)
                {
                    ReInheritPropertiesRecursive(folder, worker);
                }

                List<Document> docs = watchItem.GetDocuments();
                foreach (Document doc in docs)
                {
                    ReInheritPropertiesRecursive(doc, worker);
                }
            }

            if (obj is Document)
            {
                ReInheritPropertiesObject(obj);
            }
        }

        /// <summary>
        /// Reflection finds the option fields without naming them. Each instance field of the
        /// runtime type, public or not, whose type is built from InheritedOption&lt;&gt; gets its
        /// public ReInheritValue method called with no arguments. Type.GetFields does not return
        /// private fields declared only in a base class, so those fields are not visited.
        /// </summary>
        private static void ReInheritPropertiesObject(object obj)
        {
            // For the specified object reinherit all of its inherited options
            Type objType = obj.GetType();
            System.Reflection.FieldInfo[] fields = objType.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.FieldInfo field in fields)
            {
                // Only a generic field type can be an InheritedOption<T>; comparing generic type
                // definitions matches every T at once, e.g. both InheritedOption<bool> and
                // InheritedOption<string>.
                if (field.FieldType.IsGenericType)
                {
                    if (field.FieldType.GetGenericTypeDefinition() == typeof(InheritedOption<>) || field.FieldType.GetGenericTypeDefinition().IsSubclassOf(typeof(InheritedOption<>)))
                    {
                        System.Reflection.MethodInfo mi = field.FieldType.GetMethod("ReInheritValue");
                        if (mi != null)
                        {
                            // The method is looked up on the field's declared type and invoked on
                            // the field's current value; a null field is skipped, so Invoke never
                            // gets a null target.
                            object invokable = field.GetValue(obj);
                            if (invokable != null)
                                mi.Invoke(invokable, null);
                        }
                    }
                }
            }

            if (obj is CoreInheritedOptions)
            {
                // Resetting plugins options inheritance rules
                ReInheritPluginProperties(obj as CoreInheritedOptions);
            }

            // Each reset node keeps its reset in its info file
            SaveObject(obj);
        }

        /// <summary>
        /// Mutual recursion with ReInheritPropertiesObject: each PluginOptions entry is reset field
        /// by field and then handed to SaveObject like any other node.
        /// </summary>
        private static void ReInheritPluginProperties(CoreInheritedOptions coreOptions)
        {
            foreach (PluginOptions pluginOption in coreOptions.PluginOptions)
            {
                ReInheritPropertiesObject(pluginOption);
            }
        }

        /// <summary>
        /// The documents to open are collected by type: a watch item gives its own documents, a
        /// subfolder only its direct documents (GetContainedDocuments without subdirectories), and
        /// a document gives itself. A Library matches none of these, so the list stays empty and
        /// true is returned without opening anything.
        /// </summary>
        public static bool OpenObject(object obj, bool noRevisions)
        {
            try
            {
                List<Document> documents = new List<Document>();

                WatchItem watchItem = obj as WatchItem;
                if (watchItem != null)
                    documents = watchItem.GetDocuments();

                Subfolder subFolder = obj as Subfolder;
                if (subFolder != null)
                    documents = Utilities.GetContainedDocuments(subFolder);

                Document doc = obj as Document;
                if (doc != null)
                    documents.Add(doc);

                Revision rev = obj as Revision;
                if (rev != null)
                {
                    // With noRevisions set, the revision stands for its document's current source
                    // file. Otherwise the stored revision file itself is opened and the method
                    // returns at once, skipping the confirmation.
                    if (noRevisions)
                        documents.Add(rev.GetDocument());
                    else
                    {
                        // Process.Start with a bare file path goes through the shell, so the file
                        // opens in whatever program is associated with its extension.
                        System.Diagnostics.Process.Start(rev.RevisionFilename.FullFilename);
						return true;
                    }
                }

                // The prompt appears only when there is more than one document, and it lists one
                // source path per line.
                if (documents.Count > 1)
                {
                    string fullFilenames = "";
                    foreach (Document d in documents)
                    {
                        fullFilenames += d.SourceFullFilename;
                        fullFilenames += "\n";
                    }

                    CyroRen.Forms.WELRINORResponse mwr = new CyroRen.Forms.WELRINORResponse();
                    if (mwr.GetResponse(null, "Open", "Do you want to open all of the following?", fullFilenames, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1, MessageBoxIcon.Question) == DialogResult.No)
                        return false;
                }

                // If one file fails to start, the remaining files are skipped, the message is
                // shown and false is returned; files already started stay open.
                foreach (Document d in documents)
                {
                    System.Diagnostics.Process.Start(d.SourceFullFilename);
                    TraceMessage.TraceLevel2(d.SourceFullFilename, "Started");
                }
            }
            catch (Exception ex)
            {
                MWResponse.TellError("Could not open file", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same selection rules as OpenObject, but each file is passed as a quoted
        /// argument to the given command instead of being opened through its file association.
        /// </summary>
        public static bool OpenObjectWith(object obj, string command, bool noRevisions)
        {
            try
            {
                List<Document> documents = new List<Document>();

                WatchItem watchItem = obj as WatchItem;
                if (watchItem != null)
                    documents = watchItem.GetDocuments();

                Subfolder subFolder = obj as Subfolder;
                if (subFolder != null)
                    documents = Utilities.GetContainedDocuments(subFolder);

                Document doc = obj as Document;
                if (doc != null)
                    documents.Add(doc);

                Revision rev = obj as Revision;
                if (rev != null)
                {
                    if (noRevisions)
                        documents.Add(rev.GetDocument());
                    else
                    {
                        System.Diagnostics.Process.Start(command, "\"" + rev.RevisionFilename.FullFilename + "\"");
						return true;
                    }
                }

                if (documents.Count > 1)
                {
                    string fullFilenames = "";
                    foreach (Document d in documents)
                    {
                        fullFilenames += d.SourceFullFilename;
                        fullFilenames += "\n";
                    }

                    CyroRen.Forms.WELRINORResponse mwr = new CyroRen.Forms.WELRINORResponse();
                    if (mwr.GetResponse(null, "Open", "Do you want to open all of the following?", fullFilenames, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1, MessageBoxIcon.Question) == DialogResult.No)
                        return false;
                }

                foreach (Document d in documents)
                {
                    System.Diagnostics.Process.Start(command, "\"" + d.SourceFullFilename + "\"");
                    TraceMessage.TraceLevel2(d.SourceFullFilename, "Started");
                }
            }
            catch (Exception ex)
            {
                MWResponse.TellError("Could not open file", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores each contained document to its revision at timeStamp. The method returns true
        /// whenever no exception is thrown, even when the list is empty or the user answers No.
        /// </summary>
        public static bool RestoreObject(object obj, DateTime timeStamp)
        {
            try
            {
                // Get a list of documents
                List<Document> documents = GetContainedDocuments(obj);

                if (documents.Count > 0)
                {
                    DialogResult result = DialogResult.Yes;

                    // Ask if we want to restore if we have multiple items
                    Revision revision = obj as Revision;
                    // For a Revision, the given timeStamp is replaced by the revision's own, and
                    // its document is the only entry in the list.
                    if (revision != null)
                        timeStamp = revision.RevisionTimestamp;

                    // With more than one document the user must confirm a list of them; a single
                    // document is restored without asking.
                    if (documents.Count > 1)
                    {
                        string documentsString = "";
                        foreach (Document d in documents)
                        {
                            documentsString += d.SourceFullFilename;
                            documentsString += "\n";
                        }

                        result = MWResponse.AskYesNo("Open", "Are you sure you want to restore all of these documents?", documentsString);
                    }

                    if (result == DialogResult.Yes)
                    {
                        // The loop stops at the first exception, so earlier documents stay
                        // restored and later ones are not; the catch below shows the error and
                        // false is returned.
                        foreach (Document d in documents)
                            d.RestoreRevision(timeStamp);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                MWResponse.TellError("Restore Failed", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Opens the folder that holds the node in the system shell: the watch path, the subfolder
        /// path, or the directory of the (revision's) source file. Errors are ignored, and a
        /// Library or any other type opens nothing.
        /// </summary>
        public static void ExploreObject(object obj)
        {
            try
            {
                WatchItem watchItem = obj as WatchItem;
                if (watchItem != null)
                    System.Diagnostics.Process.Start(watchItem.WatchPath);

                Subfolder subFolder = obj as Subfolder;
                if (subFolder != null)
                    System.Diagnostics.Process.Start(subFolder.FullPath);

                Document doc = obj as Document;
                if (doc != null)
                    System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(doc.SourceFullFilename));

                Revision rev = obj as Revision;
                if (rev != null)
                    System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(rev.GetDocument().SourceFullFilename));
            }
            catch
            {
            }
        }

        /// <summary>
        /// This method gathers a list of contained documents for a given library/watchitem/subfolder/document
        /// </summary>
        /// <param name="obj">The object to search</param>
        public static List<Document> GetContainedDocuments(object obj)
        {
            // Defaults to not descending into subdirectories, so a subfolder or watch item yields
            // only the documents directly inside its top folder.
            return GetContainedDocuments(obj, false);
        }

        /// <summary>
        /// This method gathers a list of contained documents for a given library/watchitem/subfolder/document
        /// </summary>
        /// <param name="obj">The object to search</param>
        /// <param name="bIncludeSubDirectories">true if the search should include subdirectories</param>
        public static List<Document> GetContainedDocuments(object obj, bool bIncludeSubDirectories)
        {
            // The branches are not exclusive, and each appends to the same list. Example with
            // bIncludeSubDirectories true: a library with one watch item, whose root folder holds
            // a.txt and a subfolder holding b.txt, gives [b.txt, a.txt], because subfolders are
            // added before the folder's own documents.
            List<Document> documents = new List<Document>();

            // A library manager fans out over every library that GetLibraries returns, so one call
            // can gather documents across all of them.
            LibraryManager libraryManager = obj as LibraryManager;
            if (libraryManager != null)
            {
                List<Library> libraries = libraryManager.GetLibraries();
                foreach (Library library in libraries)
                {
                    documents.AddRange(Utilities.GetContainedDocuments(library, bIncludeSubDirectories));
                }
            }

            Library lib = obj as Library;
            if (lib != null)
            {
                foreach (WatchItem watchItem in lib.GetWatchItems())
                {
                    documents.AddRange(Utilities.GetContainedDocuments(watchItem, bIncludeSubDirectories));
                }
            }

            // A watch item is resolved through its root folder, so its documents come from that
            // folder's lists and, when asked, its subfolders.
            WatchItem item = obj as WatchItem;
            if (item != null)
                documents.AddRange(Utilities.GetContainedDocuments(item.GetRootFolder(), bIncludeSubDirectories));

            Subfolder subFolder = obj as Subfolder;
            if (subFolder != null)
            {
                if (bIncludeSubDirectories)
                {
                    List<Subfolder> subFolders = subFolder.GetFolders();
                    foreach (Subfolder sub in subFolders)
                        documents.AddRange(Utilities.GetContainedDocuments(sub, bIncludeSubDirectories));
                }

                documents.AddRange(subFolder.GetDocuments());
            }

            Document doc = obj as Document;
            if (doc != null)
                documents.Add(doc);

            Revision rev = obj as Revision;
            // A revision stands for its document, so the list holds the document rather than the
            // revision.
            if (rev != null)
                documents.Add(rev.GetDocument());

            return documents;
        }

        /// <summary>
        /// Walks the tree the same way as GetContainedDocuments, but reads subfolders and documents
        /// through GetLoadedFolders and GetLoadedDocuments and recurses into itself.
        /// </summary>
        public static List<Document> GetLoadedDocuments(object obj, bool bIncludeSubDirectories)
        {
            List<Document> documents = new List<Document>();

            LibraryManager libraryManager = obj as LibraryManager;
            if (libraryManager != null)
            {
                List<Library> libraries = libraryManager.GetLibraries();
                foreach (Library library in libraries)
                {
                    documents.AddRange(Utilities.GetLoadedDocuments(library, bIncludeSubDirectories));
                }
            }

            Library lib = obj as Library;
            if (lib != null)
            {
                foreach (WatchItem watchItem in lib.GetWatchItems())
                {
                    documents.AddRange(Utilities.GetLoadedDocuments(watchItem, bIncludeSubDirectories));
                }
            }

            WatchItem item = obj as WatchItem;
            if (item != null)
                documents.AddRange(Utilities.GetLoadedDocuments(item.GetRootFolder(), bIncludeSubDirectories));

            Subfolder subFolder = obj as Subfolder;
            if (subFolder != null)
            {
                if (bIncludeSubDirectories)
                {
                    List<Subfolder> subFolders = subFolder.GetLoadedFolders();
                    foreach (Subfolder sub in subFolders)
                        documents.AddRange(Utilities.GetLoadedDocuments(sub, bIncludeSubDirectories));
                }

                documents.AddRange(subFolder.GetLoadedDocuments());
            }

            Document doc = obj as Document;
            if (doc != null)
                documents.Add(doc);

            Revision rev = obj as Revision;
            if (rev != null)
                documents.Add(rev.GetDocument());

            return documents;
        }

        /// <summary>
        /// This method gathers a list of contained revisions for the Library/WatchItem/Subfolder/Document
        /// </summary>
        /// <param name="obj">The object to search</param>
        public static List<Revision> GetContainedRevisions(object obj)
		{
			return GetContainedRevisions(obj, false);
		}

        /// <summary>
        /// This method gathers a list of contained revisions for the Library/WatchItem/Subfolder/Document
        /// </summary>
        /// <param name="obj">The object to search</param>
        /// <param name="bIncludeSubDirectories">true if the search should include the subdirectories</param>
        public static List<Revision> GetContainedRevisions(object obj, bool bIncludeSubDirectories)
        {
            // A revision is returned alone; any other node is flattened into documents, and each
            // document contributes its revisions.
            List<Revision> revisions = new List<Revision>();

            if (obj is Revision)
            {
                revisions.Add((Revision) obj);
            }
            else
            {
                List<Document> documents = Utilities.GetContainedDocuments(obj, bIncludeSubDirectories);
                foreach (Document doc in documents)
                {
                    // Documents whose ObjectExistsInLibrary is false are skipped, so they add no
                    // revisions.
                    if (doc.ObjectExistsInLibrary == true)
                        revisions.AddRange(doc.GetContainedRevisions());
                }
            }

            return revisions;
        }

        /// <summary>
        /// Marks each contained revision as protected, taking only the top folder's documents
        /// because GetContainedRevisions is called without subdirectories. The prompt appears only
        /// for more than one revision; a single revision is protected without asking.
        /// </summary>
        public static void ProtectObject(object obj)
        {
            string filename = "";
            string type = "";
            ObjToString(obj, ref filename, ref type);

            DialogResult result = DialogResult.Yes;

            List<Revision> revisions = Utilities.GetContainedRevisions(obj);

            if (revisions.Count > 1)
                result = MWResponse.AskYesNo("Protect Revisions?", "Do you want to protect all the revisions in this " + type + "?", "");

            if (result == DialogResult.Yes)
            {
                foreach (Revision revision in revisions)
                {
                    // Revisions that are already protected are left alone, so the updated event
                    // fires only for revisions whose flag actually changes.
                    if (!revision.Protected)
                    {
                        revision.Protected = true;
                        revision.GetLibraryManager().WatchEvents.DoEvent_RevisionUpdated(revision);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the whole job, prompt included, to a worker shown in a ProgressDialog; obj reaches
        /// the worker as e.Argument.
        /// </summary>
        public static void UnProtectObject(object obj)
        {
            ZalriNix.Forms.ProgressDialog updateProgress = new ZalriNix.Forms.ProgressDialog("Unprotecting", "Please wait while FileHamster unprotects the revisions", new System.ComponentModel.DoWorkEventHandler(UnProtectObject_Worker), obj, false);
            updateProgress.ShowDialog();
        }

        /// <summary>
        /// Mirror image of ProtectObject: it asks only when more than one revision is found, then
        /// clears Protected and raises the revision-updated event only for revisions that were
        /// protected.
        /// </summary>
        public static void UnProtectObject_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            object obj = e.Argument;

            string filename = "";
            string type = "";
            ObjToString(obj, ref filename, ref type);

            DialogResult result = DialogResult.Yes;

            List<Revision> revisions = Utilities.GetContainedRevisions(obj);

            if (revisions.Count > 1)
                result = MWResponse.AskYesNo("Protect Revisions?", "Are you sure you want to unprotect all the revisions in this " + type + "?", "");

            if (result == DialogResult.Yes)
            {
                foreach (Revision revision in revisions)
                {
                    if (revision.Protected)
                    {
                        revision.Protected = false;
                        revision.GetLibraryManager().WatchEvents.DoEvent_RevisionUpdated(revision);
                    }
                }
            }
        }

        /// <summary>
        /// The type name is looked up only when a prompt is shown; with showConfirmation false the
        /// removal starts directly.
        /// </summary>
        public static void DeleteUnProtected(object obj, bool showConfirmation)
        {
            DialogResult result = DialogResult.Yes;

            if(showConfirmation)
            {
                string filename = "";
                string type = "";
                ObjToString(obj, ref filename, ref type);
                result = MWResponse.AskYesNo("Remove Unprotected Revisions?", "Do you want to remove all unprotected revisions in this " + type + "?", "");
            }

            if(result == DialogResult.Yes)
            {
                ZalriNix.Forms.ProgressDialog updateProgress = new ZalriNix.Forms.ProgressDialog("Unprotecting", "Please wait while FileHamster removes all unprotected revisions", new System.ComponentModel.DoWorkEventHandler(DeleteUnProtected_Worker), obj, false);
                updateProgress.ShowDialog();
            }

        }

        /// <summary>
        /// Revisions are gathered with subdirectories included, document by document, so each
        /// document's revisions are contiguous. Example: A1, A2 (protected), A3, B1, B2 deletes A3
        /// and B2. A1 and B1 are kept as the first of their documents, and A2 is kept because it is
        /// protected.
        /// </summary>
        public static void DeleteUnProtected_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            object obj = e.Argument;
            List<Revision> revisions = Utilities.GetContainedRevisions(obj, true);
            Revision prevRev = null;

            foreach (Revision revision in revisions)
            {
                // Remove unprotected revisions, keeping the first listed revision of each document
                if (prevRev != null)
                {
                    if (!revision.Protected && revision.GetDocument() == prevRev.GetDocument())
                        revision.GetDocument().DeleteRevision(revision);
                }

                prevRev = revision;
            }
        }

        /// <summary>
        /// Runs only when Plus.IsPlusVersion is true; otherwise an upgrade message is shown and
        /// nothing is scanned.
        /// </summary>
        public static void DeleteMissing(object obj, bool showConfirmation)
        {
            DialogResult result = DialogResult.Yes;

            if (Plus.IsPlusVersion)
            {

                if (showConfirmation)
                {
                    string filename = "";
                    string type = "";
                    ObjToString(obj, ref filename, ref type);
                    result = MWResponse.AskYesNo("Purge missing documents", "Do you want to scan this " + type + " for missing documents?", "");
                }

                if (result == DialogResult.Yes)
                {
                    ZalriNix.Forms.ProgressDialog updateProgress = new ZalriNix.Forms.ProgressDialog("Removing missing documents", "Please wait while FileHamster removes all missing documents", new System.ComponentModel.DoWorkEventHandler(DeleteMissing_Worker), obj, false);
                    updateProgress.ShowDialog();
                }
            }
            else
            {
                MWResponse.TellUpgradeMessage("Purge missing documents", "You have attempted to purge missing documents.", "Upgrading to FileHamster +Plus will allow you to purge missing documents.");
            }
        }

        /// <summary>
        /// Works in two passes. The first collects each document below obj, subfolders included,
        /// whose source file is missing. The second deletes them one by one after a single
        /// confirmation that lists them.
        /// </summary>
        public static void DeleteMissing_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            object obj = e.Argument;
            List<Document> documents = Utilities.GetContainedDocuments(obj, true);
            StringBuilder sb = new StringBuilder();
            List<Document> missingDocuments = new List<Document>();

            foreach (Document doc in documents)
            {
                doc.GetWatchItem();

                if (doc.SourceFileExists == false)
                {
                    sb.AppendLine(doc.SourceFullFilename);
                    missingDocuments.Add(doc);
                }
            }

            if (missingDocuments.Count > 0)
            {
                // Progress is reset to 0 before the question, with false passed as the UserState
                // instead of a file name.
                worker.ReportProgress(0, false);

                if (MWResponse.AskYesNo("Purge missing documents", "Do you want FileHamster to remove the following documents?", sb.ToString()) == DialogResult.Yes)
                {
                    double i = 0.0;
                    foreach (Document doc in missingDocuments)
                    {
                        // Progress is computed before each delete from the number already done, so
                        // four missing documents report 0, 25, 50 and 75; this loop never reports
                        // 100. A double counter avoids integer division.
                        int progress = (int) ((i / missingDocuments.Count) * 100.0);
                        worker.ReportProgress(progress, doc.SourceFullFilename);
                        doc.DeleteDocument();
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Fills display text: a library gives its Name, a watch item its FullFilename, a folder
        /// its FullPath, and so on. An unmatched object leaves both ref arguments as the caller set
        /// them, which is why callers start with empty strings.
        /// </summary>
        public static void ObjToString(object selectedItem, ref string filename, ref string type)
        {
            Library library = selectedItem as Library;
            if (library != null)
            {
                type = "library";
                filename = library.Name;
            }

            WatchItem watch = selectedItem as WatchItem;
            if (watch != null)
            {
                type = "watch";
                filename = watch.FullFilename;
            }

            Subfolder folder = selectedItem as Subfolder;
            if (folder != null)
            {
                type = "folder";
                filename = folder.FullPath;
            }

            Document document = selectedItem as Document;
            if (document != null)
            {
                type = "document";
                filename = document.SourceFullFilename;
            }

            Revision revision = selectedItem as Revision;
            if (revision != null)
            {
                type = "revision";
                filename = revision.RevisionFilename.FullFilename;
            }
        }

        /// <summary>
        /// Uses the same type tags as ObjToString, but with on-disk locations: a library's Location
        /// and a watch item's WatchPath instead of its Name and FullFilename.
        /// </summary>
        public static void ObjToFullpath(object selectedItem, ref string filename, ref string type)
        {
            Library library = selectedItem as Library;
            if (library != null)
            {
                type = "library";
                filename = library.Location;
            }

            WatchItem watch = selectedItem as WatchItem;
            if (watch != null)
            {
                type = "watch";
                filename = watch.WatchPath;
            }

            Subfolder folder = selectedItem as Subfolder;
            if (folder != null)
            {
                type = "folder";
                filename = folder.FullPath;
            }

            Document document = selectedItem as Document;
            if (document != null)
            {
                type = "document";
                filename = document.SourceFullFilename;
            }

            Revision revision = selectedItem as Revision;
            if (revision != null)
            {
                type = "revision";
                filename = revision.RevisionFilename.FullFilename;
            }
        }

        /// <summary>
        /// Turns a subfolder into an ignore rule on its watch item. The folder is deleted from the
        /// repository, then its path relative to the watch path is appended to IgnoreFolders.
        /// Example: watch path C:\Work and folder C:\Work\Src\Old give Src\Old.
        /// </summary>
        public static void IgnoreThisFolder(object selectedItem)
        {
            Subfolder subFolder = selectedItem as Subfolder;
            if (subFolder != null)
            {
                WatchItem watch = subFolder.GetWatchItem();
                if (watch != null)
                {
                    string folder = subFolder.FullPath.Substring(watch.WatchPath.Length).Trim(Path.DirectorySeparatorChar);
                    subFolder.DeleteFolder();
                    // The list is comma-separated, and the new entry is appended after the
                    // existing ones.
                    watch.IgnoreFolders += "," + folder;
                }
            }
        }

        /// <summary>
        /// A revision is treated as its document. The file's bare name is appended to the ignore
        /// patterns of the subfolder that holds the document, and removing the document's stored
        /// revisions is offered afterwards.
        /// </summary>
        public static void IgnoreThisFile(object selectedItem)
        {
            Document doc = selectedItem as Document;
            if (doc == null)
            {
                Revision revision = selectedItem as Revision;
                if (revision != null)
                    doc = revision.GetDocument();
            }

            if (doc != null)
            {
                Subfolder subFolder = doc.GetSubfolder();
                if (subFolder != null)
                {
                    string filename = Path.GetFileName(doc.SourceFullFilename);
                    subFolder.IgnoreFilePatterns += "," + filename;

                    if (MWResponse.AskYesNo("Ignore File", "Would you also like to remove the old revisions of this file from FileHamster now that it is being ignored?", "'" + filename + "'") == DialogResult.Yes)
                        doc.DeleteDocument();
                }
            }
        }

        /// <summary>
        /// Example: report.txt yields the pattern *.txt for the document's subfolder, and matching
        /// documents there may then be removed.
        /// </summary>
        public static void IgnoreThisFileType(object selectedItem)
        {
            Document doc = selectedItem as Document;
            if (doc == null)
            {
                Revision revision = selectedItem as Revision;
                if (revision != null)
                    doc = revision.GetDocument();
            }

            if (doc != null)
            {
                string extension = Path.GetExtension(doc.SourceFullFilename);
                // A file with no extension has no type to widen to, so only its own name is ignored.
                FilePattern pattern = new FilePattern(extension.Length > 0 ? "*" + extension : Path.GetFileName(doc.SourceFullFilename));

                Subfolder subFolder = doc.GetSubfolder();
                if (subFolder != null)
                {
                    // The FilePattern is joined by string concatenation, so its ToString text is
                    // what lands in the comma-separated list.
                    subFolder.IgnoreFilePatterns += "," + pattern;

                    // Only documents directly in this subfolder are listed and deleted; a null
                    // list skips the question.
                    List<Document> foundDocs = subFolder.GetDocuments();
                    if (foundDocs != null)
                    {
                        string listOfFiles = "";
                        foreach (Document foundDoc in foundDocs)
                        {
                            // Uses the same pattern test as the deletion below, so only files
                            // listed for the user are removed.
                            if (pattern.IsFilePatternMatch(Path.GetFileName(foundDoc.SourceFullFilename)))
                                listOfFiles += Path.GetFileName(foundDoc.SourceFullFilename) + "\n";
                        }

                        // No question is asked when no document in the subfolder matches.
                        if ((listOfFiles.Length > 0) && (MWResponse.AskYesNo("Ignore File", "Would you also like to remove the old revisions of these files from FileHamster now that they are being ignored?", listOfFiles) == DialogResult.Yes))
                        {
                            foreach (Document foundDoc in foundDocs)
                            {
                                if (pattern.IsFilePatternMatch(Path.GetFileName(foundDoc.SourceFullFilename)))
                                    foundDoc.DeleteDocument();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the ignore helpers, this adds an include pattern on the watch item rather than
        /// the subfolder, by bare file name: C:\Work\Sub\a.txt adds a.txt.
        /// </summary>
        public static void WatchThisFile(object selectedItem)
        {
            Document doc = selectedItem as Document;
            if (doc == null)
            {
                Revision revision = selectedItem as Revision;
                if (revision != null)
                    doc = revision.GetDocument();
            }

            if (doc != null)
            {
                WatchItem watch = doc.GetWatchItem();
                if (watch != null)
                {
                    string filename = Path.GetFileName(doc.SourceFullFilename);
                    watch.IncludeFilePatterns += "," + filename;
                }
            }
        }

        /// <summary>
        /// Appends *.ext, e.g. *.txt, to the watch item's include patterns, or the bare file name
        /// when the file has no extension.
        /// </summary>
        public static void WatchThisFileType(object selectedItem)
        {
            Document doc = selectedItem as Document;
            if (doc == null)
            {
                Revision revision = selectedItem as Revision;
                if (revision != null)
                    doc = revision.GetDocument();
            }

            if (doc != null)
            {
                string extension = Path.GetExtension(doc.SourceFullFilename);

                WatchItem watch = doc.GetWatchItem();
                if (watch != null)
                {
                    watch.IncludeFilePatterns += "," + (extension.Length > 0 ? "*" + extension : Path.GetFileName(doc.SourceFullFilename));
                }
            }
        }

        /// <summary>
        /// Works only on documents that GetLoadedDocuments returns, subfolders included. An
        /// exception from any document stops the loop, shows an error and returns false.
        /// </summary>
        public static bool ForceRevisionOfAllDelayedWatches(object selectedItem)
        {
            try
            {
                // Get a list of documents
                List<Document> documents = GetLoadedDocuments(selectedItem, true);
                if (documents.Count > 0)
                {
                    foreach (Document doc in documents)
                        doc.ForceRevisionOfAllDelayedWatches();
                }

                return true;
            }
            catch (Exception ex)
            {
                MWResponse.TellError("Restore Failed", ex.Message);
            }

            return false;
        }

        // Helper function to generate a location of a given object in the repository
        public static string GetRepositoryLocation(object obj)
        {
            // Builds the repository path for a node by turning the watch item's FullFilename into
            // one folder name: "\" becomes "~" and ":" is dropped. Example: library D:\Lib and
            // watch C:\Work\Docs give D:\Lib\C~Work~Docs.
            string location = "";
            Library lib = null;

            try
            {
                WatchItem watchItem = obj as WatchItem;
                if (watchItem != null)
                {
                    location = watchItem.FullFilename.Replace("\\", "~");
                    lib = watchItem.GetLibrary();
                }

                Subfolder subFolder = obj as Subfolder;
                if (subFolder != null)
                {
                    location = subFolder.GetWatchItem().FullFilename.Replace("\\", "~");
                    // A subfolder adds its SubFolder path below the encoded watch folder, e.g.
                    // D:\Lib\C~Work~Docs\Sub; a document gets only its watch folder.
                    location = System.IO.Path.Combine(location, subFolder.SubFolder);
                    lib = subFolder.GetLibrary();
                }

                Document doc = obj as Document;
                if (doc != null)
                {
                    location = doc.GetWatchItem().FullFilename.Replace("\\", "~");
                    lib = doc.GetLibrary();
                }

                Revision revision = obj as Revision;
                if (revision != null)
                {
                    // A revision uses its stored file name, which only loses its colons before it
                    // is combined with the library location.
                    location = revision.RevisionFilename.FullFilename;
                    lib = revision.GetLibrary();
                }

                // Any exception, including a null lib when obj is none of the handled types,
                // returns whatever location held at that moment; for an unhandled type that is an
                // empty string.
                location = location.Replace(":", "");
                location = System.IO.Path.Combine(lib.Location, location);
            }
            catch
            {
            }

            return location;
        }

        /// <summary>
        /// Runs the packing worker in a ProgressDialog and returns the path of the zip it produced,
        /// or an empty string if the dialog was cancelled.
        /// </summary>
        public static string SaveObjectInfoToFile(object selectedItem)
        {
            ZalriNix.Forms.ProgressDialog progress = new ZalriNix.Forms.ProgressDialog("Saving properties for transit...", "Please wait while we save the selected properties...", new System.ComponentModel.DoWorkEventHandler(SaveObjectInfoToFile_Worker), selectedItem, false);

            DialogResult dr = progress.ShowDialog();
            if (dr == DialogResult.Cancel)
                return "";

            // WorkerResult holds the zip path the worker stored in e.Result.
            return (string) progress.WorkerResult;
        }

        /// <summary>
        /// Packs the properties info files for the node, and everything under it, into a zip. Each
        /// file is copied into a temp folder at the same relative path it has below
        /// library.Location, so the zip mirrors the library's layout. The input temp folder is
        /// deleted afterwards, and the zip in a second temp folder is returned.
        /// </summary>
        private static void SaveObjectInfoToFile_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Worker Thread Started
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            object obj = e.Argument;

            // objLocationWithinLibrary is the folder whose whole tree is scanned later. A document
            // or revision uses its subfolder's location, so every info file in that subfolder is
            // included.
            string objLocationWithinLibrary = "";
            Library library = obj as Library;
            if (library != null)
                objLocationWithinLibrary = library.Location;

            WatchItem watchItem = obj as WatchItem;
            if (watchItem != null)
            {
                objLocationWithinLibrary = watchItem.GetLocationWithinLibrary();
                library = watchItem.GetLibrary();
            }

            Subfolder folder = obj as Subfolder;
            if (folder != null)
            {
                objLocationWithinLibrary = folder.GetLocationWithinLibrary();
                library = folder.GetLibrary();
                watchItem = folder.GetWatchItem();
            }

            Document doc = obj as Document;
            if (doc != null)
            {
                objLocationWithinLibrary = doc.GetSubfolder().GetLocationWithinLibrary();
                library = doc.GetLibrary();
                watchItem = doc.GetWatchItem();
                folder = doc.GetSubfolder();
            }

            Revision rev = obj as Revision;
            if (rev != null)
            {
                objLocationWithinLibrary = rev.GetSubfolder().GetLocationWithinLibrary();
                library = rev.GetLibrary();
                watchItem = rev.GetWatchItem();
                folder = rev.GetSubfolder();
            }

            // Each call creates a fresh temp folder to hold the copies.
            string tempInStorageFolder = FileIO.DirectoryCreateTemp();

            if (library != null)
            {
                // Replacing the library.Location prefix with the temp folder maps each info file
                // to the same relative place, e.g. D:\Lib\X.Info to T\X.Info for temp folder T.
                string partialInfoFile = library.PropertiesInfo.Replace(library.Location, tempInStorageFolder);
                FileIO.CopyFile(library.PropertiesInfo, partialInfoFile, true);
            }

            if (watchItem != null)
            {
                // The watch item and folder branches also map through library.Location, so they
                // depend on library having been set by one of the type branches above.
                string partialInfoFile = watchItem.PropertiesInfo.Replace(library.Location, tempInStorageFolder);
                FileIO.CopyFile(watchItem.PropertiesInfo, partialInfoFile, true);
            }

            if (folder != null)
            {
                // Walks up through Owner while it is a Subfolder, copying each enclosing folder's
                // info file; the loop stops at the first owner that is not a Subfolder.
                for (Subfolder sFolder = folder; sFolder != null; sFolder = sFolder.Owner as Subfolder)
                {
                    string partialInfoFile = sFolder.PropertiesInfo.Replace(library.Location, tempInStorageFolder);
                    FileIO.CopyFile(sFolder.PropertiesInfo, partialInfoFile, true);
                }
            }

            // Gather all of the Info files inside the original directory
            string[] allFilesInFolder = Directory.GetFiles(objLocationWithinLibrary, "*.*", SearchOption.AllDirectories);
            if (allFilesInFolder != null)
            {
                int i = 0;
                foreach (string file in allFilesInFolder)
                {
                    // Only the four kinds of info files are copied. The separator prefix makes the
                    // name match whole, so OldLibrary.Info is not taken for Library.Info.
                    if ((file.EndsWith(Path.DirectorySeparatorChar + "Library.Info", StringComparison.CurrentCultureIgnoreCase)) ||
                        (file.EndsWith(Path.DirectorySeparatorChar + "Watch.Info", StringComparison.CurrentCultureIgnoreCase)) ||
                        (file.EndsWith(Path.DirectorySeparatorChar + "SubFolder.Info", StringComparison.CurrentCultureIgnoreCase)) ||
                        (file.EndsWith(".DocumentInfo", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        // The percentage counts matches against all files found, so it stays low
                        // when most files are not info files: 50 matches among 200 files peak at
                        // 24 percent.
                        int completion = ((i++) * 100) / allFilesInFolder.Length;
                        // The path shown in the dialog is relative to the scanned folder, e.g.
                        // Sub\a.txt.DocumentInfo.
                        string currentFile = file.Substring(objLocationWithinLibrary.Length).Trim(Path.DirectorySeparatorChar);
                        worker.ReportProgress(completion, currentFile);

                        string partialInfoFile = file.Replace(library.Location, tempInStorageFolder);
                        FileIO.CopyFile(file, partialInfoFile, true);
                    }
                }
            }

            string tempOutStorageFolder = FileIO.DirectoryCreateTemp();
            string compressedFile = Path.Combine(tempOutStorageFolder, "FileHamsterData.zip");
            // Writing the zip to a second temp folder keeps the archive out of the folder being
            // compressed and lets that folder be deleted right after.
            FileIO.CompressZipFolder(tempInStorageFolder, compressedFile);

            FileIO.DeleteDirectory(tempInStorageFolder);

            e.Result = compressedFile;
        }

        /// <summary>
        /// Decodes an encoded repository name back into a source path. Example: C~Work~a.txt has
        /// its first "~" at index 1, not followed by another "~", so it becomes C:~Work~a.txt and
        /// then C:\Work\a.txt. A name with no "~" returns an empty string.
        /// </summary>
        public static string GetOriginalFilename(string repositoryFilename)
        {
            string filename = "";
            string repositoryName = PathGetFileName(repositoryFilename);
            string repositoryDirectory = PathGetDirectoryPath(repositoryFilename);
            int index = repositoryName.IndexOf("~");
            if (index != -1)
            {
                // A name starting with "~" (no drive letter, as on Linux) or holding "~~" at its
                // first "~" (a UNC path) turns every "~" back into a separator. This Substring
                // throws when the only "~" is the last character.
                if (index == 0 || string.Compare(repositoryName.Substring(index, "~~".Length), "~~", true) == 0)
                {
                    filename = repositoryName.Replace('~', Path.DirectorySeparatorChar);
                }
                else
                {
                    filename = repositoryName.Substring(0, repositoryName.IndexOf('~')) + ":"
                        + repositoryName.Substring(repositoryName.IndexOf("~"));
                    filename = filename.Replace("~", @"\");
                }
            }
            return filename;
        }

        /// <summary>
        /// Recovers the source path from the path of a stored revision file or a .DocumentInfo
        /// file; any other name returns an empty string.
        /// </summary>
        public static string GetOriginalDocumentFilename(string repositoryFilename)
        {
            string folder = "";
            string filename = "";
            string repositoryName = PathGetFileName(repositoryFilename);
            string repositoryDirectory = PathGetDirectoryPath(repositoryFilename);
            string revisionMarker = RevisionFilename.GetRevisionMarker(repositoryName);
            // RevisionFilename turns a revision file name back into its document name; a
            // .DocumentInfo name just loses that suffix, so a.txt.DocumentInfo gives a.txt.
            if (revisionMarker.Length > 0)
                filename = RevisionFilename.GetRevisionFilename(repositoryName);
            else if (repositoryName.EndsWith(".DocumentInfo", StringComparison.CurrentCultureIgnoreCase))
                filename = repositoryName.Substring(0, repositoryName.Length - ".DocumentInfo".Length);

            if (filename.Length > 0)
            {
                // A "~" anywhere in the directory marks an encoded watch folder; without one, only
                // a path with a .Backups segment is decoded.
                if (repositoryDirectory.IndexOf("~", StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // Example: for D:\Lib\C~Work\Sub\a.txt.DocumentInfo, cutting D:\Lib\C~Work\Sub
                    // at its last "~" leaves D:\Lib\C, whose parent D:\Lib is taken as the library
                    // root.
                    string libraryRoot = Path.GetDirectoryName(repositoryDirectory.Substring(0, repositoryDirectory.LastIndexOf("~")));
                    // driveName is the first path segment below that root, cut at the next
                    // separator: C~Work in the example.
                    string driveName = repositoryFilename.Substring(libraryRoot.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
                    if (driveName.IndexOf(Path.DirectorySeparatorChar) != -1)
                        driveName = driveName.Substring(0, driveName.IndexOf(Path.DirectorySeparatorChar));

                    // What follows that segment in the directory, Sub in the example, is the path
                    // inside the watched folder.
                    string relativePathAndFile = repositoryDirectory.Substring(libraryRoot.TrimEnd(Path.DirectorySeparatorChar).Length + 1 + driveName.Length).Trim(Path.DirectorySeparatorChar);
                    folder = driveName.Replace('~', Path.DirectorySeparatorChar);
                    // A name starting with "~" gets no drive colon: "~~" is a UNC share, one "~"
                    // has no drive letter (as on Linux); otherwise the first character is the
                    // drive letter, so "C\Work" becomes "C:\Work".
                    if (driveName.StartsWith("~"))
                        folder = Path.Combine(folder, relativePathAndFile);
                    else if (!folder.StartsWith(@"\\"))
                    {
                        // Continuing the example, the decoded folder is joined with Sub to give
                        // C:\Work\Sub, and the final Path.Combine adds a.txt.
                        folder = Path.Combine(folder.Substring(0, 1) + @":" + folder.Substring(1), relativePathAndFile);
                    }

                    // When the decoded folder already ends in the file name, that name is removed
                    // so it is not doubled: C:\Work\a.txt with a.txt gives C:\Work. A bare drive
                    // C: gets its separator back as C:\.
                    if (folder.EndsWith(Path.DirectorySeparatorChar + filename))
                    {
                        folder = (folder.Substring(0, folder.Length - filename.Length)).TrimEnd(Path.DirectorySeparatorChar);
                        if (folder.EndsWith(":"))
                            folder += Path.DirectorySeparatorChar;
                    }
                }
                else if (repositoryDirectory.IndexOf(@"\.Backups", StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // A backups path keeps its own location with the .Backups segment removed;
                    // D:\Data\.Backups becomes D:\Data after the trim.
                    folder = repositoryDirectory.Replace(@"\.Backups", @"\");
                    folder = folder.Trim(@"\".ToCharArray());
                }

                // Both cases end here; when neither matched, folder stays empty and only the file
                // name comes back.
                return Path.Combine(folder, filename);
            }
            return "";
        }

        /// <summary>
        /// Finds a watch item's info file through the same encoded container name the repository
        /// uses and copies it into the templates folder as name.info. A failed copy shows an error,
        /// exceptions are ignored, and a non-watch object does nothing.
        /// </summary>
        public static void CreateTemplate(object obj, string name)
        {
            try
            {
                WatchItem watchItem = obj as WatchItem;
                if (watchItem != null)
                {
                    string libraryLocation = watchItem.GetLibrary().Location;
                    string watchContainer = RevisionFilename.GenerateLibraryWatchContainer(watchItem.FullFilename);
                    string repository = Path.Combine(libraryLocation, watchContainer);
                    string configFile = WatchItem.GenerateWatchInfoFilename(repository);

                    string templateFile = Path.Combine(GetTemplateFolder(), name + ".info");

                    if (!FileIO.CopyFile(configFile, templateFile, true))
                        MWResponse.TellError("Create Template Failed", configFile);
                }
            }
            catch
            {
            }
        }

        public static string GetTemplateFolder()
        {
            // Application.UserAppDataPath ends in a version folder, so taking its parent gives one
            // Templates folder that every version of the application shares.
            return Path.Combine(Path.GetDirectoryName(Application.UserAppDataPath), "Templates");
        }

        /// <summary>
        /// this function strips the drive name from a filename (if any) else returns an empty string
        /// </summary>
        private static string PathGetDrive(string filename)
        {
            // Returns the text before the first colon, so C:\Work gives C; a path without a colon,
            // such as a UNC path, gives an empty string.
            string drive = "";
            if ((filename != null) && (filename.IndexOf(":") != -1))
                drive = filename.Substring(0, filename.IndexOf(":"));

            return drive;
        }

        /// <summary>
        /// this function returns true if the filename contains a drive name
        /// </summary>
        private static bool PathIsDriveRooted(string filename)
        {
            // A colon anywhere in the string counts, not only in the second position.
            if ((filename != null) && (filename.IndexOf(":") != -1))
                return true;

            return false;
        }

        /// <summary>
        /// this function returns true if the childPath is within the parentPath
        /// </summary>
        private static bool PathIsWithinPath(string parentPath, string childPath)
        {
            if ((parentPath != null) && (childPath != null))
            {
                // A trailing backslash on both sides makes the test match whole segments: C:\Work
                // contains C:\Work\Sub and C:\Work itself, but not C:\Work2.
                string a = parentPath + @"\";
                string b = childPath + @"\";

                if (b.StartsWith(a, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        private static string PathMakeRelativePath(string rootPath, string fullPath)
        {
            string relativePath = fullPath;

            if ((rootPath != null) && (fullPath != null))
            {
                if (rootPath.Length > 0)
                {
                    // Example: root C:\Work and full path C:\Work\Sub\a.txt give Sub\a.txt. A path
                    // outside the root, or an empty root, is returned unchanged, and a path equal
                    // to the root gives an empty string.
                    string root = rootPath + @"\";
                    string child = fullPath + @"\";
                    if (child.StartsWith(root, StringComparison.CurrentCultureIgnoreCase))
                        relativePath = child.Substring(root.Length).Trim(Path.DirectorySeparatorChar);
                }
            }

            return relativePath;
        }

        private static string PathGetFileName(string filename)
        {
            if (filename != null)
            {
                // Splits only on the platform separator, so a path that uses '/' on Windows comes
                // back whole.
                int backSlash = filename.LastIndexOf(Path.DirectorySeparatorChar);
                if (backSlash != -1)
                    filename = filename.Substring(backSlash + 1, filename.Length - (backSlash + 1));
            }

            return filename;
        }

        private static string PathGetRootPath(string filename)
        {
            string path = "";

            if (filename != null)
            {
                // A drive path's root ends at the first backslash after the colon (C:\Work\a.txt
                // gives C:\). A UNC path's root ends at the backslash after the host name
                // (\\host\share\a gives \\host\). With neither, the root is empty.
                int colon = filename.IndexOf(":");
                if (colon != -1)
                {
                    int backSlash = filename.IndexOf(@"\", colon);
                    if (backSlash != -1)
                        path = filename.Substring(0, backSlash + 1);
                    else
                        path = filename;
                }
                else if (filename.StartsWith(@"\\"))
                {
                    if (filename.Length >= 2)
                    {
                        colon = filename.IndexOf(@"\", 2);
                        if ((colon != -1) && (filename.Length > colon))
                            path = filename.Substring(0, colon + 1);
                    }

                    if (path.Length == 0)
                        path = filename;
                }
            }

            return path;
        }

        private static string PathGetDirectoryPath(string filename)
        {
            string path = "";

            if (filename != null)
            {
                int backSlash = filename.LastIndexOf(Path.DirectorySeparatorChar);
                if (backSlash != -1)
                    path = filename.Substring(0, backSlash);
            }

            return path;
        }

        private static string PathEnsureFullPath(string path, string defaultRootPath)
        {
            // Only paths without a root are changed. Example: Sub\a.txt with root D:\Lib\ becomes
            // D:\Lib\Sub\a.txt; a relative path that already starts with the root text, compared
            // case-insensitively, is left as it is.
            if (PathGetRootPath(path).Length == 0)
            {
                if (!(path.ToLower().StartsWith(defaultRootPath.ToLower())))
                    path = defaultRootPath.TrimEnd('\\') + @"\" + path.TrimStart('\\');
            }

            return path;
        }

        private static string PathGetExtension(string filename)
        {
            // Unlike Path.GetExtension, the dot is dropped: a.tar.gz gives gz, and a name with no
            // dot gives an empty string. The file name is isolated first, so a dot in a folder
            // name is ignored.
            string extension = "";

            if (filename != null)
            {
                filename = PathGetFileName(filename);
                int period = filename.LastIndexOf(".");
                if (period != -1)
                    extension = filename.Substring(period + 1, filename.Length - (period + 1));
            }

            return extension;
        }

        private static string PathGetFileNameWithoutExtension(string filename)
        {
            // Strips the directory and only the last extension, so C:\x\a.tar.gz gives a.tar.
            if (filename != null)
            {
                filename = PathGetFileName(filename);
                int period = filename.LastIndexOf(".");
                if (period != -1)
                    filename = filename.Substring(0, period);
            }

            return filename;
        }

        /// <summary>
        /// The three inputs travel to the worker packed in one object array in the order subject,
        /// attachment, node, and the worker reads them back by those positions. Cancel returns
        /// false; otherwise the worker's true or false result is returned.
        /// </summary>
        public static bool CreateMessageWithAttachment(string _subject, string attachment, object obj)
        {
            string title = "Sending properties...";
            string description = "Please wait while we send the selected properties...";

            ZalriNix.Forms.ProgressDialog progress = new ZalriNix.Forms.ProgressDialog(title, description, new System.ComponentModel.DoWorkEventHandler(CreateMessageWithAttachment_Worker), new object[] { _subject, attachment, obj }, false);

            DialogResult dr = progress.ShowDialog();
            if (dr == DialogResult.Cancel)
                return false;

            return (bool)progress.WorkerResult;
        }

        private static void CreateMessageWithAttachment_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            object[] param = e.Argument as object[];

            string from = "support@helpdesk.example";
            string to = "support@helpdesk.example";
            string subject = param[0] as string;
            string attachmentFilename = param[1] as string;
            object obj = param[2];

            string theFileType = "";
            string filename = "";

            ObjToString(obj, ref filename, ref theFileType);

            // The body names the node's type and display path, both taken from ObjToString.
            string body = string.Format("This user has submitted properties for {0} file ({1}) for assistance.  See attachment.", theFileType, filename);

            string errorAddr = "";

            // Load email address for the 'dont report, but send me user info'
            WELRINOR_Ini errorAddrIni = ZalriNix.LibraryManager.OpenPreferenceFile("settings.ini");
            if (errorAddrIni != null)
            {
                if (errorAddrIni.SectionExist("PRC") && errorAddrIni.KeyExist("PRC", "ErrorReturnEmail"))
                {
                    errorAddr = errorAddrIni.GetString("PRC", "ErrorReturnEmail");
                    from = (errorAddr.Length > 0 && errorAddr.IndexOf("@") != -1 ? errorAddr : from);
                }
                ZalriNix.LibraryManager.ClosePreferenceFile(errorAddrIni);
            }

            MailMessage msg = new MailMessage(from, to, subject, body);

            // The attachment is sent as generic binary data, and its Content-Disposition carries
            // the file's creation, last-write and last-access times.
            Attachment data = new Attachment(attachmentFilename, "application/octet-stream");
            data.ContentDisposition.CreationDate = File.GetCreationTime(attachmentFilename);
            data.ContentDisposition.ModificationDate = File.GetLastWriteTime(attachmentFilename);
            data.ContentDisposition.ReadDate = File.GetLastAccessTime(attachmentFilename);
            msg.Attachments.Add(data);

            // Mail goes straight over the network to the configured SMTP host, signing in with the
            // NetworkCredential set below.
            SmtpClient client = new SmtpClient("smtp.helpdesk.example");
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            NetworkCredential SMTPUserInfo = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
            client.Credentials = SMTPUserInfo;

            try
            {
                // On success the result is set to true before returning, and the finally block
                // still runs, so the attachment is disposed on both paths and releases the file it
                // read.
                client.Send(msg);
                e.Result = true;
                return;
            }
            catch (Exception ex)
            {
                // A send failure is only written to the console, not shown to the user, and the
                // result then becomes false.
                Console.WriteLine("Exception caught in CreateMessageWithAttachment(): {0}", ex.ToString());
            }
            finally
            {
                data.Dispose();
            }

            e.Result = false;
            return;
        }
    }
}
