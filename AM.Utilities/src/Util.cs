/*
 * Static helpers for SQL Server connections, Active Directory and WMI lookups, account-name
 * checks, TCP port probes, WinForms key filters and assembly loading. The account helpers form
 * chains. The four-argument ValidateUserAccountFormat splits an account and, for the user@domain
 * form, calls GetSamAccountName, which builds its search from GetLDAPPath and
 * EscapeLdapFilterValue. GetAccountInDomainUserFormat and GetNetBIOSName both end in
 * GetNetBIOSNameByDomainPath to turn a DNS-style domain into its NetBIOS name. The
 * Validate*UserName methods call the IsValid*Name checks, which call MatchString. The only shared
 * state is the lazily built country cache and the public list of characters rejected by
 * IsValidNetBIOSName.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using CSI.Core;
using CSI.Core.Interface;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AM.Utilities;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Management;

namespace AM.Utilities
{
    /// <summary>
    /// Holds only static members, so every caller shares the two static fields below.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Only these 52 unaccented ASCII letters pass LetterMask; accented and non-Latin letters
        /// are blocked.
        /// </summary>
        private const string LETTERS =
            "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Stays null until the first GetCountryList call, which fills it and sorts it. Every later
        /// call returns this same list instance, so a caller that changes the returned list changes
        /// what all later callers get.
        /// </summary>
        private static List<string> _countryList =
            null;

        /// <summary>
        /// IsValidNetBIOSName rejects a name if it contains any character in this list. The list is
        /// public and mutable, so adding or removing entries at run time changes that check
        /// everywhere.
        /// </summary>
        public static List<char> InvalidNetBIOSChars =
            new List<char>(new char[] { '`', '~', '!', '@', '#',
                                        '$', '^', '&', '*', '(', 
                                        ')', '=', '+', '[', ']', 
                                        '{', '}', '\\', '|', ';',
                                        ':', '\"', ',', '<', '>',
                                        '/', '?' });

        /// <summary>
        /// Scans the process snapshot and returns true on the first name that matches exactly. The
        /// comparison is ordinal and case-sensitive, and ProcessName carries no ".exe" extension,
        /// so pass "notepad", not "Notepad.exe". An exception while listing or reading processes is
        /// logged and swallowed, and the method then reports the process as not running.
        /// </summary>
        public static bool CheckProcessRunning(string process)
        {
            try
            {
                Log.Verbose("CheckServiceRunning");
                System.Diagnostics.Process[] processes =
                    System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process p in processes)
                {
                    if (p.ProcessName == process)
                    {
                        Log.Verbose("Process {0} is running on local machine."
                            , p.ProcessName);
                        return true;
                    }
                }
            }
            catch (Exception caughtException)
            {
                Log.Error("Error in CheckProcessRunning." +
                    " Ignoring the exception.");
                Log.Error("Exception:" + caughtException.ToString());
            }

            Log.Verbose("CheckProcessRunning: Process {0} is not running" +
                " on local machine.", process);
            return false;
        }

        /// <param name="connectionString">SQL Connection string</param>
        /// <param name="totalRetries">Total number of times to retry</param>
        /// <param name="totalRetryInterval">Total Retry interval in minutes</param>
        /// <returns>SQLConnection object Open connection</returns> 
        public static SqlConnection OpenConnection(
            string connectionString,
            int totalRetries,
            double totalRetryInterval)
        {
            // Each pass asks the RetryInterval for the next wait before trying to open the
            // connection, and the returned flag decides whether another pass follows. A failed
            // Open is logged with a 1-based attempt number and is followed by a sleep of that
            // wait. If NextRetry returns true twice and then false, three opens are tried. If all
            // three fail, the last exception is rethrown. A connection that opens ends the loop at
            // once and is returned still open, and the caller owns it and must dispose it.
            RetryInterval interval = new RetryInterval(totalRetries,
                TimeSpan.FromMinutes(totalRetryInterval));
            int attempt = 1;
            TimeSpan timeSpan;
            bool retrying;
            Exception lastException = null;
            SqlConnection con = null;
            do
            {
               
                // NextRetry must run before the attempt, because the wait it returns is the one
                // used by the sleep in the catch block of this same pass.
                retrying = interval.NextRetry(out timeSpan);
                try
                {
                    con = new SqlConnection(connectionString);                   
                        con.Open();
                   
                }

                catch (Exception ex)
                {
                    lastException = ex;
                    Log.Verbose("Error opening SQL connection. retry # {0}. {1}, {2}",
                        attempt++, ex.Message, ex.StackTrace);
                    System.Threading.Thread.Sleep(timeSpan);
                }
                
            }
            while ((con == null || con.State != System.Data.ConnectionState.Open) && retrying);
            
            // The lastException check guards the rethrow, so the throw happens only after at least
            // one attempt has actually failed.
            if ((con == null || con.State != System.Data.ConnectionState.Open) && lastException != null)
            {
                Log.Error("Unable to create SQLConnection after {0} minutes of retrying.",
                    totalRetryInterval);
                Log.Error(lastException);
                throw lastException;
            }
            return con;
        }

        /// <summary>
        /// List all the attributes of directory entry.
        /// </summary>
        private static void ListAttr(DirectoryEntry directoryEntry)
        {
            // Copies the property names into a list and sorts it, so the log lists attributes
            // alphabetically. Only the first value of each multi-valued attribute is written.
            List<string> keys = new List<string>();

            foreach (string propertyName in directoryEntry.Properties.PropertyNames)
            {
                keys.Add(propertyName);
            }

            keys.Sort();

            PropertyValueCollection value;
            foreach (string propertyKey in keys)
            {
                if (directoryEntry.Properties.Contains(propertyKey))
                {
                    value = directoryEntry.Properties[propertyKey];
                    if (value != null)
                        Log.Verbose("{0}   {1}", propertyKey, value[0].ToString());
                }
                else
                    Log.Verbose("{0}   {1}", propertyKey, "#NOTFOUND#");
            }
        }

        /// <summary>
        /// Gets the domain name from LDAP path
        /// </summary>
        /// <param name="AdsPath">LDAP path</param>
        /// <returns>Domain name</returns>
        private static string GetDomainFromADsPath(string AdsPath)
        {

            string ADsPath = string.Empty;
            string domainPath = null;

            if (AdsPath.ToLower().StartsWith("ldap:"))
            {
                // The extra 2 skips the "//" that follows the scheme's colon.
                int startIndex = "ldap:".Length + 2;
                if ((AdsPath.Length - startIndex) > 0)
                {
                    ADsPath = AdsPath.Substring(startIndex);
                }
                int stopIndex = ADsPath.IndexOf("/");
                if (stopIndex > 0)
                {
                    domainPath = ADsPath.Substring(0, stopIndex);
                }
            }
            else if (AdsPath.ToLower().StartsWith("gc:"))
            {
                int startIndex = "gc:".Length + 2;
                if ((AdsPath.Length - startIndex) > 0)
                {
                    ADsPath = AdsPath.Substring(startIndex);
                }
                int stopIndex = ADsPath.IndexOf("/");
                if (stopIndex > 0)
                {
                    domainPath = ADsPath.Substring(0, stopIndex);
                    // Only the GC branch strips a ":port" suffix. An LDAP path that carries a port
                    // keeps it in the returned value.
                    if (domainPath.IndexOf(":") > 0)
                    {
                        int lastIndex = domainPath.IndexOf(":");
                        domainPath = domainPath.Substring(0, lastIndex);
                    }
                }
            }

            return domainPath;
        }

        /// <summary>
        /// Gets the netbios name by domain path
        /// </summary>
        /// <param name="DomainPath">Domain path</param>
        /// <returns>NETBIOS name</returns>
        private static string GetNetBIOSNameByDomainPath(string DomainPath)
        {
            // Reads defaultNamingContext from the root DSE of the given server or domain. It then
            // walks the crossRef entries under CN=Partitions of the configuration naming context
            // and returns the nETBIOSName of the entry whose nCName equals the default naming
            // context exactly, with case counted. It returns null for null input, a missing
            // attribute, no matching partition, or any directory error, which is logged rather
            // than thrown.
            string netBIOSName = null;
            string defaultNamingcontext = string.Empty;

            using (ScopeLogger lg = new ScopeLogger("GetNetBIOSNameByDomainPath"))
            {
                try
                {
                    if (DomainPath == null)
                    {
                        Log.Verbose("Null DomainPath");
                        return netBIOSName;
                    }

                    Log.Verbose("DomainPath: {0}", DomainPath);
                    // Mono's directory client reads the root DSE from the empty DN, not from "rootDSE".
                    using DirectoryEntry dse = new DirectoryEntry("LDAP://" + DomainPath + (Type.GetType("Mono.Runtime") == null ? "/rootDSE" : "/"));
                    // Without defaultNamingContext there is nothing to match partitions against,
                    // so the method logs the gap and returns null.
                    if (dse.Properties.Contains("defaultNamingContext"))
                    {
                        defaultNamingcontext =
                                   (string)dse.Properties["defaultNamingContext"][0];
                        // A root DSE that lacks configurationNamingContext makes Value null, so
                        // ToString throws here and the catch block turns that into a null result.
                        string dnPath = "LDAP://" + DomainPath + "/CN=Partitions," +
                            dse.Properties["configurationNamingContext"].Value.ToString();

                        using DirectoryEntry de = new DirectoryEntry(dnPath);
                        foreach (DirectoryEntry child in de.Children)
                        {
                            DirectoryEntry tmpDe = child;
                            if (tmpDe.Properties.Contains("nETBIOSName") &&
                                  (tmpDe.Properties["nETBIOSName"].Value != null))
                            {

                                if (tmpDe.Properties.Contains("nCName"))
                                {
                                    string nCName =
                                        System.Convert.ToString(tmpDe.Properties[
                                            "nCName"].Value);

                                    // The first partition whose naming context equals the domain's
                                    // default one ends the search. Entries that lack either
                                    // nETBIOSName or nCName are passed over.
                                    if (nCName == defaultNamingcontext)
                                    {

                                        netBIOSName =
                                        System.Convert.ToString(tmpDe.Properties[
                                            "nETBIOSName"].Value);

                                        Log.Verbose("netBIOSName: {0}", netBIOSName);
                                        break;
                                    }
                                }
                                else
                                {
                                    Log.Verbose("Failed to get the nCName");
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Verbose("Failed to get the defaultNamingContext");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error in GetNetBIOSNameByDomainPath: " + ex.Message);
                    ((LoggerImpl)Log.Category["Details"]).Error(ex);
                }
            }

            return netBIOSName;
        }

        /// <summary>
        /// Check the input activity is belongs to CAB or MSI install.
        /// </summary>
        /// <param name="activity">The activity to check.</param>
        /// <returns>true represents the activity belongs to CAB/MSI install, else false.</returns>
        public static bool IsInstallActivity(IActivityManifest activity)
        {
            // Returns true only when the manifest's fully qualified type name is one of the two
            // activity class names below, with case ignored. A null activity or a null
            // ObjectFQName throws inside the try, is logged, and yields false.
            try
            {
                if (!activity.ObjectFQName.Equals("CSI.Core.Activities.MSIActivity", StringComparison.InvariantCultureIgnoreCase) &&
                        !activity.ObjectFQName.Equals("CSI.Core.Activities.CabActivity", StringComparison.InvariantCultureIgnoreCase))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Exception in IsInstallActivity: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Shows all the attributes of Active Directory.
        /// </summary>
        public static void DirectoryEntryAttr(string ADsPath)
        {
            // Writes the first value of every populated attribute of the entry between two banner
            // lines. Directory errors are not caught here, so they reach the caller.
            DirectoryEntry dEnt = new DirectoryEntry(ADsPath);
            Log.Verbose("\n*************************************\n");
            foreach (string propertyName in dEnt.Properties.PropertyNames)
            {
                PropertyValueCollection value = dEnt.Properties[propertyName];
                if (value != null && value.Count > 0)
                {
                    Log.Verbose("{0}={1}", propertyName, value[0]);
                }
            }
            Log.Verbose("\n*************************************\n");
        }

        /// <summary>
        /// This method checks the port is valid or not.
        /// </summary>
        /// <param name="port">The port to check.</param>
        /// <param name="portValue">port value.</param>
        /// <returns>Returns the boolean value True if valid port else false.</returns>
        public static bool IsPortValid(string port, out System.UInt32 portValue)
        {
            // Parses the text as an unsigned 32-bit number and accepts it only within the
            // inclusive UtilConstants port bounds. Text such as "abc" fails the format check and
            // "-1" overflows, and both return false. A null string converts to 0 and is then
            // judged against the bounds like any other value. A number that parses but lies
            // outside the bounds is still left in portValue when false is returned.
            portValue = 0;

            try
            {
                portValue = Convert.ToUInt32(port);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }

            if ((portValue >= UtilConstants.MinPort) &&
                (portValue <= UtilConstants.MaxPort))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the port is in use.
        /// </summary>
        /// <param name="port">Port number to be tested</param>
        /// <returns>true if port is in use, else false</returns>
        public static bool IsPortInUse(int port)
        {

            // Treats the port as in use when a TCP connect to this machine's own host name
            // succeeds, trying IPv4 first and then IPv6. A refused or failed connect throws, is
            // logged, and lets the next family be tried. The method returns true only from inside
            // a successful connect and false when both families fail. Each socket is a using
            // declaration, so it is disposed when its try block ends.
            bool isUsed = false;
            string hostName = Dns.GetHostName();

            try
            {
                Log.Verbose("Connecting to {0} with ipv4", port);
                using Socket ipv4Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Connect resolves the host name through DNS, so the result reflects only the
                // addresses that the name resolves to for each family.
                ipv4Socket.Connect(hostName, port);

                if (ipv4Socket.Connected)
                {
                    ipv4Socket.Close();
                    Log.Verbose("Port is in use using ipv4 address");
                    return true;
                }
            }
            catch (SocketException e)
            {
                Log.Verbose("Exception while connecting with ipv4");
                Log.Error(e);
            }
            catch (Exception ex)
            {
                Log.Verbose("Exception while connecting with ipv4");
                Log.Error(ex);
            }


            if (!isUsed)
            {
                Log.Verbose("Port is not in use using ipv4 address, now detecting with ipv6");
                try
                {
                    Log.Verbose("connecting with ipv6");
                    using Socket ipv6Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream,
                                             ProtocolType.Tcp);
                    ipv6Socket.Connect(hostName, port);

                    if (ipv6Socket.Connected)
                    {
                        ipv6Socket.Close();
                        Log.Verbose("Port is in use using ipv6 address");
                        return true;
                    }

                }
                catch (SocketException e)
                {
                    Log.Error(e);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            return isUsed;
        }

        /// <summary>
        /// This method gets the activity from registry.
        /// </summary>
        /// <param name="ActivityName">The activity to be get from registry.</param>
        /// <returns>IActivityManifest object.</returns>
        public static IActivityManifest GetActivityFromRegistry(string ActivityName)
        {
            // Looks the name up in the shared activity registry. An unknown name yields null
            // rather than an exception.
            IActivityManifest activity = null;
            if (ActivityRegistry.Instance.Activities.ContainsKey(ActivityName))
            {
                activity = ActivityRegistry.Instance.Activities[ActivityName];
            }
            return activity;
        }

        /// <summary>
        /// This method checks the given activity is mandatory or not.
        /// </summary>
        /// <param name="activity">The activity to check.</param>
        /// <returns>Returns boolean value.</returns>
        public static bool IsRequiredComponent(IActivityManifest activity)
        {
            // Returns false when the manifest has no required property. Otherwise the property's
            // text is converted by BooleanString.
            bool isRequred = false;
            string requredAttribute = null;
            if (activity.Properties.TryGetValue(Constants.PROPERTY_REQUIRED, ref requredAttribute))
            {
                isRequred = BooleanString.StringToBool(requredAttribute);
            }
            return isRequred;
        }

        /// <summary>
        /// Separates the SQL Server and Instance, and returns true if instance name is found, false otherwise.
        /// </summary>
        /// <param name="ServerText">SQL Server name or IP or name with instance, \\, [server name]\instance or [server IP]\Instance</param>
        /// <param name="ServerPart">Gets or sets the SQL Server part.</param>
        /// <param name="InstancePart">Gets or sets the Instance part.</param>
        /// <returns>true if instance name is valid, false otherwise.</returns>
        public static bool GetSQLServerAndInstance(string ServerText, out string ServerPart, out string InstancePart)
        {
            // Splits at the first backslash. "srv\SQLEXPRESS" gives "srv" and "SQLEXPRESS" and
            // returns true. "\inst" gives an empty server and "inst" and returns false, while
            // "srv\" gives "srv" with no instance and also returns false. Later backslashes stay
            // in the instance part, and text with no backslash becomes the server part with false.
            // Null input throws.
            ServerPart = string.Empty;
            InstancePart = string.Empty;

            bool InstanceNameFound = ServerText.Contains("\\");
            if (InstanceNameFound)
            {
                int index = ServerText.IndexOf("\\");
                // An instance counts as found only when the backslash has text on both sides.
                // Either part is still filled in when only that side is present.
                InstanceNameFound = ((index > 0) && ((index + 1) < ServerText.Length));

                if (index > 0)
                {
                    ServerPart = ServerText.Substring(0, index);
                }

                if ((index + 1) < ServerText.Length)
                {
                    InstancePart = ServerText.Substring((index + 1));
                }
            }
            else
            {
                ServerPart = ServerText;
            }

            return InstanceNameFound;
        }

        /// <summary>
        /// Validates the user account.
        /// </summary>
        /// <param name="UserAcount">The user account.</param>
        /// <returns>true if the user account is valid, false otherwise.</returns>
        public static bool ValidateUserAccountFormat(string UserAcount)
        {
            bool result = UserAcount.Contains("\\") || UserAcount.Contains("@");

            if (result == true)
            {
                int index = 0;
                if (UserAcount.Contains("\\"))
                {
                    index = UserAcount.IndexOf("\\");
                }
                else
                {
                    index = UserAcount.IndexOf("@");
                }

                result = ((index > 0) && ((index + 1) < UserAcount.Length));
            }

            return result;
        }

        /// <summary>
        /// Validates the user account.
        /// </summary>
        /// <param name="UserAcount">The user account.</param>
        /// <param name="DomainPart">The domain part.</param>
        /// <param name="UserPart">The user part.</param>
        /// <returns>true if the format is proper, false otherwise.</returns>
        public static bool ValidateUserAccountFormat(string UserAcount, out string UserPart, out string DomainPart,
            out UserAccountFormat UserAccountFormat)
        {
            UserPart = string.Empty;
            DomainPart = string.Empty;

            UserAccountFormat = UserAccountFormat.DomainUser;

            bool result = UserAcount.Contains("\\") || UserAcount.Contains("@");

            if (result == true)
            {
                int index = 0;

                if (UserAcount.Contains("\\"))
                {
                    index = UserAcount.IndexOf("\\");
                }
                else
                {
                    UserAccountFormat = UserAccountFormat.UPN;
                    index = UserAcount.IndexOf("@");
                }

                result = ((index > 0) && ((index + 1) < UserAcount.Length));

                if (result == true)
                {
                    if (UserAccountFormat == UserAccountFormat.DomainUser)
                    {
                        DomainPart = UserAcount.Substring(0, index);
                        UserPart = UserAcount.Substring(index + 1);
                    }
                    else
                    {
                        DomainPart = UserAcount.Substring(index + 1);
                        UserPart = UserAcount.Substring(0, index);

                        // The format was already checked above, so GetSamAccountName returns at
                        // least the prefix before "@". A failed or empty lookup therefore leaves
                        // UserPart as that prefix.
                        string samAccountName = GetSamAccountName(UserAcount);

                        if (!string.IsNullOrEmpty(samAccountName))
                        {
                            UserPart = samAccountName;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This function converts the given domain in FQDN format into the
        /// LDAP PATH format.
        /// </summary>
        public static string GetLDAPPath(string DomainInFQDN)
        {
            string LDAPPath = "LDAP://" + DomainInFQDN + "/";
            string[] SplitedArray = DomainInFQDN.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if ((SplitedArray != null) && (SplitedArray.Length > 0))
            {
                for (int i = 0; i < SplitedArray.Length; i++)
                {
                    if (i > 0)
                        LDAPPath += ",";

                    LDAPPath += "DC=" + SplitedArray[i];
                }
            }

            Log.Verbose("GetLDAPPath: {0}", LDAPPath);
            return LDAPPath;
        }

        /// <summary>
        /// Get sAMAccountName from userPrincipalName
        /// </summary>
        /// <param name="UserPrincipalName">User Principal Name</param>
        /// <returns>sAMAccountName</returns>
        public static string GetSamAccountName(string UserPrincipalName)
        {
            // Starts from the text before the first "@" and searches the domain after it for a
            // user object with that exact userPrincipalName. If a match has a sAMAccountName, that
            // value replaces the prefix. A directory error or a missing match leaves the prefix as
            // the result, and only a malformed UPN returns an empty string.
            string samAccountName = string.Empty;

            int index = UserPrincipalName.IndexOf("@");

            bool result = ((index > 0) && ((index + 1) < UserPrincipalName.Length));

            if (result == false)
            {
                Log.Error("Error in GetSamAccountName: invalid user principal name - {0}", UserPrincipalName);
                return samAccountName;
            }

            samAccountName = UserPrincipalName.Substring(0, index);
            string domain = UserPrincipalName.Substring(index + 1);

            using DirectorySearcher directorySearcher = new DirectorySearcher();
            SearchResult searchResult = null;

            try
            {
                // The UPN is escaped before it is put into the filter, so characters such as "*"
                // or ")" match literally instead of changing the filter.
                directorySearcher.Filter = string.Format("(&(objectClass=user)(userPrincipalName={0}))", EscapeLdapFilterValue(UserPrincipalName));
                using DirectoryEntry searchRoot = new DirectoryEntry(GetLDAPPath(domain));
                directorySearcher.SearchRoot = searchRoot;
                // Only sAMAccountName is requested, which keeps the single FindOne result small.
                directorySearcher.PropertiesToLoad.Add("sAMAccountName");
                searchResult = directorySearcher.FindOne();

                if (searchResult != null && searchResult.Properties != null)
                {
                    ResultPropertyValueCollection prop = searchResult.Properties["sAMAccountName"];
                    if (prop != null && prop.Count > 0)
                    {
                        samAccountName = prop[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("Exception in GetSamAccountName: {0}", ex.Message);
            }

            return samAccountName;
        }

        /// <summary>
        /// Replaces each filter-special character with a backslash and its two-digit hex code in
        /// one pass, so a backslash that was added is never escaped again. For example, "a*b(c)"
        /// becomes "a\2ab\28c\29". Null passes through as null.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Determines whether [system part of domain] [the specified host name].
        /// </summary>
        /// <param name="HostName">Name of the host.</param>
        /// <returns>
        ///   <c>true</c> if [is system part of domain] [the specified host name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSystemPartOfDomain(string HostName)
        {
            // Binds the WMI Win32_ComputerSystem instance whose key is the given name, with the
            // name placed between single quotes in the object path. It returns its partOfDomain
            // flag. A missing flag or any WMI error leaves the answer false, and the error is
            // logged only at verbose level.
            bool result = false;

            try
            {
                using (ManagementObject mo = new ManagementObject("Win32_ComputerSystem.Name='" + HostName + "'"))
                {
                    mo.Get();

                    if (mo["partOfDomain"] != null)
                    {
                        result = (bool)mo["partOfDomain"];
                    }
                }                
            }
            catch(Exception e)
            {
                Log.Verbose("Exception in IsSystemPartOfDomain: {0}", e.Message);
            }

            return result;
        }

        /// <summary>
        /// Gets the name of the domain.
        /// </summary>
        /// <param name="HostName">Name of the host.</param>
        /// <returns>Domain name</returns>
        public static string GetDomainName(string HostName)
        {
            // Returns the domain property of the named computer's Win32_ComputerSystem instance.
            // Any WMI error, including a null property that makes ToString throw, is logged and
            // gives null.
            string result = null;

            try
            {
                using (ManagementObject mo = new ManagementObject("Win32_ComputerSystem.Name='" + HostName + "'"))
                {
                    mo.Get();

                    result = mo["domain"].ToString();
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Exception in GetDomainName: {0}", e.Message);
            }

            return result;
        }

        public static bool GetAccountInDomainUserFormat(string UserAccount, out string UserAccountInDomainUserFormat)
        {
             bool result = true;

             UserAccountInDomainUserFormat = UserAccount;

             using (ScopeLogger lg = new ScopeLogger("Executing GetAccountInDomainUserFormat"))
             {
                 Log.Verbose("The user name: {0}", UserAccount);

                 string username = string.Empty;
                 string domainname = string.Empty;

                 string actualUserName = string.Empty;
                 string actualdomainName = string.Empty;
                 
                 UserAccountFormat accountFormat = UserAccountFormat.DomainUser;

                 try
                 {
					    if (false == Util.ValidateUserAccountFormat(UserAccount, out username, out domainname, out accountFormat))
					    {
					        result = false;
					        Log.Error(Resources.INVALID_USER_ACCOUNT);
					    }
					    else
					    {
					        Log.Verbose("Username format: " + accountFormat);
					
					        if (accountFormat == UserAccountFormat.UPN)
					        {
					            if (false == Util.GetAccountInDomainUserFormat(username, domainname, out actualUserName, out actualdomainName))
					            {
					                result = false;
					                Log.Error("Invalid username: " + UserAccount);
					            }
					            else
					            {
					                UserAccountInDomainUserFormat = actualdomainName + "\\" + actualUserName;
					                Log.Verbose("Username in domain\\user format: " + actualdomainName + "\\" + actualUserName);
					            }
					        }
					    }
                 }
                 catch(Exception e)
                 {
                     result = false;
                     Log.Error(e);
                 }
             }

             return result;
        }

        /// <summary>
        /// Gets the account in domain user format.
        /// </summary>
        /// <param name="UserPart">The user part.</param>
        /// <param name="DomainPart">The domain part.</param>
        /// <param name="UserName">Name of the username.</param>
        /// <param name="DomainName">Name of the domain.</param>
        public static bool GetAccountInDomainUserFormat(string UserPart, string DomainPart, out string UserName, out string DomainName)
        {
            // Resolves the domain part to its NetBIOS name by querying that domain's directory and
            // passes the user part through as it is. The result is true only when a NetBIOS name
            // was found, and a null domain part returns false with empty outputs.
            UserName = string.Empty;
            DomainName = string.Empty;
            bool Result = false;
            try
            {
                if (DomainPart == null)
                {
                    Log.Verbose("Invalid domain path: " + DomainPart);
                }
                else
                {
                    DomainName = GetNetBIOSNameByDomainPath(DomainPart);

                    //may not be an issue as we do referals only to child doamins
                    UserName = UserPart;

                    //Once the domain path resolves to a NetBIOS name, the flow should execute successfully
                    Result = DomainName != null;

                }
            }
            catch (Exception ex)
            {
                Log.Error("Error in GetAccountInDomainUserFormat: " + ex.Message);
                ((LoggerImpl)Log.Category["Details"]).Error(ex);
            }
            return Result;
        }

        public static string GetHostnameIfLocalhost(string SQLServerNameOrIP)
        {
            var servername = SQLServerNameOrIP.ToLower();
            if (servername == Resources.LOCALHOST || servername == Resources.LOCAL || servername == "127.0.0.1" || servername == ".")
            {
                SQLServerNameOrIP = Environment.MachineName;
            }
            return SQLServerNameOrIP;
        }

        /// <summary>
        /// KeyPress filter: a key is suppressed by setting Handled to true. Only the ASCII letters
        /// in LETTERS and the backspace value from UtilConstants get through, so digits, spaces and
        /// accented letters are blocked.
        /// </summary>
        public static void LetterMask(KeyPressEventArgs e)
        {
            if ((LETTERS.IndexOf(e.KeyChar)) != -1)
            {
                e.Handled = false;
                return;
            }
            else if (e.KeyChar == UtilConstants.BackSpaceAsciiValue)
            {
                //accept backspace
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Gets the name of the user account which is running the agent
        /// </summary>
        public static string GetCurrentUser()
        {
            string username = string.Empty;
            try
            {
                username = Environment.UserDomainName + "\\" + Environment.UserName;
            }
            catch (Exception e)
            {
                Log.Warning("Error in GetCurrentUser");
                ((LoggerImpl)Log.Category["Details"]).Warning(e.ToString());
            }

            return username;
        }

        /// <summary>
        /// Has no exception handling, so WMI errors go to the caller. In
        /// GetDefaultDomainUserAccount that caller's catch block catches them.
        /// </summary>
        private static string GetMachineDomain()
        {
            using (ManagementObject mo = new ManagementObject("Win32_ComputerSystem.Name='" + Environment.MachineName + "'"))
            {
                mo.Get();

                return mo["domain"].ToString();
            }
        }

        public static string GetDefaultDomainUserAccount()
        {
            string username = string.Empty;

            bool partOfDomain = false;

            try
            {
                WindowsIdentity identity;

                identity = WindowsIdentity.GetCurrent();

                Log.Verbose("Logged in user: {0}", identity.Name);

                partOfDomain = Util.IsSystemPartOfDomain(Environment.MachineName);

                if (partOfDomain == false)
                {
                    username = identity.Name;
                }
                else
                {
                    string loggedInUser = identity.Name.Substring(0, identity.Name.IndexOf("\\"));

                    if (string.Compare(Environment.MachineName, loggedInUser, true) == 0)
                    {
                        username = Resources.USERNAME_ADMINISTRATOR + "@" + GetMachineDomain();
                    }
                    else
                    {
                        username = identity.Name;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Ignore: exception in GetDefaultUserAccount");
                ((LoggerImpl)Log.Category["Details"]).Warning(e.ToString());
            }

            Log.Verbose("Default user account: {0}", username);

            return username;
        }

        public static string GetNetBIOSName(string Path)
        {
            string netBIOSName = null;
            string domainPath = string.Empty;
            string userName = string.Empty;
            string domainName = string.Empty;

            using (ScopeLogger lg = new ScopeLogger("GetNetBIOSName"))
            {
                try
                {
                    domainPath = GetDomainFromADsPath(Path);
                    if (domainPath == null)
                    {
                        Log.Verbose("Failed to get the domainPath");
                        return null;
                    }

                    Log.Verbose("domainPath: {0}", domainPath);
                    netBIOSName = GetNetBIOSNameByDomainPath(domainPath);
                }
                catch (Exception ex)
                {
                    Log.Error("Error in GetNetBIOSName: " + ex.Message);
                    ((LoggerImpl)Log.Category["Details"]).Error(ex);
                }
            }

            return netBIOSName;
        }

        /// <summary>
        /// Returns false at the first character found in InvalidNetBIOSChars. Length is not
        /// checked, so an empty string returns true, and null throws.
        /// </summary>
        public static bool IsValidNetBIOSName(string Name)
        {
            bool result = true;
            for (int i = 0; i < Name.Length; i++)
            {
                if (InvalidNetBIOSChars.Contains(Name[i]))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the type of the authentication.
        /// </summary>
        /// <param name="ConnectionString">The connection string.</param>
        /// <returns>Windows or SQL Authentication</returns>
        public static Authentication GetAuthenticationType(string ConnectionString)
        {
            // Lower-cases the connection string and looks for two exact substrings. Windows
            // authentication is reported only for "integrated security=sspi" or
            // "trusted_connection=true" written without spaces around "=". Any other spelling,
            // such as "Integrated Security=true" or "Integrated Security = SSPI", is reported as
            // SQL authentication.
            string connString = ConnectionString.ToLower();

            string intGrSec = "Integrated Security=SSPI";
            intGrSec = intGrSec.ToLower();
            string trType = "Trusted_Connection=True";
            trType = trType.ToLower();
            if (!connString.Contains(intGrSec) && !connString.Contains(trType))
            {
                return Authentication.SQL;
            }

            return Authentication.Windows;
        }

        /// <summary>
        /// Check if password is valid
        /// This accepts password that is not empty
        /// </summary>
        /// <param name="Password">Password to evaluate</param>
        /// <returns>Validity of the given password</returns>
        public static bool ValidatePassword(string Password)
        {
            // An empty password throws PasswordEmptyException. Any other non-null value returns
            // true, so callers find out about failure only through the exception. Null throws
            // NullReferenceException.
            if (Password.Length == 0)
            {
                throw new PasswordEmptyException();
            }

            return true;
        }

        /// <summary>
        /// Check if the given username is the username under the local machine
        /// Valid computer name can be in the following forms;
        /// Machine1\user1
        /// Machine2\user2
        /// </summary>
        /// <param name="ComputerUserName">Computer username to evaluate</param>
        /// <returns>Validity of the given username</returns>
        public static bool ValidateComputerUserName(string ComputerUserName, ref User LocalUser)
        {
            string MachineName = string.Empty;
            string UserName = string.Empty;

            ComputerUserName = ComputerUserName.Trim();
            int BackSlashIndex = ComputerUserName.Trim().IndexOf(@"\");

            if (ComputerUserName.Trim() == string.Empty)
            {
                throw new UserAccountNameEmptyException();
            }

            if (BackSlashIndex <= 0)
            {
                throw new InvalidUserAccountNameException(Resources.INVALID_COMPUTER_DOMAINNAME_FORMAT);
            }

            MachineName = ComputerUserName.Substring(0, BackSlashIndex);
            if (MachineName.Trim() == string.Empty)
            {
                throw new InvalidUserAccountNameException(Resources.EMPTY_COMPUTER_DOMAIN_NAME);
            }

            //Invalid local machine name passed
            if (!IsValidComputerName(MachineName))
            {
                throw new InvalidUserAccountNameException(Resources.INVALID_COMPUTER_DOMAINNAME_FORMAT);
            }

            // The computer name is written into LocalUser before the user part is validated. A
            // throw for a bad user name therefore leaves LocalUser with the new computer name and
            // its old user name.
            LocalUser.DomainOrComputerName = MachineName;
            if ((ComputerUserName.Length - BackSlashIndex - 1) > 0)
            {
                UserName = ComputerUserName.Substring(BackSlashIndex + 1);
                if (!IsValidUserName(UserName))
                {
                    throw new InvalidUserAccountNameException(Resources.INVALID_USERNAME);
                }
            }
            else
            {
                throw new InvalidUserAccountNameException(Resources.INVALID_EMPTY_USERNAME);
            }

            LocalUser.DomainOrComputerName = MachineName;
            LocalUser.UserName = UserName;

            return true;
        }

        /// <summary>
        /// Check if the given username is the username under the specified domain
        /// Valid domain name can be in the following forms;
        /// ServerDomainName\user1
        /// ServerDomainName\user1
        /// </summary>
        /// <param name="DomainUserName">Domain username to evaluate</param>
        /// <returns>Validity of the given username</returns>
        public static bool ValidateDomainUserName(string DomainUserName, ref User DomainUser)
        {
            string DomainName = string.Empty;
            string UserName = string.Empty;
            DomainUserName = DomainUserName.Trim();
            int BackSlashIndex = DomainUserName.Trim().IndexOf(@"\");

            if (DomainUserName.Trim() == string.Empty)
            {
                throw new UserAccountNameEmptyException();
            }

            if (BackSlashIndex <= 0)
            {
                throw new InvalidUserAccountNameException(Resources.INVALID_COMPUTER_DOMAINNAME_FORMAT);
            }

            DomainName = DomainUserName.Substring(0, BackSlashIndex);
            if (DomainName.Trim() == string.Empty)
            {
                throw new InvalidUserAccountNameException(Resources.EMPTY_COMPUTER_DOMAIN_NAME);
            }

            //Invalid domain name passed
            if (!IsValidDomainName(DomainName))
            {
                throw new InvalidUserAccountNameException(Resources.INVALID_COMPUTER_DOMAIN);
            }

            if ((DomainUserName.Length - BackSlashIndex - 1) > 0)
            {
                UserName = DomainUserName.Substring(BackSlashIndex + 1);
                if (!IsValidUserName(UserName))
                {
                    throw new InvalidUserAccountNameException(Resources.INVALID_USERNAME);
                }
            }
            else
            {
                throw new InvalidUserAccountNameException(Resources.INVALID_EMPTY_USERNAME);
            }

            DomainUser.DomainOrComputerName = DomainName;
            DomainUser.UserName = UserName;

            return true;
        }

        /// <summary>
        /// Check if the username min and max length falls into a predefined values
        /// </summary>
        /// <param name="UserName">username to evaluate</param>
        /// <returns>Validity of the given username</returns>
        public static bool IsValidUserName(string UserName)
        {
            // Starts from the default bounds of 2 and 15 characters. Each bound is replaced by its
            // app setting only when that setting parses as an integer. A name whose raw length is
            // outside the bounds throws UserNameLengthException. Otherwise the trimmed,
            // lower-cased name must consist only of word characters, hyphens, apostrophes and
            // periods. If the configured minimum is greater than the maximum, every name fails the
            // length check.
            int minLength = 2;
            int maxLength = 15;

            minLength = int.TryParse(DllConfigurationSettings.AppSettings["CSM.UserAccount.UserName.Length.Min"], out int configuredMin) ? configuredMin : minLength;
            maxLength = int.TryParse(DllConfigurationSettings.AppSettings["CSM.UserAccount.UserName.Length.Max"], out int configuredMax) ? configuredMax : maxLength;

            //Check user defined
            if ((UserName.Length < minLength) || (UserName.Length > maxLength))
            {
                throw new UserNameLengthException();
            }

            string SearchString;
            // The quantifier repeats the same bounds, but MatchString trims first. For example, "
            // ab " passes the length check at 4 characters and is then matched as "ab".
            SearchString = @"^[\w-'\.]{" + minLength + "," + maxLength + "}$";
            return MatchString(UserName, SearchString);
        }

        /// <summary>
        /// Check if the given domain name is valid
        /// </summary>
        /// <param name="DomainName">domain name to evaluate</param>
        /// <returns>Validity of the domain name</returns>
        public static bool IsValidDomainName(string DomainName)
        {
            // Same rule as IsValidUserName, with bounds read from the domain-name settings. The
            // exception thrown for a bad length is built from the CSMConfig domain-name constants,
            // not from the bounds computed here.
            int minLength = 2;
            int maxLength = 15;

            minLength = int.TryParse(DllConfigurationSettings.AppSettings["CSM.UserAccount.DomainName.Length.Min"], out int configuredMin) ? configuredMin : minLength;
            maxLength = int.TryParse(DllConfigurationSettings.AppSettings["CSM.UserAccount.DomainName.Length.Max"], out int configuredMax) ? configuredMax : maxLength;

            //Check user defined
            if ((DomainName.Length < minLength) || (DomainName.Length > maxLength))
            {
                throw new ComputerOrDomainNameLengthException(CSMConfig.Constants.UserAccount.MinDomainNameLength, CSMConfig.Constants.UserAccount.MaxDomainNameLength);
            }

            string SearchString;
            SearchString = @"^[\w-'\.]{" + minLength + "," + maxLength + "}$";
            return MatchString(DomainName, SearchString);
        }

        /// <summary>
        /// Check if the given computer name is valid
        /// </summary>
        /// <param name="ComputerName">computer name to evaluate</param>
        /// <returns>Validity of the computer name</returns>
        public static bool IsValidComputerName(string ComputerName)
        {
            // Same rule as IsValidUserName, with bounds read from the computer-name settings.
            int minLength = 2;
            int maxLength = 15;

            minLength = int.TryParse(DllConfigurationSettings.AppSettings["CSM.UserAccount.ComputerName.Length.Min"], out int configuredMin) ? configuredMin : minLength;
            maxLength = int.TryParse(DllConfigurationSettings.AppSettings["CSM.UserAccount.ComputerName.Length.Max"], out int configuredMax) ? configuredMax : maxLength;

            //Check user defined
            if ((ComputerName.Length < minLength) || (ComputerName.Length > maxLength))
            {
                throw new ComputerOrDomainNameLengthException();
            }

            string SearchString;
            SearchString = @"^[\w-'\.]{" + minLength + "," + maxLength + "}$";
            return MatchString(ComputerName, SearchString);
        }

        /// <summary>
        /// Trims and lower-cases the input before the whole-string match. A new Regex is built on
        /// every call because the pattern changes with the configured bounds.
        /// </summary>
        private static bool MatchString(string str, string regexstr)
        {
            str = str.Trim().ToLower();
            Regex r = new Regex(regexstr);
            return r.IsMatch(str);
        }

        /// <summary>
        /// Fills the cache on the first call: it walks the specific and installed Win32 cultures,
        /// takes the region of each one, and keeps each region's English name only once. The list
        /// is then sorted with the default culture-aware comparer. Later calls skip all of this and
        /// return the cached instance.
        /// </summary>
        public static List<string> GetCountryList()
        {
            if (_countryList == null)
            {
                var regionMap = new StringDictionary();
                _countryList = new List<string>();
                foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    // Neutral cultures and the invariant culture have no region.
                    if (culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID)
                    {
                        continue;
                    }

                    // RegionInfo is built from the culture's LCID, so cultures that share a region
                    // produce the same English name. The Contains check below drops those
                    // duplicates.
                    var thisRegion = new RegionInfo(culture.LCID);
                    if (!regionMap.ContainsKey(thisRegion.EnglishName))
                    {
                        regionMap.Add(thisRegion.EnglishName, thisRegion.TwoLetterISORegionName.ToLowerInvariant());
                    }

                    if (!_countryList.Contains(thisRegion.EnglishName))
                    {
                        _countryList.Add(thisRegion.EnglishName);
                    }
                }
                _countryList.Sort();
            }

            return _countryList;
        }

        /// <summary>
        /// KeyPress filter that lets through any character Char.IsDigit accepts, including
        /// non-ASCII decimal digits, plus any control character, and suppresses everything else.
        /// </summary>
        public static void DigitMask(KeyPressEventArgs e)
        {
            if (Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar))
            {
                e.Handled = false;
            }
            else if (e.KeyChar == UtilConstants.BackSpaceAsciiValue)
            {
                //accept backspace
                e.Handled = false;
                return;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handler for AppDomain.AssemblyLoad; it only logs the name, location and global-cache
        /// flag of each assembly as it is loaded.
        /// </summary>
        public static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            Log.Verbose("Loaded the assembly [ Full name:{0}, Location: {1}, GlobalAC: {2}]",
                                    args.LoadedAssembly.FullName,
                                    args.LoadedAssembly.Location,
                                    args.LoadedAssembly.GlobalAssemblyCache);
        }

        /// <summary>
        /// Handler for AppDomain.AssemblyResolve. It loads the requested assembly by simple name
        /// from a folder named after the CA cab constant plus ".expanded" inside the media path
        /// held in the property bag. Version, culture and key in the request are ignored. If the
        /// media path is absent it stays empty, and Path.Combine then gives a path relative to the
        /// current directory. A load failure is logged and null is returned.
        /// </summary>
        public static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            System.Reflection.Assembly asm = null;

            try
            {
                // Serializer and satellite resource requests are declined with null, so the
                // runtime treats them as not found instead of looking in the expanded folder.
                if (args.Name.Contains(".XmlSerializers"))
                {
                    return null;
                }

                if (args.Name.Contains(".resources"))
                {
                    return null;
                }

                Log.Verbose("Loading the assembly {0}", args.Name);
                Log.Verbose("Current AppBase : {0}", AppDomain.CurrentDomain.BaseDirectory);
                System.Reflection.AssemblyName assemblyInfo = new System.Reflection.AssemblyName(args.Name);
                string dllName = assemblyInfo.Name + ".dll";

                string mediaPath = string.Empty;

                PropertyBag.Instance.Properties.TryGetValue(CSI.Core.Constants.PROPERTY_CSI_MEDIAPATH, ref mediaPath);

                string pathToDll = Path.Combine(mediaPath, Constants.ASSESSMENT_MANAGER_CA_CAB + ".expanded");


                string dllAbsPath = Path.Combine(pathToDll, dllName);

                Log.Verbose("Assembly Path {0}", dllAbsPath);

                asm = System.Reflection.Assembly.LoadFrom(dllAbsPath);

                Log.Verbose("Successfully loaded the assembly {0}", dllName);
            }
            catch (Exception e)
            {
                Log.Verbose("Exception occurred while loading the assembly {0}", args.Name);
                Log.Error(e);
            }

            return asm;
        }

        /// <summary>
        /// Puts a backslash before every double quote, so "a"b" becomes "a\"b". Existing
        /// backslashes are left as they are, and null input throws.
        /// </summary>
        public static string EscapeSpecialChars(string Str)
        {
            using (ScopeLogger lg = new ScopeLogger("Runnning EscapeSpecialChars"))
            {
                string ModifiedStr = Str;

                if (Str.Contains("\""))
                {
                    ModifiedStr = Str.Replace("\"", "\\\"");
                }

                return ModifiedStr;
            }
        }

        /// <summary>
        /// Check if the port exists already
        /// </summary>
        public static bool IsValidPort(int portNo, out string errorMessage)
        {
            // Tries to bind a TCP socket to the port on every IPv4 address and closes it at once.
            // Only an address-in-use error makes the result false and sets the resource message.
            // Other socket or general errors are logged or ignored and leave the result true. A
            // port outside the valid range makes the IPEndPoint constructor throw before the try,
            // so that exception reaches the caller.
            bool isPortOpen = true;
            errorMessage = string.Empty;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            EndPoint endpoint = new IPEndPoint(IPAddress.Any, portNo);
            try
            {
                socket.Bind(endpoint);
            }
            catch (SocketException ex)
            {
                SocketError sockerrcode = ex.SocketErrorCode;
                if (SocketError.AddressAlreadyInUse == sockerrcode)
                {
                    isPortOpen = false;
                    errorMessage = @Resources.PORT_ALREADY_IN_USE;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Error in IsValidPort. Message-" + ex.Message);
            }

            socket.Close();

            return isPortOpen;
        }

        /// <summary>
        /// Same bind probe as the other overload, without an error message. Text that does not
        /// parse throws from Convert.ToInt32 before any socket work. Null converts to port 0, which
        /// binding accepts by taking any free port, so the result is true.
        /// </summary>
        public static bool IsValidPort(string strport)
        {
            int portNo = Convert.ToInt32(strport);
            bool isPortOpen = true;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            EndPoint endpoint = new IPEndPoint(IPAddress.Any, portNo);
            try
            {
                socket.Bind(endpoint);
            }
            catch (SocketException ex)
            {
                SocketError sockerrcode = ex.SocketErrorCode;
                if (SocketError.AddressAlreadyInUse == sockerrcode)
                {
                    isPortOpen = false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Error in IsValidPort. Message-" + ex.Message);
            }

            socket.Close();

            return isPortOpen;
        }

        /// <summary>
        /// Escapes backslashes and single quotes so the service name can sit inside the quoted
        /// literal of the WQL query. It then returns the startname, the logon account, of the
        /// matching Win32_Service. When no service matches, the loop body never runs and null is
        /// returned. A null name becomes an empty literal in the query.
        /// </summary>
        public static string GetServiceAccount(string serviceName)
        {
            string wmiReturn = null;

            string escapedServiceName = serviceName == null ? null : serviceName.Replace("\\", "\\\\").Replace("'", "\\'");

            string condition = string.Format("select name, startname from Win32_Service where name = '{0}'", escapedServiceName);

            using (ManagementObjectSearcher wmiSearch = new ManagementObjectSearcher(condition))
            {
                foreach (ManagementObject queryObj in wmiSearch.Get())
                {
                    wmiReturn = queryObj["startname"].ToString();
                }
            }

            return wmiReturn;
        }

    }
}
