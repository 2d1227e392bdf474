/*
 * Holds a current username that callers can replace with SetUsername and restore with
 * ResetToDefault.
 */
using System.Security.Principal;

namespace BraviDor.Data
{
    public class EnvironmentUser
    {
        private readonly string _defaultUsername;
        public string Username { get; private set; }

        public EnvironmentUser(string defaultUsername = "")
        {
            // Only an empty string selects the current Windows identity name; a null argument is
            // kept as null.
            _defaultUsername = defaultUsername == string.Empty ? WindowsIdentity.GetCurrent().Name : defaultUsername;
            ResetToDefault();
        }

        public void ResetToDefault()
        {
            Username = _defaultUsername;
        }

        public void SetUsername(string username)
        {
            Username = username;
        }
    }
}
