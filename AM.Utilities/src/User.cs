using System;
using System.DirectoryServices;
using CSI.Core;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace AM.Utilities
{
    public class User
    {
        private string _domainOrComputerName = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;

        public string DomainOrComputerName
        {
            get { return _domainOrComputerName; }
            set { _domainOrComputerName = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public override string ToString()
        {
            return string.Format("UserName: {0}, DomainOrComputerName: {1}", UserName, DomainOrComputerName);
        }
    }

    public class ADUser
    {
        private string _adsPath = string.Empty;

        public ADUser(string ADsPath)
        {
            _adsPath = ADsPath;

            if (!_adsPath.ToLower().StartsWith(Constants.ADSIProviders.WinNT)
                   && !_adsPath.ToLower().StartsWith(Constants.ADSIProviders.LDAP)
                   && !_adsPath.ToLower().StartsWith(Constants.ADSIProviders.GC))
            {
                Log.Verbose("Unidentified ADSI provider. The provider should be LDAP, GC or WinNT only.");
            }
        }

        public string DomainName
        {
            get
            {
                string domainName = string.Empty;
                string adsPath = string.Empty;
                int index = 0;
                int bindIndex = 0;

                if (_adsPath.ToLower().StartsWith(Constants.ADSIProviders.WinNT))
                {
                    //_adsPath is like "WinNT: - Windows NT 3.51 and earlier network providers.
                    // _adsPath = "winnt://targetDomain/win7"

                    index = _adsPath.LastIndexOf("/");
                    if (index > 0)
                    {
                        adsPath = _adsPath.Substring(0, index);//Get winnt://targetdomain
                        index = adsPath.LastIndexOf("/");
                        if (index > 0 && (adsPath.Length - index - 1) > 0)
                        {
                            domainName = adsPath.Substring(index + 1);
                        }
                    }
                }
                else if (_adsPath.ToLower().StartsWith(Constants.ADSIProviders.LDAP))
                {
                    //_adsPath is like "ldap://win7.targetdomain.com/DC=targetDomain,DC=com"
                    bindIndex = (Constants.ADSIProviders.LDAP.Length + 2);
                    if (_adsPath.Length - bindIndex > 0)
                    {
                        adsPath = _adsPath.Substring(bindIndex);//Get win7.targetdomain.com/DC=targetDomain,DC=com
                    }

                    index = adsPath.IndexOf(".");
                    if (index > 0)
                    {
                        domainName = adsPath.Substring(0, index);

                        // The defined domain name in _adsPath is as same as its local
                        // machine name, because it is a local callback operation.
                        // But its correct domain name should be its NetBIOS name.
                        string netBIOSName = Util.GetNetBIOSName(_adsPath);
                        if (!string.IsNullOrEmpty(netBIOSName))
                        {
                            domainName = netBIOSName;
                        }
                    }
                }
                else if (_adsPath.ToLower().StartsWith(Constants.ADSIProviders.GC))
                {
                    //_adsPath is like "gc://win7.targetdomain.com/targetDomain.com"
                    bindIndex = (Constants.ADSIProviders.GC.Length + 2);
                    if (_adsPath.Length - bindIndex > 0)
                    {
                        adsPath = _adsPath.Substring(bindIndex);//Get win7.targetdomain.com/targetDomain.com
                    }

                    index = adsPath.IndexOf(".");
                    if (index > 0)
                    {
                        domainName = adsPath.Substring(0, index);

                        // The defined domain name in _adsPath is as same as its local
                        // machine name, because it is a local callback operation.
                        // But its correct domain name should be its NetBIOS name.
                        string netBIOSName = Util.GetNetBIOSName(_adsPath);
                        if (!string.IsNullOrEmpty(netBIOSName))
                        {
                            domainName = netBIOSName;
                        }
                    }
                }
                else
                {
                    Log.Verbose("Unidentified ADSI provider. The provider should be LDAP, GC or WinNT only.");
                }

                return domainName;
            }
        }

        public string SamAccountName
        {
            get
            {
                string samAccountName = string.Empty;
                int index = 0;

                if (_adsPath.ToLower().StartsWith(Constants.ADSIProviders.WinNT))
                {
                    // _adsPath is like "WinNT: - Windows NT 3.51 and earlier network providers.
                    // _adsPath = "winnt://targetDomain/win7"

                    index = _adsPath.LastIndexOf("/");
                    if (_adsPath.Length - index - 1 > 0)
                    {
                        samAccountName = _adsPath.Substring(index + 1);
                    }
                }
                else if (_adsPath.ToLower().StartsWith(Constants.ADSIProviders.LDAP)
                   || _adsPath.ToLower().StartsWith(Constants.ADSIProviders.GC))
                {
                    // _adsPath is like "LDAP: or GC: - Active Directory network providers.
                    // _adsPath = "LDAP://DC=targetDomain,DC=com/CN=win7,CN=Computers" or
                    // _adsPath = "gc://win7.targetdomain.com/targetDomain.com"

                    // Mono's directory client takes only the LDAP scheme: there a global catalog path is
                    // read over LDAP from port 3268 of the same server.
                    using DirectoryEntry deADSI = new DirectoryEntry(Type.GetType("Mono.Runtime") == null ? _adsPath
                        : Regex.Replace(_adsPath, "^gc://([^/]*)", "LDAP://$1:3268", RegexOptions.IgnoreCase));
                    PropertyValueCollection pvc = deADSI.Properties["SamAccountName"];
                    if (pvc != null && pvc.Count > 0)
                    {
                        samAccountName = pvc[0].ToString();
                    }
                }
                else
                {
                    Log.Verbose("Unidentified ADSI provider. The provider should be LDAP, GC or WinNT only.");
                }

                return samAccountName;
            }
        }
    }
}
