/*
 * Tracks one local file through checking for an update, downloading it, unpacking it and
 * installing it from a server. Its paths are derived from the local file name, an update folder
 * and an optional special sub-path. A per-file update-info INI, fetched through HttpConnection,
 * supplies the remote source, the archive target and the date. State that must outlive the
 * instance lives in a shared cache Ini, under a section named by the local update-info file path.
 * Callers run DownloadUpdateInfo first, which attaches the cache and loads the info, then
 * DownloadUpdate, ExtractUpdate and InstallUpdate. UpdateStatusInfo compares the local file's
 * write time with the info date to set InfoStatus.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

namespace CyroRen.Utilities
{
    public class FtpWebUpdateFile
    {
        /// <summary>
        /// File name or rooted path of the file being updated; its name without extension also
        /// names both update-info files.
        /// </summary>
        private string mLocalFile;
        /// <summary>
        /// An empty string means no special sub-path. Length is read on every path property, so
        /// this must not be null.
        /// </summary>
        private string mLocalUpdateSpecialPath;
        private string mLocalUpdatePath;
        private UpdateStatus mInfoStatus;

        /// <summary>
        /// Stays null until DownloadUpdateInfo or DownloadUpdate attaches it; until then every
        /// Cache getter reports false and every Cache setter does nothing.
        /// </summary>
        private Ini mLocalUpdateInfoCache;
        /// <summary>
        /// Set only for the duration of the private Download, so that forwarded events reach the
        /// caller of that download alone.
        /// </summary>
        private DownloadProgressEvent mCallback;
        /// <summary>
        /// Filled through ref by MZip.ExtractZip in ExtractUpdate and consumed by InstallUpdate.
        /// </summary>
        private List<string> mExtractedFiles = new List<string>();
        /// <summary>
        /// Replaced by an Ini read from LocalUpdateInfoFilename when DownloadUpdateInfo or
        /// ResetUpdateSpecialPath runs.
        /// </summary>
        private Ini mUpdateInfo = new Ini();

        // Delegate for reporting progress of long-term process to GUI interface
        public delegate void DownloadProgressEvent(FtpWebUpdateFile file, string filename, string message, int percentageComplete);

        public string Name
        {
            get
            {
                // Special path "mods" and local file "Game.dll" give MPath.PathCombine("mods",
                // "Game"); with no special path the result is just "Game".
                if (mLocalUpdateSpecialPath.Length > 0)
                {
                    return MPath.PathCombine(mLocalUpdateSpecialPath, Path.GetFileNameWithoutExtension(mLocalFile));
                }
                else
                {
                    return Path.GetFileNameWithoutExtension(mLocalFile);
                }
            }
        }

        /// <summary>
        /// Local Zip file of Bin archive
        /// </summary>
        public string LocalArchiveFile
        {
            get
            {
                //using special path?
                string path = mLocalUpdatePath;
                if (mLocalUpdateSpecialPath.Length > 0)
                {
                    path = MPath.PathCombine(mLocalUpdatePath, mLocalUpdateSpecialPath);
                }

                //performing full installation? move it to the 'root' of the game directory
                path = MPath.PathCombine(path, "FHRoot");
                // The archive path is the update path, then the special path, then "FHRoot", then
                // the Target value from the info file.
                string archiveFile = MPath.PathCombine(path, InfoTarget);
                // Target comes from the downloaded info file, so the resolved path is checked: a
                // Target like "..\x.zip" resolves outside FHRoot and throws before any folder is
                // made or download starts.
                if (!IsWithinFolder(path, archiveFile))
                {
                    throw new InvalidOperationException("Update target lies outside of the update folder: " + InfoTarget);
                }
                return archiveFile;
            }
        }

        private static bool IsWithinFolder(string folder, string file)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(file).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return String.Equals(full, root, StringComparison.OrdinalIgnoreCase) ||
                full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Files decompressed from archive
        /// </summary>
        public List<string> ExtractedFiles
        {
            get { return mExtractedFiles; }
            set { mExtractedFiles = value; }
        }

        /// <summary>
        /// Local updated Bin file
        /// </summary>
        public string LocalBinFile
        {
            get
            {
                // A rooted local file is used as it is, and the update folders are ignored.
                if (!Path.IsPathRooted(mLocalFile))
                {
                    string path = mLocalUpdatePath;
                    if (mLocalUpdateSpecialPath.Length > 0)
                    {
                        path = MPath.PathCombine(mLocalUpdatePath, mLocalUpdateSpecialPath);
                    }
                    return MPath.PathCombine(path, mLocalFile);
                }
                else
                {
                    return mLocalFile;
                }
            }
        }

        public string RemoteFile
        {
            get
            {
                return InfoSource;
            }
        }

        public string LocalUpdateSpecialPath
        {
            get { return mLocalUpdateSpecialPath; }
            set { mLocalUpdateSpecialPath = value; }
        }

        public string LocalUpdatePath
        {
            get { return mLocalUpdatePath; }
            set { mLocalUpdatePath = value; }
        }

        /// <summary>
        /// Local UpdateInfo File name
        /// </summary>
        public string LocalUpdateInfoFilename
        {
            get
            {
                //using special path?
                string path = mLocalUpdatePath;
                if (mLocalUpdateSpecialPath.Length > 0)
                {
                    path = MPath.PathCombine(mLocalUpdatePath, mLocalUpdateSpecialPath);
                }
                return String.Format("{0}\\{1}_updateInfo.txt", path, Path.GetFileNameWithoutExtension(mLocalFile));
            }
        }

        /// <summary>
        /// Remote UpdateInfo File name
        /// </summary>
        public string RemoteUpdateInfoFilename
        {
            get
            {
                //using special path?
                if (mLocalUpdateSpecialPath.Length > 0)
                {
                    // The remote name is relative to the connection's remote folder and uses a
                    // forward slash, as in "mods/Game_updateInfo.txt".
                    return String.Format("{0}/{1}_updateInfo.txt", mLocalUpdateSpecialPath, Path.GetFileNameWithoutExtension(mLocalFile));
                }
                else
                {
                    return String.Format("{0}_updateInfo.txt", Path.GetFileNameWithoutExtension(mLocalFile));
                }
            }
        }

        public Ini UpdateInfo
        {
            get { return mUpdateInfo; }
            set { mUpdateInfo = value; }
        }

        /// <summary>
        /// From UpdateInfo file
        /// </summary>
        public string InfoName
        {
            get
            {
                // The placeholder text is returned until an info file with this key has been
                // loaded.
                return mUpdateInfo.GetString("DownloadInfo", "Name", "Downloading info...");
            }
        }

        /// <summary>
        /// From UpdateInfo file
        /// </summary>
        public string InfoDate
        {
            get
            {
                // The Date value is expected to be a number; the placeholder is not one, so
                // UpdateStatusInfo's conversion fails and its catch marks an update as available.
                return mUpdateInfo.GetString("DownloadInfo", "Date", "Downloading info...");
            }
        }

        public DateTime InfoDateTime
        {
            get
            {
                // This fixed date is returned when Date cannot be converted. A missing Date reads
                // as "0" and converts to file-time zero instead of this fallback.
                DateTime time = new DateTime(2005, 05, 01);

                try
                {
                    long l = Convert.ToInt64(mUpdateInfo.GetString("DownloadInfo", "Date", "0"));
                    // Date holds a Windows file time: 100-nanosecond ticks in UTC.
                    time = DateTime.FromFileTimeUtc(l);
                }
                catch (Exception e)
                {
                    e.ToString();
                }

                return time;
            }
        }

        /// <summary>
        /// From UpdateInfo file
        /// </summary>
        public string InfoVersion
        {
            get
            {
                return mUpdateInfo.GetString("DownloadInfo", "Version", "Downloading info...");
            }
        }

        /// <summary>
        /// From UpdateInfo file
        /// </summary>
        public string InfoInfo
        {
            get
            {
                return mUpdateInfo.GetString("DownloadInfo", "Info", "");
            }
        }

        /// <summary>
        /// From UpdateInfo file
        /// </summary>
        public string InfoSource
        {
            get
            {
                return MPath.PathPCToUnix(mUpdateInfo.GetString("DownloadInfo", "Source", ""));
            }
        }

        /// <summary>
        /// From UpdateInfo file
        /// </summary>
        public string InfoTarget
        {
            get
            {
                return MPath.PathPCToUnix(mUpdateInfo.GetString("DownloadInfo", "Target", ""));
            }
        }

        /// <summary>
        /// From UpdateInfo file
        /// </summary>
        public bool InfoAutoInstall
        {
            get
            {
                // Convert.ToBoolean accepts only "True" or "False", ignoring case; any other text
                // throws FormatException to the caller.
                return Convert.ToBoolean(mUpdateInfo.GetString("DownloadInfo", "AutoInstall", "False"));
            }
        }

        public UpdateStatus InfoStatus
        {
            get { return mInfoStatus; }
            set { mInfoStatus = value; }
        }

        public Ini LocalUpdateInfoCache
        {
            get { return mLocalUpdateInfoCache; }
        }

        public bool CacheInfoDownloaded
        {
            get
            {
                //cache is valid, file exists, status
                return ((mLocalUpdateInfoCache != null) &&
                                    (File.Exists(LocalUpdateInfoFilename)) &&
                                    (Convert.ToBoolean(mLocalUpdateInfoCache.GetString(LocalUpdateInfoFilename, "InfoDownloaded", "False"))));
            }

            set
            {
                if (mLocalUpdateInfoCache != null)
                {
                    mLocalUpdateInfoCache.PutString(LocalUpdateInfoFilename, "InfoDownloaded", value.ToString());
                }
            }
        }

        public string CacheInfoServerTimestamp
        {
            get
            {
                //cache is valid, file exists, status
                return (mLocalUpdateInfoCache != null) ?
                                    mLocalUpdateInfoCache.GetString(LocalUpdateInfoFilename, "InfoServerTimestamp", ""): "";
            }

            set
            {
                if (mLocalUpdateInfoCache != null)
                {
                    mLocalUpdateInfoCache.PutString(LocalUpdateInfoFilename, "InfoServerTimestamp", value);
                }
            }
        }

        public bool CacheDownloaded
        {
            get
            {
                //File actually exists
                return ((mLocalUpdateInfoCache != null) &&
                    (Convert.ToBoolean(mLocalUpdateInfoCache.GetString(LocalUpdateInfoFilename, "Downloaded", "False"))));
            }

            set
            {
                if (mLocalUpdateInfoCache != null)
                {
                    mLocalUpdateInfoCache.PutString(LocalUpdateInfoFilename, "Downloaded", value.ToString());
                }
            }
        }

        public bool CacheInstalled
        {
            get
            {
                return ((mLocalUpdateInfoCache != null) &&
                    (Convert.ToBoolean(mLocalUpdateInfoCache.GetString(LocalUpdateInfoFilename, "Installed", "False"))));
            }

            set
            {
                if (mLocalUpdateInfoCache != null)
                {
                    mLocalUpdateInfoCache.PutString(LocalUpdateInfoFilename, "Installed", value.ToString());
                }
            }
        }

        public bool CacheRemoteInfoExists
        {
            get
            {
                // Unlike the other flags, a missing key reads as true here, so a file that was
                // never checked counts as existing once a cache is attached.
                return ((mLocalUpdateInfoCache != null) &&
                    (Convert.ToBoolean(mLocalUpdateInfoCache.GetString(LocalUpdateInfoFilename, "Exists", "true"))));
            }

            set
            {
                if (mLocalUpdateInfoCache != null)
                {
                    mLocalUpdateInfoCache.PutString(LocalUpdateInfoFilename, "Exists", value.ToString());
                }
            }
        }

        public bool CacheInfoOutOfDate(string serverTimestamp)
        {
            // A plain string comparison: "0" and "" count as different.
            return (CacheInfoServerTimestamp != serverTimestamp);
        }

        public bool CacheShowLatestInUpdateWindow
        {
            get
            {
                // Returns true unless a stored lastUpdate value equals the cached server
                // timestamp; with no cache or no key it is always true.
                if (mLocalUpdateInfoCache != null &&
                    mLocalUpdateInfoCache.KeyExist(LocalUpdateInfoFilename, "lastUpdate") == true)
                {
                    return mLocalUpdateInfoCache.GetString(LocalUpdateInfoFilename, "lastUpdate") != CacheInfoServerTimestamp;
                }

                return true;
            }
        }

        public bool CacheShowInUpdateWindow
        {
            get { return CacheInstalled == false; }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="localFile"></param>
        /// <param name="localUpdatePath"></param>
        /// <param name="localUpdateSpecialPath"></param>
        public FtpWebUpdateFile(string localFile, string localUpdatePath, string localUpdateSpecialPath)
        {
            mLocalFile = localFile;
            mLocalUpdatePath = localUpdatePath;
            mLocalUpdateSpecialPath = localUpdateSpecialPath;
        }

        /// <summary>
        /// Changing the special path moves every derived path, so the info is reloaded from the
        /// info file at its new location, and cache entries are then read under the new section
        /// name.
        /// </summary>
        public void ResetUpdateSpecialPath(string newSpecialPath)
        {
            mLocalUpdateSpecialPath = newSpecialPath;
            mUpdateInfo = new Ini(LocalUpdateInfoFilename);
        }

        public override string ToString()
        {
            //Just return our name
            return Name;
        }

        /// <summary>
        /// Read UpdateInfo file from server
        /// </summary>
        /// <param name="ftp"></param>
        public bool DownloadUpdateInfo(HttpConnection ftp, Ini localUpdateCache, DownloadProgressEvent callback)
        {
            // Stored on the instance so that the Cache properties and UpdateStatusInfo use this
            // cache from now on.
            mLocalUpdateInfoCache = localUpdateCache;

            //Make our directories for this path on our local machine
            MPath.CreateDirRecursive(Path.GetDirectoryName(LocalUpdateInfoFilename), "\\");
            // The folder for the local info file is created, and MPath is asked to give Normal
            // attributes to the files in it.
            MPath.SetAttributesRecursive(Path.GetDirectoryName(LocalUpdateInfoFilename), "*.*", FileAttributes.Normal);

            //If we cant get it no sweat, just move along
            try
            {
                // A GET of the remote info file is made only to read its Last-Modified time as a
                // UTC file time. Any failure, including an unreachable server, goes to the catch.
                long fileTime = ftp.GetFileTimeStamp(RemoteUpdateInfoFilename).ToFileTimeUtc();
                // The cached copy is reused only if it was downloaded and the cached timestamp is
                // not older than the server's. For example, cached 120 and server 100 reuse it;
                // cached 100 and server 120 download again.
                long serverTimestamp = GetInfoServerTimestampUtc();
                CacheRemoteInfoExists = true;

                //UpdateInfo file date here...
                if (CacheInfoDownloaded == true && serverTimestamp >= fileTime)
                {
                    //Ini in cache is valid, be sneaky...
                    mUpdateInfo = new Ini(LocalUpdateInfoFilename);
                    UpdateStatusInfo(true, callback);
                }
                else
                {
                    //Our file date and size set to last updated so we can tell if we have it or not...
                    Download(ftp, RemoteUpdateInfoFilename, LocalUpdateInfoFilename, null);
                    // New info means any earlier archive or install belongs to an older version,
                    // so those flags are reset.
                    CacheDownloaded = false;
                    CacheInfoDownloaded = true;
                    CacheInstalled = false;
                    mUpdateInfo = new Ini(LocalUpdateInfoFilename);
                    UpdateStatusInfo(true, callback);

                    // this lets you know when an update has happened
                    CacheInfoServerTimestamp = fileTime.ToString();
                }

                CacheInfoDownloaded = true;
            }
            catch (Exception exception)
            {
                exception.ToString();
                // Any failure makes the file count as up to date, with no remote info, so callers
                // see nothing to update; false tells them the check did not complete.
                InfoStatus = UpdateStatus.UpToDate;
                CacheRemoteInfoExists = false;
                return false;
            }

            return true;
        }

        private long GetInfoServerTimestampUtc()
        {
            long ret = 0;

            try
            {
                // The first form is an integer file time, as written by DownloadUpdateInfo; empty
                // or non-numeric text throws and falls to the catch.
                ret = Convert.ToInt64(CacheInfoServerTimestamp);
            }
            catch
            {
                if (CacheInfoServerTimestamp.Length > 0)
                {
                    try
                    {
                        // The second form is US date text in "M/d/yyyy h:mm:ss tt" form. Text that
                        // GetDateTimeUS cannot parse comes back as its fallback date instead of
                        // throwing.
                        ret = GetDateTimeUS(CacheInfoServerTimestamp).ToFileTimeUtc();
                    }
                    catch
                    {
                        ret = 0;
                    }
                }
            }

            // An empty or unreadable timestamp gives 0, so any positive server time counts as
            // newer.
            return ret;
        }

        /// <summary>
        /// Determines whether an update is available, downloaded,  or otherwise - can be used for any file
        /// and updateInfo files of a given file name...
        /// </summary>
        public void UpdateStatusInfo(bool checkBinary, DownloadProgressEvent callback)
        {
            try
            {
                //What is our current Bin file date?
                FileInfo fileInfo = new FileInfo(LocalBinFile);
                // A missing local file always means an update is available, whatever the info
                // says.
                if (fileInfo.Exists)
                {
                    //Get dates/times to compare
                    long currentFileDate = fileInfo.LastWriteTime.ToFileTimeUtc();
                    // Any failure in this block, such as a non-numeric Date, lands in the catch
                    // and marks an update as available.
                    long remoteFileDate = Convert.ToInt64(InfoDate);

                    // The file is out of date when its write time, as a file time, is strictly
                    // earlier than Date (130 against 140), and an equal time counts as current.
                    // The branches are checked in order: installed, then downloaded with extracted
                    // files present, then info downloaded. If none holds, InfoStatus keeps its
                    // previous value.
                    if (IsOutOfDate(currentFileDate, remoteFileDate))
                    {
                        //New versions were detected on the server that correspond to this file...
                        if (CacheInstalled)
                        {
                            //we may have installed, but some other program said another version of this file is available 
                            //so make it show up as available and installed in the list
                            InfoStatus = UpdateStatus.UpdateAvailable;

                            if (callback != null)
                            {
                                callback(this, LocalUpdateInfoFilename, "Need to reinstall", 100);
                            }
                        }
                        else if (CacheDownloaded && ExtractedFiles.Count > 0)
                        {
                            //we need to update this file to the lastest version...
                            InfoStatus = UpdateStatus.ReadyToInstall;

                            if (callback != null)
                            {
                                callback(this, LocalUpdateInfoFilename, "Ready to install", 100);
                            }
                        }
                        else if (CacheInfoDownloaded)
                        {
                            InfoStatus = UpdateStatus.UpdateAvailable;

                            if (callback != null)
                            {
                                callback(this, LocalUpdateInfoFilename, "Update Available", 100);
                            }
                        }
                    }
                    else
                    {
                        //we have the latest...
                        InfoStatus = UpdateStatus.UpToDate;
                    }
                }
                else
                {
                    //Dude we dont even have the file, therefore we can udpdate ;)  we will say that...
                    InfoStatus = UpdateStatus.UpdateAvailable;

                    if (callback != null)
                    {
                        callback(this, LocalUpdateInfoFilename, "Update Available", 100);
                    }
                }
            }
            catch
            {
                //either way it says we need to update, lets makes sure we now have it cached (this is because Updater can also check this file and say its up to date...)
                InfoStatus = UpdateStatus.UpdateAvailable;

                if (callback != null)
                {
                    callback(this, LocalUpdateInfoFilename, "Update Available", 100);
                }
            }
        }

        private bool IsOutOfDate(long currentTime, long remoteTime)
        {
            return (currentTime < remoteTime);
        }

        public static DateTime GetDateTimeUS(string time)
        {
            try
            {
                // The en-US culture is set up with explicit patterns so parsing does not depend on
                // the machine's culture; dates are read month first, as in "M/d/yyyy".
                System.Globalization.CultureInfo ctr = new System.Globalization.CultureInfo("en-US");
                ctr.DateTimeFormat.TimeSeparator = ":";
                ctr.DateTimeFormat.ShortTimePattern = "h:mm:ss tt";
                ctr.DateTimeFormat.AMDesignator = "AM";
                ctr.DateTimeFormat.PMDesignator = "PM";
                ctr.DateTimeFormat.ShortDatePattern = "M/d/yyyy";
                ctr.DateTimeFormat.DateSeparator = "/";
                ctr.DateTimeFormat.LongDatePattern = "dddd, MMMM dd, yyyy";
                ctr.DateTimeFormat.FullDateTimePattern = "dddd, MMMM dd, yyyy h:mm:ss tt";
                ctr.DateTimeFormat.LongTimePattern = "h:mm:ss tt";
                return DateTime.Parse(time, ctr.DateTimeFormat);
            }
            catch
            {
                // Any parse failure returns the same fixed date that InfoDateTime falls back to,
                // instead of throwing.
                return new DateTime(2005, 05, 01);
            }
        }

        public string GetLocalBinVersion()
        {
            string version = "";

            try
            {
                // GetAssemblyName reads the file's assembly identity; a missing file or a file
                // that is not an assembly throws, and the result stays "".
                AssemblyName localBin = AssemblyName.GetAssemblyName(LocalBinFile);
                if (localBin != null)
                {
                    string[] entries = localBin.FullName.Split(",".ToCharArray());
                    if (entries != null)
                    {
                        foreach (string s in entries)
                        {
                            if (s.ToLower().IndexOf("version") != -1)
                            {
                                //Just strip out the junk to get the version
                                version = s.ToLower().Replace("version=", "");
                                version = version.Trim();
                            }
                        }
                    }
                }
            }
            catch
            {
                //no big deal here, if we dont have it we dont have it...
            }

            return version;
        }

        public DateTime GetLocalBinTimestamp()
        {
            FileInfo fileInfo = new FileInfo(LocalBinFile);
            if (fileInfo.Exists)
            {
                return fileInfo.LastWriteTime;
            }
            else
            {
                // A missing file gives a far-past placeholder that is earlier than any real write
                // time.
                return new DateTime(1000, 1, 1);
            }
        }

        /// <summary>
        /// Downloads update to archive file in local update directory
        /// </summary>
        /// <param name="ftp"></param>
        /// <param name="localUpdateCache"></param>
        /// <param name="callback"></param>
        public bool DownloadUpdate(HttpConnection ftp, Ini localUpdateCache, DownloadProgressEvent callback)
        {
            // LocalArchiveFile is evaluated in the next step, outside the try, so a target outside
            // the update folder throws InvalidOperationException to the caller instead of being
            // reported here.
            mLocalUpdateInfoCache = localUpdateCache;

            //Make our directories for this path on our local machine
            MPath.CreateDirRecursive(Path.GetDirectoryName(LocalArchiveFile), "\\");
            MPath.SetAttributesRecursive(Path.GetDirectoryName(LocalUpdateInfoFilename), "*.*", System.IO.FileAttributes.Normal);

            try
            {
                // An empty Source means there is nothing to fetch; the exception thrown for it is
                // caught below and reported like a failed download.
                if (RemoteFile.Length > 0)
                {
                    //Download it baby!
                    Download(ftp, RemoteFile, LocalArchiveFile, callback);

                    // These flags are set only after HttpConnection.Download has moved the
                    // complete file into place.
                    CacheDownloaded = true;
                    InfoStatus = UpdateStatus.ReadyToInstall;
                }
                else
                {
                    throw (new Exception(mLocalFile + " does not have a correct remote file name!  Delete updates and try again."));
                }
            }
            catch (Exception e)
            {
                // The error is shown to the user and false is returned; nothing is rethrown.
                WELRINORResponse.MWResponse.TellError("Could not download:" + RemoteFile, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The handler is subscribed for this call only, and the finally removes it even on
        /// failure, so later downloads through the same connection do not report to this file. A
        /// new delegate built from the same method and target compares equal, so the removal
        /// matches the one added.
        /// </summary>
        private void Download(HttpConnection ftp, string remoteFile, string localFile, DownloadProgressEvent callback)
        {
            //this is to only store the callback for the duration of the download...
            mCallback = callback;
            ftp.MessageReceived += new HttpConnectionEventHandler(ftp_MessageReceived);
            try
            {
                ftp.Download(remoteFile, localFile);
            }
            finally
            {
                mCallback = null;
                ftp.MessageReceived -= new HttpConnectionEventHandler(ftp_MessageReceived);
            }
        }

        private void ftp_DownloadStatusChanged(object sender, Solvovex.Software.Networking.FileDownloadStatusChangedEventArgs e)
        {
            if (mCallback != null)
            {
                // Forwards the message with an empty file name and a fixed 100 percent.
                InfoStatus = UpdateStatus.Downloading;
                mCallback(this, "", e.Message, 100);
            }
        }

        private void ftp_DownloadCompleted(object sender, Solvovex.Software.Networking.FileDownloadCompletedEventArgs e)
        {
            if (mCallback != null)
            {
                //our target file is done...
                InfoStatus = UpdateStatus.ReadyToInstall;
                // Reports the archive path as finished and sets ReadyToInstall.
                mCallback(this, LocalArchiveFile, "Download Complete", 100);
            }
        }

        private void ftp_DownloadProgressChanged(object sender, Solvovex.Software.Networking.FileDownloadProgressChangedEventArgs e)
        {
            if (mCallback != null)
            {
                InfoStatus = UpdateStatus.Downloading;

                // Forwards the event's own percentage against the archive path.
                mCallback(this, LocalArchiveFile, "Downloading", e.ProgressPercentage);
            }
        }

        private void ftp_MessageReceived(object sender, HttpConnectionEventArgs e)
        {
            if (mCallback != null)
            {
                //Dude we are downloading if we get a message back from downlaoding...
                InfoStatus = UpdateStatus.Downloading;

                // Only messages that carry a local file name are forwarded; the final status and
                // timing lines from HttpConnection.Download use the one-argument form.
                if (e.LocalFile != null && e.LocalFile.Length > 0)
                {
                    mCallback(this, e.LocalFile, e.Message, e.Percentage);
                }
            }
        }

        /// <summary>
        /// Extracts files to update dir
        /// </summary>
        /// <returns></returns>
		public bool ExtractUpdate(bool deleteArchive, DownloadProgressEvent callback)
        {
            //just a status update, because it can take a while
            if (callback != null)
            {
                // Sent before extraction starts, so listeners can show that work is under way.
                callback(this, LocalUpdateInfoFilename, "Extracting update...", 100);
            }

            //Extract it!
            if (MZip.ExtractZip(LocalArchiveFile, Path.GetDirectoryName(LocalArchiveFile), ref mExtractedFiles))
            {
                //set date/time of bin files in archive to be that of the update info date...
                try
                {
                    // Each extracted file gets the info date as its write time. An error here
                    // silently stops stamping the remaining files, and extraction still counts as
                    // successful.
                    foreach (string file in mExtractedFiles)
                    {
                        File.SetLastWriteTime(file, InfoDateTime);
                    }
                }
                catch
                {
                }

                //inform everyone its extracted
                if (callback != null)
                {
                    callback(this, LocalUpdateInfoFilename, "Extracting Complete", 100);
                }

                //Delete archive if we have it extracted
                if (deleteArchive == true)
                {
                    // The archive is removed only after a successful extraction.
                    File.Delete(LocalArchiveFile);
                }

                //we have extracted it.   inform everyone else of that too...
                if (callback != null)
                {
                    callback(this, LocalUpdateInfoFilename, "Ready to install", 100);
                }

                return true;
            }
            else
            {
                //we dont have our damn files, reset our update info to know we are outdated (so it will try again right away)
                InfoStatus = UpdateStatus.UpdateAvailable;

                //inform everyone so the list is refreshed, etc...
                if (callback != null)
                {
                    // On failure the status returns to UpdateAvailable, so the file is offered for
                    // download again.
                    callback(this, LocalUpdateInfoFilename, "Update corrupt or missing!", 100);
                }

                return false;
            }
        }

        internal bool InstallUpdate()
        {
            try
            {
                foreach (string file in mExtractedFiles)
                {
                    // Only the file name is kept, so files from archive subfolders all land flat
                    // in LocalBinFile's folder, overwriting existing files.
                    string newPath = MPath.PathCombine(Path.GetDirectoryName(LocalBinFile), Path.GetFileName(file));
                    //Copy them ;)
                    if (File.Exists(file))
                    {
                        File.Copy(file, newPath, true);
                        // The extracted copy is removed after copying. The list is not cleared, so
                        // a second run finds these paths missing and skips them.
                        File.Delete(file);
                    }
                }

                //its current
                InfoStatus = UpdateStatus.UpToDate;
            }
            catch (Exception e)
            {
                // Any failure is shown with its stack trace and returns false; files copied before
                // the failure stay in place.
                WELRINORResponse.MWResponse.TellError("Could not install update", e.Message, e.StackTrace);
                return false;
            }

            return true;
        }

        public enum UpdateStatus
        {
            UpdateAvailable = 0,
            Downloading = 1,
            ReadyToInstall = 2,
            Installing = 3,
            Updated = 4,
            UpToDate = 5,
        }
    }   //End of Class FTPWebUpdateFile ---------------------------------
}   //End of Namespace ----------------------------------------------
