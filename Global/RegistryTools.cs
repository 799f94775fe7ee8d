using Microsoft.Win32;

namespace Global
{
    /// <summary>
    /// String-array settings kept under HKCU\Software\&lt;appName&gt;, where appName may be a path
    /// such as LordaVel\SearchQueries\Advanced.
    /// </summary>
    public static class RegistryTools
    {
        public static object GetSetting(string appName, string name, object defaultValue)
        {
            // Keys are not closed: under Mono, closing a key also invalidates the other handles
            // open on it, such as Common.AppNameKey.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + appName);
            return key?.GetValue(name) ?? defaultValue;
        }

        public static void SaveSetting(string appName, string name, string[] values)
        {
            Registry.CurrentUser.CreateSubKey("Software\\" + appName).SetValue(name, values, RegistryValueKind.MultiString);
        }

        public static void DeleteSetting(string appName, string name)
        {
            Registry.CurrentUser.OpenSubKey("Software\\" + appName, true)?.DeleteValue(name, false);
        }
    }
}
