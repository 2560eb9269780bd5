/*
 * Compresses a single file, or a list of files into one zip, and decompresses it again through
 * SharpZipLib's zip, gzip, tar and bzip2 streams, turning any failure into a false return instead
 * of an exception. CompressFile picks a writer from an explicit Compression value, while
 * DecompressFile derives the format from the extension, and for .zip from the first two bytes,
 * through GetCompressionType. The Read and Write methods all move bytes through CopyStream in 256
 * KB chunks. ExtractZip alone unpacks every entry of an archive, using CopyStreamImmediate, and it
 * skips entries whose resolved path falls outside the target folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace CyroRen.Utilities
{
    public class MZip
    {
        /// <summary>
        /// Delta maps to a .patch extension, but CompressFile and DecompressFile have no case for
        /// it and return false.
        /// </summary>
        public enum Compression
        {
            None,
            Zip,
            GZip,
            BZip2,
            Tar,
            Delta
        }

        /// <summary>
        /// Stores one file as a single entry at deflate level 9, the highest; any exception,
        /// including a missing source, yields false.
        /// </summary>
        public static bool WriteZip(string srcFilename, string dstFilename)
        {
            try
            {
                // FileShare.ReadWrite lets the source be read while another process still has it
                // open for writing.
                using (FileStream srcStream = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (ZipOutputStream dstStream = new ZipOutputStream(File.Create(dstFilename)))
                    {
                        dstStream.SetLevel(9);
                        // Path.GetFileName drops the folders, so the entry sits at the archive
                        // root.
                        ZipEntry entry = new ZipEntry(Path.GetFileName(srcFilename));

                        dstStream.PutNextEntry(entry);
                        // Returning here still disposes both streams through the using blocks.
                        if (!CopyStream(srcStream, dstStream)) return false;
                    }
                }
            }
            catch(Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// Writes several files into one archive, each entry named by its file name only; an empty
        /// list produces an archive with no entries.
        /// </summary>
        public static bool WriteZip(List<string> srcFilenames, string dstFilename)
        {
            try
            {
                using (ZipOutputStream dstStream = new ZipOutputStream(File.Create(dstFilename)))
                {
                    foreach (string srcFilename in srcFilenames)
                    {
                        using (FileStream srcStream = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            dstStream.SetLevel(9);
                            ZipEntry entry = new ZipEntry(Path.GetFileName(srcFilename));

                            dstStream.PutNextEntry(entry);
                            // A failed copy returns false after the earlier entries were already
                            // written; disposing the output stream closes the archive file.
                            if (!CopyStream(srcStream, dstStream)) return false;
                        }
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// Writes only the first entry's bytes to dstFilename; an archive with no entries returns
        /// true without creating the destination.
        /// </summary>
        public static bool ReadZip(string srcFilename, string dstFilename)
        {
            try
            {
                using (ZipInputStream srcStream = new ZipInputStream(File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    ZipEntry entry = srcStream.GetNextEntry();
                    if (entry != null)
                    {
                        using (FileStream dstStream = File.Create(dstFilename))
                        {
                            if (!CopyStream(srcStream, dstStream)) return false;
                        }
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        public static bool ExtractZip(string srcFilename, string dstPath)
        {
            List<string> extractedFiles = new List<string>();
            // The list is local, so callers of this overload cannot see which files were written.
            return ExtractZip(srcFilename, dstPath, ref extractedFiles);
        }

        /// <summary>
        /// Unpacks every file entry under dstPath, recreating folders from entry names and
        /// appending each written path to extractedFiles; a null list is accepted and simply not
        /// filled.
        /// </summary>
        public static bool ExtractZip(string srcFilename, string dstPath, ref List<string> extractedFiles)
        {
            try
            {
                using (ZipInputStream srcStream = new ZipInputStream(File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    ZipEntry entry;
                    while ((entry = srcStream.GetNextEntry()) != null)
                    {
                        if (entry.IsFile)
                        {
                            // An entry name holding ".." segments, or a rooted path that
                            // Path.Combine returns unchanged, can point outside dstPath; such
                            // entries are skipped without failing the extraction.
                            string dstFilename = Path.Combine(dstPath, entry.Name);
                            if (!IsWithinFolder(dstPath, dstFilename))
                            {
                                continue;
                            }

                            // Creating the parent here lets a file be written even when its
                            // directory entry comes later or is absent.
                            if (Directory.Exists(Path.GetDirectoryName(dstFilename)) == false)
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(dstFilename));
                            }

                            using (FileStream dstStream = File.Create(dstFilename))
                            {
                                // Reading srcStream yields only the current entry's bytes; a
                                // failed copy stops the whole extraction with false.
                                if (!CopyStreamImmediate(srcStream, dstStream)) return false;

                                if (extractedFiles != null) extractedFiles.Add(dstFilename);
                            }
                            continue;
                        }

                        if (entry.IsDirectory)
                        {
                            string dstDirectory = Path.Combine(dstPath, entry.Name);
                            // Directory entries get the same outside-the-folder check, but are
                            // skipped silently when they fail it.
                            if (IsWithinFolder(dstPath, dstDirectory))
                            {
                                Directory.CreateDirectory(dstDirectory);
                            }
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests that the candidate starts with the base
        /// folder, ignoring case; an empty base means the current directory.
        /// </summary>
        private static bool IsWithinFolder(string basePath, string path)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator on both sides keeps a sibling like out2/a from matching base
            // out (".../out2/a/" does not start with ".../out/"), while the base folder itself
            // still matches.
            if (!baseFull.EndsWith(separator)) baseFull += separator;
            string full = Path.GetFullPath(path);
            if (!full.EndsWith(separator)) full += separator;
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compresses the whole file as one gzip stream; unlike the zip writer, no entry or level
        /// is set.
        /// </summary>
        public static bool WriteGZip(string srcFilename, string dstFilename)
        {
            try
            {
                using (FileStream srcStream = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (GZipOutputStream dstStream = new GZipOutputStream(File.Create(dstFilename)))
                    {
                        if (!CopyStream(srcStream, dstStream)) return false;
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// Decompresses a gzip stream into dstFilename, which is created, or truncated, before any
        /// data is read.
        /// </summary>
        public static bool ReadGZip(string srcFilename, string dstFilename)
        {
            try
            {
                using (GZipInputStream srcStream = new GZipInputStream(File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    using (FileStream dstStream = File.Create(dstFilename)) 
                    {
                        if (!CopyStream(srcStream, dstStream)) return false;
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// CreateEntryFromFile fills the header from the file's metadata; the entry is then renamed
        /// to the bare file name so the archive holds no folder path.
        /// </summary>
        public static bool WriteTar(string srcFilename, string dstFilename)
        {
            try
            {
                using (FileStream srcStream = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (TarOutputStream dstStream = new TarOutputStream(File.Create(dstFilename)))
                    {
                        TarEntry entry = TarEntry.CreateEntryFromFile(srcFilename);
                        entry.Name = Path.GetFileName(srcFilename);

                        dstStream.PutNextEntry(entry);
                        if (!CopyStream(srcStream, dstStream)) return false;
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }


        /// <summary>
        /// Like ReadZip, extracts only the first entry and returns true for an empty archive.
        /// </summary>
        public static bool ReadTar(string srcFilename, string dstFilename)
        {

            try
            {
                using (TarInputStream srcStream = new TarInputStream(File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    TarEntry entry = srcStream.GetNextEntry();
                    if (entry != null)
                    {
                        using (FileStream dstStream = File.Create(dstFilename))
                        {
                            if (!CopyStream(srcStream, dstStream)) return false;
                        }
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// Compresses the file as a single bzip2 stream.
        /// </summary>
        public static bool WriteBZip2(string srcFilename, string dstFilename)
        {
            try
            {
                using (FileStream srcStream = File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (BZip2OutputStream dstStream = new BZip2OutputStream(File.Create(dstFilename)))
                    {
                        if (!CopyStream(srcStream, dstStream)) return false;
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// Decompresses a bzip2 stream into dstFilename.
        /// </summary>
        public static bool ReadBZip2(string srcFilename, string dstFilename)
        {
            try
            {
                using (BZip2InputStream srcStream = new BZip2InputStream(File.Open(srcFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    using (FileStream dstStream = File.Create(dstFilename))
                    {
                        if (!CopyStream(srcStream, dstStream)) return false;
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }

            return true;
        }

        /// <summary>
        /// True only when input is none of the four library input stream types and output is one of
        /// the four output types.
        /// </summary>
        private static bool IsCompressing(Stream input, Stream output)
        {
            if (!((input is ZipInputStream) || (input is GZipInputStream) || (input is TarInputStream) || (input is BZip2InputStream)))
            {
                if ((output is ZipOutputStream) || (output is GZipOutputStream) || (output is TarOutputStream) || (output is BZip2OutputStream))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of IsCompressing: true only when input is a library input stream and output is
        /// not a library output stream.
        /// </summary>
        private static bool IsDecompressing(Stream input, Stream output)
        {
            if ((input is ZipInputStream) || (input is GZipInputStream) || (input is TarInputStream) || (input is BZip2InputStream))
            {
                if (!((output is ZipOutputStream) || (output is GZipOutputStream) || (output is TarOutputStream) || (output is BZip2OutputStream)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies until Read returns 0; a null stream or any exception yields false, which
        /// ExtractZip uses to abort.
        /// </summary>
        private static bool CopyStreamImmediate(Stream input, Stream output)
        {
            bool bError = false;
            try
            {
                if (input != null && output != null)
                {
                    // 256 * 1024 = 262144 bytes per read; Read may return fewer, so only count
                    // bytes are written.
                    byte[] data = new byte[256 * 1024];

                    int count;
                    while ((count = input.Read(data, 0, data.Length)) > 0)
                    {
                        output.Write(data, 0, count);
                    }
                }
                else
                {
                    bError = true;
                }
            }
            catch (Exception ex)
            {
                ex.ToString(); bError = true;
            }

            if (!bError) { return true; }

            return false;
        }

        private static bool CopyStream(Stream input, Stream output)
        {
            return CopyStream_DoWork(input, output);
        }

        /// <summary>
        /// Same chunked copy as CopyStreamImmediate, except that a null stream copies nothing and
        /// still returns true.
        /// </summary>
        private static bool CopyStream_DoWork(Stream input, Stream output)
        {
            bool bError = false;
            try
            {
                if (input != null && output != null)
                {
                    byte[] data = new byte[256 * 1024];

                    int count;
                    while ((count = input.Read(data, 0, data.Length)) > 0)
                    {
                        output.Write(data, 0, count);
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); bError = true; }

            if (!bError) { return true; }

            return false;
        }

        /// <summary>
        /// BackgroundWorker DoWork handler expecting e.Argument to be a list with the input stream
        /// first and the output stream second; it copies in 256 KB chunks and reports a percentage
        /// after each write. Cancellation and any exception, including a null argument, both end
        /// with e.Cancel set.
        /// </summary>
        private static void CopyStream_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
                List<Stream> streams = e.Argument as List<Stream>;
                Stream input = streams[0];
                Stream output = streams[1];

                if (sender != null && input != null && output != null)
                {
                    byte[] data = new byte[256 * 1024];
                    int count;

                    int progress = 0;
                    while ((count = input.Read(data, 0, data.Length)) > 0)
                    {
                        output.Write(data, 0, count);

                        // Position and Length are long, so the product cannot overflow int first;
                        // 512 KB read of a 2 MB stream gives 25. A stream without Position or
                        // Length throws and ends as cancelled.
                        progress = (int)((input.Position * 100 / input.Length));
                        // The worker must have WorkerReportsProgress set, otherwise this throws
                        // and the copy ends as cancelled.
                        worker.ReportProgress(progress);
                        // Cancellation is checked only after a chunk is written, so that chunk
                        // stays in the output.
                        if (worker.CancellationPending == true) { e.Cancel = true; break; }
                    }
                }
                else
                {
                    e.Cancel = true; //no error here, we have been cancelled
                }
            }
            catch (Exception ex) { ex.ToString(); e.Cancel = true; }
        }

        /// <summary>
        /// Extensions carry the leading dot; None and any undefined value give an empty string, so
        /// appending the result leaves a name unchanged.
        /// </summary>
        public static string GetCompressionExtension(MZip.Compression compression)
        {
            switch (compression)
            {
                case MZip.Compression.BZip2:
                    {
                        return ".bz2";
                    }
                case MZip.Compression.GZip:
                    {
                        return ".gz";
                    }
                case MZip.Compression.Tar:
                    {
                        return ".tar";
                    }
                case MZip.Compression.Zip:
                    {
                        return ".zip";
                    }
                case MZip.Compression.Delta:
                    {
                        return ".patch";
                    }
                case MZip.Compression.None:
                    {
                        return "";
                    }
                default:
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Extensions are compared ignoring case. A .zip is opened and its first two bytes tested:
        /// 0x50 0x4B gives Zip, 0x1F 0x8B gives GZip, anything else falls through to None.
        /// </summary>
        public static MZip.Compression GetCompressionType(string filename)
        {
            string extension = Path.GetExtension(filename);
            if (String.Compare(extension, ".zip", true) == 0)
            {
                byte[] data = new byte[2];
                // Unlike the readers, this throws if the file cannot be opened; DecompressFile
                // checks File.Exists first.
                using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // A file shorter than two bytes leaves the unread bytes zero, which matches
                    // neither signature.
                    stream.Read(data, 0, 2);
                }

                if (data[0] == 0x50 && data[1] == 0x4B) //pk
                {
                    return MZip.Compression.Zip;
                }
                else if (data[0] == 0x1f && data[1] == 0x8b) //gz
                {
                    return MZip.Compression.GZip;
                }
            }
            else if (String.Compare(extension, ".gz", true) == 0)
            {
                return MZip.Compression.GZip;
            }
            else if (String.Compare(extension, ".tar", true) == 0)
            {
                return MZip.Compression.Tar;
            }
            else if (String.Compare(extension, ".bz2", true) == 0)
            {
                return MZip.Compression.BZip2;
            }
            else if (String.Compare(extension, ".patch", true) == 0)
            {
                return MZip.Compression.Delta;
            }

            return MZip.Compression.None;
        }

        /// <summary>
        /// Zip is the default format.
        /// </summary>
        public static bool CompressFile(string srcFilename, string dstFilename)
        {
            return MZip.CompressFile(srcFilename, dstFilename, MZip.Compression.Zip);
        }

        /// <summary>
        /// Returns false without writing when the source does not exist or the format is Delta or
        /// undefined.
        /// </summary>
        public static bool CompressFile(string srcFilename, string dstFilename, MZip.Compression compression)
        {
            if (File.Exists(srcFilename))
            {
                switch (compression)
                {
                    case MZip.Compression.Zip:
                        {
                            return MZip.WriteZip(srcFilename, dstFilename);
                        }
                    case MZip.Compression.GZip:
                        {
                            return MZip.WriteGZip(srcFilename, dstFilename);
                        }
                    case MZip.Compression.Tar:
                        {
                            return MZip.WriteTar(srcFilename, dstFilename);
                        }
                    case MZip.Compression.BZip2:
                        {
                            return MZip.WriteBZip2(srcFilename, dstFilename);
                        }
                    case MZip.Compression.None:
                        {
                            // None copies the file as is, overwriting an existing destination;
                            // File.Copy exceptions reach the caller.
                            File.Copy(srcFilename, dstFilename, true);
                            return true;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// The format comes from GetCompressionType, so a .zip holding gzip data is read as gzip,
        /// and a .zip with another signature or a file with an unknown extension is copied
        /// unchanged.
        /// </summary>
        public static bool DecompressFile(string srcFilename, string dstFilename)
        {
            if (File.Exists(srcFilename))
            {
                Compression compression = GetCompressionType(srcFilename);

                switch (compression)
                {
                    case MZip.Compression.Zip:
                        {
                            return MZip.ReadZip(srcFilename, dstFilename);
                        }
                    case MZip.Compression.GZip:
                        {
                            return MZip.ReadGZip(srcFilename, dstFilename);
                        }
                    case MZip.Compression.Tar:
                        {
                            return MZip.ReadTar(srcFilename, dstFilename);
                        }
                    case MZip.Compression.BZip2:
                        {
                            return MZip.ReadBZip2(srcFilename, dstFilename);
                        }
                    case MZip.Compression.None:
                        {
                            File.Copy(srcFilename, dstFilename, true);
                            return true;
                        }
                }
            }

            return false;
        }
    }
}
