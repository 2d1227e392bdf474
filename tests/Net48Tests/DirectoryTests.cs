using System.Collections.Generic;
using System.IO;
using AM.Utilities;
using CSI.Core;
using Xunit;

namespace Net48Tests
{
    /// <summary>
    /// The directory jobs against the OpenLDAP server that tests/run starts on 127.0.0.1 with the
    /// data in stubs/ldap (domain "localhost", NetBIOS name LOCALDOM).
    /// </summary>
    public class DirectoryTests
    {
        private const string Jan = "LDAP://localhost/CN=jan,CN=Users,DC=localhost";

        [Fact]
        public void AccountsAreFoundByEveryNameForm()
        {
            var query = new ForestQuery();
            foreach (var name in new[] { @"LOCALDOM\jan", "jan.de.vries@localhost", "jan" })
            {
                Assert.Equal("jan", query.GetUserObjectFromAccountName(name).GetStringPropertyValue("sAMAccountName"));
            }
            Assert.Equal("PC001$", query.GetComputerObject("PC001", "localhost").GetStringPropertyValue("sAMAccountName"));
            Assert.Null(query.GetUserObjectFromAccountName("ghost"));
            Assert.Null(query.GetComputerObject("PC999", "localhost"));
        }

        [Fact]
        public void PrincipalNamesResolveToDomainAndSamAccountName()
        {
            Assert.Equal("jan", Util.GetSamAccountName("jan.de.vries@localhost"));
            Assert.True(Util.ValidateUserAccountFormat("jan.de.vries@localhost", out var user, out var domain, out var format));
            Assert.Equal(("jan", "localhost", UserAccountFormat.UPN), (user, domain, format));
            Assert.Equal("LOCALDOM", Util.GetNetBIOSName("LDAP://localhost/DC=localhost"));
            Assert.Equal("jan", new ADUser("GC://localhost/CN=jan,CN=Users,DC=localhost").SamAccountName);

            Assert.True(Util.GetAccountInDomainUserFormat("jan.de.vries@localhost", out var account));
            Assert.Equal(@"LOCALDOM\jan", account);
            Assert.False(Util.GetAccountInDomainUserFormat("ghost@nowhere.invalid", out _));
        }

        [Fact]
        public void DelegationAndSpnsAreChecked()
        {
            var jan = new ADUserAccount("jan");
            var piet = new ADUserAccount("piet");
            var missing = new List<string>();

            Assert.True(jan.IsDelegationConfigured());
            Assert.True(jan.IsConstrainedDelegationConfigured(new List<string> { "MSSQLSvc/db.localhost:1433" }, missing));
            Assert.False(jan.AreSpnsSet(new List<string> { "http/APP.localhost", "HTTP/other" }, missing));
            Assert.Equal(new[] { "HTTP/other" }, missing);

            missing.Clear();
            Assert.False(piet.IsDelegationConfigured());
            Assert.False(piet.IsConstrainedDelegationConfigured(new List<string> { "MSSQLSvc/db.localhost:1433" }, missing));
            Assert.False(piet.AreSpnsSet(new List<string> { "HTTP/app" }, missing));
            Assert.Equal(new[] { "HTTP/app" }, missing);
        }

        [Fact]
        public void DirectoryObjectReadsAndWrites()
        {
            var jan = new DirectoryObject(Jan);
            Assert.Equal("jan.de.vries@localhost", jan.GetStringPropertyValue("userPrincipalName"));
            Assert.Equal(17302016, jan.GetIntPropertyValue("userAccountControl"));
            Assert.Equal(new[] { "HTTP/app.localhost", "HTTP/app" }, jan.GetStringArrayPropertyValue("servicePrincipalName"));

            var path = "LDAP://localhost/CN=sam,CN=Users,DC=localhost";
            var sam = new DirectoryObject(path);
            sam.AppendStringValue("description", "second");
            sam.SetPropertyInt("userAccountControl", 514);
            sam.Save();

            var reread = new DirectoryObject(path);
            Assert.Equal(new[] { "first", "second" }, reread.GetStringArrayPropertyValue("description"));
            Assert.Equal(514, reread.GetIntPropertyValue("userAccountControl"));
        }

        [Fact]
        public void EntryAttributesAreLogged()
        {
            var log = new StringWriter();
            Log.Writer = log;
            try
            {
                Util.DirectoryEntryAttr(Jan);
            }
            finally
            {
                Log.Writer = TextWriter.Null;
            }
            // Mono's directory client gives attribute names in lower case.
            Assert.Contains("samaccountname=jan", log.ToString().ToLowerInvariant());
            Assert.Contains("userprincipalname=jan.de.vries@localhost", log.ToString().ToLowerInvariant());
        }
    }
}
