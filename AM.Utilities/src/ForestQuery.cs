/*
 * Finds a user or computer account in Active Directory and returns it wrapped in a
 * DirectoryObject. Each lookup takes two steps. First, a DirectorySearcher rooted in a starting
 * domain finds the account's distinguished name by account name. Then the domain's DNS name is
 * rebuilt from the DC parts of that name, and the object is bound through an LDAP path that names
 * that domain. User searches start in the current user's domain and accept UPN, DOMAIN\name or
 * bare-name input. Computer searches start in the domain passed in. Every value placed in a search
 * filter is escaped first.
 */
namespace AM.Utilities
{
    using System;
    using System.Text;
    using System.DirectoryServices;

    public class ForestQuery
    {
        /// <summary>
        /// Returns a user DirectoryObject for the given account name.
        /// </summary>
        /// <param name="userAccount">The user account name</param>
        /// <returns>The DirectoryObject of the user, or null when no account has that name</returns>
        public DirectoryObject GetUserObjectFromAccountName(string userAccount)
        {
            string userDN = null;
            DirectoryObject returnValue;

            // The DN must be found before binding, because the binding path's domain part is taken
            // from the DN itself.
            userDN = GetUserDN(userAccount);
            returnValue = userDN == null ? null : new DirectoryObject(GetObjectFromDN(userDN));

            return returnValue;
        }

        /// <summary>
        /// Returns a computer DirectoryObject that represents a computer.
        /// </summary>
        /// <param name="computerAccount">The computer account. Forms: MyComputer</param>
        /// <param name="computerDomain">The domain</param>
        /// <returns>The DirectoryObject of the computer, or null when no account has that name</returns>
        public DirectoryObject GetComputerObject(string computerAccount, string computerDomain)
        {
            string userDN = null;
            DirectoryObject returnValue;

            userDN = GetComputerDN(computerAccount, computerDomain);
            returnValue = userDN == null ? null : new DirectoryObject(GetObjectFromDN(userDN));

            return returnValue;
        }

        /// <summary>
        /// Gets a DirectoryEntry representation of an AD object.
        /// </summary>
        /// <param name="DN">The distinguished name of the object.</param>
        /// <returns>The DirectoryEntry of the object</returns>
        private DirectoryEntry GetObjectFromDN(String DN)
        {
            string userDomain = GetDomainFQDNFromDN(DN);
            // Example: for a DN ending in ",DC=x,DC=y", the path is the LDAP prefix, then "x.y", a
            // slash and the full DN. The bind therefore goes to the domain that holds the object
            // rather than to the caller's default domain.
            return new DirectoryEntry("LDAP://" + userDomain + "/" + DN);
        }

        /// <summary>
        /// Gets the DN of a user on the current machine.
        /// </summary>
        /// <param name="userAccount">The user accound name to search for.</param>
        /// <returns>The DN of the user account.</returns>
        private string GetUserDN(String userAccount)
        {
            String returnValue = null;
            ResultPropertyValueCollection values;
            // The search root is the current user's domain. The domain part of a DOMAIN\name input
            // is dropped in the filter, so the name is always looked for here.
            using DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + Environment.UserDomainName);
            var filter = GetUserSearchFilter(userAccount);
            // Only distinguishedName is requested, so each result carries just the one value read
            // below.
            using DirectorySearcher dirSearcher = new DirectorySearcher(dirEntry, filter, new string[] { "distinguishedName" });

            // FindOne returns the first match or null. With no match the method returns null.
            SearchResult searchResult = dirSearcher.FindOne();
            if (searchResult != null)
            {
                values = searchResult.Properties["distinguishedName"];
                // distinguishedName is single-valued, so entry 0 is the whole DN.
                returnValue = (string)values[0];
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the DN of a computer in the given domain.
        /// </summary>
        /// <param name="computerAccount">The computer account name to search for.</param>
        /// <param name="computerDomain">The domain to search in.</param>
        /// <returns>The DN of the computer account.</returns>
        private string GetComputerDN(String computerAccount, String computerDomain)
        {
            String returnValue = null;
            ResultPropertyValueCollection values;
            using DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + computerDomain);
            // Computer accounts are searched by their sAMAccountName with a trailing $. For
            // example, "PC1" becomes "(samAccountName=PC1$)". The $ is added after escaping and
            // needs none.
            String filter = "(samAccountName=" + EscapeFilterValue(computerAccount) + "$)";
            using DirectorySearcher dirSearcher = new DirectorySearcher(dirEntry, filter, new string[] { "distinguishedName" });

            SearchResult searchResult = dirSearcher.FindOne();
            if (searchResult != null)
            {
                values = searchResult.Properties["distinguishedName"];
                returnValue = (string)values[0];
            }

            return returnValue;
        }

        /// <summary>
        /// Gets a string representation of the users domain based on the DN.
        /// E.g. CN=Name,OU=Users,DC=rev2,DC=test
        ///      returns rev2.test.
        /// </summary>
        /// <param name="userDN">The user account DN</param>
        /// <returns>A string with the domain, Forms: rev.test.</returns>
        private string GetDomainFQDNFromDN(string userDN)
        {
            string returnValue = "";
            // The separator match is case-sensitive and includes the leading comma, so only
            // components written as ",DC=" are taken. A DN with none of them yields an empty
            // string.
            String[] split = userDN.Split(new string[] { ",DC=" }, StringSplitOptions.None);

            // Index 0 holds everything before the first DC component, so it is skipped. For
            // example, "CN=a,OU=b,DC=x,DC=y,DC=z" splits into "CN=a,OU=b", "x", "y" and "z", and
            // yields "x.y.z".
            for (int i = 1; i < split.Length; i++)
            {
                if (returnValue.Length == 0)
                {
                    returnValue = split[i];
                }
                else
                {
                    returnValue = returnValue + "." + split[i];   
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the user search filter for the DirectorySearcher.
        /// </summary>
        /// <param name="userAccount">The user account string returned by PDUtils.UserList</param>
        /// <returns>A string with a userAccount filter.</returns>
        private string GetUserSearchFilter(string userAccount)
        {
            string filter;
            // Check to see if it is a UPN.
            if (userAccount.Contains("@"))
            {
                filter = "userPrincipalName=" + EscapeFilterValue(userAccount);
            }
            else
            {
                // Check for backslash
                String sam = userAccount.Substring(userAccount.IndexOf("\\", 0) + 1);
                filter = "samAccountName=" + EscapeFilterValue(sam);
            }
            
            // The parentheses are added after escaping, so they remain filter syntax while any
            // parentheses inside the name are escaped.
            filter = "(" + filter + ")";

            return filter;
        }

        /// <summary>
        /// Escapes the characters that have a special meaning in an LDAP search filter.
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value</returns>
        private static string EscapeFilterValue(string value)
        {
            // Null is returned unchanged, and string concatenation in the callers then turns it
            // into an empty value in the filter.
            if (value == null)
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            // Each special character is replaced by a backslash and its two-digit hex code, so
            // "a*(b)" becomes "a\2a\28b\29". The input is read one character at a time, so
            // backslashes added here are never escaped again.
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }
    }
}
