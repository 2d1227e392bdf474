/*
 * Notifications of finished actions: their title, state, messages and output lines.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Types
{
    public enum NotificationStatus
    {
        Info,
        Success,
        Warning,
        Error
    }

    public enum OutputTaskStatus
    {
        Pending,
        Running,
        Succeeded,
        Failed
    }

    public class OutputLineItem
    {
        public OutputLineItem(string message)
        {
            Task = message;
        }

        public string Task { get; set; }
        public OutputTaskStatus Status { get; set; }
    }

    public interface INotificationAction
    {
        bool ActionIsFinished { get; }
        bool ItemIsRead { get; }
        string Title { get; }
        DateTime StartTime { get; }
        NotificationStatus NotificationStatus { get; }

        /// <summary>
        /// Caption → contents.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> GetWarningMessages();

        IEnumerable<KeyValuePair<string, string>> GetErrorMessages();

        IEnumerable<OutputLineItem> GetOutputLines();
    }

    public class NotificationPoshAction : INotificationAction
    {
        private readonly List<KeyValuePair<string, string>> _warnings = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> _errors = new List<KeyValuePair<string, string>>();

        public bool ActionIsFinished { get; set; }
        public bool ItemIsRead { get; set; }
        public string Title { get; set; }
        public DateTime StartTime { get; set; }
        public NotificationStatus NotificationStatus { get; set; }
        public List<OutputLineItem> OutputLines { get; set; } = new List<OutputLineItem>();

        public void AddWarningMessage(string contents, string caption) => _warnings.Add(new KeyValuePair<string, string>(caption, contents));

        public void AddErrorMessage(string contents, string caption) => _errors.Add(new KeyValuePair<string, string>(caption, contents));

        public IEnumerable<KeyValuePair<string, string>> GetWarningMessages() => _warnings;

        public IEnumerable<KeyValuePair<string, string>> GetErrorMessages() => _errors;

        public IEnumerable<OutputLineItem> GetOutputLines() => OutputLines;
    }
}
