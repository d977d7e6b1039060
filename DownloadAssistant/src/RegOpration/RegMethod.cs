/*
 * Keeps the program's settings as string values under one per-user registry key, and its device
 * list as numbered subkeys of a NasList key beneath it. GetValue and SetValue are the shared path
 * for the single values. SaveNasList rewrites the whole device list and LoadNasList reads it back
 * in index order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;
using DownloadAssistant.ViewModel;

namespace DownloadAssistant.RegOpration
{
    /// <summary>
    /// The program's settings in the registry, under HKCU\Software\DALTANIA\Download Assistant.
    /// </summary>
    public static class RegMethod
    {
        #region Constant string
        private const string REG_PATH = "Software\\DALTANIA\\Download Assistant";
        /// <summary>
        /// Nested under REG_PATH, so deleting the list's tree leaves the single values beside it
        /// untouched.
        /// </summary>
        private const string REG_NAS_LIST = REG_PATH + "\\NasList";
        private const string VAL_SHARE_BUFFER = "ShareBuffer";
        private const string VAL_DBCLICK_NAS = "DBClick_NAS";
        private const string VAL_MINIMUM_VERSION = "Minimum_Version";
        #endregion

        #region Share buffer
        /// <summary>
        /// A torrent path or link handed over by a second copy of the program.
        /// </summary>
        public static void SetShareBuffer(string buffer)
        {
            SetValue(VAL_SHARE_BUFFER, buffer);
        }

        public static string GetShareBuffer()
        {
            return GetValue(VAL_SHARE_BUFFER);
        }

        public static void ClearShareBuffer()
        {
            // Clearing stores an empty string rather than deleting the value, so GetShareBuffer
            // then returns "" and not null.
            SetValue(VAL_SHARE_BUFFER, "");
        }
        #endregion

        #region DoubleClick NAS
        /// <summary>
        /// Address of the device that receives the torrents opened from the file manager.
        /// </summary>
        public static string GetDBClick_NAS()
        {
            return GetValue(VAL_DBCLICK_NAS);
        }

        public static void SetDBClick_NAS(string address)
        {
            SetValue(VAL_DBCLICK_NAS, address);
        }
        #endregion

        #region NAS list
        /// <summary>
        /// One subkey a device, numbered in list order.
        /// </summary>
        public static IEnumerable<NasVM> LoadNasList()
        {
            List<NasVM> list = new List<NasVM>();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_NAS_LIST))
            {
                // With no list key, as before the first save, the result is an empty list.
                if (key == null) return list;

                // Subkeys are opened by the names "0", "1", … up to SubKeyCount − 1, the names
                // SaveNasList writes. With subkeys "0" and "2", the count is 2: "1" is missing and
                // skipped, and "2" is never read.
                for (int i = 0; i < key.SubKeyCount; i++)
                {
                    using (RegistryKey sub = key.OpenSubKey(i.ToString()))
                    {
                        if (sub == null) continue;

                        // A missing Port gives 8000 and a missing Protocol gives 0. Missing string
                        // values come back as "" from Convert.ToString.
                        list.Add(new NasVM()
                        {
                            Address = Convert.ToString(sub.GetValue("Address")),
                            Port = Convert.ToInt32(sub.GetValue("Port", 8000)),
                            Protocol = Convert.ToInt32(sub.GetValue("Protocol", 0)),
                            UserName = Convert.ToString(sub.GetValue("UserName")),
                            Password = Convert.ToString(sub.GetValue("Password")),
                            ServerName = Convert.ToString(sub.GetValue("ServerName"))
                        });
                    }
                }
            }
            return list;
        }

        public static void SaveNasList(NasCollection list)
        {
            // The old list goes first, so saving fewer devices leaves no stale subkeys; false
            // means no error when the key does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(REG_NAS_LIST, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_NAS_LIST))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    using (RegistryKey sub = key.CreateSubKey(i.ToString()))
                    {
                        // Null strings are written as "", since a registry value cannot be null.
                        // Port and Protocol are ints and are stored as DWORDs.
                        sub.SetValue("Address", list[i].Address ?? "");
                        sub.SetValue("Port", list[i].Port);
                        sub.SetValue("Protocol", list[i].Protocol);
                        sub.SetValue("UserName", list[i].UserName ?? "");
                        sub.SetValue("Password", list[i].Password ?? "");
                        sub.SetValue("ServerName", list[i].ServerName ?? "");
                    }
                }
            }
        }
        #endregion

        #region Version
        public static string Get_Current_Version()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// The lowest Download Center version the registry asks for, or null when it holds none.
        /// </summary>
        public static string Get_Minimun_Version()
        {
            return GetValue(VAL_MINIMUM_VERSION);
        }
        #endregion

        #region private method
        private static string GetValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_PATH))
            {
                // Gives null when the key or the value is missing, or when the value is not a
                // string, such as a DWORD.
                return (key == null) ? null : key.GetValue(name) as string;
            }
        }

        private static void SetValue(string name, string value)
        {
            // CreateSubKey opens the key or creates it, so the first write also makes REG_PATH.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_PATH))
            {
                key.SetValue(name, value ?? "");
            }
        }
        #endregion
    }
}
