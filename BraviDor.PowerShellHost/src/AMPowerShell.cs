/*
 * Wraps one open runspace that runs PowerShell commands through an AMPSHost carrying the caller's
 * UI and name. The constructor builds a default session state with an AuthorizationManager keyed
 * by the host name, imports any requested modules and opens the runspace. Each InvokeCommand call
 * then creates a short-lived PowerShell pipeline on that shared runspace. It returns the
 * pipeline's output objects and turns error records into exceptions. Dispose closes and releases
 * the runspace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using BraviDor.PowerShellHost.Utilities;

namespace BraviDor.PowerShellHost
{

    public class AMPowerShell : IDisposable
    {
        private readonly Runspace _runspace;
        public AMPowerShell(
            string hostName,
            string[] modules,
            System.Management.Automation.Host.PSHostUserInterface hostUserInterface)
        {

            var psInitialSessionState = InitialSessionState.CreateDefault();
            psInitialSessionState.AuthorizationManager = new AuthorizationManager(hostName);
            // A null or empty module list skips the import and leaves only the default session
            // commands.
            if (modules != null && modules.Any())
            {
                psInitialSessionState.ImportPSModule(modules);
            }
            AMPSHost host = new AMPSHost(hostUserInterface, hostName);
            _runspace = RunspaceFactory.CreateRunspace(host, psInitialSessionState);
            _runspace.Open();

        }

        public List<PSObject> InvokeCommand(PSCommand command)
        {
            try
            {
                using (PowerShell powerShell = PowerShell.Create())
                {
                    powerShell.Runspace = _runspace;
                    powerShell.Commands = command;
                    // Invoke collects all output first. Non-terminating errors go to Streams.Error
                    // and do not throw.
                    var psObjects = powerShell.Invoke().ToList();
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (ErrorRecord errorRecord in powerShell.Streams.Error)
                    {
                        stringBuilder.AppendLine(errorRecord.ToString());
                    }
                    // Any error record discards the output, even when some output succeeded, and
                    // raises one plain Exception. Its message holds every record, one per line, so
                    // two errors give a two-line message.
                    if (stringBuilder.Length > 0)
                    {
                        throw new Exception(stringBuilder.ToString());
                    }
                    return psObjects;
                }
            }
            catch (ActionPreferenceStopException exception)
            {
                // An error that stops the pipeline arrives wrapped. The inner cause is rethrown
                // when it exists, so callers see the underlying exception type.
                throw exception.ErrorRecord.Exception.InnerException ?? exception.ErrorRecord.Exception;
            }
        }

        /// <summary>
        /// Runs script text as a single command through the PSCommand overload, so the same error
        /// handling applies.
        /// </summary>
        public List<PSObject> InvokeCommand(string command)
        {
            PSCommand psCommand = new PSCommand();
            psCommand.AddScript(command);
            return this.InvokeCommand(psCommand);
        }

        public void Dispose()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
            }
        }
    }
}
