/*
 * MinPort and MaxPort bound an inclusive port range, 1024 to 65535, which matches
 * InvalidPortNumberException's default message. The rest are a character-code ceiling, the
 * backspace code and a fixed string.
 */
namespace AM.Utilities
{
    /// <summary>
    /// class containing constants
    /// </summary>
    public class UtilConstants
    {
        /// <summary>
        /// minimum port number allowed
        /// </summary>
        public const int MinPort = 1024;
        
        /// <summary>
        /// maximum port number allowed
        /// </summary>
        public const int MaxPort = 65535;
        public const int AsciiMax = 127;
        public const int BackSpaceAsciiValue = 8;
        public const string Details = "Details";
    }
}
