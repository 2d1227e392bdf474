/*
 * Turns a PowerShell result value into a PSObject sequence, whether it holds one object or an
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace BraviDor.PowerShellHost.Utilities
{
    public static class AmPowerShellUtilities
    {
        public static IEnumerable<PSObject> GetPsObjectList(object psObject)
        {
            if (psObject == null) return null;
            // The type name is matched case-insensitively. Anything else must be an object array.
            // Its elements are cast to PSObject only when the result is enumerated.
            if (psObject.GetType().Name.ToLower().Contains("psobject"))
                return new List<PSObject> { (PSObject)psObject };

            return ((object[])psObject).Select(o => (PSObject)o);
        }
    }
}
