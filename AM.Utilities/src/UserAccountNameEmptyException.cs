namespace AM.Utilities
{
    using System;

    /// <summary>
    /// Exception raised when the username is empty
    /// </summary>
    public class UserAccountNameEmptyException : System.Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        public UserAccountNameEmptyException()
            : base("Please enter non-empty user account name.")
        {

        }
        
        /// <summary>
        /// constructor with message
        /// </summary>
        /// <param name="Message">str to pass</param>
        public UserAccountNameEmptyException(string Message)
            : base(Message)
        {

        }
    }
}
