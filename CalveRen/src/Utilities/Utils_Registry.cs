using System;
using Microsoft.Win32;

namespace CalveRen.Utilities
{
    /// <summary>
    /// Registry helpers for start-with-Windows and the recorded install folder. Every failure is
    /// traced or dropped, so callers never see an exception.
    /// </summary>
    class Utils_Registry
    {
        #region External Methods

        public static void AutoStart(bool enable)
        {
            RegistryKey HKCU = Registry.CurrentUser;

            RegistryKey Run_Key;

            try
            {
                // Opened writable, and made when the profile has none yet; if this throws, the Run
                // key is left untouched and the method returns quietly.
                Run_Key = HKCU.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            }
            catch
            {
                HKCU.Close();
                return;
            }

            try
            {
                string installPath = System.Windows.Forms.Application.ExecutablePath;

                // The value holds the full executable path, not its folder, so the entry launches
                // this exact file at logon.
                if (enable) Run_Key.SetValue("FileHamster", @installPath);
                else Run_Key.DeleteValue("FileHamster");
            }
            catch (Exception e)
            {
                // Disabling when no value exists throws from DeleteValue and lands here, so
                // turning off twice only traces.
                ZalriNix.TraceMessage.TraceLevel3("Could not set the AutoStart reg key", e.Message);
            }
            finally
            {
                if (Run_Key != null) Run_Key.Close();
                HKCU.Close();
            }

        }

        /// <summary>
        /// True when a Run value starts this executable, as AutoStart(true) stores it; a missing
        /// key or any failure reads as false.
        /// </summary>
        public static bool IsAutoStart()
        {
            try
            {
                using (RegistryKey Run_Key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                {
                    if (Run_Key != null)
                    {
                        foreach (string name in Run_Key.GetValueNames())
                        {
                            if (System.Windows.Forms.Application.ExecutablePath.Equals(Run_Key.GetValue(name)))
                                return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ZalriNix.TraceMessage.TraceLevel3("Could not read the AutoStart reg key", e.Message);
            }
            return false;
        }

        #endregion

    #region MANAGEMENT FUNCTIONS

        /// <summary>
        /// When this opens we will need to set the value with the changed path.
        /// </summary>
        public static void SaveInstallPath()
        {
            RegistryKey HKLM = Registry.LocalMachine;
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise; writing under
                // HKLM needs rights the user may lack, which ends in the trace below.
                using (RegistryKey SyvoToKey = HKLM.CreateSubKey(@"SOFTWARE\SyvoTo\FileHamster"))
                {
                    if (null != SyvoToKey)
                    {
                        // The folder only, e.g. a path ending in \FileHamster.exe stores its parent
                        // directory.
                        string installPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                        SyvoToKey.SetValue("InstallLocation", installPath);
                    }
                }


            }

            catch (Exception e)
            {

                ZalriNix.TraceMessage.TraceLevel3("Could not set the AutoStart Reg key", e.Message);
            }
            finally
            {
                HKLM.Close();
            }
        }

        /// <summary>
        /// Remove this on uninstall
        /// </summary>
        public static void RemoveInstallPath()
        {
            RegistryKey HKLM = Registry.LocalMachine;
            try
            {
                // Opened writable only if it exists; deleting a value that is not there throws and
                // is only traced.
                using (RegistryKey SyvoToKey = HKLM.OpenSubKey(@"SOFTWARE\SyvoTo\FileHamster", true))
                {
                    if (null != SyvoToKey)
                    {
                        SyvoToKey.DeleteValue("InstallLocation");
                    }
                }
            }
            catch (Exception e)
            {
                ZalriNix.TraceMessage.TraceLevel3("Could not set the AutoStart Reg key", e.Message);
            }
            finally
            {
                HKLM.Close();
            }

        }
        #endregion




    }

}
