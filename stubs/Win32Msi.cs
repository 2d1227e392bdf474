/*
 * Stand-in for the outside Win32.Msi wrapper of Windows Installer (msi.dll), which does not exist
 * here. MsiQueryProductStateW answers from the registry's Uninstall\{productCode} key, where
 * installed products are listed, and never throws. A code that is not a braced GUID is an invalid argument.
 */
using System;
using Microsoft.Win32;
using Win32.Msi.Enumerations;

namespace Win32.Msi.Enumerations
{
    public enum INSTALLSTATE
    {
        INSTALLSTATE_NOTUSED = -7,
        INSTALLSTATE_BADCONFIG = -6,
        INSTALLSTATE_INCOMPLETE = -5,
        INSTALLSTATE_SOURCEABSENT = -4,
        INSTALLSTATE_MOREDATA = -3,
        INSTALLSTATE_INVALIDARG = -2,
        INSTALLSTATE_UNKNOWN = -1,
        INSTALLSTATE_BROKEN = 0,
        INSTALLSTATE_ADVERTISED = 1,
        INSTALLSTATE_ABSENT = 2,
        INSTALLSTATE_LOCAL = 3,
        INSTALLSTATE_SOURCE = 4,
        INSTALLSTATE_DEFAULT = 5
    }
}

namespace Win32.Msi
{
    public static class Core
    {
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static INSTALLSTATE MsiQueryProductStateW(string productCode)
        {
            if (!Guid.TryParseExact(productCode, "B", out _))
            {
                return INSTALLSTATE.INSTALLSTATE_INVALIDARG;
            }
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + "\\" + productCode))
                {
                    return key != null ? INSTALLSTATE.INSTALLSTATE_DEFAULT : INSTALLSTATE.INSTALLSTATE_UNKNOWN;
                }
            }
            catch (Exception)
            {
                return INSTALLSTATE.INSTALLSTATE_INVALIDARG;
            }
        }
    }
}
