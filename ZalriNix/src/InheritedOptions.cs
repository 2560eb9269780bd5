/*
 * Settings objects are layered. Each level is built with a fallback object of the same kind, and
 * every option field is an InheritedOption created from the fallback's matching field, which links
 * a child's options to its parent's. Each abstract class adds its own options and overrides the
 * protected save and load hooks: it writes or reads its own keys in one INI section, then calls
 * the base hook, ending with the per-plugin options. Property setters store the new value and call
 * the virtual Save. Some setters also move revisions or offer to expire old ones through a
 * progress dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZalriNix
{
    /// <summary>
    /// Root of the hierarchy. Every hook here does nothing and reports success, so a derived class
    /// that skips an override still gets true and an empty revision list.
    /// </summary>
    public abstract class InheritedOptions
    {
        /// <summary>
        /// Parent level passed to the constructor. It is null at the top of a chain and is only
        /// stored here.
        /// </summary>
        protected InheritedOptions mFallback;

        public InheritedOptions(InheritedOptions fallback)
        {
            mFallback = fallback;
        }

        /// <summary>
        /// Every property setter calls this after changing a value. Here it does nothing and
        /// returns true, so a setter persists nothing unless a subclass overrides Save.
        /// </summary>
        public virtual bool Save()
        {
            return true;
        }

        /// <summary>
        /// PromptUserToExpireOldRevisions_Worker calls this inside the scan dialog. The base
        /// version removes nothing and returns true.
        /// </summary>
        public virtual bool ExpireOldRevisions()
        {
            return true;
        }

        /// <summary>
        /// End of the save chain. Each override writes its own keys and then calls its base, so
        /// this runs last, and its true is what the whole chain returns.
        /// </summary>
        protected virtual bool SaveInheritedOptions(WELRINOR_Ini ini, string section)
        {
            return true;
        }

        /// <summary>
        /// End of the load chain, reached after every override has read its keys. Overrides read a
        /// key only when KeyExist finds it, so a missing key leaves that option unchanged.
        /// </summary>
        protected virtual bool LoadInheritedOptions(WELRINOR_Ini ini, string section)
        {
            return true;
        }

        /// <summary>
        /// Lists the revisions that SetRevisionStorageLocation hands to the move worker. The base
        /// returns a new empty list, so no move dialog appears unless a subclass returns revisions.
        /// </summary>
        public virtual List<Revision> GetContainedRevisions()
        {
            return new List<Revision>();
        }
    }

    /// <summary>
    /// Adds a list of plugin option objects, one per mounted plugin that supplies one. Each is
    /// saved and loaded under its plugin's name inside the same section as the core options.
    /// </summary>
    public abstract class CoreInheritedOptions : InheritedOptions
    {
        /// <summary>
        /// Filled in the constructor and changed only through AddPluginOptions and the two
        /// RemovePluginOptions overloads. The internal property returns this same list, not a copy,
        /// so callers that modify it change this object's state.
        /// </summary>
        protected List<PluginOptions> mPluginOptions;
        internal List<PluginOptions> PluginOptions
        {
            get
            {
                return mPluginOptions;
            }
        }

        /// <summary>
        /// Runs before any derived constructor body, so when a plugin's CreateOptions receives this
        /// object, the derived levels still hold their parentless field initializers.
        /// </summary>
        public CoreInheritedOptions(CoreInheritedOptions fallback)
            : base(fallback)
        {
            mPluginOptions = new List<PluginOptions>();

            // A null plugin list is allowed and leaves the collection empty. Unmounted plugins are
            // skipped, and so are plugins whose CreateOptions returns null.
            if (PluginManager.Instance.mPlugins != null)
            {
                foreach (Plugin plugin in PluginManager.Instance.mPlugins)
                {
                    if (plugin.IsMounted)
                    {
                        // Passes both the parent level and this new object to the plugin.
                        PluginOptions options = plugin.CreateOptions(fallback, this);
                        if (options != null)
                        {
                            mPluginOptions.Add(options);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No duplicate check is made, so two entries of one type can coexist. The Get overloads
        /// then return whichever was added first.
        /// </summary>
        public void AddPluginOptions(PluginOptions options)
        {
            mPluginOptions.Add(options);
        }

        /// <summary>
        /// Removes every entry whose runtime type is exactly the given type; entries of subclasses
        /// stay. A null type removes nothing.
        /// </summary>
        public void RemovePluginOptions(Type type)
        {
            if (type != null)
            {
                // Enumerates a ToArray copy, because removing from a List<T> while enumerating it
                // throws InvalidOperationException.
                foreach (PluginOptions options in mPluginOptions.ToArray())
                {
                    if (options.GetType() == type)
                    {
                        mPluginOptions.Remove(options);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the Type overload, this uses an is test, so it also removes entries whose type
        /// derives from T. The copied array again keeps Remove from breaking the loop.
        /// </summary>
        public void RemovePluginOptions<T>()
            where T : PluginOptions
        {
            foreach (PluginOptions options in mPluginOptions.ToArray())
            {
                if (options is T)
                {
                    mPluginOptions.Remove(options);
                }
            }
        }

        /// <summary>
        /// Resolves the name to a plugin first, then searches by that plugin's options type with an
        /// exact type match. A null name, an unknown plugin, or no matching entry all return null.
        /// </summary>
        public PluginOptions GetPluginOptions(string pluginName)
        {
            if (pluginName != null)
            {
                Plugin plugin = PluginManager.Instance.FindPlugin(pluginName);
                if (plugin != null)
                {
                    return GetPluginOptions(plugin.GetOptionsType());
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry whose runtime type equals the given type. A null type or no
        /// match returns null, and subclasses are not matched.
        /// </summary>
        public PluginOptions GetPluginOptions(Type type)
        {
            if (type != null)
            {
                foreach (PluginOptions options in mPluginOptions)
                {
                    if (options.GetType() == type)
                    {
                        return options;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry assignable to T, subclasses included. T is a reference type
        /// because it is used with as, so the not-found result default(T) is null.
        /// </summary>
        public T GetPluginOptions<T>()
            where T : PluginOptions
        {
            foreach (PluginOptions options in mPluginOptions)
            {
                if (options is T)
                {
                    return options as T;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Runs after every derived level's keys have been written, since each derived override
        /// calls its base last. All plugin options go into the same section.
        /// </summary>
        protected override bool SaveInheritedOptions(WELRINOR_Ini ini, string section)
        {
            foreach (PluginOptions options in mPluginOptions)
            {
                // An entry whose plugin FindPlugin cannot resolve is skipped and writes nothing.
                Plugin plugin = PluginManager.Instance.FindPlugin(options);
                if (plugin != null)
                {
                    options.SavePluginOptions(ini, section, plugin.Name);
                }
            }

            return base.SaveInheritedOptions(ini, section);
        }

        /// <summary>
        /// Reads each plugin's options from the same section. Entries whose plugin cannot be
        /// resolved are not loaded.
        /// </summary>
        protected override bool LoadInheritedOptions(WELRINOR_Ini ini, string section)
        {
            foreach (PluginOptions options in mPluginOptions)
            {
                Plugin plugin = PluginManager.Instance.FindPlugin(options);
                if (plugin != null)
                {
                    // The try covers one plugin at a time, so an exception from one plugin is
                    // reported and the loop continues with the next. The derived levels' parsing
                    // runs before this loop and is not covered.
                    try
                    {
                        options.LoadPluginOptions(ini, section, plugin.Name);
                    }
                    catch (Exception exc)
                    {
                        // The second argument passes the exception's message along with the
                        // plugin's name.
                        CyroRen.WELRINORResponse.MWResponse.TellError("Could not load some of the options of plugin (" + plugin.Name + ")", exc.Message);
                    }
                }
            }

            return base.LoadInheritedOptions(ini, section);
        }
    }

    /// <summary>
    /// Adds the Protected flag on top of the plugin options.
    /// </summary>
    public abstract class RevisionInheritedOptions : CoreInheritedOptions
    {
        /// <summary>
        /// Gives an option with no parent, used when this object is the top of a chain. C# runs
        /// field initializers before the base constructors, and the constructor replaces this
        /// option when a fallback exists.
        /// </summary>
        protected InheritedOption<bool> mProtected = new InheritedOption<bool>(null);

        /// <summary>
        /// By the time this body runs, the base constructor has already called every plugin's
        /// CreateOptions.
        /// </summary>
        public RevisionInheritedOptions(RevisionInheritedOptions fallback)
            : base(fallback)
        {
            if (fallback != null)
            {
                // Replaces the parentless option with one built from the fallback's own
                // mProtected.
                mProtected = new InheritedOption<bool>(fallback.mProtected);
            }
        }

        /// <summary>
        /// Browsable(false) hides this property from property-grid editors. Code can still read and
        /// set it, and setting it calls Save like every other setter.
        /// </summary>
        [System.ComponentModel.Description("Indicates this revision is protected and will not be automatically deleted.")]
        [System.ComponentModel.Category("Revision")]
        [System.ComponentModel.Browsable(false)]
        public virtual bool Protected
        {
            get
            {
                return mProtected.Value;
            }
            // Each write calls Save, so setting several properties in a row calls Save once per
            // property.
            set
            {
                mProtected.Value = value;
                Save();
            }
        }

        /// <summary>
        /// Writes Protected only when its option is not marked inherited. bool.ToString gives
        /// "True" or "False".
        /// </summary>
        protected override bool SaveInheritedOptions(WELRINOR_Ini ini, string section)
        {
            if (!mProtected.Inherited)
            {
                ini.PutString(section, "Protected", Protected.ToString());
            }

            return base.SaveInheritedOptions(ini, section);
        }

        /// <summary>
        /// Convert.ToBoolean accepts true or false in any letter case and throws FormatException on
        /// other text. Nothing here catches it, so the plugin options that base would load are
        /// skipped too.
        /// </summary>
        protected override bool LoadInheritedOptions(WELRINOR_Ini ini, string section)
        {
            if (ini.KeyExist(section, "Protected"))
            {
                mProtected.Value = Convert.ToBoolean(ini.GetString(section, "Protected"));
            }

            return base.LoadInheritedOptions(ini, section);
        }
    }

    /// <summary>
    /// Adds per-document event, display, size, retention and storage options. Each is stored under
    /// its property's name; TimeSpans are stored as tick counts and enums as member names.
    /// </summary>
    public abstract class DocumentInheritedOptions : RevisionInheritedOptions
    {
        /// <summary>
        /// Each initializer is a parentless option used when no fallback is given. The constructor
        /// replaces all eighteen of them when a fallback exists.
        /// </summary>
        protected InheritedOption<EventStyle> mEventStyle = new InheritedOption<EventStyle>(null);
        protected InheritedOption<bool> mDisableAllEvents = new InheritedOption<bool>(null);
        protected InheritedOption<bool> mIgnoreRenameEvent = new InheritedOption<bool>(null);
        protected InheritedOption<bool> mIgnoreDeleteEvent = new InheritedOption<bool>(null);
        protected InheritedOption<bool> mIgnoreChangedEvent = new InheritedOption<bool>(null);
        protected InheritedOption<bool> mIgnoreCreatedEvent = new InheritedOption<bool>(null);
        protected InheritedOption<TimeSpan> mDelay_CreateRevision = new InheritedOption<TimeSpan>(null);
        protected InheritedOption<TimeSpan> mDelay_DeleteDocument = new InheritedOption<TimeSpan>(null);
        protected InheritedOption<bool> mShowCommentPrompt = new InheritedOption<bool>(null);
        protected InheritedOption<bool> mShowBubble = new InheritedOption<bool>(null);
        protected InheritedOption<bool> mShowSizeInToolTips = new InheritedOption<bool>(null);
        protected InheritedOption<int> mMaxSize = new InheritedOption<int>(null);
        protected InheritedOption<bool> mDynamicRevisionHistory = new InheritedOption<bool>(null);
        protected InheritedOption<int> mMaxRevisions = new InheritedOption<int>(null);
        protected InheritedOption<TimeSpan> mPreserveTimeSpan = new InheritedOption<TimeSpan>(null);
        protected InheritedOption<TimeSpan> mTimeDelayBetweenRevisions = new InheritedOption<TimeSpan>(null);
        protected InheritedOption<RevisionStorageLocation> mRevisionStorageLocation = new InheritedOption<RevisionStorageLocation>(null);
        protected InheritedOption<ShowDeleteRevisionConfirmationStyle> mShowDeleteRevisionConfirmation = new InheritedOption<ShowDeleteRevisionConfirmationStyle>(null);

        /// <summary>
        /// Rebuilds every option from the fallback's matching option, field by field. A new option
        /// added to this class also needs a line here and in both the save and load overrides;
        /// otherwise it keeps its parentless initializer and is never written or read.
        /// </summary>
        public DocumentInheritedOptions(DocumentInheritedOptions fallback)
            : base(fallback)
        {
            if (fallback != null)
            {
                mShowCommentPrompt = new InheritedOption<bool>(fallback.mShowCommentPrompt);
                mShowBubble = new InheritedOption<bool>(fallback.mShowBubble);
                mShowSizeInToolTips = new InheritedOption<bool>(fallback.mShowSizeInToolTips);
                mShowDeleteRevisionConfirmation = new InheritedOption<ShowDeleteRevisionConfirmationStyle>(fallback.mShowDeleteRevisionConfirmation);
                mMaxSize = new InheritedOption<int>(fallback.mMaxSize);
                mDynamicRevisionHistory = new InheritedOption<bool>(fallback.mDynamicRevisionHistory);
                mMaxRevisions = new InheritedOption<int>(fallback.mMaxRevisions);
                mPreserveTimeSpan = new InheritedOption<TimeSpan>(fallback.mPreserveTimeSpan);
                mTimeDelayBetweenRevisions = new InheritedOption<TimeSpan>(fallback.mTimeDelayBetweenRevisions);
                mRevisionStorageLocation = new InheritedOption<RevisionStorageLocation>(fallback.mRevisionStorageLocation);
                mEventStyle = new InheritedOption<EventStyle>(fallback.mEventStyle);
                mDisableAllEvents = new InheritedOption<bool>(fallback.mDisableAllEvents);
                mIgnoreRenameEvent = new InheritedOption<bool>(fallback.mIgnoreRenameEvent);
                mIgnoreDeleteEvent = new InheritedOption<bool>(fallback.mIgnoreDeleteEvent);
                mIgnoreChangedEvent = new InheritedOption<bool>(fallback.mIgnoreChangedEvent);
                mIgnoreCreatedEvent = new InheritedOption<bool>(fallback.mIgnoreCreatedEvent);
                mDelay_CreateRevision = new InheritedOption<TimeSpan>(fallback.mDelay_CreateRevision);
                mDelay_DeleteDocument = new InheritedOption<TimeSpan>(fallback.mDelay_DeleteDocument);
            }
        }

        [System.ComponentModel.Category("Events")]
        [System.ComponentModel.Description("Event style or schema for this item.")]
        public virtual EventStyle EventStyle
        {
            get
            {
                return mEventStyle.Value;
            }
            // The stored text comes from the enum's ToString and is read back by ParseEventSchema,
            // so renaming an EventStyle member changes what older sections parse to.
            set
            {
                mEventStyle.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Disable all events for this item.")]
        [System.ComponentModel.Category("Events")]
        public virtual bool DisableAllEvents
        {
            get
            {
                return mDisableAllEvents.Value;
            }
            set
            {
                mDisableAllEvents.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Turn on / off the rename event for this item.")]
        [System.ComponentModel.Category("Events")]
        public virtual bool IgnoreRenameEvent
        {
            get
            {
                return mIgnoreRenameEvent.Value;
            }
            set
            {
                mIgnoreRenameEvent.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Turn on / off the delete event for this item.")]
        [System.ComponentModel.Category("Events")]
        public virtual bool IgnoreDeleteEvent
        {
            get
            {
                return mIgnoreDeleteEvent.Value;
            }
            set
            {
                mIgnoreDeleteEvent.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Turn on / off the change event for this item.")]
        [System.ComponentModel.Category("Events")]
        public virtual bool IgnoreChangedEvent
        {
            get
            {
                return mIgnoreChangedEvent.Value;
            }
            set
            {
                mIgnoreChangedEvent.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Turn on / off the created event for this item.")]
        [System.ComponentModel.Category("Events")]
        public virtual bool IgnoreCreatedEvent
        {
            get
            {
                return mIgnoreCreatedEvent.Value;
            }
            set
            {
                mIgnoreCreatedEvent.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies the minimum delay time before a new revision is created.")]
        [System.ComponentModel.Category("Events")]
        public virtual TimeSpan Delay_CreateRevision
        {
            get
            {
                return mDelay_CreateRevision.Value;
            }
            // Stored as ticks, so a save and load round trip keeps the TimeSpan exactly.
            set
            {
                mDelay_CreateRevision.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies the minimum delay time before a delete document event is processed.")]
        [System.ComponentModel.Category("Events")]
        public virtual TimeSpan Delay_DeleteDocument
        {
            get
            {
                return mDelay_DeleteDocument.Value;
            }
            set
            {
                mDelay_DeleteDocument.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies whether or not to display a comment prompt for each revision.")]
        [System.ComponentModel.Category("Document")]
        public virtual bool ShowCommentPrompt
        {
            get
            {
                return mShowCommentPrompt.Value;
            }
            set
            {
                mShowCommentPrompt.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies whether or not to display the bubble for each revision. Note: Overridden by the ShowBubbles toggle in the preferences")]
        [System.ComponentModel.Category("Document")]
        public virtual bool ShowBubble
        {
            get
            {
                return mShowBubble.Value;
            }
            set
            {
                mShowBubble.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Specifies whether or not to display the delete revision confirmation dialog when a revision has been deleted")]
        [System.ComponentModel.Category("Document")]
        public virtual ShowDeleteRevisionConfirmationStyle ShowDeleteRevisionConfirmations
        {
            get
            {
                return mShowDeleteRevisionConfirmation.Value;
            }
            set
            {
                mShowDeleteRevisionConfirmation.Value = value;
                Save();
            }
        }

        /// <summary>
        /// Saved with int.ToString and read back with Convert.ToInt32. Text that is not a whole
        /// number within int range throws on load.
        /// </summary>
        [System.ComponentModel.Description("Specifies the maximum size a revision allowed for FileHamster to revision in MegaBytes(MB). Enter 0 to disable")]
        [System.ComponentModel.Category("Document")]
        public virtual int MaxSize
        {
            get
            {
                return mMaxSize.Value;
            }
            set
            {
                mMaxSize.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Description("Dynamically identifies which revisions to keep.  Keeps all revisions for previous 24 hours then only keeps the latest revision for each previous day, each week, month and finally year.")]
        [System.ComponentModel.Category("Document")]
        public virtual bool DynamicRevisionHistory
        {
            get
            {
                return mDynamicRevisionHistory.Value;
            }
            // Saves first, then may open the scan prompt. The prompt checks all three retention
            // options, so turning this off still prompts while MaxRevisions or PreserveTimeSpan is
            // active.
            set
            {
                mDynamicRevisionHistory.Value = value;
                Save();

                PromptUserToExpireOldRevisions();
            }
        }

        [System.ComponentModel.Category("Document")]
        [System.ComponentModel.Description("Specifies the maximum number of old revisions to be kept. Enter 0 to disable")]
        public virtual int MaxRevisions
        {
            get
            {
                return mMaxRevisions.Value;
            }
            // Setting 0 still prompts if another retention option is active, because
            // PromptUserToExpireOldRevisions checks all three.
            set
            {
                mMaxRevisions.Value = value;
                Save();

                PromptUserToExpireOldRevisions();
            }
        }

        [System.ComponentModel.Category("Document")]
        [System.ComponentModel.Description("Specifies the maximum time span old revisions will be kept. Enter 0 to disable. 1 day = 1.00:00:00, 1 week = 7.00:00:00")]
        public virtual TimeSpan PreserveTimeSpan
        {
            get
            {
                return mPreserveTimeSpan.Value;
            }
            // Any span other than TimeSpan.Zero, including a negative one, counts as active in the
            // prompt check.
            set
            {
                mPreserveTimeSpan.Value = value;
                Save();

                PromptUserToExpireOldRevisions();
            }
        }

        [System.ComponentModel.Description("Specifies an artificial time delay between revisions limiting the number of revisions that can occur during a specified time period.")]
        [System.ComponentModel.Category("Document")]
        public virtual TimeSpan TimeDelayBetweenRevisions
        {
            get
            {
                return mTimeDelayBetweenRevisions.Value;
            }
            set
            {
                mTimeDelayBetweenRevisions.Value = value;
                Save();
            }
        }

        [System.ComponentModel.Category("Document")]
        [System.ComponentModel.Description("Specifies the location of where revision backups will be stored.")]
        public virtual RevisionStorageLocation RevisionStorageLocation
        {
            get
            {
                return mRevisionStorageLocation.Value;
            }
            // Save runs only after SetRevisionStorageLocation returns, which is after the move
            // dialog has closed, whatever the outcome of the moves.
            set
            {
                SetRevisionStorageLocation(value);
                Save();
            }
        }

        [System.ComponentModel.Description("Show the size taken on the hardrive in the tool tips for this node. (VERY SLOW)")]
        [System.ComponentModel.Category("Document")]
        public virtual bool ShowSizeInToolTips
        {
            get
            {
                return mShowSizeInToolTips.Value;
            }
            set
            {
                mShowSizeInToolTips.Value = value;
                Save();
            }
        }

        /// <summary>
        /// Writes only options not marked inherited. Bools and ints use ToString and enums their
        /// member names. TimeSpans are written as ticks: a PreserveTimeSpan of one day becomes
        /// 864000000000.
        /// </summary>
        protected override bool SaveInheritedOptions(WELRINOR_Ini ini, string section)
        {
            if (!mShowCommentPrompt.Inherited)
            {
                ini.PutString(section, "ShowCommentPrompt", ShowCommentPrompt.ToString());
            }
            if (!mShowBubble.Inherited)
            {
                ini.PutString(section, "ShowBubble", ShowBubble.ToString());
            }
            if (!mShowDeleteRevisionConfirmation.Inherited)
            {
                ini.PutString(section, "ShowDeleteRevisionConfirmations", ShowDeleteRevisionConfirmations.ToString());
            }
            if (!mMaxSize.Inherited)
            {
                ini.PutString(section, "MaxSize", MaxSize.ToString());
            }
            if (!mDynamicRevisionHistory.Inherited)
            {
                ini.PutString(section, "DynamicRevisionHistory", DynamicRevisionHistory.ToString());
            }
            if (!mMaxRevisions.Inherited)
            {
                ini.PutString(section, "MaxRevisions", MaxRevisions.ToString());
            }
            if (!mPreserveTimeSpan.Inherited)
            {
                // Ticks rather than TimeSpan.ToString, so the load side can parse with
                // Convert.ToInt64.
                ini.PutString(section, "PreserveTimeSpan", PreserveTimeSpan.Ticks.ToString());
            }
            if (!mTimeDelayBetweenRevisions.Inherited)
            {
                ini.PutString(section, "TimeDelayBetweenRevisions", TimeDelayBetweenRevisions.Ticks.ToString());
            }
            if (!mRevisionStorageLocation.Inherited)
            {
                ini.PutString(section, "RevisionStorageLocation", RevisionStorageLocation.ToString());
            }
            if (!mEventStyle.Inherited)
            {
                ini.PutString(section, "EventStyle", EventStyle.ToString());
            }
            if (!mDisableAllEvents.Inherited)
            {
                ini.PutString(section, "DisableAllEvents", DisableAllEvents.ToString());
            }
            if (!mIgnoreRenameEvent.Inherited)
            {
                ini.PutString(section, "IgnoreRenameEvent", IgnoreRenameEvent.ToString());
            }
            if (!mIgnoreDeleteEvent.Inherited)
            {
                ini.PutString(section, "IgnoreDeleteEvent", IgnoreDeleteEvent.ToString());
            }
            if (!mIgnoreChangedEvent.Inherited)
            {
                ini.PutString(section, "IgnoreChangedEvent", IgnoreChangedEvent.ToString());
            }
            if (!mIgnoreCreatedEvent.Inherited)
            {
                ini.PutString(section, "IgnoreCreatedEvent", IgnoreCreatedEvent.ToString());
            }
            if (!mDelay_CreateRevision.Inherited)
            {
                ini.PutString(section, "Delay_CreateRevision", Delay_CreateRevision.Ticks.ToString());
            }
            if (!mDelay_DeleteDocument.Inherited)
            {
                ini.PutString(section, "Delay_DeleteDocument", Delay_DeleteDocument.Ticks.ToString());
            }
            if (!mShowSizeInToolTips.Inherited)
            {
                ini.PutString(section, "ShowSizeInToolTips", ShowSizeInToolTips.ToString());
            }

            // Continues with Protected and then the plugin options, all in the same section.
            return base.SaveInheritedOptions(ini, section);
        }

        /// <summary>
        /// Values are assigned to the option fields directly, not through the properties, so
        /// loading never calls Save, Reload or the expiry prompt.
        /// </summary>
        protected override bool LoadInheritedOptions(WELRINOR_Ini ini, string section)
        {
            // Convert.ToBoolean and Convert.ToInt32 throw on bad text and nothing here catches it.
            // One bad key stops every later key in this method and every base level from loading;
            // the three enum keys fall back to defaults instead.
            if (ini.KeyExist(section, "ShowCommentPrompt"))
            {
                mShowCommentPrompt.Value = Convert.ToBoolean(ini.GetString(section, "ShowCommentPrompt"));
            }
            if (ini.KeyExist(section, "ShowBubble"))
            {
                mShowBubble.Value = Convert.ToBoolean(ini.GetString(section, "ShowBubble"));
            }
            if (ini.KeyExist(section, "ShowDeleteRevisionConfirmations"))
            {
                mShowDeleteRevisionConfirmation.Value = ParseShowDeleteRevisionConfirmation(ini.GetString(section, "ShowDeleteRevisionConfirmations"));
            }
            if (ini.KeyExist(section, "MaxSize"))
            {
                mMaxSize.Value = Convert.ToInt32(ini.GetString(section, "MaxSize"));
            }
            if (ini.KeyExist(section, "DynamicRevisionHistory"))
            {
                mDynamicRevisionHistory.Value = Convert.ToBoolean(ini.GetString(section, "DynamicRevisionHistory"));
            }
            if (ini.KeyExist(section, "MaxRevisions"))
            {
                mMaxRevisions.Value = Convert.ToInt32(ini.GetString(section, "MaxRevisions"));
            }
            if (ini.KeyExist(section, "PreserveTimeSpan"))
            {
                // Parses the tick count back into a TimeSpan: 6000000000 ticks becomes ten
                // minutes.
                mPreserveTimeSpan.Value = new TimeSpan(Convert.ToInt64(ini.GetString(section, "PreserveTimeSpan")));
            }
            if (ini.KeyExist(section, "TimeDelayBetweenRevisions"))
            {
                mTimeDelayBetweenRevisions.Value = new TimeSpan(Convert.ToInt64(ini.GetString(section, "TimeDelayBetweenRevisions")));
            }
            if (ini.KeyExist(section, "RevisionStorageLocation"))
            {
                // The three enum keys go through the private parsers below, which never throw.
                mRevisionStorageLocation.Value = ParseRevisionStorageLocation(ini.GetString(section, "RevisionStorageLocation"));
            }
            if (ini.KeyExist(section, "EventStyle"))
            {
                mEventStyle.Value = ParseEventSchema(ini.GetString(section, "EventStyle"));
            }
            if (ini.KeyExist(section, "DisableAllEvents"))
            {
                mDisableAllEvents.Value = Convert.ToBoolean(ini.GetString(section, "DisableAllEvents"));
            }
            if (ini.KeyExist(section, "IgnoreRenameEvent"))
            {
                mIgnoreRenameEvent.Value = Convert.ToBoolean(ini.GetString(section, "IgnoreRenameEvent"));
            }
            if (ini.KeyExist(section, "IgnoreDeleteEvent"))
            {
                mIgnoreDeleteEvent.Value = Convert.ToBoolean(ini.GetString(section, "IgnoreDeleteEvent"));
            }
            if (ini.KeyExist(section, "IgnoreChangedEvent"))
            {
                mIgnoreChangedEvent.Value = Convert.ToBoolean(ini.GetString(section, "IgnoreChangedEvent"));
            }
            if (ini.KeyExist(section, "IgnoreCreatedEvent"))
            {
                mIgnoreCreatedEvent.Value = Convert.ToBoolean(ini.GetString(section, "IgnoreCreatedEvent"));
            }
            if (ini.KeyExist(section, "Delay_CreateRevision"))
            {
                mDelay_CreateRevision.Value = new TimeSpan(Convert.ToInt64(ini.GetString(section, "Delay_CreateRevision")));
            }
            if (ini.KeyExist(section, "Delay_DeleteDocument"))
            {
                mDelay_DeleteDocument.Value = new TimeSpan(Convert.ToInt64(ini.GetString(section, "Delay_DeleteDocument")));
            }
            if (ini.KeyExist(section, "ShowSizeInToolTips"))
            {
                mShowSizeInToolTips.Value = Convert.ToBoolean(ini.GetString(section, "ShowSizeInToolTips"));
            }

            return base.LoadInheritedOptions(ini, section);
        }


        /// <summary>
        /// Only the exact text DocumentDirectory selects that location. Anything else, including
        /// null, another letter case, or Library itself, gives Library.
        /// </summary>
        private RevisionStorageLocation ParseRevisionStorageLocation(string value)
        {
            switch (value)
            {
                case "DocumentDirectory":
                    return RevisionStorageLocation.DocumentDirectory;
                case "Library":
                default:
                    return RevisionStorageLocation.Library;
            }
        }

        /// <summary>
        /// Matches the member names Save writes and also accepts True and False. True maps to Show;
        /// False and any unknown text, null included, map to NoShowNoDelete.
        /// </summary>
        private ShowDeleteRevisionConfirmationStyle ParseShowDeleteRevisionConfirmation(string value)
        {
            switch (value)
            {
                case "Show":
                    return ShowDeleteRevisionConfirmationStyle.Show;

                case "NoShowNoDelete":
                    return ShowDeleteRevisionConfirmationStyle.NoShowNoDelete;

                case "NoShowDelete":
                    return ShowDeleteRevisionConfirmationStyle.NoShowDelete;

                case "True":
                    return ShowDeleteRevisionConfirmationStyle.Show;

                case "False":
                    return ShowDeleteRevisionConfirmationStyle.NoShowNoDelete;

                default:
                    return ShowDeleteRevisionConfirmationStyle.NoShowNoDelete;
            }
        }

        /// <summary>
        /// Case-sensitive match on the member names EventStyle.ToString produces. Unrecognised or
        /// null text gives Normal.
        /// </summary>
        private EventStyle ParseEventSchema(string value)
        {
            switch (value)
            {
                case "SaveToTemp_Rename":
                    return EventStyle.SaveToTemp_Rename;

                case "RenameToTemp_Save_DelTemp":
                    return EventStyle.RenameToTemp_Save_DelTemp;

                case "RenameToNew_Save_ShortDelay":
                    return EventStyle.RenameToNew_Save_ShortDelay;

                case "RenameToNew_Save_LongDelay":
                    return EventStyle.RenameToNew_Save_LongDelay;

                case "AutoDetect":
                    return EventStyle.AutoDetect;

                case "Normal":
                default:
                    return EventStyle.Normal;
            }
        }

        /// <summary>
        /// Collects the revisions before changing the value, then sets it, so the worker runs with
        /// the new location already stored. With no revisions, the value still changes and no
        /// dialog appears.
        /// </summary>
        private void SetRevisionStorageLocation(RevisionStorageLocation value)
        {
            List<Revision> revisionsToMove = GetContainedRevisions();

            mRevisionStorageLocation.Value = value;

            if (revisionsToMove.Count > 0)
            {
                ZalriNix.Forms.DelayedProgressDialog dialog = new ZalriNix.Forms.DelayedProgressDialog(
                    "Moving Existing Revisions",
                    "Please wait while FileHamster moves the existing revisions to the new location.",
                    SetRevisionStorageLocation_Worker, revisionsToMove, true);
                // ShowDialog blocks until the dialog closes, and the dialog is disposed right
                // after. The list reaches the worker as its DoWorkEventArgs argument.
                dialog.ShowDialog();
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Calls UpdateStorageLocation on each revision in list order and stops at the first
        /// failure, reporting it once. Nothing here undoes earlier calls or restores the previous
        /// setting.
        /// </summary>
        public void SetRevisionStorageLocation_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            List<Revision> revisionsToMove = e.Argument as List<Revision>;

            double currentCount = 0;
            foreach (Revision revision in revisionsToMove)
            {
                // After a failure the loop exits before reporting progress for that revision.
                if (!revision.UpdateStorageLocation())
                {
                    CyroRen.WELRINORResponse.MWResponse.TellError(
                        "Not all revisions were moved to the new storage location.",
                        "You may want to consider changing this option back to the previous setting.");
                    break;
                }

                // Progress is computed before currentCount increases, so four revisions report 0,
                // 25, 50 and 75 percent. currentCount is a double so the division does not
                // truncate to 0.
                int percent = (int)((currentCount / revisionsToMove.Count) * 100);
                // The progress text is just the file name of the revision's source document,
                // without its directory.
                worker.ReportProgress(percent, System.IO.Path.GetFileName(revision.GetDocument().SourceFullFilename));
                currentCount++;
            }
        }

        /// <summary>
        /// Returns false only when the scan dialog ends with Cancel. A No answer, or no active
        /// retention rule, returns true.
        /// </summary>
        bool PromptUserToExpireOldRevisions()
        {
            // Reads through the virtual properties, so subclass overrides of these getters decide
            // whether the prompt appears.
            if (DynamicRevisionHistory || MaxRevisions > 0 || PreserveTimeSpan != TimeSpan.Zero)
            {
                if (CyroRen.WELRINORResponse.MWResponse.AskYesNo("Would you like FileHamster to scan the revisions and apply this setting now?") == System.Windows.Forms.DialogResult.Yes)
                {
                    // Passes null as the worker argument because the worker takes no input.
                    ZalriNix.Forms.DelayedProgressDialog dialog = new ZalriNix.Forms.DelayedProgressDialog(
                        "Scanning All Revisions",
                        "Please wait while FileHamster scan all revisions.",
                        PromptUserToExpireOldRevisions_Worker, null, false);
                    System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                    dialog.Dispose();
                    if (result == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Calls the virtual ExpireOldRevisions, so the subclass override decides what is removed.
        /// </summary>
        public void PromptUserToExpireOldRevisions_Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            ExpireOldRevisions();
        }
    }

    /// <summary>
    /// Adds folder-level include and ignore patterns and two prompt flags. Changing either pattern
    /// also calls the virtual Reload.
    /// </summary>
    public abstract class SubfolderInheritedOptions : DocumentInheritedOptions
    {
        /// <summary>
        /// Declared internal rather than protected, so other code in the assembly can reach these
        /// FilePattern options directly.
        /// </summary>
        internal InheritedOption<FilePattern> mIncludeFilePatterns = new InheritedOption<FilePattern>(null);
        internal InheritedOption<FilePattern> mIgnoreFilePatterns = new InheritedOption<FilePattern>(null);
        protected InheritedOption<bool> mAskMeAsIGoPrompt = new InheritedOption<bool>(null);
        protected InheritedOption<bool> mCreateInitialVersionDetection = new InheritedOption<bool>(null);

        /// <summary>
        /// Same relinking as the base constructors, done for the four folder options.
        /// </summary>
        public SubfolderInheritedOptions(SubfolderInheritedOptions fallback)
            : base(fallback)
        {
            if (fallback != null)
            {
                mIncludeFilePatterns = new InheritedOption<FilePattern>(fallback.mIncludeFilePatterns);
                mIgnoreFilePatterns = new InheritedOption<FilePattern>(fallback.mIgnoreFilePatterns);
                mAskMeAsIGoPrompt = new InheritedOption<bool>(fallback.mAskMeAsIGoPrompt);
                mCreateInitialVersionDetection = new InheritedOption<bool>(fallback.mCreateInitialVersionDetection);
            }
        }

        [System.ComponentModel.Description("Specifies the file patterns (comma delimited) which will be included in this folder.  Example: '*.tga,*.cs,*.txt' (Spaces will be respected)")]
        [System.ComponentModel.Category("Subfolder")]
        public virtual string IncludeFilePatterns
        {
            // Returns the pattern's text from FilePattern.ToString, which is also the string Save
            // writes.
            get
            {
                return mIncludeFilePatterns.Value.ToString();
            }
            // Builds a new FilePattern from the text, saves, and then calls Reload. Save runs
            // before Reload.
            set
            {
                mIncludeFilePatterns.Value = new FilePattern(value);
                Save();
                Reload();
            }
        }

        [System.ComponentModel.Description("Specifies any file patterns (comma delimited) that can be ignored in this folder.  Example: '*.tmp,*.bak,~*.*' (Spaces will be respected)")]
        [System.ComponentModel.Category("Subfolder")]
        public virtual string IgnoreFilePatterns
        {
            get
            {
                return mIgnoreFilePatterns.Value.ToString();
            }
            set
            {
                mIgnoreFilePatterns.Value = new FilePattern(value);
                Save();
                Reload();
            }
        }

        [System.ComponentModel.Description("Specifies whether to obtain user confirmation for unknown file types.")]
        [System.ComponentModel.Category("Subfolder")]
        public virtual bool AskMeAsIGoPrompt
        {
            get
            {
                return mAskMeAsIGoPrompt.Value;
            }
            set
            {
                mAskMeAsIGoPrompt.Value = value;
                Save();
            }
        }
        [System.ComponentModel.Description("Specifies whether to prompt to create an initial revision on new watches or directories.")]
        [System.ComponentModel.Category("Subfolder")]
        public virtual bool CreateInitialVersionDetection
        {
            get
            {
                return mCreateInitialVersionDetection.Value;
            }
            set
            {
                mCreateInitialVersionDetection.Value = value;
                Save();
            }
        }

        /// <summary>
        /// Called after either pattern changes. Empty here, so nothing reacts unless a subclass
        /// overrides it.
        /// </summary>
        public virtual void Reload()
        {
        }

        /// <summary>
        /// Writes the pattern strings directly, since their getters already return text. The two
        /// flags use bool.ToString.
        /// </summary>
        protected override bool SaveInheritedOptions(WELRINOR_Ini ini, string section)
        {
            if (!mIncludeFilePatterns.Inherited)
            {
                ini.PutString(section, "IncludeFilePatterns", IncludeFilePatterns);
            }
            if (!mIgnoreFilePatterns.Inherited)
            {
                ini.PutString(section, "IgnoreFilePatterns", IgnoreFilePatterns);
            }
            if (!mAskMeAsIGoPrompt.Inherited)
            {
                ini.PutString(section, "AskMeAsIGoPrompt", AskMeAsIGoPrompt.ToString());
            }
            if (!mCreateInitialVersionDetection.Inherited)
            {
                ini.PutString(section, "CreateInitialVersionDetection", CreateInitialVersionDetection.ToString());
            }

            return base.SaveInheritedOptions(ini, section);
        }

        /// <summary>
        /// WatchFilePatterns is read into the include option first and IncludeFilePatterns
        /// afterwards, so when both keys exist the IncludeFilePatterns value wins. Save writes only
        /// IncludeFilePatterns.
        /// </summary>
        protected override bool LoadInheritedOptions(WELRINOR_Ini ini, string section)
        {
            if (ini.KeyExist(section, "WatchFilePatterns"))
            {
                mIncludeFilePatterns.Value = new FilePattern(ini.GetString(section, "WatchFilePatterns"));
            }
            if (ini.KeyExist(section, "IncludeFilePatterns"))
            {
                mIncludeFilePatterns.Value = new FilePattern(ini.GetString(section, "IncludeFilePatterns"));
            }
            // The ignore pattern has one key only and is rebuilt from its text like the include
            // pattern.
            if (ini.KeyExist(section, "IgnoreFilePatterns"))
            {
                mIgnoreFilePatterns.Value = new FilePattern(ini.GetString(section, "IgnoreFilePatterns"));
            }
            if (ini.KeyExist(section, "AskMeAsIGoPrompt"))
            {
                mAskMeAsIGoPrompt.Value = Convert.ToBoolean(ini.GetString(section, "AskMeAsIGoPrompt"));
            }
            if (ini.KeyExist(section, "CreateInitialVersionDetection"))
            {
                mCreateInitialVersionDetection.Value = Convert.ToBoolean(ini.GetString(section, "CreateInitialVersionDetection"));
            }

            // Passes on to the document, revision and plugin levels. A bad bool value in this
            // method stops them from loading, just as it does in the base overrides.
            return base.LoadInheritedOptions(ini, section);
        }
    }
}
