namespace AM.Utilities
{
    using System;

    /// <summary>
    /// Exception raised when the port number is invalid
    /// </summary>
    public class InvalidPortNumberException : System.Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        public InvalidPortNumberException()
            : base("Please enter valid port number between 1024 and 65535.")
        {

        }

        /// <summary>
        /// constructor with message
        /// </summary>
        /// <param name="Message">str to pass</param>
        public InvalidPortNumberException(string Message)
            : base(Message)
        {

        }
    }
}
