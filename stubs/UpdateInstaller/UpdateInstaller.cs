// Stand-in for UpdateInstallerv2.exe, the product's separate update installer. FtpWebUpdater.InstallNewLocalUpdates
// (CyroRen) starts it from the Updates folder with the arguments
//   "<program path>" <name> <restart: True/False> "<downloads folder>"
// and exits the program. The update server stand-in (stubs/servers/start.sh) serves it as an update file, so the
// update check installs it there. It waits until the program has exited, copies the downloaded files over the
// program's folder, removes the downloads folder (so the install question is not asked again) and starts the
// program again when the restart argument is True. Written for Mono on Linux: a program is running while a
// process has its file mapped (/proc/<pid>/maps).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UpdateInstaller
{
	static class Program
	{
		static void Main(string[] args)
		{
			string program = args[0];
			string downloads = args[3].Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
			while (IsRunning(program))
				Thread.Sleep(200);

			foreach (string file in Directory.GetFiles(downloads, "*", SearchOption.AllDirectories))
			{
				string target = Path.GetDirectoryName(program) + file.Substring(downloads.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
			Directory.Delete(downloads, true);

			if (args[2] == "True")
				Process.Start(program);
		}

		/// <summary>
		/// Whether a process has the program's file mapped.
		/// </summary>
		static bool IsRunning(string program)
		{
			foreach (string process in Directory.GetDirectories("/proc"))
			{
				try
				{
					if (File.ReadAllText(Path.Combine(process, "maps")).Contains(program))
						return true;
				}
				catch
				{
				}
			}
			return false;
		}
	}
}
