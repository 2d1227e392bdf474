using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Host;
using SecureString = System.Security.SecureString;

namespace BraviDor.PowerShellHost
{
    /// <summary>
    /// The host's default user interface: output is raised as OnWrite / OnWriteProgress, and
    /// nothing is asked of a user (there is none).
    /// </summary>
    public class AMPSHostDefaultUI : AmPowerShellHostUiBase
    {
        public override PSHostRawUserInterface RawUI => null;

        public override string ReadLine() => string.Empty;

        public override SecureString ReadLineAsSecureString() => new SecureString();

        public override Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions)
        {
            return new Dictionary<string, PSObject>();
        }

        public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice)
        {
            return defaultChoice;
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName)
        {
            return null;
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options)
        {
            return null;
        }

        public override void Write(string value) => DoOnWrite(value, MessageType.Info);

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value) => DoOnWrite(value, MessageType.Info);

        public override void WriteLine(string value) => DoOnWrite(value, MessageType.Info);

        public override void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value) => DoOnWrite(value, MessageType.Info);

        public override void WriteErrorLine(string value) => DoOnWrite(value, MessageType.Error);

        public override void WriteWarningLine(string message) => DoOnWrite(message, MessageType.Warning);

        public override void WriteVerboseLine(string message) => DoOnWrite(message, MessageType.Info);

        public override void WriteDebugLine(string message) => DoOnWrite(message, MessageType.Info);

        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
            DoOnWriteProgress(record.Activity, record.StatusDescription, record.PercentComplete);
        }
    }
}
