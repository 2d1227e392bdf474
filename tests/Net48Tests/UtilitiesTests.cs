using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using AM.Utilities;
using AM.Utilities.SMPurge;
using CSI.Core;
using CSI.Core.Interface;
using Microsoft.Win32;
using Xunit;

namespace Net48Tests
{
    public class Activity : IActivityManifest
    {
        public string ObjectFQName { get; set; }
        public PropertyDictionary Properties { get; } = new PropertyDictionary();
    }

    public class UtilitiesTests
    {
        /// <summary>
        /// Points CSI.MediaPath at a new folder, with a CSM.config holding the given settings.
        /// </summary>
        private static string UseMediaPath(params (string key, string value)[] settings)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            if (settings.Length > 0)
            {
                var adds = string.Concat(Array.ConvertAll(settings, s => $"<add key=\"{s.key}\" value=\"{s.value}\"/>"));
                File.WriteAllText(Path.Combine(dir, "CSM.config"), $"<configuration><appSettings>{adds}</appSettings></configuration>");
            }
            PropertyBag.Instance.Properties["CSI.MediaPath"] = dir;
            return dir;
        }

        [Fact]
        public void AccountNamesAreSplitIntoTheUser()
        {
            UseMediaPath();
            var user = new User();
            Assert.True(Util.ValidateComputerUserName("  PC01\\jan", ref user));
            Assert.Equal(("PC01", "jan"), (user.DomainOrComputerName, user.UserName));
            Assert.True(Util.ValidateDomainUserName(" CORP\\piet", ref user));
            Assert.Equal(("CORP", "piet"), (user.DomainOrComputerName, user.UserName));
            Assert.Throws<UserAccountNameEmptyException>(() => Util.ValidateDomainUserName("  ", ref user));
            var noUser = Assert.Throws<InvalidUserAccountNameException>(() => Util.ValidateDomainUserName("CORP\\", ref user));
            Assert.Contains("Empty user name not permitted", noUser.Message);
        }

        [Fact]
        public void NameRulesUseConfiguredLengthsAndCharacters()
        {
            UseMediaPath(("CSM.UserAccount.UserName.Length.Min", "3"), ("CSM.UserAccount.UserName.Length.Max", "6"),
                ("CSM.UserAccount.DomainName.Length.Min", "4"), ("CSM.UserAccount.DomainName.Length.Max", "5"));
            Assert.True(Util.IsValidUserName("jan.d"));
            Assert.False(Util.IsValidUserName("ja n"));
            Assert.Throws<UserNameLengthException>(() => Util.IsValidUserName("jannetje"));
            var domain = Assert.Throws<ComputerOrDomainNameLengthException>(() => Util.IsValidDomainName("abc"));
            Assert.Contains("between 4 and 5", domain.Message);
            Assert.True(Util.IsValidNetBIOSName("CORP-01"));
            Assert.False(Util.IsValidNetBIOSName("CORP*01"));
            Assert.True(Util.ValidatePassword("x"));
            Assert.Throws<PasswordEmptyException>(() => Util.ValidatePassword(""));
        }

        [Fact]
        public void NameRulesFallBackToDefaultsWhenKeysAreMissing()
        {
            UseMediaPath();
            Assert.True(Util.IsValidComputerName("pc01"));
            Assert.True(Util.IsValidDomainName("corp"));
            Assert.False(Util.IsValidUserName("jan!"));
            Assert.Throws<ComputerOrDomainNameLengthException>(() => Util.IsValidComputerName("a"));
        }

        [Fact]
        public void ConfigurationComesFromCsmConfigAndPropertyBag()
        {
            UseMediaPath(("Some.Key", "some value"));
            PropertyBag.Instance.Properties["CSI.AM.ExchangePort"] = "8080";
            PropertyBag.Instance.Properties["CSI.CertificateInfo.ExpireInMax"] = "70";
            PropertyBag.Instance.Properties["CSI.CertificateInfo.ExpireInMin"] = "not a number";

            Assert.Equal("some value", DllConfigurationSettings.AppSettings["Some.Key"]);
            Assert.Null(DllConfigurationSettings.AppSettings["Missing.Key"]);
            Assert.Equal("8080", CSMConfig.Defaults.AM.ExchangePort);
            Assert.Equal(70, CSMConfig.Constants.CertificateInfo.ExpireInMax);
            Assert.Equal(10, CSMConfig.Constants.CertificateInfo.ExpireInMin);
            Assert.Equal(25, CSMConfig.Constants.CertificateInfo.ExpireInDefault);
        }

