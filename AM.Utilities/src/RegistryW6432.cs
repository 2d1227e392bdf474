/*
 * Reads one string value from the 64-bit registry view through direct advapi32 calls: it opens the
 * key, queries the value into a fixed buffer, then closes the key. Opening with KEY_WOW64_64KEY
 * keeps a 32-bit process from being redirected to the 32-bit view. An open failure, a query
 * failure or an exception yields null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CSI.Core;


namespace AM.Utilities
{
    public static class RegistryW6432
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, int samDesired, out  UIntPtr hkResult);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegCloseKey(UIntPtr hKey);

        public static string ReadRegKey64(UIntPtr rootKey, string keyPath, string valueName)
        {
            try
            {
                UIntPtr keyHandle = UIntPtr.Zero;
              
                int retVal = RegOpenKeyEx(rootKey, keyPath, 0, (RegistryConst.KEY_READ | RegistryConst.KEY_WOW64_64KEY), out keyHandle);
               
                if (retVal == 0)
                {
                    // lpcbData is a byte count: 1024 bytes hold 512 UTF-16 characters, hence a
                    // StringBuilder capacity of lpcbData / 2. A longer value makes the query
                    // return nonzero, and the result stays null.
                    uint lpcbData = 1024;
                    uint lptype;
                    string alvovioPath = null;
                    StringBuilder lpData = new StringBuilder((int)(lpcbData / 2));
                    retVal = RegQueryValueEx(keyHandle, valueName, 0, out lptype, lpData, ref lpcbData);
                   

                    if (retVal==0)
                    {
                        alvovioPath = lpData.ToString();
                    }
                    else
                    {
                        Log.Verbose("Query failed to read registry key {0}, value {1} Return Value- {2}", keyPath, valueName, retVal.ToString());
                    }

                    RegCloseKey(keyHandle);

                    return alvovioPath;
                }
            }
            catch (Exception Ex)
            {
                Log.Error("Error in ReadRegKey Helper " + Ex.Message);
            }

            return null;
        }
    }

    public sealed class RegistryConst
    {
        public const int KEY_WOW64_64KEY = 0x0100;
        /// <summary>
        /// Standard Win32 access mask for read access, ORed with KEY_WOW64_64KEY when the key is
        /// opened.
        /// </summary>
        public const int KEY_READ = 0x20019;

        /// <summary>
        /// Predefined handle value for HKEY_LOCAL_MACHINE, passed to ReadRegKey64 as rootKey.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        
    }
}
