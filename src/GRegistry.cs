using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Permissions;
using Microsoft.Win32;

namespace Drametix.GeODinXtn
{
    /// <summary>
    /// Zugriff auf die von GeODin bereitgestellten Registryeinträge
    /// </summary>
    public class GRegistry
    {

        /// <summary>
        /// Prüfung auf gültiges RegKey (aus iGLib/Gpm.as)
        /// </summary>
        /// <returns>Gibt die gültige GeODin Handle aus der Registry zurück, ansonsten -1</returns>
        public static int GetHandle()
        {
            object defaultValue = -1;
            object val = GetValue(Key.System, "Handle", defaultValue);

            // Only integer registry values count; a string or missing value gives -1.
            if (!(val is long || val is int))
            {
                val = defaultValue;
            }

            // A QWORD value arrives as long, so it is converted rather than unboxed.
            return Convert.ToInt32(val);
        }

        /// <summary>
        /// Gibt das Root Verzeichnis aus der Registry
        /// </summary>
        /// <returns>String mit dem Wurzelverzeichnis</returns>
        public static string GetRootDir()
        {
            object defaultValue = "";
            object val = defaultValue;

            // The root folder is read only when a positive handle is registered, otherwise the
            // result is empty.
            if (GetHandle() > 0)
            {
                val = GetValue(Key.System, "RootDir", defaultValue);
                val = val ?? defaultValue;
            }

            return (string)val;
        }

        /// <summary>
        /// Liefert den Wert der User-Id aus der Registry
        /// </summary>
        /// <returns>Die aktuelle gültige Id des Users. Falls noch kein User angemeldet ist, wird die Id=7 (ADAM Prompt) geliefert.</returns>
        public static long GetUserLId()
        {
            object defaultValue = 7;
            object val = GetValue(Key.System, "UserLId", defaultValue);

            // A non-integer value falls back to 7; the doc states 7 is returned when no user is
            // logged in.
            if (!(val is long || val is int))
            {
                val = defaultValue;
            }

            return Convert.ToInt64(val);
        }

        /// <summary>
        /// Try to find the path of the exe that was registered on the pc for the 
        /// specific GeODin versions ProgId (ie. GeODin.Application.3.48).
        ///
        /// ProgIDs look like GeODin.Application.3.46 for the Al.exe, and are registered
        /// under HKEY_CLASSES_ROOT.
        /// </summary>
        /// <param name="progID">ProgId (ie. GeODin.Application.3.48)</param>
        /// <returns>The file path of the executable.</returns>
        public static string GetLocalServer32(string progID)
        {
            string result = String.Empty;

            // get the class Id for this prog Id
            string key = $"{progID}\\CLSID\\";

            string classId = (string)GetDefaultRegistryValue(RegistryHive.ClassesRoot, key, String.Empty);

            // now search for the prog id string
            if (!string.IsNullOrEmpty(classId))
            {
                key = $@"CLSID\{classId}\LocalServer32\";
                result = (string)GetDefaultRegistryValue(RegistryHive.ClassesRoot, key, String.Empty);
            }

            return result;
        }

        /// <summary>
        /// Get the value for the given registry value using the current user hive.
        /// </summary>
        /// <returns>value as string, default value if value could not be retrieved</returns>
        public static string GetStrValue(string keyName, string valueName, string defaultValue)
        {
            return Convert.ToString(GetValue(RegistryHive.CurrentUser, keyName, valueName, defaultValue));
        }

        /// <summary>
        /// Get the value for the given registry value using the current user hive.
        /// </summary>
        /// <returns>The retrieved value, default value of the registry could not be retrieved</returns>
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            return GetValue(RegistryHive.CurrentUser, keyName, valueName, defaultValue);
        }

        /// <summary>
        /// Get the value for the given registry value using the current user hive.
        /// </summary>
        /// <param name="key">registry key to retrieve the value from</param>
        /// <param name="valueName">name of the value (under the specified keyName)</param>
        /// <param name="defaultValue">value to return if the registry value could not be retrieved</param>
        /// <returns>The retrieved value, default value of the registry could not be retrieved</returns>
        public static object GetValue(RegistryHive hKey, string keyName, string valueName, object defaultValue)
        {
            object result = defaultValue;

            // Every failure, a refused permission or an unreadable key, is swallowed and the
            // default returned.
            try
            {
                // check permissions first, if we catch an exception we'll return the default
                RegistryPermission perms
                    = new RegistryPermission(RegistryPermissionAccess.Read, $"{hKey}\\{keyName}");
                perms.Demand();
                // Always the 32-bit registry view, so on 64-bit Windows the values under
                // WOW6432Node are read.
                using (RegistryKey rKey = RegistryKey.OpenBaseKey(hKey, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = rKey.OpenSubKey(keyName))
                    {
                        if (subKey != null)
                        {
                            // get the value for the given key
                            result = subKey.GetValue(valueName);
                            result = result ?? defaultValue;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Get the default value as stored in a key
        /// </summary>
        /// <param name="path">The path of the key whose default value we want to retrieve</param>
        /// <param name="defaultValue">The default value to return if we have a problem.</param>
        /// <returns>the default value stored with the key</returns>
        public static object GetDefaultRegistryValue(RegistryHive hKey, string regPath, object defaultValue = null)
        {
            object result = defaultValue;

            try
            {
                // check permissions first, if we catch an exception we'll return the default
                RegistryPermission perms =
                    new RegistryPermission(RegistryPermissionAccess.Read, @"HKEY_CLASSES_ROOT\" + regPath);
                perms.Demand();
                using (RegistryKey rKey = RegistryKey.OpenBaseKey(hKey, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = rKey.OpenSubKey(regPath))
                    {
                        if (subKey != null)
                        {
                            // get the value for the given key
                            result = subKey.GetValue(String.Empty);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        public struct Key
        {
            public static RegistryHive Hive
            {
                //Root Key:  $(RootKey)\ -> "HKEY_???\\Software\\GeODin-System"
                get { return Microsoft.Win32.RegistryHive.CurrentUser; }
            }

            public static string GeODin { get { return $@"Software\GeODin-System"; } }
            public static string System { get { return $@"{GeODin}\System"; } }
            public static string Databases { get { return $@"{GeODin}\Database"; } }
            /// <summary>
            /// The name is inserted as given, so a name containing backslashes points to a deeper
            /// key.
            /// </summary>
            public static string Database(string name) { return $@"{GeODin}\Database\{name}"; }

        }
    }
}
