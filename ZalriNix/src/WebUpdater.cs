/*
 * Starts the external updater WebUpdateSvc.exe from the program's own folder with an update
 * address as its argument, either waiting for it up to a timeout or returning at once. If the user
 * turns down the elevation prompt, it offers to switch off the automatic update check by writing
 * CheckForUpdates = False into the PRC section of settings.ini. Other failures are reported
 * through MWResponse dialogs. The two Check methods only build the address and pick which launcher
 * to call.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyroRen.WELRINORResponse;

namespace ZalriNix
{
    public class WebUpdater
    {
        [DllImport("wuw.dll")]
        public static extern bool WebUpdate(string URL);

        [DllImport("wuw.dll")]
        public static extern int WebUpdateWait(string URL, uint nTimeOut);

        /// <summary>
        /// nTimeOut is in milliseconds as passed to Process.WaitForExit, and -1 waits without
        /// limit. After the timeout the method returns while the updater may keep running.
        /// </summary>
        public static void WebUpdateShellExecWait(string URL, int nTimeOut)
        {
            ProcessStartInfo p = new ProcessStartInfo();
            p.Arguments = URL;
            p.FileName = "WebUpdateSvc.exe";
            // With UseShellExecute on, the working directory is where the shell looks for the
            // executable, so the updater has to sit beside the program.
            p.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            p.CreateNoWindow = true;
            p.WindowStyle = ProcessWindowStyle.Hidden;
            // Shell execution lets the updater ask for elevation; a refused prompt surfaces as the
            // Win32Exception caught below.
            p.UseShellExecute = true;
            try
            {
                Process startWebUpdateProcess = null;

                // Checks for the file first so a missing updater gives an error dialog instead of
                // an exception.
                if (FileIO.FileExists(Path.GetDirectoryName(Application.ExecutablePath) + @"\WebUpdateSvc.exe"))
                {
                    try
                    {
                        startWebUpdateProcess = Process.Start(p);
                        startWebUpdateProcess.WaitForExit(nTimeOut);
                        // Disposing frees only the Process object; it does not end the updater.
                        startWebUpdateProcess.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // 1223 is ERROR_CANCELLED: the user declined the elevation prompt.
                        if (ex is Win32Exception && ((Win32Exception)ex).NativeErrorCode == 1223)
                        {
                            if (MWResponse.AskYesNo("Would you like to disable FileHamster's \"Auto Check For Update\" feature?") == DialogResult.Yes)
                            {
                                // If the preference file cannot be opened, nothing is written and
                                // no message is shown. An opened file is always handed back to
                                // ClosePreferenceFile.
                                WELRINOR_Ini i = LibraryManager.OpenPreferenceFile("settings.ini");
                                if (i != null)
                                {
                                    i.PutString("PRC", "CheckForUpdates", "False");
                                    LibraryManager.ClosePreferenceFile(i);
                                }
                            }
                        }
                        else
                        {
                            // The \n in the details becomes a line break because the dialog
                            // normalises line endings.
                            MWResponse.TellError("Could not check for web update!", "FileHamster's web updater (WebUpdateSvc.exe) was not found!\nPlease re-install the latest version at www.product-site.example...");
                        }
                    }
                }
                else
                {
                    MWResponse.TellError("Could not check for web update!", "FileHamster's web updater (WebUpdateSvc.exe) was not found!\nPlease re-install the latest version at www.product-site.example...");
                }
            }
            catch (Exception ex)
            {
                // The same refusal case as above, for an exception thrown outside the inner try.
                if (ex is Win32Exception && ((Win32Exception)ex).NativeErrorCode == 1223)
                {
                    if (MWResponse.AskYesNo("Would you like to disable FileHamster's \"Auto Check For Update\" feature?") == DialogResult.Yes)
                    {
                        WELRINOR_Ini i = LibraryManager.OpenPreferenceFile("settings.ini");
                        if (i != null)
                        {
                            i.PutString("PRC", "CheckForUpdates", "False");
                            LibraryManager.ClosePreferenceFile(i);
                        }
                    }
                }
            }
        }

        public static void WebUpdateShellExec(string URL)
        {
            ProcessStartInfo p = new ProcessStartInfo();
            p.Arguments = URL;
            p.FileName = "WebUpdateSvc.exe";
            p.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            p.CreateNoWindow = true;
            p.WindowStyle = ProcessWindowStyle.Hidden;
            p.UseShellExecute = true;
            try
            {
                if (FileIO.FileExists(Path.GetDirectoryName(Application.ExecutablePath) + @"\WebUpdateSvc.exe"))
                {
                    // Does not wait: the Process object is released straight away, and
                    // Process.Start can return null when the shell starts no new process.
                    Process startWebUpdateProcess = Process.Start(p);
                    if (startWebUpdateProcess != null)
                        startWebUpdateProcess.Dispose();
                }
                else
                {
                    MWResponse.TellError("Could not check for web update!", "FileHamster's web updater (WebUpdateSvc.exe) was not found!\nPlease re-install the latest version at www.product-site.example...");
                }
            }
            catch (Exception ex)
            {
                if (ex is Win32Exception && ((Win32Exception)ex).NativeErrorCode == 1223)
                {
                    if (MWResponse.AskYesNo("Would you like to disable FileHamster's \"Auto Check For Update\" feature?") == DialogResult.Yes)
                    {
                        WELRINOR_Ini i = LibraryManager.OpenPreferenceFile("settings.ini");
                        if (i != null)
                        {
                            i.PutString("PRC", "CheckForUpdates", "False");
                            LibraryManager.ClosePreferenceFile(i);
                        }
                    }
                }
                else
                {
                    // Any other start failure shows the exception's own message as the details.
                    MWResponse.TellError("Could not check for web update!", ex.Message);
                }
            }

        }

        public static void CheckForWebUpdateAndWait(string updateFile, int timeout)
        {
            // The base address ends with a slash, so updateFile is appended as a file name inside
            // that folder.
            string webAddress = "http://www.updates.example/FileHamster/Downloads/Files/";
            WebUpdateShellExecWait(webAddress + updateFile, timeout);
        }

        public static void CheckForWebUpdate(string updateFile)
        {
            string webAddress = "http://www.updates.example/FileHamster/Downloads/Files/";
            WebUpdateShellExec(webAddress + updateFile);
        }

    }
}
