/*
 * Runs the ZalriNix engine end to end against real folders. Each test gets a fresh Scratch, which
 * creates the library "lib" and the watched folder "w" under a unique temp root, and disposes it
 * afterwards. Most tests write into the watched folder, then poll with WaitForRevisions or
 * WaitFor. Both pump the message loop, so FileSystemWatcher events and the engine's timers can
 * turn changes into revisions. Dialogs are answered by DialogAnswerer, either through
 * Scratch.Answer, which also collects each message, or directly by form type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZalriNix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The engine (ZalriNix.dll) as the program joins it: LibraryManager → Library → WatchItem → Subfolder →
	/// Document → Revision, in scratch folders, with live changes coming through the FileSystemWatcher.
	/// One class, so its tests run one after another (they share Libraries.Info and offlineFiles.ini).
	/// </summary>
	public class EngineTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own Scratch, which
		/// Dispose tears down.
		/// </summary>
		private Scratch s = new Scratch();

		public void Dispose()
		{
			s.Dispose();
		}

		[Fact]
		public void NewLibrary_IsSavedAndLoadedBackFromLibrariesInfo()
		{
			// Load reads Libraries.Info as written by NewLibrary, so the library comes from the
			// saved file, not from the live manager.
			Library loaded = LibraryManager.Load().GetLibraryByName(s.Library.Name);

			Assert.NotNull(loaded);
			Assert.True(loaded.Mounted);
			Assert.Equal(s.LibPath, loaded.Location);
			Assert.Equal("scratch", loaded.Description);
		}

		[Fact]
		public void NewLibrary_WithTheNameOrLocationOfAnotherIsRefusedWithItsMessage()
		{
			string other = Path.Combine(s.Root, "other");
			List<string> messages = new List<string>();
			using (Scratch.Answer("OK", messages))
			{
				// The upper-cased name is still refused, so the name check ignores case. The
				// second call reuses the location under a new name.
				Assert.Null(s.Manager.NewLibrary(s.Library.Name.ToUpper(), other, ""));
				Assert.Null(s.Manager.NewLibrary("Other", s.LibPath, ""));
			}
			// Both refusals show the same message text.
			Assert.Equal(new[] { "Library name already exists", "Library name already exists" }, messages);
			Assert.Single(s.Manager.GetLibraries());
			// A refused library leaves no folder behind.
			Assert.False(Directory.Exists(other));
		}

		[Fact]
		public void MountLibrary_WithTheNameOfAMountedOneIsRefused()
		{
			string copy = Path.Combine(s.Root, "copy");
			Directory.CreateDirectory(copy);
			// Copying Library.Info gives the second folder the same library name as the mounted
			// one.
			File.Copy(Path.Combine(s.LibPath, "Library.Info"), Path.Combine(copy, "Library.Info"));

			Assert.Null(s.Manager.MountLibrary(copy));
			// Assert.Single returns the only library, which must still be the original instance.
			Assert.Same(s.Library, Assert.Single(s.Manager.GetLibraries()));
		}

		[Fact]
		public void Watch_OnAFolderIsKeptInTheLibraryAndOneInsideTheLibraryIsRefused()
		{
			WatchItem watch = s.Watch();
			Assert.True(watch.Registered);
			Assert.True(watch.IsDirectoryWatch);
			// The watch keeps a Watch.Info file in its container inside the library.
			Assert.True(File.Exists(Path.Combine(watch.GetLocationWithinLibrary(), "Watch.Info")));
			// The "/" separator in this check assumes a Unix-style path, as the /tmp check in
			// Scratch does.
			Assert.StartsWith(s.LibPath + "/", watch.GetLocationWithinLibrary());
			// Reloading the library from disk gives back the watch with the watched folder's path.
			Assert.Equal(s.Watched, Library.Load(new LibraryManager(), s.LibPath).GetWatchItems()[0].FullFilename);

			List<string> messages = new List<string>();
			using (Scratch.Answer("OK", messages))
				Assert.Null(s.Library.AddWatchItem(Path.Combine(s.LibPath, "inside"), ""));
			Assert.Equal(new[] { "Watch Failed" }, messages);
			Assert.Single(s.Library.GetWatchItems());
		}

		[Fact]
		public void InitialScan_GivesTheFilesAlreadyThereTheirFirstRevisionInSubfoldersToo()
		{
			Directory.CreateDirectory(Path.Combine(s.Watched, "sub"));
			string top = s.Write("a.txt", "top");
			string inner = s.Write(Path.Combine("sub", "b.txt"), "inner");
			WatchItem watch = s.Watch();

			// Files that existed before the watch raise no events. UpdateRevisions on the root
			// folder scans for them, subfolders included.
			watch.GetRootFolder().UpdateRevisions();

			Assert.Equal("top", File.ReadAllText(s.WaitForRevisions(watch, top, 1)[0].RevisionFilename.FullFilename));
			Assert.Equal("inner", File.ReadAllText(s.WaitForRevisions(watch, inner, 1)[0].RevisionFilename.FullFilename));
		}

		[Fact]
		public void LiveChange_MakesARevisionUnderTheLibraryNotInTheWatchedFolder()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("a.txt", "first");

			Revision revision = s.WaitForRevisions(watch, file, 1)[0];
			// The revision is named after the document plus "{Rev " and a time stamp, inside the
			// watch's container.
			Assert.StartsWith(watch.GetLocationWithinLibrary() + "/a.txt{Rev ", revision.RevisionFilename.FullFilename);
			Assert.Equal("first", File.ReadAllText(revision.RevisionFilename.FullFilename));
			// The watched folder holds only the source file; no revision copy is placed beside it.
			Assert.Equal(new[] { file }, Directory.GetFileSystemEntries(s.Watched));
		}

		[Fact]
		public void ForcedRevision_OfADeletedFileUnderAMaxSizeIsSkipped()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("a.txt", "1");
			Document document = s.WaitForRevisions(watch, file, 1)[0].GetDocument();
			// The watcher is shut down first so that the deletion raises no event of its own.
			watch.ShutdownSystemFileWatch();
			watch.MaxSize = 5;
			File.Delete(file);

			// With the file gone and MaxSize set, NewRevision must refuse and return false.
			Assert.False(document.NewRevision(false));
		}

		[Fact]
		public void Restore_BringsTheContentOfTheChosenRevisionBack()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("a.txt", "first");
			s.WaitForRevisions(watch, file, 1);
			File.WriteAllText(file, "second");
			// GetRevisions lists the newest first, so index 1 is the revision holding "first".
			Revision first = s.WaitForRevisions(watch, file, 2)[1];

			// RestoreObject writes the chosen revision's content back over the source file.
			Assert.True(Utilities.RestoreObject(first, DateTime.Now));
			Assert.Equal("first", File.ReadAllText(file));
		}

		[Fact]
		public void Decompress_OverALongerFileLeavesOnlyTheUnpackedContent()
		{
			string file = s.Write("a.txt", "first");
			foreach (Compression compression in new[] { Compression.Zip, Compression.GZip, Compression.Tar, Compression.BZip2 })
			{
				// Each format packs to "a" plus that format's own extension under the scratch
				// root.
				string packed = Path.Combine(s.Root, "a" + FileIO.GetCompressionExtension(compression));
				Assert.True(FileIO.CompressFile(file, packed, compression, false));
				// The target is rewritten with longer text on every pass. A decompress that did
				// not truncate it would leave trailing bytes behind "first".
				string restored = s.Write("b.txt", "a longer second text");
				Assert.True(FileIO.DecompressFile(packed, restored, false));
				Assert.Equal("first", File.ReadAllText(restored));
			}
		}

		[Fact]
		public void ProtectedRevision_SurvivesMaxRevisionsExpiryWhileOlderUnprotectedOnesGo()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("a.txt", "1");
			// The first revision is protected before any newer revision exists.
			Utilities.ProtectObject(s.WaitForRevisions(watch, file, 1)[0]);
			File.WriteAllText(file, "2");
			s.WaitForRevisions(watch, file, 2);
			File.WriteAllText(file, "3");
			s.WaitForRevisions(watch, file, 3);

			// The new limit asks whether to scan now; the user says yes.
			using (Scratch.Answer("&Yes", new List<string>()))
				watch.MaxRevisions = 1;

			// With MaxRevisions at 1, the newest revision "3" stays, the protected "1" survives,
			// and "2" is removed. The list is newest first.
			List<Revision> kept = watch.GetDocument(file).GetRevisions();
			Assert.Equal(2, kept.Count);
			Assert.Equal("3", File.ReadAllText(kept[0].RevisionFilename.FullFilename));
			Assert.True(kept[1].Protected);
			Assert.Equal("1", File.ReadAllText(kept[1].RevisionFilename.FullFilename));
		}

		[Fact]
		public void RenamedSubfolder_KeepsItsDocumentsAndTheirRevisions()
		{
			Directory.CreateDirectory(Path.Combine(s.Watched, "sub"));
			WatchItem watch = s.Watch();
			// The file is written into a subfolder that was already watched when it was created.
			s.WaitForRevisions(watch, s.Write("sub/a.txt", "1"), 1);

			// Moving within the same folder is a rename, so the watcher reports it as a renamed
			// directory.
			Directory.Move(Path.Combine(s.Watched, "sub"), Path.Combine(s.Watched, "sub2"));

			// The engine mirrors the rename on the container's subfolder; this waits until "sub2"
			// appears there.
			Assert.True(Scratch.WaitFor(delegate { return Directory.Exists(Path.Combine(watch.GetLocationWithinLibrary(), "sub2")); }));
			Assert.False(Directory.Exists(Path.Combine(watch.GetLocationWithinLibrary(), "sub")));
			Revision revision = Assert.Single(watch.GetDocument(Path.Combine(s.Watched, "sub2", "a.txt")).GetRevisions());
			Assert.Equal("1", File.ReadAllText(revision.RevisionFilename.FullFilename));
		}

		[Fact]
		public void RenamedSubfolder_ListsItsDocumentsAgain()
		{
			Directory.CreateDirectory(Path.Combine(s.Watched, "sub"));
			WatchItem watch = s.Watch();
			s.WaitForRevisions(watch, s.Write("sub/a.txt", "1"), 1);
			// The Subfolder object is taken before the rename. The same object must afterwards
			// list the document under its new path.
			Subfolder folder = watch.GetRootFolder().GetSubfolderTree(Path.Combine(s.Watched, "sub"));
			Assert.Single(folder.GetDocuments());

			Directory.Move(Path.Combine(s.Watched, "sub"), Path.Combine(s.Watched, "sub2"));

			Assert.True(Scratch.WaitFor(delegate { return Directory.Exists(Path.Combine(watch.GetLocationWithinLibrary(), "sub2")); }));
			Assert.Equal(Path.Combine(s.Watched, "sub2", "a.txt"), Assert.Single(folder.GetDocuments()).SourceFullFilename);
		}

		[Fact]
		public void FolderRename_WithoutOverwriteKeepsTheFolderAlreadyThere()
		{
			Directory.CreateDirectory(Path.Combine(s.Watched, "sub"));
			Directory.CreateDirectory(Path.Combine(s.Watched, "sub2"));
			s.Write("sub2/b.txt", "b");

			// With overwrite false, renaming onto an existing folder fails and leaves that
			// folder's content as it was.
			Assert.False(FileIO.RenameDirectory(Path.Combine(s.Watched, "sub"), Path.Combine(s.Watched, "sub2"), false));
			Assert.Equal("b", File.ReadAllText(Path.Combine(s.Watched, "sub2", "b.txt")));
		}

		[Fact]
		public void FolderCopy_GivesUpOnAFileLockedInASubfolderAndSaysSo()
		{
			Directory.CreateDirectory(Path.Combine(s.Watched, "sub"));
			string locked = s.Write("sub/a.txt", "a");
			bool copied = true;
			// The copy runs on its own thread so this thread can hold the lock and bound the wait
			// with Join.
			Thread copy = new Thread(delegate() { copied = FileIO.CopyDirectory(s.Watched, Path.Combine(s.Root, "copy"), true); });
			// FileShare.None opens the file exclusively, so the copy cannot read it while the
			// stream is open.
			using (new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				copy.Start();
				// The copy must return within 30 seconds while the file is still locked.
				Assert.True(copy.Join(30000), "the copy still waits for the locked file");
			}
			// copied starts as true, so false here can only come from the copy's own result.
			Assert.False(copied);
		}

		[Fact]
		public void RenamedFile_KeepsItsRevisionsUnderTheNewName()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("b.txt", "1");
			s.WaitForRevisions(watch, file, 1);
			File.WriteAllText(file, "2");
			s.WaitForRevisions(watch, file, 2);

			// mv renames in place (the watcher reports Renamed); File.Move links and unlinks here.
			string renamed = Path.Combine(s.Watched, "b2.txt");
			// The temp root and the Guid name contain no spaces, so joining the two paths with one
			// space gives mv exactly two arguments.
			Process.Start("mv", file + " " + renamed).WaitForExit();

			List<Revision> revisions = s.WaitForRevisions(watch, renamed, 2);
			// The revisions are newest first, "2" then "1", now stored under the new name.
			Assert.Equal(new[] { "2", "1" }, revisions.ConvertAll(delegate(Revision r) { return File.ReadAllText(r.RevisionFilename.FullFilename); }));
			// No revision file remains under the old name.
			Assert.Empty(Directory.GetFiles(watch.GetLocationWithinLibrary(), "b.txt*"));
		}

		[Fact]
		public void RenamedFile_IsShownToTheRenameValidatorAsNewThenOld()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("b.txt", "1");
			string[] seen = null;
			// The validator receives the new name first and the old name second. Returning true
			// lets the rename go ahead.
			s.Manager.WatchEvents.mEvent_EventHandler_OnRenamed_Validate += delegate(WatchItem item, string newFilename, string oldFilename)
			{
				seen = new[] { newFilename, oldFilename };
				return true;
			};

			string renamed = Path.Combine(s.Watched, "b2.txt");
			Process.Start("mv", file + " " + renamed).WaitForExit();

			// Watcher events arrive asynchronously, so the test polls until the handler has run.
			Assert.True(Scratch.WaitFor(delegate { return seen != null; }));
			Assert.Equal(new[] { renamed, file }, seen);
		}

		[Fact]
		public void RenamedDocument_WhoseRevisionCannotMove_ReportsTheFailure()
		{
			WatchItem watch = s.Watch();
			Revision revision = s.WaitForRevisions(watch, s.Write("b.txt", "1"), 1)[0];
			string stored = revision.RevisionFilename.FullFilename;
			// A folder already holds the name the revision would move to.
			Directory.CreateDirectory(stored.Replace("/b.txt{", "/c.txt{"));

			// The folder blocks the revision's move, so RenameDocument reports failure and the
			// stored revision stays where it was.
			Assert.False(revision.GetDocument().RenameDocument(Path.Combine(s.Watched, "c.txt")));
			Assert.True(File.Exists(stored));
		}

		[Fact]
		public void Revision_WhoseInfoFileCannotBeSaved_ShowsTheErrorReportAndWatchingGoesOn()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("b.txt", "1");
			string stored = s.WaitForRevisions(watch, file, 1)[0].RevisionFilename.FullFilename;
			// A folder in place of the info file makes its save fail.
			string info = Path.Combine(Path.GetDirectoryName(stored), "b.txt.DocumentInfo");
			// The file is deleted first because a directory cannot be created where a file already
			// holds the name.
			File.Delete(info);
			Directory.CreateDirectory(info);

			// Only ErrorReportForm is answered, with "Continue"; other forms are left alone, and
			// Answered counts the reports shown.
			using (DialogAnswerer answerer = new DialogAnswerer(delegate(Form form) { return form is ErrorReportForm; }, "Continue"))
			{
				// This change starts a revision whose info file save fails.
				File.WriteAllText(file, "22");
				Assert.True(Scratch.WaitFor(delegate { return answerer.Answered.Count == 1; }));
			}
			// A new file still gets its revision afterwards, so the watch kept running after the
			// error.
			s.WaitForRevisions(watch, s.Write("c.txt", "1"), 1);
		}

		[Fact]
		public void SingleFileWatch_KeepsMakingRevisionsAfterItsFileIsRenamed()
		{
			string file = s.Write("a.txt", "1");
			// The watch is on a single file rather than a folder.
			WatchItem watch = s.Library.AddWatchItem(file, "");
			File.WriteAllText(file, "2");
			s.WaitForRevisions(watch, file, 1);

			string renamed = Path.Combine(s.Watched, "b.txt");
			Process.Start("mv", file + " " + renamed).WaitForExit();
			// The watch's FullFilename follows the rename to the new path.
			Assert.True(Scratch.WaitFor(delegate { return watch.FullFilename == renamed; }));
			// The document lets events in again a moment after its rename.
			Thread.Sleep(1000);
			File.WriteAllText(renamed, "3");

			// Revisions are newest first, so index 0 must hold the content written after the
			// rename.
			Assert.Equal("3", File.ReadAllText(s.WaitForRevisions(watch, renamed, 2)[0].RevisionFilename.FullFilename));
		}

		[Fact]
		public void AskAsIGo_AsksAboutANewFileAndWatchThisFileGivesItARevision()
		{
			WatchItem watch = s.Watch();
			// With an empty include pattern, no file is included outright, so the ask-as-I-go
			// prompt decides about each new file.
			watch.IncludeFilePatterns = "";
			watch.AskMeAsIGoPrompt = true;

			string file;
			using (DialogAnswerer answerer = new DialogAnswerer(delegate(Form form)
			{
				if (!(form is ZalriNix.Forms.AskUserForInclusionResolutionForm))
					return false;
				((RadioButton)form.Controls.Find("AskWatchFileRadioButton", true)[0]).Checked = true;
				return true;
			}, "OK"))
			{
				file = s.Write("y.md", "asked");
				s.WaitForRevisions(watch, file, 1);
				Assert.Single(answerer.Answered);
			}
			// The answer appends the file name to the include patterns, after a comma, to the
			// empty value.
			Assert.Equal(",y.md", watch.IncludeFilePatterns);
		}

		[Fact]
		public void IgnoreThisFolder_IgnoresThatFolderOnlyNotTheWatchRoot()
		{
			Directory.CreateDirectory(Path.Combine(s.Watched, "sub"));
			WatchItem watch = s.Watch();

			// Ignoring the subfolder must affect only files under it.
			Utilities.IgnoreThisFolder(watch.GetRootFolder().GetSubfolderTree(Path.Combine(s.Watched, "sub")));

			Assert.True(watch.IsIncludedFile(Path.Combine(s.Watched, "a.txt")));
			Assert.False(watch.IsIncludedFile(Path.Combine(s.Watched, "sub", "b.txt")));
		}

		[Fact]
		public void IgnoreThisFileType_OfAFileWithoutExtensionIgnoresAndRemovesOnlyThatFile()
		{
			WatchItem watch = s.Watch();
			string readme = s.Write("README", "r");
			string text = s.Write("a.txt", "t");
			s.WaitForRevisions(watch, readme, 1);
			s.WaitForRevisions(watch, text, 1);

			// This answer has no "&", matching the caption of the confirmation shown here.
			using (DialogAnswerer.MessageDialogs("Yes"))
				Utilities.IgnoreThisFileType(watch.GetDocument(readme));

			// README has no extension, so only that file is ignored; a.txt stays included with its
			// one revision.
			Assert.False(watch.IsIncludedFile(readme));
			Assert.True(watch.IsIncludedFile(text));
			Assert.Single(watch.GetDocument(text).GetRevisions());
		}

		[Fact]
		public void ChangeWhileTheLibraryIsOffline_IsSkippedWithTheUpgradeMessage_AndTheRemountKeepsOneWatch()
		{
			WatchItem watch = s.Watch();
			string info = Path.Combine(s.LibPath, "Library.Info");
			// Moving Library.Info away makes the library look offline to the engine.
			File.Move(info, info + ".away");

			List<string> messages = new List<string>();
			using (Scratch.Answer("OK", messages))
			{
				// A change in the watched folder while offline brings up the upgrade message
				// instead of making a revision.
				s.Write("a.txt", "offline");
				Assert.True(Scratch.WaitFor(delegate { return messages.Count > 0; }));
			}
			Assert.StartsWith("Tracking changed files for offline libraries requires", Assert.Single(messages));
			Assert.False(s.Library.Mounted);
			Assert.Empty(Directory.GetFiles(watch.GetLocationWithinLibrary(), "a.txt*"));
			// The skipped change is not queued in offlineFiles.ini either.
			Assert.False(LibraryManager.OpenPreferenceFile("offlineFiles.ini").SectionExist(s.LibPath));

			File.Move(info + ".away", info);
			// Putting Library.Info back lets CheckMountedStatus remount the library with the same
			// watch object, not a second copy.
			Assert.True(s.Library.CheckMountedStatus(s.Manager));
			Assert.Same(watch, Assert.Single(s.Library.GetWatchItems()));
		}

		[Fact]
		public void DocumentListedInOfflineFilesIni_GetsItsRevisionWhenTheLibraryLoadsMounted()
		{
			string file = s.Write("a.txt", "pending");
			s.Watch();
			WELRINOR_Ini offline = LibraryManager.OpenPreferenceFile("offlineFiles.ini");
			// A section named after the library path, holding the file as a bare key, marks that
			// document as pending.
			offline.PutSectionString(s.LibPath, file);
			LibraryManager.ClosePreferenceFile(offline);

			// Loading the library mounted makes the pending revision and then removes the
			// library's section from offlineFiles.ini.
			Library library = LibraryManager.Load().GetLibraryByLocation(s.LibPath);

			Assert.True(library.Mounted);
			Revision revision = Assert.Single(library.GetDocument(file).GetRevisions());
			Assert.Equal("pending", File.ReadAllText(revision.RevisionFilename.FullFilename));
			Assert.False(LibraryManager.OpenPreferenceFile("offlineFiles.ini").SectionExist(s.LibPath));
		}

		[Fact]
		public void PlusOnlyFeatures_AreRefusedWithTheUpgradeMessage()
		{
			List<string> messages = new List<string>();
			using (Scratch.Answer("OK", messages))
			{
				// Both the static option and DeleteMissing are refused, each with its own message,
				// because the build is not Plus.
				LibraryManager.DeleteToRecycleBin = true;
				Utilities.DeleteMissing(s.Library, true);
			}
			Assert.Equal(new[] { "You have attempted to set the 'send files to recycle bin option'.", "You have attempted to purge missing documents." }, messages);
			Assert.False(Plus.IsPlusVersion);
			// The refused option keeps its value of false.
			Assert.False(LibraryManager.DeleteToRecycleBin);
		}

		[Fact]
		public void RemovingAWatchWithItsBackups_LeavesTheWatchedFolder()
		{
			WatchItem watch = s.Watch();
			string file = s.Write("a.txt", "kept");
			s.WaitForRevisions(watch, file, 1);
			string container = watch.GetLocationWithinLibrary();

			List<string> messages = new List<string>();
			using (Scratch.Answer("&Yes", messages))
				Assert.True(Utilities.DeleteObject(watch));
			Assert.Equal(new[] { "Do you also want to remove the backup files from the library?" }, messages);
			Assert.False(Directory.Exists(container));
			Assert.Empty(s.Library.GetWatchItems());
			Assert.Equal("kept", File.ReadAllText(file));
		}

		[Fact]
		public void RemovingAWatchButKeepingItsBackups_StaysRemovedAfterARestart()
		{
			WatchItem watch = s.Watch();
			string revision = s.WaitForRevisions(watch, s.Write("a.txt", "kept"), 1)[0].RevisionFilename.FullFilename;

			// "&No" keeps the backup files; the reload from disk below shows the removed watch
			// stays removed.
			using (Scratch.Answer("&No", new List<string>()))
				Assert.True(Utilities.DeleteObject(watch));

			Assert.Equal("kept", File.ReadAllText(revision));
			Assert.Empty(Library.Load(new LibraryManager(), s.LibPath).GetWatchItems());
		}

		[Fact]
		public void FilePattern_MatchesAnyOfItsCommaSeparatedWildcardsIgnoringCase()
		{
			FilePattern pattern = new FilePattern("*.TXT,~*,a?c.doc,New Folder");
			Assert.True(pattern.IsFilePatternMatch("notes.txt"));
			Assert.True(pattern.IsFilePatternMatch("~lock"));
			Assert.True(pattern.IsFilePatternMatch("abc.doc"));
			Assert.True(pattern.IsFilePatternMatch("new folder"));
			// "?" matches exactly one character, so "abbc.doc" fails.
			Assert.False(pattern.IsFilePatternMatch("abbc.doc"));
			// A pattern must match the whole name, so a trailing ".bak" breaks the match.
			Assert.False(pattern.IsFilePatternMatch("notes.txt.bak"));
			// "New Folder" is one whole pattern, so a prefix of it does not match.
			Assert.False(pattern.IsFilePatternMatch("New"));
			// "*.*" also matches a name without a dot, while the empty pattern below matches
			// nothing.
			Assert.True(new FilePattern("*.*").IsFilePatternMatch("README"));
			Assert.False(new FilePattern("").IsFilePatternMatch("README"));
			// ToString gives back the text as it was passed in, original case kept.
			Assert.Equal("*.TXT,~*,a?c.doc,New Folder", pattern.ToString());
		}

		[Fact]
		public void WatchFilters_IgnoreWholeFolderNamesTheLibraryAndRevisionCopies()
		{
			WatchItem watch = s.Watch();
			watch.IgnoreFolders = "Temp";
			watch.IgnoreFilePatterns = "*.log";

			// IgnoreFolders matches whole folder names, so "Tem" is kept while "Temp" two levels
			// down is ignored.
			Assert.True(watch.IsIncludedFile(Path.Combine(s.Watched, "Tem", "a.txt")));
			Assert.False(watch.IsIncludedFile(Path.Combine(s.Watched, "x", "Temp", "a.txt")));
			// Ignore patterns ignore case, so "*.log" catches "a.LOG".
			Assert.False(watch.IsIncludedFile(Path.Combine(s.Watched, "a.LOG")));
			// .Backups folders and the library's own folder are never watched.
			Assert.True(watch.IgnoreDirectory(Path.Combine(s.Watched, "x", ".Backups")));
			Assert.True(watch.IgnoreDirectory(s.LibPath));
			// A name carrying a "{Rev …}" stamp is taken for a revision copy and ignored.
			Assert.True(watch.IsIgnoredFile(Path.Combine(s.Watched, "a.txt{Rev 2020;01;02 03;04;05 AM}.txt")));
			Assert.False(watch.IsIgnoredFile(Path.Combine(s.Watched, "a.txt")));
		}

		[Fact]
		public void Options_InheritDownTheChainAndOnlyOwnValuesAreSaved()
		{
			s.Library.IgnoreFilePatterns = "*.log";
			WatchItem watch = s.Watch();
			// With no value of its own, the watch inherits the library's value.
			Assert.Equal("*.log", watch.IgnoreFilePatterns);

			// Setting the inherited value again keeps it inherited, so it follows the library.
			watch.IgnoreFilePatterns = "*.LOG";
			s.Library.IgnoreFilePatterns = "*.old";
			Assert.Equal("*.old", watch.IgnoreFilePatterns);

			// An own value stops inheriting: a later library change does not reach the watch.
			watch.IgnoreFilePatterns = "*.bak";
			s.Library.IgnoreFilePatterns = "*.new";
			WatchItem loaded = Library.Load(new LibraryManager(), s.LibPath).GetWatchItems()[0];
			Assert.Equal("*.bak", loaded.IgnoreFilePatterns);
			Assert.Equal("*.new", loaded.GetLibrary().IgnoreFilePatterns);
			// The library manager's own default is the empty string.
			Assert.Equal("", loaded.GetLibraryManager().IgnoreFilePatterns);

			// An own value replaces the inherited one also when either of them is null.
			InheritedOption<string> root = new InheritedOption<string>(null);
			InheritedOption<string> option = new InheritedOption<string>(root);
			option.Value = "own";
			Assert.Equal("own", option.Value);
			root.Value = "root";
			// Even with the root now set to "root", null is kept as the option's own value and
			// does not bring inheritance back.
			option.Value = null;
			Assert.False(option.Inherited);
			Assert.Null(option.Value);
		}

		[Fact]
		public void LibraryNames_DecodeBackToTheWatchedPaths()
		{
			// The container name encodes the watched path as one folder name, and Utilities
			// decodes it back to that path.
			string container = Path.Combine(s.LibPath, RevisionFilename.GenerateLibraryWatchContainer(s.Watched));

			Assert.Equal(s.Watched, Utilities.GetOriginalFilename(container));
			// Decoding drops the .DocumentInfo suffix.
			Assert.Equal(Path.Combine(s.Watched, "sub", "a.txt"), Utilities.GetOriginalDocumentFilename(Path.Combine(container, "sub", "a.txt.DocumentInfo")));
			// Decoding strips the revision stamp and gives the document's path.
			Assert.Equal(Path.Combine(s.Watched, "a.txt"), Utilities.GetOriginalDocumentFilename(Path.Combine(container, "a.txt{Rev 2020;01;02 03;04;05 AM}.txt")));
			// A watch on a network share keeps the subfolder too.
			Assert.Equal("//srv/share/w/sub/a.txt", Utilities.GetOriginalDocumentFilename(Path.Combine(s.LibPath, "~~srv~share~w", "sub", "a.txt.DocumentInfo")));
		}

		[Fact]
		public void Ini_CloseSavesToTheFileItWasOpenedFromAndCloseNoSaveDoesNot()
		{
			string file = Path.Combine(s.Root, "a.ini");
			WELRINOR_Ini ini = new WELRINOR_Ini(file);
			ini.PutString("S", "K", "1");
			// Close saves "1" to the file the Ini was opened from.
			ini.Close();
			ini = new WELRINOR_Ini(file);
			ini.PutString("S", "K", "2");
			// CloseNoSave discards the "2", so the reread below still gives "1".
			ini.CloseNoSave();

			Assert.Equal("1", new WELRINOR_Ini(file).GetString("S", "K"));
		}
	}

	/// <summary>
	/// A scratch folder under /tmp holding a new library "lib" and a folder "w" to watch; the preference
	/// files are cleared before and after.
	/// </summary>
	internal sealed class Scratch : IDisposable
	{
		/// <summary>
		/// A Guid in the name makes every scratch root unique.
		/// </summary>
		public string Root = Path.Combine(Path.GetTempPath(), "EngineTests_" + Guid.NewGuid().ToString("N"));
		public string LibPath;
		public string Watched;
		public LibraryManager Manager = new LibraryManager();
		public Library Library;

		public Scratch()
		{
			// The tests build paths with "/" and call mv, so the root must lie in a Unix-style
			// /tmp.
			Assert.StartsWith("/tmp/", Root);
			LibPath = Path.Combine(Root, "lib");
			Watched = Path.Combine(Root, "w");
			Directory.CreateDirectory(Watched);
			ClearPreferences();
			// Putting the root's folder name into the library name keeps library names unique.
			// NewLibrary also creates the library folder at LibPath.
			Library = Manager.NewLibrary("Library " + Path.GetFileName(Root), LibPath, "scratch");
		}

		public WatchItem Watch()
		{
			return Library.AddWatchItem(Watched, "w");
		}

		public string Write(string relative, string text)
		{
			string file = Path.Combine(Watched, relative);
			File.WriteAllText(file, text);
			return file;
		}

		/// <summary>
		/// Answers CyroRen's message dialogs with the given button while it lives, keeping each one's message.
		/// </summary>
		public static DialogAnswerer Answer(string button, List<string> messages)
		{
			// Forms other than WELRINORResponse return false and are left alone. For a message
			// dialog, its label text is recorded before the button is pressed.
			return new DialogAnswerer(delegate(Form form)
			{
				if (!(form is CyroRen.Forms.WELRINORResponse))
					return false;
				messages.Add(DialogAnswerer.FindControl<Label>(form).Text);
				return true;
			}, button);
		}

		/// <summary>Waits for the document of file to hold count revisions; newest first.</summary>
		public List<Revision> WaitForRevisions(WatchItem watch, string file, int count)
		{
			List<Revision> revisions = null;
			Assert.True(WaitFor(delegate
			{
				Document document;
				// The engine's thread may be adding a document to the list this one walks.
				try { document = watch.GetDocument(file); }
				catch (InvalidOperationException) { return false; }
				// A missing document means the engine has not created it yet, so polling goes on.
				revisions = document == null ? null : document.GetRevisions();
				// The count must match exactly; more revisions than asked for also keep it
				// waiting.
				return revisions != null && revisions.Count == count;
			}), "no revision " + count + " of " + file);
			return revisions;
		}

		/// <summary>Pumps messages until the condition holds or 30 seconds have passed.</summary>
		public static bool WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// The condition is checked before the first pump, so a condition that already holds
			// returns at once.
			while (!condition())
			{
				// Returns false after 30 seconds; callers assert on that result.
				if (watch.Elapsed.TotalSeconds > 30)
					return false;
				Application.DoEvents();
				Thread.Sleep(50);
			}
			return true;
		}

		private static void ClearPreferences()
		{
			// Both files live in the shared preference folder, which LibraryManager.Load and the
			// offline list read between tests.
			foreach (string name in new[] { "Libraries.Info", "offlineFiles.ini" })
				if (File.Exists(LibraryManager.BuildDefaultPreferenceFilename(name)))
					File.Delete(LibraryManager.BuildDefaultPreferenceFilename(name));
		}

		public void Dispose()
		{
			// Stopping the watchers first means no new events arrive during the teardown.
			foreach (WatchItem watch in Library.GetWatchItems())
				watch.ShutdownSystemFileWatch();
			// Changes already queued still start revision timers: let them start, then end them.
			Thread.Sleep(300);
			// Shutdown ends the engine's work before the folders it writes to are deleted.
			Manager.Shutdown();
			Directory.Delete(Root, true);
			// Clearing the preferences again removes whatever this test wrote to them, so the next
			// test starts clean.
			ClearPreferences();
		}
	}
}
