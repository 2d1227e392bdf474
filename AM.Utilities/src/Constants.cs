/*
 * Groups string constants shared by the utilities: media and cabinet names, ADSI provider
 * prefixes, and connection string keywords and values. They are nested in classes so callers read
 * them as Constants.ConnectionProperties.Keys.UserId and so on.
 */
namespace AM.Utilities
{
    public class Constants
    {
        public const string CSIMediaPath = "CSI.MediaPath";
        public const string AssessmentManagerCAs = "AssessmentManagerCAs.cab.expanded";
        public const string XmlSerializers = ".XmlSerializers";
        public const string PROPERTY_REQUIRED = "Required";
        public const string ASSESSMENT_MANAGER_CA_CAB = "AssessmentManagerCAs.cab";

        public class ADSIProviders
        {
            /// <summary>
            /// Lowercase prefixes with a trailing colon; ADUser lowercases its ADsPath before its
            /// StartsWith checks against these, so they must stay lowercase.
            /// </summary>
            public const string LDAP = "ldap:";
            public const string GC = "gc:";
            public const string WinNT = "winnt:";
        }

        public class ConnectionProperties
        {
            public class Keys
            {
                public const string Provider = "Provider";
                public const string InitialCatalog = "Initial Catalog";
                public const string Database = "Database";
                public const string DataSource = "Data Source";
                public const string PersistSecurityInfo = "Persist Security Info";
                public const string UserId = "User ID";
                public const string Password = "Password";
                /// <summary>
                /// Password and Pwd, like IntegratedSecurity and TrustedConnection, are alternative
                /// keywords a connection string may use for the same setting.
                /// </summary>
                public const string Pwd = "Pwd";
                public const string IntegratedSecurity = "Integrated Security";
                public const string TrustedConnection = "Trusted_Connection";
                public const string UseEncryptionForData = "Use Encryption for Data";
                public const string Encrypt = "Encrypt";
            }

            public class Values
            {
                public const string SSPI = "SSPI";
                public const string True = "True";
            }
        }
    }
}
