/*
 * Static path helpers with no shared state: turn a mapped drive path into a file URI by asking WMI
 * for the drive's network share, join two paths with one chosen separator after normalizing their
 * slashes, add or remove a directory access rule, and apply file attributes down a directory tree.
 * PathCombine relies on PathPCToUnix and PathUnixToPC; the other methods stand alone.
 */
#region Using Statements

using System;
using System.IO;
using System.Management;
using System.Security.AccessControl;

#endregion

namespace CyroRen.Utilities
{
    /// <summary>
    /// MPath object, work with paths to manipulate them and ensure they are formatted
    /// in a certain way, work with file and directory names, based on PathUnixToPC and
    /// PathPCToUnix.
    /// </summary>
    public class MPath
    {
        public static string GetUNCPath( string sFilePath )
        {
            try
            {
                if (sFilePath == String.Empty || sFilePath.IndexOf(":") > 1)
                {
                    return sFilePath;
                }

                // A path already in UNC form needs no lookup; Uri renders it as a file URI string.
                if (sFilePath.StartsWith(@"\\"))
                {
                    Uri uri = new Uri( sFilePath );
                    return uri.ToString();
                }

                // The first two characters, such as "E:", are the drive name to look up;
                // backslashes and quotes are escaped so they stay inside the WQL string literal.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT RemoteName FROM win32_NetworkConnection WHERE LocalName = '" + sFilePath.Substring( 0, 2 ).Replace( "\\", "\\\\" ).Replace( "'", "\\'" ) + "'");
                // Only the first matching connection is used, because the loop returns on its
                // first pass.
                foreach( ManagementObject mgtObject in searcher.Get() )
                {
                    string uriString = mgtObject["RemoteName"] as string;

                    // Logic was added because if we have E:\some\location\... then our internal files would not work if we send
                    // them as just E:\ since that only points to the drive letter and not the actual sub location.
                    uriString += sFilePath.Substring( 2 );

                    Uri uriPath = new Uri( uriString );
                    return uriPath.ToString();
                }

                // A drive with no network mapping, such as a local disk, matches nothing and falls
                // through here unchanged.
                return sFilePath;
            }
            catch ( Exception ex )
            {
                ex.ToString();
                // Any failure, including a malformed URI or a WMI error, yields the input
                // unchanged rather than throwing.
                return sFilePath;
            }
        }

        #region Path Methods

        /// <summary>
        /// Defaults to Windows backslash separators.
        /// </summary>
        public static string PathCombine( string path1, string path2 )
        {
            return PathCombine( path1, path2, false );
        }

        public static string PathCombine( string path1, string path2, bool unix )
        {
            // If either part is null or empty, the other is returned as given, without slash
            // normalization.
            if ( string.IsNullOrEmpty( path1 ) ) return path2;
            if ( string.IsNullOrEmpty( path2 ) ) return path1;

            string tmpPath1, tmpPath2;
            string slash;
            if ( unix )
            {
                tmpPath1 = MPath.PathPCToUnix( path1 );
                tmpPath2 = MPath.PathPCToUnix( path2 );
                slash = "/";
            }
            else
            {
                tmpPath1 = MPath.PathUnixToPC( path1 );
                tmpPath2 = MPath.PathUnixToPC( path2 );
                slash = "\\";
            }
            // Every trailing separator on the first part and every leading one on the second is
            // removed so exactly one joins them; for example, "a/b/" and "/c" with unix false give
            // "a\b\c".
            tmpPath1 = tmpPath1.TrimEnd( "/\\".ToCharArray() );
            tmpPath2 = tmpPath2.TrimStart( "/\\".ToCharArray() );

            return string.Format( "{0}{2}{1}", tmpPath1, tmpPath2, slash );
        }

        public static string PathPCToUnix( string path )
        {
            return path.Replace("\\", "/");
        } // end PathPCToUnix

        public static string PathUnixToPC( string path )
        {
            return path.Replace("/", "\\");
        } // end PathUnixToPC

        #endregion // Path Methods

        #region File Security

        public static void AddDirectorySecurity( string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType )
        {
            DirectoryInfo dInfo = new DirectoryInfo( FileName );
            // The current ACL is read, changed and written back, so existing rules are kept.
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule( new FileSystemAccessRule( Account, Rights, ControlType ) );
            dInfo.SetAccessControl( dSecurity );
        }

        public static void RemoveDirectorySecurity( string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType )
        {
            DirectoryInfo dInfo = new DirectoryInfo( FileName );
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.RemoveAccessRule( new FileSystemAccessRule( Account, Rights, ControlType ) );
            dInfo.SetAccessControl( dSecurity );
        }

        #endregion

        #region File Methods

        /// <summary>
        /// Returns true when nothing failed, including when the start directory does not exist;
        /// files must match the pattern, but every subdirectory gets the attributes and is visited.
        /// </summary>
        public static bool SetAttributesRecursive( string directoryFullName, string filePattern, System.IO.FileAttributes attributes )
        {
            bool errors = false;
            DirectoryInfo originalDirInfo = new DirectoryInfo( directoryFullName );
            if ( originalDirInfo.Exists )
            {
                try
                {
                    foreach ( System.IO.FileInfo fileInfo in originalDirInfo.GetFiles( filePattern ) )
                    {
                        File.SetAttributes( fileInfo.FullName, attributes );
                    }
                    foreach ( System.IO.DirectoryInfo dirInfo in originalDirInfo.GetDirectories() )
                    {
                        File.SetAttributes( dirInfo.FullName, attributes );
                        // A failure below is recorded, but sibling directories are still
                        // processed.
                        if ( !SetAttributesRecursive(dirInfo.FullName, filePattern, attributes) )
                        {
                            errors = true;
                        }
                    }
                }
                catch
                {
                    // An exception stops the rest of this directory's files and subdirectories and
                    // marks the result false.
                    errors = true;
                }
            }

            return ( !errors ) ? true : false;
        }

        public static void CreateDirRecursive( string directory, string pathSeperator )
        {
            // CreateDirectory also creates any missing parent directories.
            if ( !Directory.Exists( directory ) )
            {
                Directory.CreateDirectory( directory );
            }
        }

        #endregion // File Methods
     } // end Class MPath
} // end Namespace
