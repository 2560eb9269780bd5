/*
 * Event argument types for connection events. The FTP variant carries a message and a SameLine
 * flag. The HTTP variant also carries local and remote file names and a percentage.
 */
using System;

namespace CyroRen
{
  #region FtpConnectionEventArgs Class

  public class FtpConnectionEventArgs : System.EventArgs
  {
    private string mMessage;
    private bool mSameLine;

    public bool SameLine
    {
      get { return mSameLine; }
      set { mSameLine = value; }
    }
    
    /// <summary>
    /// The constructors are internal, so only code in this assembly creates these objects; this
    /// overload leaves SameLine false.
    /// </summary>
    internal FtpConnectionEventArgs(string message)
    {
      mMessage = message;
    }
    internal FtpConnectionEventArgs(string message, bool sameline)
    {
      mMessage = message;
      mSameLine = sameline;
    }

    /// <summary>
    /// Message is fixed at construction, while handlers may still change SameLine.
    /// </summary>
    public string Message
    {
      get
      {
        return mMessage;
      }
    }
  }

  #endregion


  #region HttpConnectionEventArgs Class

  public class HttpConnectionEventArgs : System.EventArgs
  {
    private string mMessage;
    private int mPercentage;
    private string mLocalFile;
    private string mRemoteFile;
    
    /// <summary>
    /// This message-only overload leaves Percentage at 0 and both file names null.
    /// </summary>
    internal HttpConnectionEventArgs(string message)
    {
      mMessage = message;
    }
    internal HttpConnectionEventArgs(string message, string localFile, string remoteFile, int percentage)
    {
      mMessage = message;
      mLocalFile = localFile;
      mRemoteFile = remoteFile;
      mPercentage = percentage;
    }
    public string Message
    {
      get
      {
        return mMessage;
      }
    }
    /// <summary>
    /// Percentage is stored exactly as given; nothing here limits it to 0–100.
    /// </summary>
    public int Percentage
    {
      get
      {
        return mPercentage;
      }
      set
      {
        mPercentage = value;
      }
    }
    public string LocalFile
    {
      get
      {
        return mLocalFile;
      }
      set
      {
        mLocalFile = value;
      }
    }

    public string RemoteFile
    {
      get
      {
        return mRemoteFile;
      }
      set
      {
        mRemoteFile = value;
      }
    }
  }

  #endregion
}
