/*
 * Tags each forwarded write as info, warning or error output.
 */
namespace BraviDor.PowerShellHost
{
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }
}