        [Fact]
        public void PortsAreCheckedForRangeAndUse()
        {
            Assert.True(Util.IsPortValid("8080", out var value));
            Assert.Equal(8080u, value);
            Assert.False(Util.IsPortValid("80", out _));
            Assert.False(Util.IsPortValid("x", out _));

            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int held = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(Util.IsPortInUse(held));
                Assert.False(Util.IsValidPort(held, out var message));
                Assert.Equal("Port is already in use.", message);
                Assert.False(Util.IsValidPort(held.ToString()));
            }
            finally
            {
                listener.Stop();
            }
            Assert.False(Util.IsPortInUse(held));
            Assert.True(Util.IsValidPort(held, out _));
        }

        [Fact]
        public void RunningProcessIsSeen()
        {
            using (var process = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    Assert.True(Util.CheckProcessRunning("sleep"));
                    Assert.False(Util.CheckProcessRunning("no-such-process-" + Guid.NewGuid().ToString("N")));
                }
                finally
                {
                    process.Kill();
                }
            }
        }

        [Fact]
        public void RegistryValuesAreRead()
        {
            using (var iis = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                iis.SetValue("MajorVersion", 10, RegistryValueKind.DWord);
                iis.SetValue("MinorVersion", 2, RegistryValueKind.DWord);
            }
            using (var current = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                current.SetValue("RegisteredOrganization", "Example Org");
                using (var country = current.CreateSubKey(@"Telephony\Country List\31"))
                {
                    country.SetValue("Name", "Netherlands");
                }
            }
            var productCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            Registry.LocalMachine.CreateSubKey(Win32.Msi.Core.UninstallKey + "\\" + productCode).Close();

            var server = new IISServer();
            Assert.Equal((10, 2), (server.IISMajorVersion, server.IISMinorVersion));
            Assert.Equal("Example Org", SystemInfo.Instance.RegisteredOrganization);
            Assert.Equal("United States", SystemInfo.Instance.Country);
            Assert.Equal(new List<string> { "Netherlands" }, SystemInfo.Instance.CountryList);
            Assert.True(MsiUtil.IsMsiProductExistFromMsiQueryState(productCode));
            Assert.False(MsiUtil.IsMsiProductExistFromMsiQueryState("{" + Guid.NewGuid() + "}"));
            Assert.False(MsiUtil.IsMsiProductExistFromMsiQueryState(""));
        }

        [Fact]
        public void InstallerActivitiesAreRecognised()
        {
            var msi = new Activity { ObjectFQName = "csi.core.activities.msiactivity" };
            msi.Properties["Required"] = "yes";
            var other = new Activity { ObjectFQName = "CSI.Core.Activities.ScriptActivity" };
            ActivityRegistry.Instance.Activities["Install"] = msi;

            Assert.Same(msi, Util.GetActivityFromRegistry("Install"));
            Assert.Null(Util.GetActivityFromRegistry("Unknown"));
            Assert.True(Util.IsInstallActivity(msi));
            Assert.False(Util.IsInstallActivity(other));
            Assert.True(Util.IsRequiredComponent(msi));
            Assert.False(Util.IsRequiredComponent(other));
        }

        [Fact]
        public void AssemblyIsResolvedFromTheMediaPath()
        {
            var dir = Path.Combine(UseMediaPath(), "AssessmentManagerCAs.cab.expanded");
            Directory.CreateDirectory(dir);
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ResolveProbe"), AssemblyBuilderAccess.Save, dir);
            builder.DefineDynamicModule("ResolveProbe", "ResolveProbe.dll").DefineType("Probe", TypeAttributes.Public).CreateType();
            builder.Save("ResolveProbe.dll");

            var loaded = Util.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("ResolveProbe, Version=0.0.0.0"));

            Assert.NotNull(loaded.GetType("Probe"));
            Assert.Null(Util.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("Missing, Version=0.0.0.0")));
        }

        [Fact]
        public void KeyMasksHandleOnlyTheWrongKind()
        {
            KeyPressEventArgs Press(char c) => new KeyPressEventArgs(c);
            var letter = Press('a'); var digit = Press('7'); var backspace = Press('\b');
            Util.LetterMask(letter); Util.LetterMask(backspace);
            Assert.False(letter.Handled || backspace.Handled);
            var notLetter = Press('7');
            Util.LetterMask(notLetter);
            Assert.True(notLetter.Handled);
            Util.DigitMask(digit);
            var notDigit = Press('a');
            Util.DigitMask(notDigit);
            Assert.False(digit.Handled);
            Assert.True(notDigit.Handled);
        }

        [Fact]
        public void SqlHelpersThatNeedNoServer()
        {
            Assert.True(Util.GetSQLServerAndInstance(@"db01\SQLEXPRESS", out var server, out var instance));
            Assert.Equal(("db01", "SQLEXPRESS"), (server, instance));
            Assert.False(Util.GetSQLServerAndInstance("db01", out server, out instance));
            Assert.Equal(("db01", ""), (server, instance));
            Assert.Equal(Authentication.Windows, Util.GetAuthenticationType("Server=x;Integrated Security=SSPI"));
            Assert.Equal(Authentication.SQL, Util.GetAuthenticationType("Server=x;User ID=a;Password=b"));
            Assert.Equal(Environment.MachineName, Util.GetHostnameIfLocalhost("LocalHost"));
            Assert.Equal("db01", Util.GetHostnameIfLocalhost("db01"));

            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            var xml = SMPurgeHelper.GetPurgeDefinitionXml(new List<Guid> { first, second });
            Assert.Contains(first.ToString(), xml);
            Assert.Contains(second.ToString(), xml);
            Assert.Contains("Check", xml);
            PropertyBag.Instance.Properties["*CSI.ReportingServer.DBParams.ConnectionString"] = "not a connection string";
            SMPurgeHelper.PurgeStandards(new List<Guid>());
        }

        [Fact]
        public void OpenConnectionGivesUpWithTheSqlException()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closed = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var log = new StringWriter();
            Log.Writer = log;
            try
            {
                Assert.Throws<SqlException>(() => Util.OpenConnection($"Data Source=127.0.0.1,{closed};User ID=a;Password=b;Connect Timeout=2", 2, 0.001));
            }
            finally
            {
                Log.Writer = TextWriter.Null;
            }
            Assert.Contains("retry # 3", log.ToString());
        }

        [Fact]
        public void StringHelpers()
        {
            Assert.Equal("say \\\"hi\\\"", Util.EscapeSpecialChars("say \"hi\""));
            Assert.Equal("LDAP://corp.example.com/DC=corp,DC=example,DC=com", Util.GetLDAPPath("corp.example.com"));
            var countries = Util.GetCountryList();
            Assert.Contains("Netherlands", countries);
            Assert.Equal(countries.Count, new HashSet<string>(countries).Count);
        }
    }
}
