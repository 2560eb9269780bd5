/*
 * Holds the watch-level options as InheritedOption fields, each linked to the same field of a
 * fallback object, so a chain of options objects shares values from level to level. Every property
 * setter stores the value and calls Save at once. SaveInheritedOptions writes only the options
 * whose Inherited flag is false, and LoadInheritedOptions reads only the keys present in the
 * section. Both then hand on to the base class so the Subfolder-level options follow. The library
 * and library-manager levels add nothing but narrow the fallback type.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZalriNix
{
    /// <summary>
    /// The options of a watch, the level above Subfolder in the option chain. Library and
    /// LibraryManager derive from it, so a library or the manager can set them for all its watches.
    /// </summary>
    public abstract class WatchItemInheritedOptions : SubfolderInheritedOptions
    {
        /// <summary>
        /// How long after start-up the revisions of a watch are brought up to date.
        /// </summary>
        public enum UpdateRevisionsDelayType
        {
            /// <summary>
            /// Values are written to the ini file by member name and read back with Enum.Parse, so
            /// renaming a member makes saved files fail to load with an ArgumentException;
            /// reordering members does not affect them.
            /// </summary>
            None,
            FiveSeconds,
            FifteenSeconds,
            ThirtySeconds,
            OneMinute,
            FiveMinutes
        }

        /// <summary>
        /// Each field starts with no parent; the constructor replaces all of them when a fallback
        /// is given, which links this level to it.
        /// </summary>
        internal InheritedOption<FilePattern> mDefaultIgnorePatterns = new InheritedOption<FilePattern>(null);
        protected InheritedOption<int> mInternalBufferSize = new InheritedOption<int>(null);
        protected InheritedOption<bool> mUpdateRevisionsOnStartup = new InheritedOption<bool>(null);
        protected InheritedOption<UpdateRevisionsDelayType> mUpdateRevisionsOnStartupDelay = new InheritedOption<UpdateRevisionsDelayType>(null);
        protected InheritedOption<bool> mRevisionHiddenAndSystemFiles = new InheritedOption<bool>(null);
        protected InheritedOption<BlackOutDay> mBlackoutDay = new InheritedOption<BlackOutDay>(null);
        protected InheritedOption<string> mBlackoutTime = new InheritedOption<string>(null);
        /// <summary>
        /// The three blackout fields together describe one blackout: the day, the start time text
        /// and the length. Each is still inherited separately, so a level may override just one of
        /// them.
        /// </summary>
        protected InheritedOption<int> mBlackoutDuration = new InheritedOption<int>(null);

        /// <summary>
        /// The fallback is also passed to the base constructor for the Subfolder-level options.
        /// </summary>
        public WatchItemInheritedOptions(WatchItemInheritedOptions fallback)
            : base(fallback)
        {
            // With a null fallback the options keep the parentless fields from their initializers.
            if (fallback != null)
            {
                // Each new option takes the fallback's option of the same name as its parent;
                // pairing the wrong fields here would make a level inherit the wrong setting.
                mDefaultIgnorePatterns = new InheritedOption<FilePattern>(fallback.mDefaultIgnorePatterns);
                mInternalBufferSize = new InheritedOption<int>(fallback.mInternalBufferSize);
                mUpdateRevisionsOnStartup = new InheritedOption<bool>(fallback.mUpdateRevisionsOnStartup);
                mUpdateRevisionsOnStartupDelay = new InheritedOption<UpdateRevisionsDelayType>(fallback.mUpdateRevisionsOnStartupDelay);
                mRevisionHiddenAndSystemFiles = new InheritedOption<bool>(fallback.mRevisionHiddenAndSystemFiles);
                mBlackoutDay = new InheritedOption<BlackOutDay>(fallback.mBlackoutDay);
                mBlackoutTime = new InheritedOption<string>(fallback.mBlackoutTime);
                mBlackoutDuration = new InheritedOption<int>(fallback.mBlackoutDuration);
            }
        }

        /// <summary>
        /// Description and Category are the texts a PropertyGrid shows; all these options are
        /// grouped under Watch.
        /// </summary>
        [System.ComponentModel.Description("Specifies the file patterns (comma delimited) that are always ignored, such as the program's own revision and lock copies.  Example: '*.tmp,*.bak,~*.*' (Spaces will be respected)")]
        [System.ComponentModel.Category("Watch")]
        public virtual string DefaultIgnorePatterns
        {
            get
            {
                // Exposes the FilePattern as its string form, and the setter parses a string back,
                // so Save and Load pass this same text through the file.
                return mDefaultIgnorePatterns.Value.ToString();
            }
            set
            {
                mDefaultIgnorePatterns.Value = new FilePattern(value);
                Save();
            }
        }

        /// <summary>
        /// Counted in 4 KB units, and used by directory watches only.
        /// </summary>
        [System.ComponentModel.Description("Specifies the size of the buffer for file system events of a directory watch, in units of 4 KB. A bigger buffer lowers the chance of missed events when many files change at once.")]
        [System.ComponentModel.Category("Watch")]
        public virtual int InternalBufferSize
        {
            get
            {
                return mInternalBufferSize.Value;
            }
            set
            {
                mInternalBufferSize.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies whether to scan the watch and create revisions of changed documents when the program starts.")]
        [System.ComponentModel.Category("Watch")]
        public virtual bool UpdateRevisionsOnStartup
        {
            get
            {
                return mUpdateRevisionsOnStartup.Value;
            }
            set
            {
                mUpdateRevisionsOnStartup.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies how long to wait after start-up before the revisions are updated.")]
        [System.ComponentModel.Category("Watch")]
        public virtual UpdateRevisionsDelayType UpdateRevisionsOnStartupDelay
        {
            get
            {
                return mUpdateRevisionsOnStartupDelay.Value;
            }
            set
            {
                mUpdateRevisionsOnStartupDelay.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies whether hidden and system files, and empty files, also get revisions.")]
        [System.ComponentModel.Category("Watch")]
        public virtual bool RevisionHiddenAndSystemFiles
        {
            get
            {
                return mRevisionHiddenAndSystemFiles.Value;
            }
            set
            {
                mRevisionHiddenAndSystemFiles.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies the day on which changes are not revisioned during the blackout time. Daily applies to every day, None turns the blackout off.")]
        [System.ComponentModel.Category("Watch")]
        public virtual BlackOutDay BlackoutDay
        {
            get
            {
                return mBlackoutDay.Value;
            }
            set
            {
                mBlackoutDay.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies the time of day at which the blackout starts.  Example: '22:00'")]
        [System.ComponentModel.Category("Watch")]
        public virtual string BlackoutTime
        {
            get
            {
                // Kept and saved as the text given, for example '22:00'; it is not parsed at this
                // level.
                return mBlackoutTime.Value;
            }
            set
            {
                mBlackoutTime.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies how long the blackout lasts, in minutes.")]
        [System.ComponentModel.Category("Watch")]
        public virtual int BlackoutDuration
        {
            get
            {
                return mBlackoutDuration.Value;
            }
            set
            {
                mBlackoutDuration.Value = value;
                Save();
            }
        }

        /// <summary>
        /// Reads through the virtual properties, so a derived class that overrides a getter changes
        /// what gets written. Booleans go out as True or False, and enums by member name.
        /// </summary>
        protected override bool SaveInheritedOptions(WELRINOR_Ini ini, string section)
        {
            if (!mDefaultIgnorePatterns.Inherited)
            {
                ini.PutString(section, "DefaultIgnorePatterns", DefaultIgnorePatterns);
            }
            if (!mInternalBufferSize.Inherited)
            {
                ini.PutString(section, "InternalBufferSize", InternalBufferSize.ToString());
            }
            if (!mUpdateRevisionsOnStartup.Inherited)
            {
                ini.PutString(section, "UpdateRevisionsOnStartup", UpdateRevisionsOnStartup.ToString());
            }
            if (!mUpdateRevisionsOnStartupDelay.Inherited)
            {
                ini.PutString(section, "UpdateRevisionsOnStartupDelay", UpdateRevisionsOnStartupDelay.ToString());
            }
            if (!mRevisionHiddenAndSystemFiles.Inherited)
            {
                ini.PutString(section, "RevisionHiddenAndSystemFiles", RevisionHiddenAndSystemFiles.ToString());
            }
            if (!mBlackoutDay.Inherited)
            {
                ini.PutString(section, "BlackoutDay", BlackoutDay.ToString());
            }
            if (!mBlackoutTime.Inherited)
            {
                ini.PutString(section, "BlackoutTime", BlackoutTime);
            }
            if (!mBlackoutDuration.Inherited)
            {
                ini.PutString(section, "BlackoutDuration", BlackoutDuration.ToString());
            }

            // The base class writes the Subfolder-level options into the same section after these,
            // and its result is returned unchanged.
            return base.SaveInheritedOptions(ini, section);
        }

        /// <summary>
        /// Assigns the fields' Value directly rather than through the properties, so loading never
        /// triggers Save. A key missing from the section leaves that option as it was.
        /// </summary>
        protected override bool LoadInheritedOptions(WELRINOR_Ini ini, string section)
        {
            if (ini.KeyExist(section, "DefaultIgnorePatterns"))
            {
                // Builds a new FilePattern from the saved text, the same string the
                // DefaultIgnorePatterns getter wrote.
                mDefaultIgnorePatterns.Value = new FilePattern(ini.GetString(section, "DefaultIgnorePatterns"));
            }
            if (ini.KeyExist(section, "InternalBufferSize"))
            {
                // Convert.ToInt32 throws FormatException on non-numeric text, and
                // Convert.ToBoolean does the same for anything but True or False in any letter
                // case.
                mInternalBufferSize.Value = Convert.ToInt32(ini.GetString(section, "InternalBufferSize"));
            }
            if (ini.KeyExist(section, "UpdateRevisionsOnStartup"))
            {
                mUpdateRevisionsOnStartup.Value = Convert.ToBoolean(ini.GetString(section, "UpdateRevisionsOnStartup"));
            }
            if (ini.KeyExist(section, "UpdateRevisionsOnStartupDelay"))
            {
                // Enum.Parse matches the member name written by SaveInheritedOptions; an unknown
                // name throws ArgumentException.
                mUpdateRevisionsOnStartupDelay.Value = (UpdateRevisionsDelayType)Enum.Parse(typeof(UpdateRevisionsDelayType), ini.GetString(section, "UpdateRevisionsOnStartupDelay"));
            }
            if (ini.KeyExist(section, "RevisionHiddenAndSystemFiles"))
            {
                mRevisionHiddenAndSystemFiles.Value = Convert.ToBoolean(ini.GetString(section, "RevisionHiddenAndSystemFiles"));
            }
            if (ini.KeyExist(section, "BlackoutDay"))
            {
                mBlackoutDay.Value = (BlackOutDay)Enum.Parse(typeof(BlackOutDay), ini.GetString(section, "BlackoutDay"));
            }
            if (ini.KeyExist(section, "BlackoutTime"))
            {
                mBlackoutTime.Value = ini.GetString(section, "BlackoutTime");
            }
            if (ini.KeyExist(section, "BlackoutDuration"))
            {
                mBlackoutDuration.Value = Convert.ToInt32(ini.GetString(section, "BlackoutDuration"));
            }

            // Chains to the Subfolder-level loader last, after this level's keys.
            return base.LoadInheritedOptions(ini, section);
        }
    }

    /// <summary>
    /// The options of a library. It adds no options of its own; it passes the watch options down
    /// from the manager to the library's watches.
    /// </summary>
    public abstract class LibraryInheritedOptions : WatchItemInheritedOptions
    {
        /// <summary>
        /// The fallback must be library-level or higher; because LibraryManagerInheritedOptions
        /// derives from this class, a library can fall back on the manager.
        /// </summary>
        public LibraryInheritedOptions(LibraryInheritedOptions fallback)
            : base(fallback)
        {
        }
    }

    /// <summary>
    /// The options of the library manager, the top of the chain under DefaultInheritedOptions.
    /// </summary>
    public abstract class LibraryManagerInheritedOptions : LibraryInheritedOptions
    {
        /// <summary>
        /// Accepts only another manager-level object, or null, as fallback.
        /// </summary>
        public LibraryManagerInheritedOptions(LibraryManagerInheritedOptions fallback)
            : base(fallback)
        {
        }
    }
}
