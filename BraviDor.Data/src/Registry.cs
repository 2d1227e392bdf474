/*
 * Where this machine keeps the central share and its current environment: two values under
 * HKEY_LOCAL_MACHINE\SOFTWARE\BraviDor\Data.
 */
namespace BraviDor.Data
{
    public static class Registry
    {
        public const string KeyPath = @"SOFTWARE\BraviDor\Data";
        public const string CentralPathValueName = "CentralPath";
        public const string EnvironmentValueName = "Environment";

        /// <summary>
        /// The central share's path, or an empty string when none is set.
        /// </summary>
        public static string GetCentralPath() => ReadValue(CentralPathValueName);

        /// <summary>
        /// The current environment's id as a Guid string, or an empty string when none is set.
        /// </summary>
        public static string GetAMEnvironment() => ReadValue(EnvironmentValueName);

        private static string ReadValue(string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name) as string ?? string.Empty;
            }
        }
    }
}
