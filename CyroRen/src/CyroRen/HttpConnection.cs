/*
 * Downloads files over HTTP from a host, port and remote folder set on the instance, and reads the
 * remote last-modified time of a file. Every request is built by CreateWebRequest from the current
 * port, timeout and credentials, and the default proxy can first be given the user's credentials.
 * Download streams the response into a temporary file, raises MessageReceived with progress, and
 * replaces the target file only once the whole body has arrived. If the stream ends early, the
 * user can choose to retry. GetFileTimeStamp reports a WebException through MessageReceived and
 * then rethrows it unchanged.
 */
using System;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Threading;
using WELRINORResponse = CyroRen.WELRINORResponse;
using CyroRen;

// ////////////////////////////////////////////////////////////////
// WebClient class for download of files from a web server
//
// This class is NOT similar to the WebClient class of the .NetFramework!
// ////////////////////////////////////////////////////////////////
namespace CyroRen
{
    /// <summary>
    /// Each call builds a fresh request from the current field values, so properties can be changed
    /// between calls and the change applies to the next request.
    /// </summary>
    public class HttpConnection
    {
        /// <summary>
        /// When true, CreateWebRequest hands the current user's credentials to the default proxy
        /// before every request.
        /// </summary>
        private bool mDetectProxy;

        private string mUserName = "";
        private string mPassword = "";
        private string mHost = "";
        private int mPort = 80;
        /// <summary>
        /// Placed between Host and the file name whenever a download address is built.
        /// </summary>
        private string mRemoteDirectory = "";
        /// <summary>
        /// Read only by GetLocalDirectoryName; an empty value there means the executing assembly's
        /// folder.
        /// </summary>
        private string mLocalDirectory = "";
        /// <summary>
        /// Passed straight to HttpWebRequest.Timeout in milliseconds, where -1 means waiting
        /// without a limit.
        /// </summary>
        private int mTimeOut = -1;

        public HttpConnection()
        {
        }

        public HttpConnection(string host, int port, string userName, string password)
        {
            mHost = host;
            mPort = port;
            mUserName = userName;
            mPassword = password;
        }

        #region Events

        /// <summary>
        /// Handlers run synchronously on the thread that calls Download or GetFileTimeStamp, once
        /// per received buffer during a download.
        /// </summary>
        public event HttpConnectionEventHandler MessageReceived;

        #endregion

        #region Methods

        /// <summary>
        /// A request goes through WebRequest.DefaultWebProxy (when one applies to its address) to the
        /// resource itself; this lets that proxy log on with the user's credentials.
        /// </summary>
        private void CheckForProxy()
        {
            // This changes process-wide state: every later request that goes through the default
            // proxy sends these credentials, not only the requests from this instance.
            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
        }

        /// <summary>
        /// Create a WebRequest instance for the specified url.
        /// </summary>
        /// <param name="method">WebRequestMethod to be called</param>
        /// <param name="uri">Web url</param>
        /// <returns>Returns an HttpWebRequest instance</returns>
        private HttpWebRequest CreateWebRequest(string method, string uri)
        {
            // Parsing first means a malformed address throws UriFormatException before the proxy
            // is touched or any request object exists.
            Uri serverUri = new Uri(uri);
            if (mDetectProxy)
            {
                CheckForProxy();
            }

            UriBuilder u = new UriBuilder(serverUri);
            // The stored port always wins over the one in the address.
            u.Port = mPort;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(u.Uri);
            webRequest.Method = method;
            // Without keep-alive each request closes its connection, so a retry in Download opens
            // a new connection.
            webRequest.KeepAlive = false;
            webRequest.Timeout = mTimeOut;
            webRequest.UserAgent = "FileHamster Update Client";
            webRequest.Credentials = new NetworkCredential(mUserName, mPassword);
            // Credentials are attached to every request, and PreAuthenticate lets later requests
            // to the same address send them without waiting for a challenge.
            webRequest.PreAuthenticate = true;
            return webRequest;
        }

        private void OnMessageReceived(string message)
        {
            // Nothing happens when no handler is attached; newlines are stripped so each message
            // stays on one line.
            if (MessageReceived != null)
            {
                //Remove any newlines or carriage returns...
                MessageReceived(this, new HttpConnectionEventArgs(message.Replace(Environment.NewLine, string.Empty)));
            }
        }

