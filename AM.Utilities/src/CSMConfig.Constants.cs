/*
 * Holds two kinds of configuration constants for the installer utilities. Constants.UserAccount
 * contains key names, not values. Each string is looked up in
 * DllConfigurationSettings.AppSettings, as the name-length exception messages do, to get the
 * length limits for computer, domain and user names. Constants.CertificateInfo returns numbers: a
 * fixed maximum password length for generated certificates, and three certificate lifetimes in
 * minutes. The lifetimes are parsed from the PropertyBag on every read, logged at verbose level
 * and returned.
 */
namespace AM.Utilities
{
    using System;
    using CSI.Core;

    /// -----------------------------------------------------------------------------
    /// <summary>
    /// This class provides access to the utilities constants
    /// Constants provide the values in the configuration settings for the utilities.
    /// </summary>
    /// <remarks>
    /// Provides access to configuration constants, under CSMConfig namespace.  Defaults are read out of the configuration file.
    ///
    /// Constants:
    ///    These are typically strings or values that are related to the current state of the application.
    ///    An example is the name of the Exchange Server. These values can be provided by the user, stored in a datastore 
    ///    or retrieved from another source at runtime. Constants should never change when the application is executing, but they can be updated on 
    ///    subsequent executions of the application.
    ///  
    /// DEVELOPER NOTES: When any configuration setting is updated, go to the appropriate implementation folder (AM, FIM,...) 
    /// and build the installers
    /// </remarks>
    /// -----------------------------------------------------------------------------
    public partial class CSMConfig
    {
        /// <summary>
        /// This class is in place just to provide nested structure ("categorization") for the configuration settings
        /// </summary>
        public class Constants
        {
            /// <summary>
            /// This class is in place just to provide nested structure ("categorization") for the configuration account settings
            /// </summary>
            public class UserAccount
            {
                /// <summary>min allowable length for AD acct computer name</summary>
                public const string MinComputerNameLength = "CSM.UserAccount.ComputerName.Length.Min";
                /// <summary>max allowable length for AD acct computer name</summary>
                public const string MaxComputerNameLength = "CSM.UserAccount.ComputerName.Length.Max";
                /// <summary>min allowable length for AD acct domain name</summary>
                public const string MinDomainNameLength = "CSM.UserAccount.DomainName.Length.Min";
                /// <summary>max allowable length for AD acct domain name</summary>
                public const string MaxDomainNameLength = "CSM.UserAccount.DomainName.Length.Max";
                /// <summary>min allowable length for AD acct user name</summary>
                public const string MinUserNameLength = "CSM.UserAccount.UserName.Length.Min";
                /// <summary>max allowable length for AD acct user name</summary>
                public const string MaxUserNameLength = "CSM.UserAccount.UserName.Length.Max";
            }

            /// <summary>
            /// This class defines constants for manifest driven cert settings.
            /// </summary>
            public class CertificateInfo
            {
                /// <summary>
                /// The non-configurable maximum password length for a generated certificate (currently 255)
                /// </summary>
                public static int MaxPasswordLength
                {
                    get
                    {
                        // This value is fixed in code. Unlike the lifetime values below, it has no
                        // manifest key.
                        return 255;
                    }
                }

                /// <summary>
                /// The manifest-configurable minimum number of minutes to keep a certificate before it is purged (currently default 10)
                /// </summary>
                public static int ExpireInMin
                {
                    get
                    {
                        int retVal = 10;
                        // The lookup runs on every read of the property and the result is not
                        // cached, so a changed PropertyBag value is picked up by the next read.
                        string expireInMin = PropertyBag.Instance.Properties["CSI.CertificateInfo.ExpireInMin"];
                        // Int32.TryParse accepts an optional sign and surrounding white space, so
                        // " 15 " gives 15 and "-5" gives -5. No range check is applied, and
                        // nothing here keeps ExpireInMin at or below ExpireInDefault or
                        // ExpireInMax.
                        bool success = Int32.TryParse(expireInMin, out int parsed);
                        if (success)
                        {
                            retVal = parsed;
                        }
                        if (success)
                        {
                            // Each successful read logs the parsed number, so the log shows the
                            // value actually in use at that moment.
                            Log.Verbose("CertificateInfo.ExpireInMin: {0}", retVal);
                        }
                        else
                        {
                            Log.Verbose("CertificateInfo.ExpireInMin: Failed to parse {0} from manifest, using {1}", expireInMin, retVal);
                        }
                        return retVal;
                    }
                }

                /// <summary>
                /// The manifest-configurable maximum number of minutes to keep a certificate before it is purged (currently default 50)
                /// </summary>
                public static int ExpireInMax
                {
                    get
                    {
                        int retVal = 50;
                        string expireInMax = PropertyBag.Instance.Properties["CSI.CertificateInfo.ExpireInMax"];
                        // Parsing works as for ExpireInMin but with its own key. A value such as
                        // "50.0" or "1e2" is not an integer under this parse and takes the failure
                        // branch.
                        bool success = Int32.TryParse(expireInMax, out int parsed);
                        if (success)
                        {
                            retVal = parsed;
                        }
                        if (success)
                        {
                            Log.Verbose("CertificateInfo.ExpireInMax: {0}", retVal);
                        }
                        else
                        {
                            Log.Verbose("CertificateInfo.ExpireInMax: Failed to parse {0} from manifest, using {1}", expireInMax, retVal);
                        }
                        return retVal;
                    }
                }

                /// <summary>
                /// The manifest-configurable default number of minutes to keep a certificate before it is purged (currently default 25)
                /// </summary>
                public static int ExpireInDefault
                {
                    get
                    {
                        int retVal = 25;
                        string expireInDefault = PropertyBag.Instance.Properties["CSI.CertificateInfo.ExpireInDefault"];
                        // Same pattern again: a manifest value of "25" returns 25 and logs
                        // "CertificateInfo.ExpireInDefault: 25".
                        bool success = Int32.TryParse(expireInDefault, out int parsed);
                        if (success)
                        {
                            retVal = parsed;
                        }
                        if (success)
                        {
                            Log.Verbose("CertificateInfo.ExpireInDefault: {0}", retVal);
                        }
                        else
                        {
                            Log.Verbose("CertificateInfo.ExpireInDefault: Failed to parse {0} from manifest, using {1}", expireInDefault, retVal);
                        }
                        return retVal;
                    }
                }
            }
        }
    }
}
