/*
 * Holds a plugin's settings on top of the InheritedOptions base, handing a fallback PluginOptions
 * to the base constructor. Values are read by property name through reflection, Save is forwarded
 * to the owning CoreInheritedOptions, and ini load and save defer to the base inherited-options
 * routines for one section.
 */
using System;

namespace ZalriNix
{
    /// <summary>
    /// Provides a generic base for plugin options. It provides default handling
    /// for loading/saving settings to ini files.
    /// </summary>
    public class PluginOptions : InheritedOptions
    {
        /// <summary>
        /// Owner that actually performs Save; it may be null, in which case Save reports failure.
        /// </summary>
        private CoreInheritedOptions mOwnerObject;

        public PluginOptions(PluginOptions fallback, CoreInheritedOptions owner)
            : base(fallback)
        {
            this.mOwnerObject = owner;
        }

        /// <summary>
        /// Looks up a public property on the runtime type, so properties declared in subclasses are
        /// found. Returns default(T) when no property has that name, or its value is null or not a
        /// T; e.g. GetOption&lt;int&gt; on a string property yields 0.
        /// </summary>
        public T GetOption<T>(string name)
        {
            System.Type t = this.GetType();
            System.Reflection.PropertyInfo property = t.GetProperty(name);
            if (property != null)
            {
                object value = property.GetValue(this, null);
                if (value is T)
                {
                    return (T)value;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Options do not write themselves: the owner's Save result is returned, and with no owner
        /// nothing is saved and false comes back.
        /// </summary>
        public override bool Save()
        {
            if (this.mOwnerObject != null)
            {
                return this.mOwnerObject.Save();
            }

            return false;
        }

        /// <summary>
        /// Provides a way to save the plugin options to a WELRINOR_Ini. The plugin
        /// should save itself to the specified ini section.
        /// </summary>
        /// <param name="ini">The WELRINOR_Ini object to save to</param>
        /// <param name="section">The section to save your values in</param>
        /// <returns>True if saved, false otherwise</returns>
        public virtual bool SavePluginOptions(WELRINOR_Ini ini, string section, string pluginName)
        { return SaveInheritedOptions(ini, section); }


        /// <summary>
        /// Provides a way to load the plugin options from a WELRINOR_Ini. The plugin
        /// should load/reset itself from the specifed ini Section.
        /// </summary>
        /// <param name="ini">The WELRINOR_Ini object to load from</param>
        /// <param name="section">The section to load your values from</param>
        /// <returns>True if loaded, false otherwise</returns>
        public virtual bool LoadPluginOptions(WELRINOR_Ini ini, string section, string pluginName)
        { return LoadInheritedOptions(ini, section); }
    }
}
