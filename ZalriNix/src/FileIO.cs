/*
 * Gives the program one place for file-system work: existence checks, deletes that can go to the
 * Recycle Bin, renaming, copying and moving of files and folders, attribute changes, single-file
 * archiving and extraction with SharpZipLib, text load and save, size labels and Win32 short and
 * long path conversion. Many methods catch exceptions and report failure as false, but some let
 * exceptions through. Each Write* and Read* method opens a source stream and a destination stream
 * and passes both to CopyStream. CopyStream copies at once or hands the streams to
 * CopyStream_Worker through a DelayedProgressDialog. RenameFile, CopyFile and MoveFile all call
 * PrepareForSourceTargetAction first, which clears the target before the real action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using ZalriNix.Forms;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.BZip2;

namespace ZalriNix
{
    public class FileIO
    {
        /// <summary>
        /// Win32 import behind the public GetLongPathName overload further down; the StringBuilder
        /// is the output buffer and the int is its capacity in characters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int GetLongPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string path,
   [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] StringBuilder longPath, int longPathLength);

        /// <summary>
        /// Win32 import behind the public GetShortPathName overload, with the same buffer and
        /// capacity pairing as the import above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int GetShortPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string path,
   [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);
                
        public static bool DirectoryExists(string directory)
        {
            return System.IO.Directory.Exists(directory);
        }

        /// <summary>
        /// Directory.CreateDirectory also succeeds when the folder already exists, and it signals
        /// failure by throwing, so errors reach the caller as exceptions.
        /// </summary>
        public static bool CreateDirectory(string directory)
        {
            if (System.IO.Directory.CreateDirectory(directory) != null)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true when the folder is missing or not empty, because then there is nothing to
        /// do. Only an IOException turns into false; other exception types, such as access denial,
        /// are not caught here.
        /// </summary>
        public static bool DeleteDirectoryIfEmpty(string directory)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(directory);
                if (dInfo.Exists && dInfo.GetDirectories().Length == 0 && dInfo.GetFiles().Length == 0)
                {
                    // LibraryManager.DeleteToRecycleBin is read on every call. The VisualBasic
                    // FileSystem API then sends the folder to the Recycle Bin and shows dialogs
                    // only for errors.
                    if (LibraryManager.DeleteToRecycleBin)
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(  directory,
                            Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    else
                        dInfo.Delete();
                }
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever it returns normally, including when the folder does not exist. An
        /// exception from the second delete attempt is not caught and reaches the caller.
        /// </summary>
        public static bool DeleteDirectory(string directory)
        {
            DirectoryInfo dInfo = new DirectoryInfo(directory);
            if (dInfo.Exists)
            {
                try
                {
                    if (LibraryManager.DeleteToRecycleBin)
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(  directory, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    else
                        dInfo.Delete(true);
                }
                catch (System.Exception)
                {
                    // A read-only file inside the tree makes DirectoryInfo.Delete(true) fail, so
                    // every file's attributes are reset first. The retry is a permanent delete
                    // even when the Recycle Bin setting is on.
                    ClearReadOnlyRecursively(dInfo);
                    dInfo.Delete(true);
                }
            }
            return true;
        }

        /// <summary>
        /// Any existing folder at the new path is deleted with its contents before the move when
        /// overwrite is set; without it the rename fails and that folder stays.
        /// </summary>
        public static bool RenameDirectory(string oldFullFilename, string newFullFilename, bool overwrite)
        {
            // Any exception from the delete or the move, for example a missing source folder, is
            // swallowed and gives false.
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(oldFullFilename);
                if (dInfo != null)
                {
                    DirectoryInfo dNewInfo = new DirectoryInfo(newFullFilename);
                    if (dNewInfo != null)
                    {
                        if (dNewInfo.Exists)
                        {
                            if (!overwrite)
                                return false;
                            // The existing target is deleted before MoveTo runs, so if the move
                            // then fails, that deleted folder is not restored.
                            dNewInfo.Delete(true);
                        }
                    }
                    dInfo.MoveTo(newFullFilename);
                    return true;
                }
            }
            catch { }
            return false;

        }

        /// <summary>
        /// Recursive: every subfolder is copied first by a nested call, then this folder's files.
        /// The result is true only when each nested call and each file succeeded. A missing source
        /// folder throws from GetDirectories instead of returning false.
        /// </summary>
        public static bool CopyDirectory(string source, string target, bool overwrite)
        {

            DirectoryInfo sourceDInfo = null;
            DirectoryInfo targetDInfo = null;
            // The DirectoryInfo constructors throw on null or malformed paths, and that is
            // reported as false before anything is touched.
            try
            {
                sourceDInfo = new DirectoryInfo(source);
                targetDInfo = new DirectoryInfo(target);
            }
            catch { return false; }


            // if we're copying in place, there's nothing to do, just say we did it
            if (String.Compare(source, target, true) == 0)
                return true;

            // if the directory exists, and we're not overwriting, just abandon the attempt, and return failure
            if (targetDInfo.Exists && overwrite == false)
                return false;

            // if the parent directory doesn't exist, try to create it before attemping the whole directory copy
            if (!targetDInfo.Parent.Exists)
            {
                try
                {
                    targetDInfo.Parent.Create();
                }
                catch { return false; }
            }

            // loop through and copy all of the directories of the source folder into the target path
            bool fullSuccess = true;
            DirectoryInfo[] subDirInfos = sourceDInfo.GetDirectories();
            for (int iDir = 0; iDir < subDirInfos.Length; iDir++)
                if (!CopyDirectory(subDirInfos[iDir].FullName, target + "\\" + subDirInfos[iDir].Name, overwrite))
                    fullSuccess = false;
            
            // once the directory structure is there, pop in all the files
            if (!targetDInfo.Exists)
            {
                // Creating a folder that already exists does not fail, so this is harmless even
                // when a nested call above has already made it.
                try { targetDInfo.Create(); }
                catch { return false; }
            }

            // attempt to copy all of the files in this directory over that we can, don't exit early
            // on any hiccup. just attempt to do as much as possible to get as much complete a seems possible.
            // Each file is retried every 100 ms for up to 5 seconds while it throws an IOException,
            // such as a sharing violation. A file still locked then, or any other exception, marks
            // the copy as partial and moves on to the next file.
            FileInfo[] subFileInfos = sourceDInfo.GetFiles();
            for (int iFile = 0; iFile < subFileInfos.Length; iFile++)
            {
                int tries = 0;
                while (true)
                {
                    try
                    {
                        string fn = target + "\\" + subFileInfos[iFile].Name;
                        FileInfo dupe = new FileInfo(fn);
                        if (dupe.Exists)
                        {
                            // Clearing the attributes first lets Delete remove a read-only copy
                            // left in the target.
                            dupe.Attributes = FileAttributes.Normal;

                            dupe.Delete();
                        }

                        // CopyTo is called without overwrite, so a file that reappears at fn after
                        // the delete raises an IOException and goes through the retry below.
                        subFileInfos[iFile].CopyTo(fn);
                    }
                    catch (System.IO.IOException ex)
                    {
                        ex.ToString();
                        if (++tries < 50)
                        {
                            System.Threading.Thread.Sleep(100);
                            continue;
                        }
                        fullSuccess = false;
                    }
                    catch
                    {
                        fullSuccess = false;
                    }
                    break;
                }
            }
            return fullSuccess;
        }

        public static bool FileExists(string fullFilename)
        {
            return System.IO.File.Exists(fullFilename);
        }

        /// <summary>
        /// Sets each file to FileAttributes.Normal, which also drops Hidden, System and Archive,
        /// not only ReadOnly. Folder attributes are left alone. Returns true whenever it returns.
        /// </summary>
        public static bool ClearReadOnlyRecursively(DirectoryInfo directoryInfo)
        {
            foreach (DirectoryInfo subDir in directoryInfo.GetDirectories())
                ClearReadOnlyRecursively(subDir);
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }
            return true;
        }

        /// <summary>
        /// A missing file is a no-op that still gives true. Setting Normal removes every other
        /// attribute as well as ReadOnly.
        /// </summary>
        public static bool ClearReadOnly(string fullFilename)
        {
            FileInfo fInfo = new FileInfo(fullFilename);
            if (fInfo.Exists)
            {
                fInfo.Attributes = FileAttributes.Normal;
            }
            return true;
        }

        /// <summary>
        /// Replaces all of the file's attributes with ReadOnly alone, so flags such as Hidden or
        /// Archive are lost. A missing file is ignored.
        /// </summary>
        public static bool SetReadOnly(string fullFilename)
        {
            FileInfo fInfo = new FileInfo(fullFilename);
            if (fInfo.Exists)
            {
                fInfo.Attributes = FileAttributes.ReadOnly;
            }
            return true;
        }

        /// <summary>
        /// A missing file counts as success. When the Recycle Bin route is used, attributes are not
        /// cleared first. Any exception gives false.
        /// </summary>
        public static bool DeleteFile(string fullFilename)
        {
            FileInfo fInfo = new FileInfo(fullFilename);
            if (fInfo.Exists)
            {
                try
                {
                    if (LibraryManager.DeleteToRecycleBin)
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(fullFilename, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    else
                    {
                        fInfo.Attributes = FileAttributes.Normal;
                        fInfo.Delete();
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Paths that are equal apart from letter case return true without touching the disk, so a
        /// rename that only changes case does nothing.
        /// </summary>
        public static bool RenameFile(string oldFullFilename, string newFullFilename, bool overwrite)
        {
            bool renamed = false;

            if (String.Compare(oldFullFilename, newFullFilename, true) == 0)
                return true;

            try
            {
                // Null means the source is missing or the target exists while overwrite is false,
                // and renamed then stays false. With overwrite, the target is already deleted when
                // this returns.
                FileInfo fInfo = PrepareForSourceTargetAction(oldFullFilename, newFullFilename, overwrite);
                if (fInfo != null && fInfo.Exists)
                {
                    try
                    {
                        fInfo.MoveTo(newFullFilename);
                        renamed = true;
                    }
                    catch (System.Exception)
                    {
                        // A failed move is retried once, only when the source is read-only: the
                        // flag is cleared, the move retried, and read-only restored on the new
                        // file if it succeeded, else on the source.
                        if ((fInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fInfo.Attributes = FileAttributes.Normal;
                            try
                            {
                                fInfo.MoveTo(newFullFilename);
                                renamed = true;
                            }
                            catch
                            {
                                fInfo.Attributes = FileAttributes.ReadOnly;
                            }
                            finally
                            {
                                if (renamed)
                                    SetReadOnly(newFullFilename);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions thrown outside the retry, mostly from PrepareForSourceTargetAction,
                // have their message passed to TraceMessage.TraceLevel1 and give false.
                TraceMessage.TraceLevel1(e.Message);
                return false;
            }
            return renamed;
        }

        /// <summary>
        /// Equal paths, compared without regard to case, count as done. Null from
        /// PrepareForSourceTargetAction (missing source, or a target in the way without overwrite)
        /// gives false. Exceptions are traced and give false.
        /// </summary>
        public static bool CopyFile(string source, string target, bool overwrite)
        {
            if (String.Compare(source, target, true) == 0)
                return true;

            try
            {
                FileInfo fInfo = PrepareForSourceTargetAction(source, target, overwrite);
                if (fInfo != null)
                {
                    // With overwrite, PrepareForSourceTargetAction has already deleted the target,
                    // so the overwrite flag here matters only if a file appears there again in
                    // between.
                    fInfo.CopyTo(target, overwrite);
                    return true;
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps as RenameFile, including the single retry for a read-only source
        /// that restores the flag afterwards. The only difference is that it does not test Exists
        /// again after preparation.
        /// </summary>
        public static bool MoveFile(string source, string target, bool overwrite)
        {
            bool moved = false;

            if (String.Compare(source, target, true) == 0)
                return true;

            try
            {
                FileInfo fInfo = PrepareForSourceTargetAction(source, target, overwrite);
                if (fInfo != null)
                {
                    try 
                    {
                        fInfo.MoveTo(target);
                        moved = true;
                    }
                    catch(System.Exception)
                    {
                        if ((fInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fInfo.Attributes = FileAttributes.Normal;
                            try
                            {
                                fInfo.MoveTo(target);
                                moved = true;
                            }
                            catch 
                            {
                                fInfo.Attributes = FileAttributes.ReadOnly;
                            }
                            finally
                            {
                                if(moved)
                                    SetReadOnly(target);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
                return false;
            }
            return moved;
        }

        /// <summary>
        /// Writes one ZIP entry named after the source file, with no folder part, so extraction
        /// yields a bare file. The source is opened with FileShare.ReadWrite so a file that another
        /// process holds open for writing can still be read. File.Create replaces any existing
        /// destination.
        /// </summary>
        public static bool WriteZip(string srcFilename, string dstFilename, bool showProgress )
        {
            bool success = false;
            try
            {
                using (FileStream fsIn = File.Open(srcFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        using (ZipOutputStream zipOut = new ZipOutputStream(File.Create(dstFilename)))
                        {
                            try
                            {
                                // Level 9 is the highest deflate level SharpZipLib accepts,
                                // trading speed for size.
                                zipOut.SetLevel(9);
                                ZipEntry entry = new ZipEntry(Path.GetFileName(srcFilename));
                                zipOut.PutNextEntry(entry);
                                success = CopyStream(fsIn, zipOut, showProgress);
                            }
                            finally
                            {
                                zipOut.Close();
                            }
                        }
                    }
                    finally
                    {
                        fsIn.Close();
                    }
                }
                // The result is whatever CopyStream reported. An exception is traced and gives
                // false, and any partly written archive stays on disk for the caller to remove.
                return success;
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Only the first entry is read, and its stored name is ignored because the output always
        /// goes to dstFilename. An archive with no entries gives false and creates no destination
        /// file.
        /// </summary>
        public static bool ReadZip(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            try
            {
                using (ZipInputStream zipIn = new ZipInputStream(File.Open(srcFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)))
                {
                    try
                    {
                        ZipEntry entry = zipIn.GetNextEntry();
                        // supports only 1 contained file
                        if (entry != null)
                        {
                            // Create empties a longer existing destination, so none of its old
                            // bytes are left past the extracted data.
                            using (FileStream fsOut = File.Create(dstFilename))
                            {
                                try
                                {
                                    success = CopyStream(zipIn, fsOut, showProgress);
                                }
                                finally
                                {
                                    fsOut.Close();
                                }
                            }
                        }

                    }
                    finally
                    {
                        zipIn.Close();
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Produces a bare GZip stream of the single source file, with no entry object set up here.
        /// It opens, copies, closes and reports errors the same way as WriteZip.
        /// </summary>
        public static bool WriteGZip(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            try
            {
                using (FileStream fsIn = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        using (GZipOutputStream zipOut = new GZipOutputStream(File.Create(dstFilename)))
                        {
                            try
                            {
                                success = CopyStream(fsIn, zipOut, showProgress);
                            }
                            finally
                            {
                                zipOut.Close();
                            }
                        }
                    }
                    finally
                    {
                        fsIn.Close();
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Decompresses the whole GZip stream into dstFilename, which File.Create replaces if it
        /// exists. Exceptions are traced and leave success false.
        /// </summary>
        public static bool ReadGZip(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            try
            {
                using (GZipInputStream zipIn = new GZipInputStream(File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    try
                    {
                        using (FileStream fsOut = File.Create(dstFilename))
                        {
                            try
                            {
                                success = CopyStream(zipIn, fsOut, showProgress);
                            }
                            finally
                            {
                                fsOut.Close();
                            }
                        }
                    }
                    finally
                    {
                        zipIn.Close();
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return success;
        }

        /// <summary>
        /// TarEntry.CreateEntryFromFile fills the header from the file on disk, and the name is
        /// then cut to the bare file name. Tar adds no compression, so the output is about the size
        /// of the input plus headers.
        /// </summary>
        public static bool WriteTar(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            try
            {
                using (FileStream fsIn = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        using (TarOutputStream tarOut = new TarOutputStream(File.Create(dstFilename)))
                        {
                            try
                            {
                                TarEntry entry = TarEntry.CreateEntryFromFile(srcFilename);
                                entry.Name = Path.GetFileName(srcFilename);
                                tarOut.PutNextEntry(entry);
                                success = CopyStream(fsIn, tarOut, showProgress);
                            }
                            finally
                            {
                                tarOut.Close();
                            }
                        }
                    }
                    finally
                    {
                        fsIn.Close();
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Only the first entry is extracted; TarInputStream reads it up to the size given in that
        /// entry's header. An archive with no entries gives false.
        /// </summary>
        public static bool ReadTar(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            try
            {
                using (TarInputStream tarIn = new TarInputStream(File.Open(srcFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)))
                {
                    try
                    {
                        // supports only 1 contained file
                        TarEntry entry = tarIn.GetNextEntry();
                        if (entry != null)
                        {
                            using (FileStream fsOut = File.Create(dstFilename))
                            {
                                try
                                {
                                    success = CopyStream(tarIn, fsOut, showProgress);
                                }
                                finally
                                {
                                    fsOut.Close();
                                }
                            }
                        }
                    }
                    finally
                    {
                        tarIn.Close();
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Same steps as WriteGZip, with a BZip2 stream wrapping the destination.
        /// </summary>
        public static bool WriteBZip2(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            try
            {
                using (FileStream fsIn = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        using (BZip2OutputStream zipOut = new BZip2OutputStream(File.Create(dstFilename)))
                        {
                            try
                            {
                                success = CopyStream(fsIn, zipOut, showProgress);
                            }
                            finally
                            {
                                zipOut.Close();
                            }
                        }
                    }
                    finally
                    {
                        fsIn.Close();
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Same steps as ReadGZip, with a BZip2 stream wrapping the source.
        /// </summary>
        public static bool ReadBZip2(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            try
            {
                using (BZip2InputStream zipIn = new BZip2InputStream(File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    try
                    {
                        using (FileStream fsOut = File.Create(dstFilename))
                        {
                            try
                            {
                                success = CopyStream(zipIn, fsOut, showProgress);
                            }
                            finally
                            {
                                fsOut.Close();
                            }
                        }
                    }
                    finally
                    {
                        zipIn.Close();
                    }
                }
            }
            catch (System.Exception e)
            {
                TraceMessage.TraceLevel1(e.Message);
            }
            return success;
        }

        /// <summary>
        /// True only when the input is none of the four archive input types and the output is one
        /// of the four archive output types. CopyStream uses it just to choose the dialog wording.
        /// </summary>
        private static bool IsCompressing(System.IO.Stream input, System.IO.Stream output)
        {
            if (!(input is ZipInputStream) && !(input is GZipInputStream) && !(input is TarInputStream) && !(input is BZip2InputStream))
                if (output is ZipOutputStream || output is GZipOutputStream || output is TarOutputStream || output is BZip2OutputStream)
                    return true;
            return false;
        }

        /// <summary>
        /// The mirror of IsCompressing: true when the input is an archive input stream and the
        /// output is not an archive output stream, as in every Read* method here.
        /// </summary>
        private static bool IsDecompressing(System.IO.Stream input, System.IO.Stream output)
        {
            if (input is ZipInputStream || input is GZipInputStream || input is TarInputStream || input is BZip2InputStream)
                if (!(output is ZipOutputStream) && !(output is GZipOutputStream) && !(output is TarOutputStream) && !(output is BZip2OutputStream))
                    return true;
            return false;
        }

        /// <summary>
        /// Both paths copy until the input reports no more bytes. With progress, the result comes
        /// only from the dialog: a Cancel result gives false and any other result gives true.
        /// </summary>
        private static bool CopyStream(System.IO.Stream input, System.IO.Stream output, bool showProgress)
        {
            bool success = false;
            if(showProgress)
            {
                // The DoWork handler receives one argument, so input and output travel as a list.
                // CopyStream_Worker reads them back by position, so index 0 must be the input and
                // index 1 the output.
                List<System.IO.Stream> streams = new List<System.IO.Stream>();
                streams.Add(input);
                streams.Add(output);

                string compressionType = "Copying";
                string tense = "copies";
                if (IsCompressing(input, output))
                {
                    compressionType = "Compressing";
                    tense = "compresses";
                }
                else if (IsDecompressing(input, output))
                {
                    compressionType = "Decompressing";
                    tense = "decompresses";
                }
                
                // CopyStream_Worker is passed as the DoWork handler with the stream list as its
                // argument; the wording picked above only changes the dialog text.
                DelayedProgressDialog dpd = new DelayedProgressDialog(compressionType, "Please wait while the Hamster " + tense + " your file.", new DoWorkEventHandler(CopyStream_Worker), streams, showProgress);
                success = true;
                System.Windows.Forms.DialogResult result = dpd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.Cancel)
                    success = false;
            }
            else
            {
                success = CopyStreamImmediate(input, output);
            }
            return success;
        }

        /// <summary>
        /// Copies in 256 KiB (262144-byte) blocks until Read returns 0. Null streams copy nothing
        /// and still give true.
        /// </summary>
        private static bool CopyStreamImmediate(System.IO.Stream input, System.IO.Stream output)
        {
            if (input != null && output != null)
            {
                byte[] buffer = new byte[262144];
                int size;
                while ((size = input.Read(buffer, 0, buffer.Length)) > 0)
                    output.Write(buffer, 0, size);
            }
            return true;
        }
        
        /// <summary>
        /// DoWork handler: sender is expected to be the BackgroundWorker, and e.Argument the
        /// input/output list built by CopyStream.
        /// </summary>
        private static void CopyStream_Worker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            List<System.IO.Stream> streams = e.Argument as List<System.IO.Stream>;
            System.IO.Stream input = streams[0];
            System.IO.Stream output = streams[1];
            // Without a worker or either stream, the work is marked cancelled at once and nothing
            // is copied.
            if (sender != null && input != null && output != null)
            {
                byte[] buffer = new byte[262144];
                int size;
                int progress = 0;
                // Example: for a 1,000,000-byte file input, the first 262,144-byte block gives
                // 26,214,400 / 1,000,000 = 26 percent. The loop ends when Read returns 0.
                while ((size = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Handle writing the file a block at a time
                    output.Write(buffer, 0, size);
                    
                    //we need to know the percentage, casting the Length to an int allows us
                    //to find it, however (potential number overflow since the file length if a long.  may happen but not likely)
                    progress = (int)(input.Position*100 / input.Length);
                    //this tells the BackgroundWorker to show the current progress level
                    bw.ReportProgress(progress);
                    //check if a cancellation request is pending.  If it is, leave.
                    if (bw.CancellationPending)
                    {
                        // Cancellation is checked only after a whole block has been written, so a
                        // cancel leaves a partial output behind.
                        e.Cancel = true;
                        return;
                    }
                }
            }
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Returns the extension with its leading dot. Compression.None and any unlisted value give
        /// an empty string.
        /// </summary>
        public static string GetCompressionExtension(Compression compression)
        {
            switch(compression)
            {
                case Compression.Zip: return ".zip";
                case Compression.GZip: return ".gz";
                case Compression.Tar: return ".tar";
                case Compression.BZip2: return ".bz2";
                case Compression.None:
                default: break;
            }
            return "";
        }

        /// <summary>
        /// Only ".zip" files are looked at on disk: the first two bytes are compared with the ZIP
        /// local header signature 0x50 0x4B and the GZip magic 0x1F 0x8B. A GZip file named .zip is
        /// therefore reported as GZip. Other extensions are judged by name alone, compared without
        /// regard to case, and ".patch" is treated as Zip. A missing .zip file throws from
        /// File.Open.
        /// </summary>
        public static Compression GetCompressionType(string filename)
        {
            string ext = System.IO.Path.GetExtension(filename);
            if (String.Compare(ext, ".zip", true) == 0)
            {
                byte[] magicNumbers = new byte[2];
                using (FileStream fsIn = File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                {
                    // A file shorter than two bytes leaves the zeroed bytes in place, matches
                    // neither signature and falls through to None.
                    fsIn.Read(magicNumbers, 0, 2);
                }                
                if(magicNumbers[0] == 0x50 && magicNumbers[1] == 0x4B)
                    return Compression.Zip;
                else if(magicNumbers[0] == 0x1F && magicNumbers[1] == 0x8B) 
                    return Compression.GZip;
            }
            else
            {
                if (String.Compare(ext, ".gz", true) == 0)
                    return Compression.GZip;
                else if (String.Compare(ext, ".tar", true) == 0)
                    return Compression.Tar;
                else if (String.Compare(ext, ".bz2", true) == 0)
                    return Compression.BZip2;
                else if (String.Compare(ext, ".patch", true) == 0)
                    return Compression.Zip;                    
            }
            return Compression.None;
        }

        /// <summary>
        /// Uses Zip as the default format.
        /// </summary>
        public static bool CompressFile(string srcFilename, string dstFilename, bool showProgress)
        {
            return CompressFile(srcFilename, dstFilename, Compression.Zip, showProgress);
        }

        public static bool CompressFile(string srcFilename, string dstFilename, Compression compression, bool showProgress)
        {
            bool success = false;
            // A missing source gives false without touching the destination.
            if (FileExists(srcFilename))
            {
                switch(compression)
                {
                    case Compression.Zip:
                        success = WriteZip(srcFilename, dstFilename, showProgress);
                        break;
                    case Compression.GZip:
                        success = WriteGZip(srcFilename, dstFilename, showProgress);
                        break;
                    case Compression.Tar:
                        success = WriteTar(srcFilename, dstFilename, showProgress);
                        break;
                    case Compression.BZip2:
                        success = WriteBZip2(srcFilename, dstFilename, showProgress);
                        break;
                    case Compression.None:
                    default:
                        success = CopyFile(srcFilename, dstFilename, true);
                        break;
                }
                // Any file at dstFilename is deleted after a failure, whether this call wrote it
                // or it was there before.
                if (!success && System.IO.File.Exists(dstFilename))
                    System.IO.File.Delete(dstFilename);
            }
            return success;
        }

        /// <summary>
        /// Unlike CompressFile, this zips a whole folder with FastZip. Passing true makes it
        /// include nested folders, and CreateEmptyDirectories keeps folders that hold no files as
        /// entries. Any exception gives false.
        /// </summary>
        internal static bool CompressZipFolder(string srcFolder, string dstFilename)
        {
            // some (hopefully) better compression for folders
            try
            {
                FastZip zipper = new FastZip();
                zipper.CreateEmptyDirectories = true;
                zipper.CreateZip(dstFilename, srcFolder, true, "");
                return true;
            }
            catch (System.Exception e)
            {
                e.ToString();
                return false;
            }
        }

        /// <summary>
        /// The format comes from GetCompressionType, not from the caller. None means a plain copy
        /// that overwrites the destination. Unlike CompressFile, a failure does not delete the
        /// destination. A missing source gives false.
        /// </summary>
        public static bool DecompressFile(string srcFilename, string dstFilename, bool showProgress)
        {
            bool success = false;
            if (FileExists(srcFilename))
            {
                Compression compression = GetCompressionType(srcFilename);
                switch(compression)
                {
                    case Compression.Zip:
                        return ReadZip(srcFilename, dstFilename, showProgress);
                    case Compression.GZip:
                        return ReadGZip(srcFilename, dstFilename, showProgress);
                    case Compression.Tar:
                        return ReadTar(srcFilename, dstFilename, showProgress);
                    case Compression.BZip2:
                        return ReadBZip2(srcFilename, dstFilename, showProgress);
                    case Compression.None:
                        return CopyFile(srcFilename, dstFilename, true);
                    default:
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the source's FileInfo when the source exists and the target is out of the way,
        /// and null when the source is missing or the target exists while overwrite is false.
        /// Deleting the target and creating its folder happen here, before the caller acts, so they
        /// stay done even if the caller's copy or move fails. Exceptions are left to the callers,
        /// which catch them.
        /// </summary>
        public static FileInfo PrepareForSourceTargetAction(string source, string target, bool overwrite)
        {
            FileInfo sInfo = new FileInfo(source);
            FileInfo tInfo = new FileInfo(target);

            if (sInfo.Exists)
            {
                if (tInfo.Exists)
                {
                    if (!overwrite)
                        return null;

                    // Resetting the attributes lets Delete remove a read-only target.
                    tInfo.Attributes = FileAttributes.Normal;
                    tInfo.Delete();
                }
                if (!tInfo.Directory.Exists)
                    tInfo.Directory.Create();
                return sInfo;
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty string, when the file does not exist. FileShare.Read lets
        /// others read but not write while the file is open.
        /// </summary>
        public static string LoadFile(string filename)
        {
            FileInfo fInfo;
            StreamReader sr = null;
            string data = null;

            fInfo = new FileInfo(filename);
            if (fInfo.Exists)
            {
                FileStream fs = new FileStream(filename,FileMode.Open,FileAccess.Read,FileShare.Read);
                sr = new StreamReader(fs);
                data = sr.ReadToEnd();
                sr.Close();
                fs.Close();
            }
            return data;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None keeps others out until it
        /// is closed. WriteLine appends a line terminator, so LoadFile gets the text back with a
        /// trailing newline. Returns true whenever it returns; exceptions from opening or writing
        /// reach the caller.
        /// </summary>
        public static bool SaveFile(string filename, string fileData)
        {

            FileStream fs = new FileStream(filename,FileMode.Create,FileAccess.Write,FileShare.None);
            StreamWriter sw = new StreamWriter(fs);

            if (sw != null)
            {
                sw.WriteLine(fileData);
                long pos = fs.Position;

                // this is key to ensuring that there is not more file data lurking in the buffer than we just wrote.
                // it will override the file length and reset it to the length of our modified file, at exactly the
                // position after we wrote our text to the stream.
                fs.SetLength(pos);

                fs.Flush();
                sw.Close();
            }
            return true;
        }

        /// <summary>
        /// Sizes are cut down by integer division, and each threshold is strictly greater than.
        /// Examples: 1,500,000 gives "1 MB"; 1,024 exactly gives "1 KB"; 2,048 gives "2 KB"; 1 or 0
        /// gives "0 KB"; 1,073,741,824 exactly is not above the GB threshold and gives "1024 MB".
        /// </summary>
        public static string GetFileSizeString(long fileLength)
        {
            if (fileLength > (1024 * 1024 * 1024))
            {
                long gigabytes = fileLength / (1024 * 1024 * 1024);
                return gigabytes.ToString() + " GB";
            }
            else if (fileLength > (1024 * 1024))
            {
                long megabytes = fileLength / (1024 * 1024);
                return megabytes.ToString() + " MB";
            }
            else if (fileLength > 1024)
            {
                long kilobytes = fileLength / 1024;
                return kilobytes.ToString() + " KB";
            }
            else if (fileLength > 1)
                return "1 KB";
            return "0 KB";
        }

        /// <summary>
        /// Returns the extension without its dot, for example "txt" for "a.b.txt", and an empty
        /// string when there is none.
        /// </summary>
        public static string GetExtension(string p)
        {
            string ext = Path.GetExtension(p);
            ext = ext.TrimStart(".".ToCharArray());
            return ext;
        }


        /// <summary>
        /// Converts 8.3 short names in a path to their long form through Win32 with a 255-character
        /// buffer. When the call writes nothing, for instance on failure, the input is returned
        /// unchanged.
        /// </summary>
        public static string GetLongPathName(string shortPath)
        {
            StringBuilder builder = new StringBuilder(255);
            // names with long extension can cause the short name to be actually larger than
            // the long name.
            GetLongPathName(shortPath, builder, builder.Capacity);

            if (builder.Length > 0) {
               return builder.ToString();
            }

            return shortPath;
        }

        /// <summary>
        /// The reverse of GetLongPathName, with the same 255-character buffer and the same fallback
        /// to the unchanged input when nothing is written.
        /// </summary>
        public static string GetShortPathName(string longPath)
        {
            StringBuilder builder = new StringBuilder(255);
            GetShortPathName(longPath, builder, builder.Capacity);
           
            if (builder.Length > 0) {
               return builder.ToString();
            }

            return longPath;
         }

        /// <summary>
        /// The full name must be under 260 characters and its folder part under 248. Example:
        /// "C:\a\b.txt" has length 10 and folder "C:\a" of length 4, so it passes. A name with no
        /// separator makes LastIndexOf return -1, Substring throws, and the result is false, as it
        /// is for null.
        /// </summary>
        internal static bool Verify(string sourceFullFilename)
        {
            // check file name length
            try
            {
                // validate the source file stuff
                if (sourceFullFilename.Length >= 260)
                    return false;

                string sourcePathName = sourceFullFilename.Substring(0, sourceFullFilename.LastIndexOf(Path.DirectorySeparatorChar));
                if (sourcePathName.Length >= 248) // at least 8 chars for a file name and extension, with the "." and the trailing "\" = 12 extra chars
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares with the drive roots removed, so any drive counts. Example: Program Files
        /// "C:\Program Files" becomes "Program Files", "D:\Program Files\App" becomes "Program
        /// Files\App", and the result is true; "C:\Program Files (x86)\App" also matches. A
        /// relative path has an empty root, and String.Replace rejects an empty search string, so
        /// it throws ArgumentException.
        /// </summary>
        public static bool IsProgramFiles(string path)
        {
            string progFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

            progFile = progFile.Replace(Path.GetPathRoot(progFile), "");
            path = path.Replace(Path.GetPathRoot(path), "");

            return path.StartsWith(progFile, StringComparison.CurrentCultureIgnoreCase);
        }
        
        /// <summary>
        /// GetRandomFileName only builds a name and creates no file. The folder is then made under
        /// the user's temp path, and nothing here removes it later.
        /// </summary>
        internal static string DirectoryCreateTemp()
        {
            // Create a random directory name (not full path)
            string directoryName = System.IO.Path.GetRandomFileName();

            // Combine the temp directory and the random directory name
            string fullPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), directoryName);

            // Create the directory if it doesn't exist
            System.IO.Directory.CreateDirectory(fullPath);

            return fullPath;
        }
    }
}
