/*
 * Kinds of change recorded in audit entries; the Description attributes give display text where it
 * differs from the name, e.g. InvokeMaintenance shows as "Start maintenance".
 */
using System.ComponentModel;

namespace BraviDor.Data.Auditing
{
    public enum ChangeType
    {
        Create,
        Update,
        Delete,
        Import,
        Clear,
        Restart,
        [Description("Enable logon")]
        EnableLogon,
        [Description("Disable logon")]
        DisableLogon,
        [Description("Drain logon")]
        DrainLogon,
        [Description("Start maintenance")]
        InvokeMaintenance,
        [Description("Start background configuration")]
        InvokeBackgroundConfig,
        [Description("Overwrite DTAP environment")]
        SendTo
    }
}
