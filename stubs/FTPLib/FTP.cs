// Stand-in for FTPLib.FTP, the third-party FTP client class that ZalriNix/src/PluginsUpdate.cs
// uses to download plugin updates (no package registry serves it). It holds only the members
// PluginsUpdate calls and hands each one on to the framework's FtpWebRequest.
using System;
using System.IO;
using System.Net;

namespace FTPLib
{
	/// <summary>
	/// An FTP session: server and login, the passive/active choice, a current remote directory and
	/// one download at a time, copied a chunk per DoDownload call.
	/// </summary>
	public class FTP
	{
		private string mServer;
		private string mUser;
		private string mPassword;
		private bool mPassiveMode = true;
		private string mRemoteDir = "/";

		private FtpWebResponse mDownloadResponse = null;
		private Stream mDownloadStream = null;
		private FileStream mLocalStream = null;
		private byte[] mBuffer = new byte[8192];
		private long mBytesTotal = 0;
		private long mFileSize = 0;

		public FTP(string server, string user, string password)
		{
			mServer = server;
			mUser = user;
			mPassword = password;
		}

		/// <summary>
		/// True for passive mode (the client opens the data connection), false for active mode.
		/// </summary>
		public bool PassiveMode
		{
			set { mPassiveMode = value; }
		}

		/// <summary>
		/// Bytes of the current download written so far.
		/// </summary>
		public long BytesTotal
		{
			get { return mBytesTotal; }
		}

		/// <summary>
		/// Size on the server of the file being downloaded.
		/// </summary>
		public long FileSize
		{
			get { return mFileSize; }
		}

		/// <summary>
		/// Logs in and lists the starting directory, so a wrong server or login fails here.
		/// </summary>
		public void Connect()
		{
			FtpWebRequest request = CreateRequest(mRemoteDir, WebRequestMethods.Ftp.ListDirectory);
			using (WebResponse response = request.GetResponse())
			{
			}
		}

		/// <summary>
		/// Makes path the directory later file names are taken from; a path not starting with '/'
		/// is taken from the current directory.
		/// </summary>
		public void ChangeDir(string path)
		{
			if (!path.StartsWith("/"))
			{
				path = mRemoteDir + path;
			}
			if (!path.EndsWith("/"))
			{
				path += "/";
			}
			mRemoteDir = path;
		}

		/// <summary>
		/// Ends the session, closing a download that is still open.
		/// </summary>
		public void Disconnect()
		{
			CloseDownload();
		}

		/// <summary>
		/// Starts downloading remoteFile (in the current directory) into localFile, which is
		/// created or overwritten.
		/// </summary>
		public void OpenDownload(string remoteFile, string localFile)
		{
			CloseDownload();

			FtpWebRequest sizeRequest = CreateRequest(mRemoteDir + remoteFile, WebRequestMethods.Ftp.GetFileSize);
			using (FtpWebResponse sizeResponse = (FtpWebResponse)sizeRequest.GetResponse())
			{
				mFileSize = sizeResponse.ContentLength;
			}

			FtpWebRequest request = CreateRequest(mRemoteDir + remoteFile, WebRequestMethods.Ftp.DownloadFile);
			mDownloadResponse = (FtpWebResponse)request.GetResponse();
			mDownloadStream = mDownloadResponse.GetResponseStream();
			mLocalStream = new FileStream(localFile, FileMode.Create, FileAccess.Write);
			mBytesTotal = 0;
		}

		/// <summary>
		/// Copies the next chunk of the download and returns its size in bytes; 0 at the end, when
		/// both the remote and the local file are closed.
		/// </summary>
		public long DoDownload()
		{
			int read = mDownloadStream.Read(mBuffer, 0, mBuffer.Length);
			if (read > 0)
			{
				mLocalStream.Write(mBuffer, 0, read);
				mBytesTotal += read;
			}
			else
			{
				CloseDownload();
			}
			return read;
		}

		private FtpWebRequest CreateRequest(string path, string method)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + mServer + path);
			request.Method = method;
			request.Credentials = new NetworkCredential(mUser, mPassword);
			request.UsePassive = mPassiveMode;
			request.UseBinary = true;
			return request;
		}

		private void CloseDownload()
		{
			if (mLocalStream != null)
			{
				mLocalStream.Close();
				mLocalStream = null;
			}
			if (mDownloadStream != null)
			{
				mDownloadStream.Close();
				mDownloadStream = null;
			}
			if (mDownloadResponse != null)
			{
				mDownloadResponse.Close();
				mDownloadResponse = null;
			}
		}
	}
}
