/*
 * Exposes manifest defaults as static read-only properties grouped under nested classes:
 * Defaults.AM holds the web server and Exchange values, and Defaults.UserAccount holds the default
 * directory account. Each getter looks up a fixed key in the PropertyBag singleton on every access
 * and returns the string as stored. Nothing is cached, parsed or validated here, so port numbers
 * come back as text and any conversion to numbers is left to the caller.
 */
namespace AM.Utilities
{
    using CSI.Core;

    /// -----------------------------------------------------------------------------
    /// <summary>
    /// This class provides access to configuration defaults, under CSMConfig namespace.  Defaults are read out of the configuration file and manifest.
    /// </summary>
    /// <remarks>
    /// DEVELOPER NOTES: When any configuration setting is updated, go to the appropriate implementation folder (AM, FIM,...) 
    /// and build the installers
    /// </remarks>
    /// -----------------------------------------------------------------------------
    public partial class CSMConfig
    {
        /// <summary>
        /// This class is in place just to provide nested structure ("categorization") for the configuration settings
        /// </summary>
        public class Defaults
        {
            /// <summary>
            /// Defaults specific to the Assessment Manager component
            /// </summary>
            public class AM
            {  
                /// <summary>
                /// Default Exchange port number configured for IIS server. (from manifest)
                /// </summary>
                public static string ExchangePort
                {
                    get
                    {
                        // The key is looked up fresh on each access, so a value changed in the
                        // PropertyBag after startup is seen by the next read.
                        return PropertyBag.Instance.Properties["CSI.AM.ExchangePort"];
                    }
                }
                
                /// <summary>
                /// Default IIS server port number. (from manifest)
                /// </summary>
                public static string ServerPort
                {
                    get
                    {
                        // The key name differs from the property name: ServerPort reads
                        // CSI.AM.IntegrationServerPort. Renaming the property therefore does not
                        // change which manifest value it returns.
                        return PropertyBag.Instance.Properties["CSI.AM.IntegrationServerPort"];
                    }
                }

                /// <summary>
                /// Default Exchange profile (from manifest)
                /// </summary>
                public static string ExchangeProfile
                {
                    get
                    {
                        return PropertyBag.Instance.Properties["CSI.AM.ExchangeProfile"];
                    }
                }
            }

            /// <summary>
            /// Provides access to the AD account defaults. (from manifest)
            /// </summary>
            public class UserAccount
            {
                /// <summary>
                /// Default user name configured for AD. (from manifest) 
                /// </summary>
                public static string UserName
                {
                    get
                    {
                        // These keys sit under CSI.Defaults, unlike the AM values above, which sit
                        // directly under CSI.AM.
                        return PropertyBag.Instance.Properties["CSI.Defaults.UserAccount.UserName"];
                    }
                }

                /// <summary>
                /// Default user account example configured for AD. (from manifest)
                /// </summary>
                public static string Example
                {
                    get
                    {
                        return PropertyBag.Instance.Properties["CSI.Defaults.UserAccount.Example"];
                    }
                }
            }
        }
    }
}