        /// <summary>
        /// The progress form also carries both file names and a percentage, which FtpWebUpdateFile
        /// uses to decide what to forward.
        /// </summary>
        private void OnMessageReceived(string message, string localFile, string remoteFile, int percentage)
        {
            if (MessageReceived != null)
            {
                //Remove any newlines or carriage returns...
                MessageReceived(this, new HttpConnectionEventArgs(message.Replace(Environment.NewLine, string.Empty), localFile, remoteFile, percentage));
            }
        }

        /// <summary>
        /// When a directory is configured, it is created if missing before it is returned, so
        /// calling this has a side effect on disk.
        /// </summary>
        private string GetLocalDirectoryName()
        {
            string localDirectory = "";
            if (mLocalDirectory.Length > 0)
            {
                if (!Directory.Exists(mLocalDirectory))
                {
                    Directory.CreateDirectory(mLocalDirectory);
                }

                localDirectory = mLocalDirectory;
            }
            else
            {
                localDirectory = GetExecutingAssemblyPath();
            }

            return localDirectory;
        }

        /// <summary>
        /// The message shows the HTTP status code and description when the server answered,
        /// otherwise only the exception text.
        /// </summary>
        private void HandleException(WebException ex)
        {
            if (ex.Response != null)
            {
                // ExceptionDispatchInfo rethrows the same WebException with its original stack
                // trace, so this method never returns normally and callers see the original
                // failure.
                OnMessageReceived(string.Format("Status: {0} {1}", ((HttpWebResponse)ex.Response).StatusCode, ((HttpWebResponse)ex.Response).StatusDescription));
            }
            else
            {
                OnMessageReceived(string.Format("Status: {0}", ex.Message));
            }

            //IMPORTANT
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
        }

        /// <summary>
        /// Checks to see if the path is realtive or is a drive with the path...
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsPathRelative(string path)
        {
            // The pattern matches a word character, a colon and a backslash anywhere in the text:
            // "C:\Games" gives false, "Games\bin" gives true, and because it is unanchored, a
            // "C:\" later in the string also counts as absolute.
            Regex rx = new Regex("\\w:\\\\");
            return !rx.Match(path).Success;
        }

        private static string GetExecutingAssemblyPath()
        {
            // CodeBase is a URI string; wrapping its directory in a Uri and taking LocalPath gives
            // a plain file-system path.
            Uri path = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
            return path.LocalPath;
        }

        #endregion

        #region Properties

        public int Port
        {
            get { return mPort; }
            set { mPort = value; }
        }

        public int TimeOut
        {
            get { return mTimeOut; }
            set { mTimeOut = value; }
        }

        public string LocalDirectory
        {
            get { return mLocalDirectory; }
            set { mLocalDirectory = value; }
        }

        public string RemoteDirectory
        {
            get { return mRemoteDirectory; }
            set { mRemoteDirectory = value; }
        }

        public string Host
        {
            get { return mHost; }
            set { mHost = value; }
        }

