/*
 * Event data for one progress update, raised through AmPowerShellHostUiBase.DoOnWriteProgress.
 */
using System;

namespace BraviDor.PowerShellHost.Utilities.Events
{
    public class PoshWriteProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Message receives the activity and Details the status description, in the order
        /// DoOnWriteProgress passes them. The percent is stored unchecked.
        /// </summary>
        public PoshWriteProgressEventArgs(string message, string details, int percentCompleted)
        {
            Message = message;
            Details = details;
            PercentCompleted = percentCompleted;
        }

        public string Message { get; set; }
        public string Details { get; set; }
        public int PercentCompleted { get; set; }
    }
}
