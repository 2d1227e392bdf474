/*
 * Pairs a plugin status with a message to report the outcome of a plugin call.
 */
namespace AM.AppStore.Models;

public enum PluginStatus
{
    Unknown,
    Disabled,
    Processing,
    Completed,
    Error
}

public class PluginInvocationResult
{
    public PluginStatus Status { get; set; }
    public string Message { get; set; }

    /// <summary>
    /// Leaves Status at Unknown, the enum's zero value, and Message null.
    /// </summary>
    public PluginInvocationResult()
    {
    }

    public PluginInvocationResult(PluginStatus status, string message = "")
    {
        Status = status;
        Message = message;
    }
}