        public string Password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }

        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }

        public bool DetectProxy
        {
            get { return mDetectProxy; }
            set { mDetectProxy = value; }
        }

        #endregion

        #region CommandMethods

        /// <summary>
        /// Downloads the specified file from the current folder on the server  
        /// to the folder of the executing assembly.
        /// </summary>
        /// <param name="fileName">File to download</param>
        /// <returns>Void</returns>
        public void Download(string fileName)
        {
            //We want our file in the executing path so we dont have to test against absolute paths...
            Download(fileName, Path.Combine(GetExecutingAssemblyPath(), Path.GetFileName(fileName)));
        }

        /// <summary>
        /// Downloads the specified file from the current folder on the server  
        /// to the given local file, through a temporary file.
        /// </summary>
        /// <param name="fileName">Remote file to download</param>
        /// <param name="localFileName">Local file name to be used</param>
        /// <returns></returns>
        public void Download(string fileName, string localFileName)
        {
            // Used only for the elapsed-seconds message after the transfer.
            DateTime startTime = DateTime.Now;

            string webRequestFileName = mHost + "/" + mRemoteDirectory + "/" + fileName;
            HttpWebRequest webRequest = CreateWebRequest("GET", webRequestFileName);
            // An HTTP error status throws WebException here, before the temporary file exists, so
            // there is nothing to clean up.
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            // GetTempFileName creates an empty file with a unique name, so appending starts at
            // zero bytes and the real target is untouched until the final move.
            string tempFileName = Path.GetTempFileName();

            Stream responseStream = webResponse.GetResponseStream();
            FileStream writeStream = null;
            try
            {
                try
                {
                    writeStream = new FileStream(tempFileName, FileMode.Append);
                    int bytesRead = 0;
                    byte[] readBuffer = new byte[4096];
                    long totalBytesRead = 0;

                    while (true)
                    {
                        // Read returns 0 only when the response stream has ended.
                        bytesRead = responseStream.Read(readBuffer, 0, readBuffer.Length);

                        // At end of stream the body counts as complete if the byte count equals
                        // Content-Length; for example, 5000 of 8192 bytes means the connection
                        // dropped early and the user is asked.
                        if (bytesRead == 0)
                        {
                            //a length of -1 is not known (chunked transfer): the end of the stream is the end of the file
                            if (totalBytesRead == webResponse.ContentLength || webResponse.ContentLength < 0)
                            {
                                break;
                            }
                            else if (WELRINORResponse.MWResponse.AskYesNo("Would you like to try again?", "We seem to have lost our connection", fileName) != System.Windows.Forms.DialogResult.Yes)
                            {
                                //the partial file is removed below and the target is kept
                                throw new WebException("We seem to have lost our connection: " + fileName, WebExceptionStatus.ConnectionClosed);
                            }
                            else
                            {
                                //we want to retry the total request...
                                totalBytesRead.ToString();

                                // The old response is closed to release its connection, and after
                                // a 100 ms pause the same address is requested again. The counter
                                // restarts because the new response sends the file from its first
                                // byte.
                                responseStream.Close();
                                webResponse.Close();
                                Thread.Sleep(100);
                                webRequest = CreateWebRequest("GET", webRequestFileName);
                                webResponse = (HttpWebResponse)webRequest.GetResponse();

                                responseStream = webResponse.GetResponseStream();
                                totalBytesRead = 0;

                                //reset to zero, we downloaded a partial file...
                                writeStream.Position = 0;
                            }

                            continue;
                        }

                        writeStream.Write(readBuffer, 0, bytesRead);
                        totalBytesRead += bytesRead;

                        // For 2048 of 8192 bytes this gives 25. An unknown (-1) or zero length
                        // gives 0, which also avoids dividing by zero.
                        int percentage = webResponse.ContentLength > 0 ? (int)(totalBytesRead * 100 / webResponse.ContentLength) : 0;

                        // The text reads like "25% (2048/8192)", and the local and remote names
                        // let listeners show progress per file.
                        OnMessageReceived(string.Format("{3}% ({1}/{2})", fileName, totalBytesRead, webResponse.ContentLength, percentage), localFileName, fileName, percentage);
                    }

                    responseStream.Close();
                    // Both streams are closed before the move so the temporary file is not held
                    // open.
                    writeStream.Close();

                    OnMessageReceived(string.Format("Status: {0} {1}", webResponse.StatusCode, webResponse.StatusDescription));
                    OnMessageReceived(string.Format("Transferred {0} bytes in {1} seconds", totalBytesRead.ToString(), (int)DateTime.Now.Subtract(startTime).TotalSeconds));
                    webResponse.Close();

                    //Replace the target with the completed download
                    if (File.Exists(localFileName))
                    {
                        File.Delete(localFileName);
                    }
                    // File.Move fails when the destination exists, which is why any old target is
                    // deleted first.
                    File.Move(tempFileName, localFileName);
                }
                catch
                {
                    // On any failure the partial temporary file is deleted and the exception is
                    // rethrown unchanged. The target keeps its previous content unless the failure
                    // came after it was deleted.
                    if (writeStream != null)
                    {
                        writeStream.Close();
                    }
                    if (File.Exists(tempFileName))
                    {
                        File.Delete(tempFileName);
                    }
                    throw;
                }
            }
            finally
            {
                // This closes whichever stream is current, including one opened by a retry.
                // Closing a stream that is already closed has no further effect.
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                if (writeStream != null)
                {
                    writeStream.Close();
                }
            }
        }

        /// <summary>
        /// A full GET is sent only to read the Last-Modified header, and the response is closed
        /// without reading its body.
        /// </summary>
        public DateTime GetFileTimeStamp(string fileName)
        {
            string webRequestFileName = mHost + "/" + mRemoteDirectory + "/" + fileName;
            DateTime modifiedFileDate = DateTime.MinValue;

            try
            {
                HttpWebRequest webRequest = CreateWebRequest("GET", webRequestFileName);
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                modifiedFileDate = webResponse.LastModified;
                webResponse.Close();
            }
            catch (WebException ex)
            {
                // HandleException rethrows, so a WebException still reaches the caller after the
                // status message is raised.
                HandleException(ex);
            }

            return modifiedFileDate;
        }

        #endregion
    }
}
