/*
 * Builds and parses revision file paths made of a directory, the source file name, a
 * brace-enclosed timestamp marker starting with "Rev " (ordinary) or "Lck " (protected), and an
 * extension. The static CreateRevisionFilename overloads gather those parts from an existing
 * revision path, from a Document plus a revision name, or from a Document plus a timestamp. All of
 * them end in the five-argument overload, which joins the parts and rejects paths of 260
 * characters or more. Parsing goes through GetRevisionMarkerWithExtension, which finds the last
 * marker in a name; the helpers for the marker, extension, lock flag and timestamp each slice or
 * split that substring. The storage-location helpers choose the target directory from a document's
 * or subfolder's RevisionStorageLocation.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalriNix
{
    public class RevisionFilename
    {
        public string FullFilename
        {
            get { return mFullFilename; }
        }
        /// <summary>
        /// Because the constructor is private, this is set only by the five-argument factory.
        /// </summary>
        string mFullFilename = "";

        private RevisionFilename() { }

        /// <summary>
        /// Reads the lock state from the existing marker, so the rebuilt name keeps its current Rev
        /// or Lck prefix.
        /// </summary>
        public static RevisionFilename CreateRevisionFilename(string revisionFile)
        {
            bool bIsProtected = RevisionFilename.GenerateProtected(revisionFile);
            return RevisionFilename.CreateRevisionFilename(revisionFile, bIsProtected);
        }

        /// <summary>
        /// Rebuilds the path in the same directory with the marker prefix switched to match
        /// bIsProtected, keeping the timestamp and the full multi-part extension.
        /// </summary>
        public static RevisionFilename CreateRevisionFilename(string revisionFile, bool bIsProtected)
        {
            string revisionDirectory = Path.GetDirectoryName(revisionFile);
            string originalFilename = Utilities.GetOriginalDocumentFilename(revisionFile);
            string filename = Path.GetFileName(originalFilename);
            string extension = GetFullExtension(revisionFile);
            string revisionMarker = RevisionFilename.GenerateRevisionMarker(bIsProtected, revisionFile);
            return RevisionFilename.CreateRevisionFilename(revisionDirectory, filename, bIsProtected, revisionMarker, extension);
        }

        /// <summary>
        /// Moves an existing revision name into the document's storage location, keeping its marker
        /// and full extension but taking the base name from the document's current source file.
        /// </summary>
        public static RevisionFilename CreateRevisionFilename(Document document, string revisionFilename)
        {
            string revisionDirectory = RevisionFilename.GenerateRevisionStorageLocation(document);
            string filename = Path.GetFileName( document.SourceFullFilename );
            bool bIsProtected = RevisionFilename.GenerateProtected(revisionFilename);
            string revisionMarker = RevisionFilename.GetRevisionMarker(revisionFilename);
            string extension = GetFullExtension(revisionFilename);
            return RevisionFilename.CreateRevisionFilename(revisionDirectory, filename, bIsProtected, revisionMarker, extension);
        }

        public static RevisionFilename CreateRevisionFilename(Document document, bool bIsProtected, DateTime revisionTimestamp)
        {
            string revisionDirectory = RevisionFilename.GenerateRevisionStorageLocation(document);
            string filename = Path.GetFileName( document.SourceFullFilename );
            // The name already ends in this extension, so "a.txt" becomes "a.txt{Rev ...}.txt".
            string extension = Path.GetExtension(filename);
            string revisionMarker = RevisionFilename.GenerateRevisionMarker(bIsProtected, revisionTimestamp);
            return RevisionFilename.CreateRevisionFilename(revisionDirectory, filename, bIsProtected, revisionMarker, extension);
        }

        public static RevisionFilename CreateRevisionFilename(string location, string originalFilename, bool bIsProtected, string revisionMarker, string extension)
        {
            RevisionFilename revisionFilename = new RevisionFilename();

            revisionFilename.mFullFilename = Path.Combine(location, originalFilename + revisionMarker + extension);
            // Callers get null here instead of an object, so every factory result must be checked
            // before use.
            if (revisionFilename.mFullFilename.Length >= 260)
            {
                TraceMessage.TraceLevel1(revisionFilename.mFullFilename, "Error - Revision filename exceeds 260 characters");
                return null;
            }
            return revisionFilename;
        }
        public string GetCommentFilename()
        {
            // Keeps everything up to the end of the marker and swaps the trailing extension for
            // ".Comment", so "a.txt{Rev X}.txt" yields "a.txt{Rev X}.Comment".
            return Path.Combine(Path.GetDirectoryName(mFullFilename), RevisionFilename.GetRevisionFilename(mFullFilename) + RevisionFilename.GetRevisionMarker(mFullFilename) + ".Comment");
        }

        /// <summary>
        /// Reuses the existing marker and only swaps its prefix; a name with no marker gives an
        /// empty string.
        /// </summary>
        public static string GenerateRevisionMarker(bool bIsLocked, string filename)
        {
            string marker = RevisionFilename.GetRevisionMarker(filename);
            if (bIsLocked)
            {
                if (filename.Contains("{Rev "))
                {
                    marker = marker.Replace("{Rev ", "{Lck ");
                }
            }
            else
            {
                if (filename.Contains("{Lck "))
                {
                    marker = marker.Replace("{Lck ", "{Rev ");
                }
            }
            return marker;
        }
        public static string GenerateRevisionMarker(bool bIsLocked, DateTime timestamp)
        {
            return GenerateRevisionMarker(bIsLocked, timestamp, true);
        }
        public static string GenerateRevisionMarker(bool bIsLocked, DateTime timestamp, bool bUseRevisionPrefix)
        {
            string year, month, day, hour, minute, second, meridiem, revisionType;
            year = timestamp.Year.ToString().PadLeft(4, '0');
            month = timestamp.Month.ToString().PadLeft(2, '0');
            day = timestamp.Day.ToString().PadLeft(2, '0');
            hour = timestamp.Hour.ToString().PadLeft(2, '0');
            minute = timestamp.Minute.ToString().PadLeft(2, '0');
            second = timestamp.Second.ToString().PadLeft(2, '0');
            // The hour stays in 24-hour form, so hour 14 gives "14;..." followed by "PM", and hour
            // 0 gives "00;..." with "AM".
            meridiem = (timestamp.Hour >= 12) ? "PM" : "AM";
            revisionType = "";
            if (bUseRevisionPrefix)
            {
                // Without the prefix the result is "{YYYY;MM;DD hh;mm;ss AM}", which
                // GetRevisionMarkerWithExtension cannot find again.
                revisionType = (bIsLocked) ? "Lck " : "Rev ";
            }
            return "{" + revisionType + year + ";" + month + ";" + day + " " + hour + ";" + minute + ";" + second + " " + meridiem + "}";
        }

        public static string GenerateLibraryWatchContainer(string watchItemFullFilename)
        {
            string libraryLocation = watchItemFullFilename;
            // Flattens a path into one folder name, e.g. "X:\A\B" becomes "X~A~B".
            libraryLocation = libraryLocation.Replace(":", "");
            libraryLocation = libraryLocation.Replace(@"\", "~");
            libraryLocation = libraryLocation.Replace(Path.DirectorySeparatorChar, '~');
            return libraryLocation;
        }
        public static DateTime GenerateDateTime(string revisionFile)
        {
            // Falls back to the current time when there is no marker or it does not split into the
            // expected fields.
            DateTime result = DateTime.Now;
            string marker = RevisionFilename.GetRevisionMarker(revisionFile);
            if (marker.Length > 0)
            {
                // "{Rev YYYY;MM;DD hh;mm;ss PM}" splits into 10 parts: empty, "Rev", the six
                // numbers at indexes 2 to 7, "PM", empty; non-numeric fields make Convert.ToInt32
                // throw.
                string[] splitMarker = marker.Split("{ ;}".ToCharArray());
                if (splitMarker.Length == 10)
                {
                    int year = Convert.ToInt32(splitMarker[2]);
                    int month = Convert.ToInt32(splitMarker[3]);
                    int day = Convert.ToInt32(splitMarker[4]);
                    int hour = Convert.ToInt32(splitMarker[5]);
                    int minute = Convert.ToInt32(splitMarker[6]);
                    int second = Convert.ToInt32(splitMarker[7]);
                    result = new DateTime(year, month, day, hour, minute, second);
                }
            }
            return result;
        }

        public static bool GenerateProtected(string revisionFile)
        {
            bool bResult = false;
            string marker = RevisionFilename.GetRevisionMarker(revisionFile);
            // The comparison ignores case.
            if (marker.StartsWith("{Lck ", StringComparison.CurrentCultureIgnoreCase))
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Helper to return filename without the revision appended
        /// </summary>
        public static string GetRevisionFilename(string filename)
        {
            string revisionMarker = GetRevisionMarkerWithExtension(filename);
            return ( filename.Remove( filename.Length - revisionMarker.Length ) );
        }
        public static string GetRevisionMarker(string filename)
        {
            return GetRevisionMarker(filename, true);
        }
        public static string GetRevisionMarker(string filename, bool includeProtected)
        {
            string revMarker = RevisionFilename.GetRevisionMarkerWithExtension(filename);
            // A dot at index 0 is not cut, and any dot inside the marker would cut it short.
            int extensionStart = revMarker.IndexOf(".");
            if (extensionStart > 0)
            {
                revMarker = revMarker.Remove(extensionStart);
            }
            if (includeProtected == false)
            {
                // Leaves a bare "{YYYY;MM;DD hh;mm;ss PM}" without the Rev or Lck prefix.
                revMarker = revMarker.Replace("Lck ", "");
                revMarker = revMarker.Replace("Rev ", "");
            }
            return revMarker;
        }
        public static string GetRevisionMarkerGlobalizedTimestamp(string filename)
        {
            string rev = GetRevisionMarkerWithExtension(filename);
            int extensionStart = rev.IndexOf(".");
            if (extensionStart > 0)
            {
                rev = rev.Remove(extensionStart);
            }
            string date  = rev;
            // Splitting only on ';' and ' ' gives 8 parts, "{Rev", the six numbers at indexes 1 to
            // 6, "PM}"; if parsing throws, the raw marker is returned.
            string[] list = rev.Split("; ".ToCharArray());

            if (list != null && list.Length >= 6)
            {
                try
                {
                    int year = Convert.ToInt32(list[1]);
                    int month = Convert.ToInt32(list[2]);
                    int day = Convert.ToInt32(list[3]);
                    int hour = Convert.ToInt32(list[4]);
                    int minute = Convert.ToInt32(list[5]);
                    int second = Convert.ToInt32(list[6]);
                    DateTime timestamp = new DateTime(year, month, day, hour, minute, second);
                    // Formats with the current culture's date and time patterns.
                    date = timestamp.ToShortDateString() + " " + timestamp.ToLongTimeString();
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }

            return date;
        }
        public static string GetRevisionMarkerWithExtension(string filename)
        {
            string revMarker = "";
            int start = filename.LastIndexOf("{Rev ");
            if (start > 0)
            {
                // Takes the rest of the name, so the result includes the extension.
                revMarker = filename.Substring(start);
            }

            // Checked second, so a Lck marker anywhere wins over a later Rev one; a marker at
            // index 0 is ignored in both checks.
            start = filename.LastIndexOf("{Lck ");
            if (start > 0)
            {
                revMarker = filename.Substring(start);
            }

            return revMarker;
        }
        public static string GetFullExtension(string revisionFile)
        {
            string extension = "";
            string revMarker = RevisionFilename.GetRevisionMarkerWithExtension(revisionFile);
            if (revMarker.Length > 0)
            {
                int start = revMarker.IndexOf("}.");
                if (start >= 0)
                {
                    // Starts at the dot after the closing brace, so "}.doc.gz" yields ".doc.gz";
                    // no marker or no dot after it yields "".
                    extension = revMarker.Substring(start + 1);
                }
            }
            return extension;
        }
        public static string GenerateUniqueDocumentName(string revisionFilename)
        {
            string revFilename = Utilities.GetOriginalDocumentFilename(revisionFilename);
            // Produces "name {YYYY;MM;DD hh;mm;ss AM}.ext" beside the original, using the marker's
            // time or the current time.
            string newRevFilename = Path.GetFileNameWithoutExtension(revFilename) + " " + 
                RevisionFilename.GenerateRevisionMarker(false, RevisionFilename.GenerateDateTime(revisionFilename), false) + 
                Path.GetExtension(revFilename);
            return Path.Combine(Path.GetDirectoryName(revFilename), newRevFilename);
        }
        public static string GenerateRevisionStorageLocation(Document document)
        {
            return GenerateRevisionStorageLocation(document.RevisionStorageLocation, document.GetSubfolder());
        }
        public static string GenerateRevisionStorageLocation(Subfolder folder)
        {
            return GenerateRevisionStorageLocation(folder.RevisionStorageLocation, folder);
        }
        public static string GenerateRevisionStorageLocation(RevisionStorageLocation storageLocation, Subfolder folder)
        {
            string location = "";
            switch (storageLocation)
            {
                case RevisionStorageLocation.Library:
                    string watchItemFullFilename = folder.GetWatchItem().FullFilename;
                    string watchContainer = RevisionFilename.GenerateLibraryWatchContainer(watchItemFullFilename);
                    string archiveRoot = folder.GetLibrary().Location;
                    string watchPath = folder.GetWatchItem().WatchPath;
                    // Requires folder.FullPath to begin with watchPath; the remainder is the
                    // relative subtree, or empty for the watch root itself.
                    string subtree = folder.FullPath.Substring(watchPath.Length).Trim(Path.DirectorySeparatorChar);
                    // Revisions go under the library root in one flattened folder per watch item,
                    // then mirror the subfolder tree.
                    location = Path.Combine(archiveRoot, watchContainer);
                    if (subtree.Length > 0)
                    {
                        location = Path.Combine(location, subtree);
                    }
                    break;
                case RevisionStorageLocation.DocumentDirectory:
                    location = folder.FullPath + @"\" + ".Backups";
                    break;
            }
            // Any other storage setting leaves the location empty.
            return location;
        }

        ///////////////////////////////////////////////////////////////////////////
        ///// Compression

        internal bool IsPacked()
        {
            string original = Utilities.GetOriginalDocumentFilename(FullFilename);
            string extension = GetFullExtension(FullFilename);
            // Treated as packed when the name from Utilities.GetOriginalDocumentFilename does not
            // end with the full extension after the marker.
            return !original.EndsWith(extension);
        }
        internal bool IsPacked(Compression type)
        {
            // Also needs the last extension to match the one FileIO gives for this compression
            // type, compared case-sensitively.
            if (IsPacked() && String.Compare(Path.GetExtension(FullFilename), FileIO.GetCompressionExtension(type)) == 0)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return FullFilename;
        }
    }
}
