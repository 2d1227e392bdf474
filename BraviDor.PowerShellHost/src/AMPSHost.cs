/*
 * A minimal PowerShell host that gives a runspace a name, a fresh instance id, a fixed version 3.0
 * and a user interface object, either the caller's or a default one. Both culture properties
 * return null, nested prompts throw NotImplementedException, and the exit and application
 * notifications do nothing.
 */
using System;
using System.Globalization;
using System.Management.Automation.Host;

namespace BraviDor.PowerShellHost
{
    public class AMPSHost : PSHost
    {
        private readonly string _amPsHostName = "AMPSHost";
        private readonly Guid _instanceId;
        private readonly PSHostUserInterface _ui;
        private readonly Version _version;

        public AMPSHost()
        {
            _instanceId = Guid.NewGuid();
            _ui = new AMPSHostDefaultUI();
            _version = new Version(3, 0);
        }

        /// <summary>
        /// AMPowerShell calls this with its host name. The UI object is stored exactly as passed,
        /// so a null argument leaves UI null.
        /// </summary>
        public AMPSHost(PSHostUserInterface userInterface, string serviceName = "CustomPSHost")
        {
            _instanceId = Guid.NewGuid();
            _ui = userInterface;
            _version = new Version(3, 0);
            _amPsHostName = serviceName;
        }

        public override CultureInfo CurrentCulture => null;

        public override CultureInfo CurrentUICulture => null;

        public override void EnterNestedPrompt()
        {
            throw new NotImplementedException();
        }

        public override void ExitNestedPrompt()
        {
            throw new NotImplementedException();
        }

        public override Guid InstanceId => _instanceId;

        public override string Name => _amPsHostName;

        public override void NotifyBeginApplication() { }

        public override void NotifyEndApplication() { }

        /// <summary>
        /// Exit requests from scripts are ignored and the exit code is dropped, so the runspace
        /// stays usable.
        /// </summary>
        public override void SetShouldExit(int exitCode) { }

        public override PSHostUserInterface UI => _ui;

        public override Version Version => _version;
    }
}
