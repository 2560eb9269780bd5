using System;
using System.IO;

namespace CyroRen.Utilities
{
	/// <summary>
	/// Drive checks for a path: the drive that holds it is the one whose root is the longest start of the full path.
	/// </summary>
	public static class WinIOAPI
	{
		/// <summary>
		/// True for a UNC path or a path on a network drive.
		/// </summary>
		public static bool IsOnNetworkDrive(string path)
		{
			if (path == null || path.Length == 0)
				return false;
			if (path.StartsWith(@"\\"))
				return true;

			DriveInfo drive = GetDrive(path);
			return drive != null && drive.DriveType == DriveType.Network;
		}

		/// <summary>
		/// True for a path on a removable drive.
		/// </summary>
		public static bool IsRemovableDrive(string path)
		{
			DriveInfo drive = GetDrive(path);
			return drive != null && drive.DriveType == DriveType.Removable;
		}

		private static DriveInfo GetDrive(string path)
		{
			string fullPath = Path.GetFullPath(path);
			DriveInfo found = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.Name.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				bool holds = fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
					(fullPath.Length == root.Length || fullPath[root.Length] == Path.DirectorySeparatorChar || fullPath[root.Length] == Path.AltDirectorySeparatorChar);
				if (holds && (found == null || drive.Name.Length > found.Name.Length))
					found = drive;
			}
			return found;
		}
	}
}
