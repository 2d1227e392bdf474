/*
 * Stores a directory object path and the object kinds to search for, and turns LDAP or WinNT paths
 * into a short "domain\name" display form. New and defaulted instances search users, groups and
 * computers.
 */
using System;
using System.Linq;
using BraviDor.Data.Plugins.ActiveDirectory;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class ActiveDirectoryObject : IDefaultable, ICloneable
    {
        public ActiveDirectoryObject()
        {
            Types = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.Computers;
        }

        public string Path { get; set; }
        public ObjectTypes Types { get; set; }

        /// <summary>
        /// LDAP paths take the name from the first CN= component and the domain from the DC=
        /// components. WinNT paths take their last two segments. Anything else, including null or
        /// empty, is returned unchanged.
        /// </summary>
        public string GetName()
        {
            if (!string.IsNullOrEmpty(Path))
            {
                if (Path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
                {
                    // The name ends at the next comma after the first CN=, or at the end of the
                    // path. A path with no CN= is returned unchanged.
                    int pos = Path.IndexOf("CN=", StringComparison.OrdinalIgnoreCase);
                    if (pos < 0)
                    {
                        return Path;
                    }

                    int posUntil = Path.IndexOf(",", pos, StringComparison.Ordinal);
                    if (posUntil < 0)
                    {
                        posUntil = Path.Length;
                    }

                    string name = Path.Substring(pos, posUntil - pos).Replace("CN=", "");
                    string[] parts = Path.Split(',');
                    string domain = "";

                    foreach (string part in parts.Where(part => !string.IsNullOrEmpty(part) && part.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (!string.IsNullOrEmpty(domain))
                        {
                            domain += ".";
                        }

                        domain += part.Replace("DC=", "");
                    }

                    if (domain.EndsWith(".local", StringComparison.OrdinalIgnoreCase))
                    {
                        domain = domain.Remove(domain.LastIndexOf(".local", StringComparison.OrdinalIgnoreCase));
                    }

                    if (!string.IsNullOrEmpty(domain))
                    {
                        return domain + "\\" + name;
                    }

                    return name;
                }
                if (Path.StartsWith("WinNT://", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = Path.Split('/');
                    if (parts.Length > 2)
                    {
                        return parts[parts.Length - 2] + "\\" + parts[parts.Length - 1];
                    }
                }
            }

            return Path;
        }

        public override string ToString()
        {
            return Path;
        }

        public void DefaultValue()
        {
            Path = String.Empty;
            Types = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.Computers;
        }

        public bool IsDefault()
        {
            // Only an empty string counts as default; a new instance has a null Path and is not
            // default.
            return Path == String.Empty;
        }

        public object Clone()
        {
            return new ActiveDirectoryObject { Path = this.Path, Types = this.Types };
        }
    }
}
