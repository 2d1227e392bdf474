/*
 * Binds the base class's directory object to a user account found by name in DOMAIN\name, UPN or
 * bare-name form, so the inherited delegation and SPN checks run against that user.
 */
namespace AM.Utilities
{
    using System;
    using System.DirectoryServices;

    /// <summary>
    /// Class for retrieving AD Security Principal data
    /// </summary>
    public class ADUserAccount : ADSecurityPrincipal
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userAccount"></param> Forms: domain\username, username_upn@rev2.test, E12345.
        public ADUserAccount(String userAccount)
        {
            ForestQuery fq = new ForestQuery();
            _securityPrincipalObject = fq.GetUserObjectFromAccountName(userAccount);
        }  
    }
}
