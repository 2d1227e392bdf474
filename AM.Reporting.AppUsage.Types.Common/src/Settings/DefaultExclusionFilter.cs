using AM.Reporting.AppUsage.Types.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AM.Reporting.AppUsage.Types.Common.Settings
{
    public class DefaultExclusionFilter : IExclusionFilter
    {
        /// <summary>
        /// Both lists are read on every Filter call, so setting either to null makes Filter throw.
        /// </summary>
        public List<string> ProcessNames { get; set; }
        public List<string> UserNames { get; set; }

        /// <summary>
        /// Returns true to keep a record. A record is dropped when its process path or user name
        /// matches a list entry, ignoring case, or when it is empty. Matching is on the whole path,
        /// so other install locations of the same tool still pass.
        /// </summary>
        public bool Filter(IAppUsageModel model)
        {
            return !ProcessNames.Any(p => p.Equals(model.ProcessPath, StringComparison.OrdinalIgnoreCase)) && !UserNames.Any(u => u.Equals(model.UserName, StringComparison.OrdinalIgnoreCase)) && !IsModelEmpty(model);
        }

        public DefaultExclusionFilter()
        {
            ProcessNames = new List<string>
            {
                "C:\\Windows\\System32\\cmd.exe",
                "C:\\Windows\\System32\\tasklist.exe",
                "C:\\windows\\SysWOW64\\tasklist.exe"
            };
            UserNames = new List<string>
            {
                "NT AUTHORITY\\SYSTEM",
                "NT AUTHORITY\\LOCAL SERVICE",
                "NT AUTHORITY\\NETWORK SERVICE"
            };
        }

        private bool IsModelEmpty(IAppUsageModel model)
        {
            if (string.IsNullOrEmpty(model.Name) && string.IsNullOrEmpty(model.ProcessPath))
            {
                // StartTime is nullable; a null value converts to an empty string, so a record
                // with any start time set is never treated as empty.
                if (string.IsNullOrEmpty(model.StartTime.ToString()) &&
                    string.IsNullOrEmpty(model.Name) &&
                    string.IsNullOrEmpty(model.Vendor) &&
                    string.IsNullOrEmpty(model.Version))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
