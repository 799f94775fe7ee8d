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
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + appName))
            {
                return key?.GetValue(name) ?? defaultValue;
            }
        }

        public static void SaveSetting(string appName, string name, string[] values)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + appName))
            {
                key.SetValue(name, values, RegistryValueKind.MultiString);
            }
        }

        public static void DeleteSetting(string appName, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + appName, true))
            {
                key?.DeleteValue(name, false);
            }
        }
    }
}
