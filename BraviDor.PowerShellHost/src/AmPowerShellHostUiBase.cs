/*
 * Base for host UIs that pass what PowerShell writes on to event subscribers. Subclasses call
 * DoOnWrite with text and a MessageType, and the text goes through GetOutputString with the UI's
 * SupportsVirtualTerminal flag. DoOnWriteProgress forwards progress details the same way. With no
 * subscribers, both calls do nothing.
 */
using System;
using System.Management.Automation.Host;
using BraviDor.PowerShellHost.Utilities.Events;
using SecureString = System.Security.SecureString;

namespace BraviDor.PowerShellHost
{
    public abstract class AmPowerShellHostUiBase : PSHostUserInterface
    {
        public event EventHandler<PoshWriteEventArgs> OnWrite;
        public event EventHandler<PoshWriteProgressEventArgs> OnWriteProgress;

        protected void DoOnWrite(string value, MessageType messageType)
        {
            OnWrite?.Invoke(this, new PoshWriteEventArgs(GetOutputString(value, SupportsVirtualTerminal), messageType));
        }

        protected void DoOnWriteProgress(string activity, string statusDescription, int percentComplete)
        {
            OnWriteProgress?.Invoke(this, new PoshWriteProgressEventArgs(activity, statusDescription, percentComplete));
        }
    }
}
