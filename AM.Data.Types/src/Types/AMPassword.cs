/*
 * Wraps a password string with cloning, default handling and a ToString that reports only the
 * length, never the text.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class AMPassword : IDefaultable, ICloneable
    {
        #region Constructors

        public AMPassword()
        {
        }

        public AMPassword(string password)
        {
            Password = password;
        }

        #endregion

        public string Password { get; set; }

        public object Clone()
        {
            return new AMPassword(Password);
        }

        protected bool Equals(AMPassword other)
        {
            // Compares with ordinal string equality; other must not be null.
            return string.Equals(Password, other.Password);
        }

        public bool IsNullOrEmpty()
        {
            return string.IsNullOrEmpty(Password);
        }

        public override string ToString()
        {
            return string.Format("{0} character password.",
                                 string.IsNullOrEmpty(Password) ? 0 : Password.Length);
        }

        #region IDefaultable Members

        public void DefaultValue()
        {
            Password = String.Empty;
        }

        public bool IsDefault()
        {
            // Only an empty string is default. A null password from the parameterless constructor
            // is not, although IsNullOrEmpty covers both.
            return Password == String.Empty;
        }

        #endregion
    }
}
