/*
 * Declares the Sccm Connector entity, the smallest here: a fixed Guid, the name Sccm Connector and
 * two get-only descriptors for a server url and credentials, each set once in the constructor.
 */
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class SccmConnector : WellKnownEntity
    {
        public override System.Guid Id { get; }

        public override string Name { get; }

        public IWellKnownVariable SccmServerHostVariable { get; }

        public IWellKnownVariable SccmServerCredentialsVariable { get; }

        public SccmConnector()
        {
            Id = System.Guid.Parse("403bdbe2-ee27-475b-90a0-802182fea247");

            Name = "Sccm Connector";

            // The property name says Host while the key is am_sccm_url.
            SccmServerHostVariable = new Variable(System.Guid.Parse("a85a70c1-7b4c-434a-ab6c-0007d2bdb714"), "am_sccm_url", "Url");

            SccmServerCredentialsVariable = new Variable(System.Guid.Parse("138f9bc7-e506-4860-80c7-bb7b2fff099f"), "am_sccm_cred", "Credentials");
        }
    }
}
