/*
 * Reads the installed IIS major and minor version numbers from the local machine's registry during
 * construction and exposes them as settable properties. The constructor is the only caller of
 * LoadIISConfiguration, so the values reflect the registry at the time the object is created. When
 * the InetStp key does not exist, both numbers stay 0.
 */
namespace AM.Utilities
{
    using Microsoft.Win32;

    /// <summary>
    /// IIS class
    /// </summary>
    public class IISServer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IISServer()
        {
            // Loading happens in the constructor, so a registry access error or a badly typed
            // version value makes the object creation itself throw.
            LoadIISConfiguration();
        }

        #region Fields
        /// <summary>
        /// Registry key that contains the IIS version number. (e.g. IIS7 = 7.0).
        /// </summary>
        private static readonly string IISVersionRegistryKey = @"SOFTWARE\Microsoft\InetStp";

        /// <summary>
        /// Name of the value in IISVersionRegistryKey that contains the IIS major version number.
        /// </summary>
        private static readonly string IISMajorVersionKey = @"MajorVersion";

        /// <summary>
        /// Name of the value in IISVersionRegistryKey that contains the IIS minor version number.
        /// </summary>
        private static readonly string IISMinorVersionKey = @"MinorVersion";
        #endregion

        #region Properties
        /// <summary>
        /// Stores the IIS minor version number.
        /// </summary>
        private int _IISMinorVersion;

        /// <summary>
        /// Gets or sets the IIS Minor version number.
        /// </summary>
        public int IISMinorVersion
        {
            get { return _IISMinorVersion; }
            set { _IISMinorVersion = value; }
        }

        /// <summary>
        /// Stores a value indicating the major version number of IIS installed on the system.
        /// </summary>
        private int _IISMajorVersion;

        /// <summary>
        /// Gets/sets a value indicating the major version number of IIS installed on the system.
        /// </summary>
        public int IISMajorVersion
        {
            get { return _IISMajorVersion; }
            set { _IISMajorVersion = value; }
        }

        #endregion

        /// <summary>
        /// This will populate the instance properties for the IIS server.
        /// </summary>
        private void LoadIISConfiguration()
        {
            // will throw SecurityException if we don't have access
            using (RegistryKey iisVersionKey = Registry.LocalMachine.OpenSubKey(IISVersionRegistryKey))
            {
                // A missing key is not an error; the fields simply keep their default of 0. For
                // example, a registry holding MajorVersion 7 and MinorVersion 5 gives
                // IISMajorVersion 7 and IISMinorVersion 5.
                if (iisVersionKey != null)
                {
                    // set version info; throw if missing
                    this._IISMajorVersion = (int)iisVersionKey.GetValue(IISMajorVersionKey);
                    // Both values are unboxed straight to int, so they must be stored as DWORDs. A
                    // value of another type throws InvalidCastException and stops construction.
                    this._IISMinorVersion = (int)iisVersionKey.GetValue(IISMinorVersionKey);

                }
            }
        }
    }
    }
