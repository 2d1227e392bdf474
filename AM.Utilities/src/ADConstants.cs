/*
 * Holds bit masks for the userAccountControl attribute and the LDAP names of the attributes that
 * ADSecurityPrincipal reads. Each mask is a single bit, so flags combine with OR and are tested
 * with AND against the attribute's integer value.
 */
namespace AM.Utilities
{
    /// <summary>
    /// Class for storing AD constants.
    /// </summary>
    public class ADConstants
    {
        // AD constants. From http://support.microsoft.com/kb/305144
        public const long SCRIPT = 0x0001;
        public const long ACCOUNTDISABLE = 0x0002;
        public const long HOMEDIR_REQUIRED  = 0x0008;
        public const long LOCKOUT = 0x0010;
        public const long PASSWD_NOTREQD = 0x0020;
        public const long PASSWD_CANT_CHANGE = 0x0040;
        public const long ENCRYPTED_TEXT_PWD_ALLOWED = 0x0080;
        public const long TEMP_DUPLICATE_ACCOUNT = 0x0100;
        public const long NORMAL_ACCOUNT = 0x0200;
        public const long INTERDOMAIN_TRUST_ACCOUNT = 0x0800; 
        public const long WORKSTATION_TRUST_ACCOUNT = 0x1000; 
        public const long SERVER_TRUST_ACCOUNT = 0x2000; 
        public const long DONT_EXPIRE_PASSWORD = 0x10000; 
        public const long MNS_LOGON_ACCOUNT = 0x20000; 
        public const long SMARTCARD_REQUIRED = 0x40000; 
        public const long TRUSTED_FOR_DELEGATION = 0x80000; 
        public const long NOT_DELEGATED = 0x100000; 
        public const long USE_DES_KEY_ONLY = 0x200000; 
        public const long DONT_REQ_PREAUTH = 0x400000; 
        public const long PASSWORD_EXPIRED = 0x800000; 
        public const long TRUSTED_TO_AUTH_FOR_DELEGATION = 0x1000000; 
        /// <summary>
        /// These attribute names are passed to DirectoryObject's getters. userAccountControl is
        /// read as an int, while servicePrincipalName and msDS-AllowedToDelegateTo are read as
        /// string arrays because they can hold several values.
        /// </summary>
        public const string SERVICE_PRINCIPAL_NAME = "servicePrincipalName";
        public const string USER_ACCOUNT_CONTROL = "userAccountControl";
        public const string MS_DS_ALLOWEDTO_DELEGATETO = "msDS-AllowedToDelegateTo";
    }
}
