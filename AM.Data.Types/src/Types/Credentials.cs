using System;
using System.Text.RegularExpressions;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class Credentials : ICloneable, IDefaultable
    {
        #region Properties

        public string UserName { get; set; }
        public string Password { get; set; }

        #endregion

        #region Construtors

        public Credentials()
        {
            UserName = string.Empty;
            Password = string.Empty;
        }

        public Credentials(string username, string password)
        {
            UserName = username;
            Password = password;
        }

        #endregion

        public object Clone()
        {
            return new Credentials
            {
                UserName = UserName,
                Password = Password
            };
        }

        protected bool Equals(Credentials other)
        {
            // Ordinal comparison of both fields. GetHashCode uses the same two fields, so equal
            // objects hash alike.
            return string.Equals(UserName, other.UserName) && string.Equals(Password, other.Password);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((UserName != null ? UserName.GetHashCode() : 0) * 397) ^
                       (Password != null ? Password.GetHashCode() : 0);
            }
        }

        public void DefaultValue()
        {
            UserName = string.Empty;
            Password = string.Empty;
        }

        public bool IsDefault()
        {
            // Null fields are not default; only the parameterless constructor or DefaultValue
            // gives the empty strings this requires.
            return UserName == String.Empty && Password == String.Empty;
        }

        public override string ToString()
        {
            return string.Format("Username: \"{0}\" with corresponding {1} character password.", UserName,
                                 string.IsNullOrEmpty(Password) ? 0 : Password.Length);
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
            return obj.GetType() == GetType() && Equals((Credentials)obj);
        }

        public static bool ValidateUserName(string username)
        {
            string guidMatcher = username;
            // Needs a backslash between a part starting with a letter or dot and a part of
            // letters, digits, '-' or '_'. The match is not anchored, so "corp\svc_app" passes,
            // "svc_app" fails, and any longer text containing such a pair also passes.
            var regex = new Regex(@"((?:[a-z\.][a-z0-9_\.]*))\\((?:[-_a-z0-9-_]+))", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = regex.Match(guidMatcher);
            return m.Success;
        }

        public string GetDomain()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                return string.Empty;
            }

            // "corp\svc" gives "corp"; a name with no backslash gives an empty domain.
            string[] parts = UserName.Split('\\');
            if (parts.Length > 1)
            {
                return parts[0];
            }

            return string.Empty;
        }

        public string GetUserNameWithoutDomain()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                return string.Empty;
            }

            // Takes the second segment only: "corp\svc" gives "svc", and "a\b\c" gives "b".
            string[] parts = UserName.Split('\\');
            if (parts.Length > 1)
            {
                return parts[1];
            }

            return UserName;
        }
    }
}
