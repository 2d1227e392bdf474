/*
 * Pairs a version number with an environment prefix, with value equality, increment by + and the
 * text form "number.prefix". Equality and + ignore VersionNumberIsCorrectInXml.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class AMVersion
    {
        #region Constructors

        public AMVersion()
        {
            VersionNumber = 0;
            EnvironmentPrefix = "";
        }

        public AMVersion(int version, string envPrefix)
            : this()
        {
            VersionNumber = version;
            EnvironmentPrefix = envPrefix;
        }

        #endregion

        protected bool Equals(AMVersion other)
        {
            return VersionNumber == other.VersionNumber && string.Equals(EnvironmentPrefix, other.EnvironmentPrefix);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the same runtime type, so a derived instance never equals a base one.
            return obj.GetType() == GetType() && Equals((AMVersion)obj);
        }

        public override int GetHashCode()
        {
            // Wraps on overflow instead of throwing; a null prefix contributes 0.
            unchecked { return (VersionNumber * 397) ^ (EnvironmentPrefix != null ? EnvironmentPrefix.GetHashCode() : 0); }
        }

        #region Properties

        public int VersionNumber { get; set; }

        public bool VersionNumberIsCorrectInXml { get; set; }

        public string EnvironmentPrefix { get; set; }

        #endregion

        public static AMVersion operator +(AMVersion c1, int c2)
        {
            // Example: AMVersion(3, "P") + 2 gives a new AMVersion(5, "P"); the left operand is
            // unchanged.
            return new AMVersion(c1.VersionNumber + c2, c1.EnvironmentPrefix);
        }

        public static bool operator ==(AMVersion x, AMVersion y)
        {
            // A null operand equals only null. Both operators compare the prefix with
            // case-sensitive Equals.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return ReferenceEquals(x, y);
            }
            return x.VersionNumber == y.VersionNumber && x.EnvironmentPrefix.Equals(y.EnvironmentPrefix);
        }

        public static bool operator !=(AMVersion x, AMVersion y)
        {
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return !ReferenceEquals(x, y);
            }
            return !(x.VersionNumber == y.VersionNumber && x.EnvironmentPrefix.Equals(y.EnvironmentPrefix));
        }

        public override string ToString()
        {
            // Example: version 5 with prefix "P" prints "5.P"; an empty prefix prints "5.".
            return $"{VersionNumber}.{EnvironmentPrefix}";
        }

        public bool IsEmpty()
        {
            // True only for number 0 with a null or empty prefix.
            return String.IsNullOrEmpty(EnvironmentPrefix) && VersionNumber == 0;
        }
    }
}
