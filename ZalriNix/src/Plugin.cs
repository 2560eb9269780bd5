/*
 * Base class for plugins that keeps mounted, active and hidden flags plus an auto-load setting,
 * and reports a version read from an assembly name. Mount and Activate only set their flags;
 * Unmount first has PluginManager.Instance deactivate an active plugin, then clears the mounted
 * flag. The virtual image, data, options and update members return null or true until a subclass
 * overrides them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZalriNix
{
	public abstract class Plugin
	{
		protected bool mbAutoLoad = true;
		protected bool mbIsMounted = false;
		protected bool mbIsActive = false;
		protected bool mHidden = false;

		public abstract string Name{ get;}
		public string Version
		{
			get { return GetAssemblyVersion(); }
		}
		public virtual System.Drawing.Image Image
		{
			get { return null; }
		}
		public virtual object Data
		{
			get { return null; }
		}
		public bool IsHidden
		{
			get { return mHidden; }
			set { mHidden = value;}
		}
		public bool IsMounted
		{
			get { return mbIsMounted; }
		}
		public bool IsActive
		{
			get { return mbIsActive; }
		}
		public bool AutoLoad
		{
			get { return mbAutoLoad; }
			set { mbAutoLoad = value; }
		}
		public virtual PluginLevel PluginLevel
		{
			get { return PluginLevel.All; }
		}

		protected bool VerifyCoreVersion( string requiredVersion )
		{
			string version = Plugin.GetAssemblyVersion( typeof(Plugin) );
			// System.Version compares numerically, so "1.10" counts as newer than "1.9"; either
			// string failing to parse, including an empty one, makes the constructor throw.
			if( new Version( version ).CompareTo( new Version( requiredVersion ) ) < 0 )
			{
				MessageBox.Show( Name + " requires ZalriNix.dll version " + requiredVersion + 
					" or later.  You have version " + version + ".", "Version Error");
				return false;
			}
			return true;
		}

		public virtual bool Mount()
		{
			mbIsMounted = true;
			return true;
		}
		public virtual bool Unmount()
		{
			// The active plugin is handed to the manager before the mounted flag is cleared; an
			// inactive one skips straight to clearing it.
			if( mbIsActive )
			{
				PluginManager.Instance.DeactivatePlugin(this);
			}
			mbIsMounted = false;
			return true;
		}
		public virtual bool Activate( object obj )
		{
			mbIsActive = true;
			return true;
		}
		public virtual bool Deactivate()
		{
			mbIsActive = false;
			return true;
		}
		public virtual PluginOptions CreateOptions( CoreInheritedOptions fallback, CoreInheritedOptions owner )
		{
			return null;
		}
		public virtual Type GetOptionsType()
		{
			return null;	// return the plugin options class type
		}
		public virtual bool CheckForUpdate()
		{			
			return true;
		}

		private string GetAssemblyVersion()
		{
			// GetType() gives the concrete subclass, so Version reports the plugin's own assembly
			// rather than the core one.
			return GetAssemblyVersion( GetType() );
		}
		static public string GetAssemblyVersion( Type type )
		{
			string version = "";
			Assembly assembly = Assembly.GetAssembly( type );
			if( assembly != null )
			{
				Match m = Regex.Match(assembly.FullName, "Version=([^,]*)", RegexOptions.IgnoreCase);
				if( m.Success )
					version = m.Groups[1].Value;
			}
			return version;
		}
		static public string GetAssemblyVersion( string fullPath )
		{
			// Reads the Win32 file version resource of a file on disk, which can differ from the
			// assembly version above.
			FileVersionInfo fileversioninfo = FileVersionInfo.GetVersionInfo( fullPath );
			if( fileversioninfo != null )
				return fileversioninfo.FileVersion;
			return "";
		}
	}
}
