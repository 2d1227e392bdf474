/*
 * Describes the Active Directory plugin as a WellKnownEntity with a fixed Guid and name. It also
 * holds four Variable entries, each carrying a Guid, a key such as am_col_ad_root_ou and a
 * friendly label.
 */
using System;
using AM.Data.WellKnown.Entities;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class ActiveDirectory : WellKnownEntity
    {
        public override Guid Id { get; }
        public override string Name { get; }
        public IWellKnownVariable ServiceAccountVariable { get; }
        public IWellKnownVariable RootOuVariable { get; }
        public IWellKnownVariable DomainFqdnVariable { get; }
        public IWellKnownVariable DomainControllerNameVariable { get; }

        /// <summary>
        /// All values are set here and exposed through get-only properties, so each instance never
        /// changes after construction; Plugins builds one in its field initializer.
        /// </summary>
        public ActiveDirectory()
        {
            Id = Guid.Parse("9662ad7d-3fb6-4180-84fd-bb4715374b0a");
            Name = "Active Directory";
            ServiceAccountVariable = new Variable(Guid.Parse("36cc0b41-3700-457f-853f-d644f8194dd5"), "am_col_ad_svc_acc", "Service Account");
            RootOuVariable = new Variable(Guid.Parse("b1315502-8368-4e47-b848-47d3e602e36b"), "am_col_ad_root_ou", "Root OU");
            DomainFqdnVariable = new Variable(Guid.Parse("a3cad516-1d7a-4d5d-81a8-988962d38911"), "am_col_ad_domain_fqdn", "Domain FQDN");
            DomainControllerNameVariable = new Variable(Guid.Parse("30751e04-9bda-402a-8a5d-1fb26171fc09"), "am_col_ad_domain_dc", "Domain Controller Name");
        }
    }
}
