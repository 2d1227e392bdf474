/*
 * Checks one directory account for delegation settings and service principal names, using a
 * DirectoryObject that the subclass constructors place in the shared field. Each check reads the
 * attribute again through that object and compares it either with flag bits from ADConstants or
 * with an expected SPN list, then returns a bool. Names that are not found are appended to a list
 * the caller owns. Nothing clears that list, so one list can gather results from several calls.
 * GetMissingSpns does the comparison for both SPN checks.
 */
namespace AM.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class for retrieving AD Security Principal data
    /// </summary>
    public class ADSecurityPrincipal
    {
        /// <summary>
        ///  The AD object for the AD account
        /// </summary>
        protected DirectoryObject _securityPrincipalObject;

        /// <summary>
        /// Determines whether the account is trusted for delegation.
        /// </summary>
        /// <returns>True if the TRUSTED_FOR_DELEGATION flag is set on the account.</returns>
        public bool IsDelegationConfigured()
        {
            bool retValue = false;
            // userAccountControl is a bit field that can hold several flags at once, so each flag
            // is tested with a mask rather than by equality.
            Int32 userAccountControl = _securityPrincipalObject.GetIntPropertyValue(ADConstants.USER_ACCOUNT_CONTROL);

            // The Int32 value is widened to long for the AND with the long constant. For example,
            // 0x80200 (NORMAL_ACCOUNT plus TRUSTED_FOR_DELEGATION) gives 0x80000, which is
            // non-zero, so the result is true.
            if ((userAccountControl & ADConstants.TRUSTED_FOR_DELEGATION) != 0)
            {
                retValue = true;
                return retValue;
            }
            
            return retValue;
        }

        /// <summary>
        /// Determines whether constrained delegation is configured for the supported 
        /// service principal names.
        /// </summary>
        /// <returns>True if delegation is configured on the servicePrincipalNames passed in.</returns>
        public bool IsConstrainedDelegationConfigured(List<String> servicesForConstrainedDelegation, List<String> missingDelegation)
        {
            bool retValue = false;
            Int32 userAccountControl = _securityPrincipalObject.GetIntPropertyValue(ADConstants.USER_ACCOUNT_CONTROL);

            // msDS-AllowedToDelegateTo is read only when TRUSTED_TO_AUTH_FOR_DELEGATION is set.
            // Without that flag the method returns false and leaves missingDelegation untouched,
            // even if the targets would match.
            if ((userAccountControl & ADConstants.TRUSTED_TO_AUTH_FOR_DELEGATION) != 0)
            {
                string[] allowedToDelegateTo = _securityPrincipalObject.GetStringArrayPropertyValue(ADConstants.MS_DS_ALLOWEDTO_DELEGATETO);
                // Delegation targets are compared the same way as SPNs. An empty expected list
                // leaves nothing missing and so gives true. A null attribute array marks every
                // expected name as missing.
                List<String> missingSpns = GetMissingSpns(servicesForConstrainedDelegation, allowedToDelegateTo);
                if (missingSpns.Count == 0)
                {
                    retValue = true;
                }
                else
                {
                   // Missing names are appended, not assigned, so the caller's list must be
                   // non-null and may already hold entries from earlier checks.
                   missingDelegation.AddRange(missingSpns);
                }

                return retValue;
            }
            else
            {
                return retValue;

            }
        }

         /// <summary>
        ///  Determine if the SPNs on the directory object are as expected.
        /// </summary>
        /// <param name="spns">The expected SPNs (SPNs for all services related to SQL Audits, plus the AM.CSMAService on the SQL cluster)</param>
        /// <param name="missingSpns">A list of SPNs that were not found on the directory entry.</param>
        /// <returns>True if the SPNs all exist</returns>
        public bool AreSpnsSet(List<String> spns, List<String> missingSpns)
        {
            bool retValue = true;
            // A null array from the getter is passed straight on, and GetMissingSpns then reports
            // every expected SPN as missing.
            string[] actualSPNs = _securityPrincipalObject.GetStringArrayPropertyValue(ADConstants.SERVICE_PRINCIPAL_NAME);
            List<String> actualMissingSpns = GetMissingSpns(spns, actualSPNs);

            // Example: expected {"HTTP/a", "HOST/a"} against actual {"http/A"} leaves only
            // "HOST/a" missing, so the method appends that one name and returns false.
            if (actualMissingSpns.Count > 0)
            {
                retValue = false;
                missingSpns.AddRange(actualMissingSpns);
            }

            return retValue;
        }

        /// <summary>
        /// Private method to return a list of SPNs that are missing
        /// </summary>
        /// <param name="expectedServicePrincipalNames">The SPNs that are expected</param>
        /// <param name="actualSPNs">The SPNs found on the directory object</param>
        /// <returns>The expected SPNs that were not found</returns>
        private List<String> GetMissingSpns(List<String> expectedServicePrincipalNames, string[] actualSPNs)
        {
            List<String> actualMissingSpns = new List<string>();

            // A null actual array is the only case that skips the per-name check. The whole
            // expected list is copied, duplicates included.
            if (actualSPNs == null)
            {
                actualMissingSpns.AddRange(expectedServicePrincipalNames);             
            }
            else
            {
                foreach (String spn in expectedServicePrincipalNames)
                {
                    // Matching uses the invariant culture and ignores case, so names that differ
                    // only in letter case count as present. Order in either list does not matter.
                    // Each expected entry is tested on its own, so a missing name that appears
                    // twice in the expected list is reported twice.
                    if (!actualSPNs.Contains(spn, StringComparer.InvariantCultureIgnoreCase))
                    {
                        actualMissingSpns.Add(spn);
                    }
                }
            }

            return actualMissingSpns;
        }
    }
}
