using System;
using System.Windows.Forms;
using ZalriNix;
using CyroRen.WELRINORResponse;

namespace ZalriNix
{
  #region Enums
  /// <summary>
  /// Selects the save pattern used when a document is written: direct, detected, or through a
  /// temporary or renamed file. The delay variants differ only in the wait length.
  /// </summary>
  public enum EventStyle
  {
    Normal,
    AutoDetect,
    SaveToTemp_Rename,
    RenameToTemp_Save_DelTemp,
    RenameToNew_Save_ShortDelay,
    RenameToNew_Save_LongDelay
  }

  public enum RevisionStorageLocation
  {
    Library,
    DocumentDirectory
  }

  public enum ShowDeleteRevisionConfirmationStyle
  {
    Show,
    NoShowNoDelete,
    NoShowDelete,
  }

  public enum WatchEventType
  {
    Changed,
    Created,
    Deleted,
    Renamed
  }

  /// <summary>
  /// Bit flags, so levels can be OR-ed together. All sets every bit of the byte, including bits no
  /// named level uses.
  /// </summary>
  [FlagsAttribute]
  public enum PluginLevel : byte
  {
    Revision = 0x01,
    Document = 0x02,
    WatchItem = 0x04,
    Library = 0x08,
    LibraryManager = 0x10,
    All = 0xFF
  }

  /// <summary>
  /// The day of a watch's blackout. The day names are spelled like DayOfWeek, because CheckBlackout
  /// compares the names; None (the default) turns the blackout off and Daily applies every day.
  /// </summary>
  public enum BlackOutDay
  {
    None,
    Sunday,
    Monday,
    Tuesday,
    Wednesday,
    Thursday,
    Friday,
    Saturday,
    Daily
  }

  public enum Compression
  {
    None,
    Zip,
    GZip,
    BZip2,
    Tar
  }

  #endregion //Enums
}
