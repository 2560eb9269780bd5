/*
 * Works out the library and watch folders from paths that contain a segment built from the drive
 * letter plus "~", such as "D~" on drive D:. GetLibraryRoot and IsFileHamsterSystemPath build that
 * marker from the path's own root. GetLibraryIOPath returns the text before the marker,
 * GetWatchIOPath adds the next path segment to that, and IsWithinSubFolder checks whether anything
 * lies below the watch folder.
 */
using System;
using System.IO;

namespace ZalriNix
{
    public class FileHamsterFilename
    {
        public static string GetLibraryIOPath(string filename)
        {
            if (IsFileHamsterSystemPath(filename))
            {
                string root = GetLibraryRoot(filename);
                // Example: for "D:\Stuff\D~\Watch\f.txt" the root is "D~", found at index 9, so
                // the text before it is "D:\Stuff\", which trims to "D:\Stuff".
                string libraryIOPath = filename.Substring(0, filename.IndexOf(root));
                return libraryIOPath.TrimEnd("\\".ToCharArray());
            }
            else if (IsLibrary(filename))
            {
                return Path.GetDirectoryName(filename);
            }
            return "";
        }

        internal static string GetWatchIOPath(string filename)
        {
            if (IsFileHamsterSystemPath(filename))
            {
                string libraryIOPath = FileHamsterFilename.GetLibraryIOPath(filename);
                int index = libraryIOPath.Length + 1;
                // Continuing that example, index 9 is just past the backslash and the next
                // backslash is at 11, so the segment is "D~" and the result is "D:\Stuff\D~". With
                // no later backslash, IndexOf gives -1 and Substring throws.
                int length = filename.IndexOf("\\", index) - index;
                string watchFolder = filename.Substring(index, length).TrimEnd("\\".ToCharArray());
                return libraryIOPath + "\\" + watchFolder;
            }
            return "";
        }

        public static bool IsFileHamsterSystemPath(string filename)
        {
            if (Path.IsPathRooted(filename))
            {
                // "C:\" becomes "C:" and then "C", and the test is a plain substring search for
                // "C~" anywhere in the path.
                string root = Path.GetPathRoot(filename).TrimEnd("\\".ToCharArray());
                root = root.Replace(":", "");
                return filename.Contains(root + "~");
            }
            return false;
        }


        public static string GetLibraryRoot(string filename)
        {
            if(Path.IsPathRooted(filename))
                return Path.GetPathRoot(filename).TrimEnd("\\".ToCharArray()).Replace(":","") + "~";
            return "";
        }

        public static bool IsLibrary(string filename)
        {
            return filename.EndsWith("Library.info", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// True when the file lies below a subfolder of its watch folder rather than directly in
        /// it. A path with no watch folder, or any exception, gives false.
        /// </summary>
        internal static bool IsWithinSubFolder(string optionsFilename)
        {
            try
            {
                string watchRoot = FileHamsterFilename.GetWatchIOPath(optionsFilename);
                if (watchRoot.Length == 0)
                    return false;
                string s = optionsFilename.Substring(watchRoot.Length);
                // For "...\D~\Watch\f.txt" the rest is "\Watch\f.txt" and r is "\Watch", so the
                // result is true; for "...\D~\f.txt" r is empty.
                string r = s.Substring(0, s.LastIndexOf("\\"));
                return r.Length > 0;
            }
            catch
            {
                // no watch root, so it's in the library root itself, and impossibly wrong to suggest it could be in a subfolder.
                return false;
            }
        }
    }
}
