namespace AM.Utilities
{
    using System;

    /// <summary>
    /// Exception raised when the username is invalid
    /// </summary>
    public class InvalidUserAccountNameException : System.Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        public InvalidUserAccountNameException()
            : base(Resources.INVALID_USER_ACCOUNT)
        {

        }

        /// <summary>
        /// Constructor param message
        /// </summary>
        /// <param name="Message">str to pass</param>
        public InvalidUserAccountNameException(string Message)
            : base(Resources.USERACCOUNTNAME_INVALID_PROMPT + " " + Message)
        {

        }
    }

    /// <summary>
    /// Exception raised when the computer/domain name length is invalid
    /// </summary>
    public class ComputerOrDomainNameLengthException : System.Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        public ComputerOrDomainNameLengthException(string minLengthKey = CSMConfig.Constants.UserAccount.MinComputerNameLength, string maxLengthKey = CSMConfig.Constants.UserAccount.MaxComputerNameLength)
            : base(String.Format("Please enter valid domain or computer name.\nComputer or domain name length should be between {0} and {1}.",DllConfigurationSettings.AppSettings[minLengthKey],DllConfigurationSettings.AppSettings[maxLengthKey]))
        {

        }
    }

    /// <summary>
    /// Exception raised when the username length is invalid
    /// </summary>
    public class UserNameLengthException : System.Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        public UserNameLengthException()
            : base(String.Format("Please enter valid user name.\nUser name length should be between {0} and {1}.", DllConfigurationSettings.AppSettings[CSMConfig.Constants.UserAccount.MinUserNameLength], DllConfigurationSettings.AppSettings[CSMConfig.Constants.UserAccount.MaxUserNameLength]))
        {

        }
    }

    /// <summary>
    /// Exception raised when the password is empty
    /// </summary>
    public class PasswordEmptyException : System.Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        public PasswordEmptyException()
            : base("Please enter non-empty password.")
        {

        }

        /// <summary>
        /// constructor with message
        /// </summary>
        /// <param name="Message">str to pass</param>
        public PasswordEmptyException(string Message)
            : base(Message)
        {
        }
    }
}
