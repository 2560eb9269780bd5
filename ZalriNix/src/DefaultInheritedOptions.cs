/*
 * Builds a starting set of library manager options. The constructor passes null to the base
 * constructor and then assigns a fixed starting value to each listed setting. Three of those
 * settings are overridden properties that keep their values in backing members' Value rather than
 * in fields of their own.
 */
using System;

namespace ZalriNix
{
    public class DefaultInheritedOptions : LibraryManagerInheritedOptions
    {
        /// <summary>
        /// Each of these three overrides reads and writes the Value of a backing member, so a get
        /// returns whatever that member currently holds.
        /// </summary>
        public override bool DynamicRevisionHistory
        {
            get { return mDynamicRevisionHistory.Value; }
            set { mDynamicRevisionHistory.Value = value; }
        }
        public override int MaxRevisions
        {
            get { return mMaxRevisions.Value; }
            set { mMaxRevisions.Value = value; }
        }
        public override TimeSpan PreserveTimeSpan
        {
            get { return mPreserveTimeSpan.Value; }
            set { mPreserveTimeSpan.Value = value; }
        }

        public DefaultInheritedOptions() : base( null )
        {
            // The two concatenated literals form a single comma-separated pattern list.
            DefaultIgnorePatterns = "*{Rev *,*{Lck *," +
                "*.BAK,*.TMP,~*,*.,*.mba*,*.Lock";
            InternalBufferSize = 8;
            IncludeFilePatterns = "*.*";
            IgnoreFilePatterns = "";
            AskMeAsIGoPrompt = false;
            CreateInitialVersionDetection = true;
            EventStyle = EventStyle.AutoDetect;
			DisableAllEvents = false;
            IgnoreRenameEvent = false;
            IgnoreDeleteEvent = false;
            IgnoreChangedEvent = false;
            IgnoreCreatedEvent = false;
            // Both delays are one second, because the TimeSpan arguments are hours, minutes and
            // seconds.
            Delay_CreateRevision = new TimeSpan( 0, 0, 1 );
            Delay_DeleteDocument = new TimeSpan( 0, 0, 1 );
            ShowCommentPrompt = false;
            ShowBubble = true;
            ShowSizeInToolTips = false;
            ShowDeleteRevisionConfirmations = ShowDeleteRevisionConfirmationStyle.NoShowNoDelete;
            MaxSize = 0;
            MaxRevisions = 0;
            DynamicRevisionHistory = true;
            PreserveTimeSpan = TimeSpan.Zero;
            TimeDelayBetweenRevisions = TimeSpan.Zero;
            RevisionStorageLocation = RevisionStorageLocation.Library;
            UpdateRevisionsOnStartup = false;
            UpdateRevisionsOnStartupDelay = WatchItemInheritedOptions.UpdateRevisionsDelayType.None;
            RevisionHiddenAndSystemFiles = false;
            BlackoutDay = BlackOutDay.None;
            BlackoutTime = "00:00";
            BlackoutDuration = 0;
            Protected = false;
        }
    }
}
