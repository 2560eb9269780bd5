using System;
using System.Security.Principal;

namespace CyroRen.Utilities
{
	/// <summary>
	/// Checks for Windows Vista (or later) and for an administrator user, which decide how the update installer is started.
	/// </summary>
	public static class VistaTools
	{
		/// <summary>
		/// True on Windows NT 6.0 or later.
		/// </summary>
		public static bool IsVista
		{
			get
			{
				return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
			}
		}

		/// <summary>
		/// True when the current user is in the Administrators role.
		/// </summary>
		public static bool IsAdmin()
		{
			WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}
	}
}
