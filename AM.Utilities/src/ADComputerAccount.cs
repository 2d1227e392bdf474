/*
 * Binds the base class's directory object to a computer account, searched for in the domain that
 * IPGlobalProperties reports for the local machine, so the inherited delegation and SPN checks run
 * against that computer.
 */
namespace AM.Utilities
{
    using System;
    using System.DirectoryServices;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Class for retrieving AD Security Principal data
    /// </summary>
    class ADComputerAccount : ADSecurityPrincipal
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="computerAccount"></param>
        public ADComputerAccount(String computerAccount)
        {
            String computerDomain;
            ForestQuery fq;

            computerDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            fq = new ForestQuery();
            _securityPrincipalObject = fq.GetComputerObject(computerAccount, computerDomain);
        }
    }
}
