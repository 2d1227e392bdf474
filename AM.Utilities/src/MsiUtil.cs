/*
 * Reports whether a Windows Installer product is installed by asking MsiQueryProductStateW about
 * the given product code and logging the outcome at verbose level.
 */
using CSI.Core;
using Win32.Msi;
using Win32.Msi.Enumerations;

namespace AM.Utilities
{
    public class MsiUtil
    {
        public static bool IsMsiProductExistFromMsiQueryState(string strProductcode)
        {
            var state = Core.MsiQueryProductStateW(strProductcode);
            switch (state)
            {
                case INSTALLSTATE.INSTALLSTATE_DEFAULT:
                case INSTALLSTATE.INSTALLSTATE_LOCAL:
                    Log.Verbose("MsiProductCode {0}: The product is found on the target machine.",
                                strProductcode);
                    return true;

                // Every other state, such as absent, advertised or an unknown product code, counts
                // as not installed.
                default:
                    Log.Verbose(
                        "MsiProductCode {0}: The product can NOT be found on the target machine. MSI INSTALLSTATE is {1}",
                        strProductcode, state);
                    return false;
            }
        }
    }
}
