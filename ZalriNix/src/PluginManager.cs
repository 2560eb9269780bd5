/*
 * Finds plugin assemblies in the subfolders of a "plugins" folder next to the application, creates
 * each one's Plugin type, and keeps them in a list that is reached through the static Instance.
 * LoadPlugins runs first. It stores the owner object, reads each plugin's AutoLoad flag from
 * settings.ini, adds each plugin whose name is new, and then mounts every plugin in the list.
 * ActivatePlugins then activates the mounted plugins that have AutoLoad set and passes them the
 * stored owner, while Save writes the AutoLoad flags back to the same preference file.
 * UpdateAllMajorVersionOld runs on its own: it scans the same folders for plugin DLLs whose major
 * version is below 15 and offers to update them.
 */
namespace ZalriNix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    public class PluginManager
    {
        /// <summary>
        /// UpdateAllMajorVersionOld lists a plugin for update when its assembly major version is
        /// below this value.
        /// </summary>
        private const int CurrentMajorVersion = 15;
        /// <summary>
        /// A single shared instance, created when the type initialises and exposed through
        /// Instance.
        /// </summary>
        private static PluginManager mPluginManager = new PluginManager();
        /// <summary>
        /// Set by LoadPlugins and null until then. It is passed to each plugin's Activate call and
        /// returned by Owner.
        /// </summary>
        private object mOwner;
        /// <summary>
        /// Plugins in the order they were found. LoadPlugins keeps their names distinct, but the
        /// list is public and other code can change it.
        /// </summary>
        public List<Plugin> mPlugins = new List<Plugin>();

        /// <summary>
        /// Searches the list in order for an exact, case-sensitive name match and returns the first
        /// match or null.
        /// </summary>
        public Plugin FindPlugin(string name)
        {
            foreach (Plugin plugin in this.mPlugins)
            {
                if (plugin.Name == name)
                {
                    return plugin;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches a plugin whose options type equals the runtime type of options. If options is
        /// null, GetType throws.
        /// </summary>
        public Plugin FindPlugin(PluginOptions options)
        {
            foreach (Plugin plugin in this.mPlugins)
            {
                if (plugin.GetOptionsType() == options.GetType())
                {
                    return plugin;
                }
            }
            return null;
        }

        private int GetAssemblyVersion(string fullPath, int length)
        {
            string assemblyVersion = Plugin.GetAssemblyVersion(fullPath);
            // The major version is the part before the first dot, of any number of digits.
            assemblyVersion = assemblyVersion.Split('.')[0];
            return Convert.ToInt32(assemblyVersion);
        }

        /// <summary>
        /// Returns DLL paths from each subfolder of plugins, not from plugins itself, where the
        /// assembly defines a type named after the file plus ".Plugin"; for example, Foo.dll must
        /// contain Foo.Plugin. Files that fail to load are skipped.
        /// </summary>
        public List<string> GetPluginFilenames()
        {
            string[] files;
            List<string> list = new List<string>();
            Assembly assembly = null;
            string path = Path.Combine(System.Windows.Forms.Application.StartupPath, "plugins");
            if (Directory.Exists(path) && FileIO.DirectoryExists(path))
            {
                foreach (string folder in Directory.GetDirectories(path))
                {
                    files = Directory.GetFiles(folder, "*.dll");
                    foreach (string file in files)
                    {
                        Type type = null;
                        try
                        {
                            string name = Path.GetFileNameWithoutExtension(file);
                            assembly = Assembly.LoadFile(file);
                            if (assembly != null)
                            {
                                type = assembly.GetType(name + ".Plugin");
                                // Leaves out the host's own ZalriNix.Plugin type, so a DLL named
                                // ZalriNix is never listed.
                                if ((type != null) && (type.FullName != "ZalriNix.Plugin"))
                                {
                                    list.Add(file);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Loads each candidate file again. A failure at load or at creation skips only that file.
        /// If settings.ini can't be opened, nothing is added and nothing is mounted.
        /// </summary>
        public void LoadPlugins(object obj)
        {
            this.mOwner = obj;
            List<string> pluginFilenames = this.GetPluginFilenames();
            Assembly assembly = null;
            WELRINOR_Ini ini = LibraryManager.OpenPreferenceFile("settings.ini");
            if (ini != null)
            {
                foreach (string filename in pluginFilenames)
                {
                    Type type = null;
                    try
                    {
                        string name = Path.GetFileNameWithoutExtension(filename);
                        assembly = Assembly.LoadFile(filename);
                        if (assembly != null)
                        {
                            type = assembly.GetType(name + ".Plugin");
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        if (type != null)
                        {
                            Plugin plugin = (Plugin)Activator.CreateInstance(type);
                            // Skips a plugin whose Name is already in the list, so among files
                            // with the same name the first one found wins.
                            if ((plugin != null) && (this.FindPlugin(plugin.Name) == null))
                            {
                                // AutoLoad is overwritten only when section "Plugins.<Name>" has
                                // the key; otherwise the plugin keeps its own default. If the
                                // value isn't a boolean string, Convert throws and the plugin is
                                // not added, because the catch covers this whole block.
                                if (ini.KeyExist("Plugins." + plugin.Name, "AutoLoad"))
                                {
                                    plugin.AutoLoad = Convert.ToBoolean(ini.GetString("Plugins." + plugin.Name, "AutoLoad"));
                                }
                                this.mPlugins.Add(plugin);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Mounts every plugin in the list, including any added by earlier calls, before
                // the preference file is closed.
                this.MountPlugins();
                LibraryManager.ClosePreferenceFile(ini);
            }
        }

        /// <summary>
        /// Writes each AutoLoad value as "True" or "False" under the plugin's own section, in the
        /// form LoadPlugins reads back.
        /// </summary>
        public void Save()
        {
            WELRINOR_Ini ini = LibraryManager.OpenPreferenceFile("settings.ini");
            if (ini != null)
            {
                foreach (Plugin plugin in this.mPlugins)
                {
                    ini.PutString("Plugins." + plugin.Name, "AutoLoad", plugin.AutoLoad.ToString());
                }
                LibraryManager.ClosePreferenceFile(ini);
            }
        }

        /// <summary>
        /// An exception from any Mount goes to the caller and leaves the later plugins unmounted.
        /// </summary>
        public void MountPlugins()
        {
            foreach (Plugin plugin in this.mPlugins)
            {
                plugin.Mount();
            }
        }

        public void UnmountPlugins()
        {
            foreach (Plugin plugin in this.mPlugins)
            {
                plugin.Unmount();
            }
        }

        /// <summary>
        /// Catches any exception from Activate and asks the user whether to check for an update; on
        /// Yes, the plugin's CheckForUpdate runs.
        /// </summary>
        public void ActivatePlugin(Plugin plugin)
        {
            try
            {
                plugin.Activate(this.mOwner);
            }
            catch
            {
                if (CyroRen.WELRINORResponse.MWResponse.AskYesNo("Plugin Load Error", plugin.Name, "There has been an error loading " + plugin.Name + " version " + plugin.Version + " with this version of File Hamster.\nPlease make sure you are using the latest version of the plugin.\n\nWould you like to check for an update now?") == System.Windows.Forms.DialogResult.Yes)
                {
                    plugin.CheckForUpdate();
                }
            }
        }

        /// <summary>
        /// Exceptions from Deactivate are discarded, so the caller carries on.
        /// </summary>
        public void DeactivatePlugin(Plugin plugin)
        {
            try
            {
                plugin.Deactivate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Activates a plugin only when it is both mounted and set to AutoLoad. Each goes through
        /// ActivatePlugin, so one failure doesn't stop the rest.
        /// </summary>
        public void ActivatePlugins()
        {
            foreach (Plugin plugin in this.mPlugins)
            {
                if (plugin.IsMounted && plugin.AutoLoad)
                {
                    this.ActivatePlugin(plugin);
                }
            }
        }

        /// <summary>
        /// Deactivates only plugins that are active, each through DeactivatePlugin.
        /// </summary>
        private void DeactivatePlugins()
        {
            foreach (Plugin plugin in this.mPlugins)
            {
                if (plugin.IsActive)
                {
                    this.DeactivatePlugin(plugin);
                }
            }
        }

        /// <summary>
        /// Maps each file name, without its extension, to its full version string for DLLs in the
        /// plugins subfolders whose major version is below CurrentMajorVersion and whose file name
        /// contains "plugin" in any case. If any are found, the user is asked, and on Yes the list
        /// is given to a PluginsUpdate dialog that is shown modally.
        /// </summary>
        public void UpdateAllMajorVersionOld()
        {
            PluginsUpdate update;
            string pluginsPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "plugins");
            if (Directory.Exists(pluginsPath))
            {
                WELRINOR_Ini ini = LibraryManager.OpenPreferenceFile("settings.ini");
                if (ini != null)
                {
                    if (FileIO.DirectoryExists(pluginsPath))
                    {
                        // Kept sorted by key, so the prompt lists the names in the order of the
                        // default string comparer.
                        SortedList<string, string> plugins = new SortedList<string, string>();
                        foreach (string folder in Directory.GetDirectories(pluginsPath))
                        {
                            string[] files = Directory.GetFiles(folder, "*.dll");
                            foreach (string file in files)
                            {
                                try
                                {
                                    string key = Path.GetFileNameWithoutExtension(file);
                                    string version = Plugin.GetAssemblyVersion(file);
                                    int assemblyVersion = this.GetAssemblyVersion(file, 2);
                                    if (((assemblyVersion < CurrentMajorVersion) && !plugins.ContainsKey(key)) && Path.GetFileName(file).ToLower().Contains("plugin"))
                                    {
                                        plugins.Add(key, version);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        // No prompt is shown when nothing is out of date.
                        if (plugins.Count > 0)
                        {
                            string pluginList = "";
                            foreach (string pluginName in plugins.Keys)
                            {
                                // Each name goes on its own indented line below the question.
                                pluginList = pluginList + "           " + pluginName + "\n";
                            }
                            if (CyroRen.WELRINORResponse.MWResponse.AskYesNo("Update plugins", "The following plugins need to be updated to be compatible with this new major version.", "   Do you want to update these now?\n" + pluginList) == System.Windows.Forms.DialogResult.Yes)
                            {
                                update = new PluginsUpdate(plugins);
                                update.ShowDialog();
                            }
                        }
                    }
                    LibraryManager.ClosePreferenceFile(ini);
                }
            }
        }

        /// <summary>
        /// Returns the same instance every time for the whole process.
        /// </summary>
        public static PluginManager Instance
        {
            get
            {
                return mPluginManager;
            }
        }

        public object Owner
        {
            get
            {
                return this.mOwner;
            }
        }
    }
}
