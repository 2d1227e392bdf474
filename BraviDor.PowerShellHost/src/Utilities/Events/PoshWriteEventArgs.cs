/*
 * Event data for one forwarded host write: the text and its MessageType.
 */
using System;

namespace BraviDor.PowerShellHost.Utilities.Events
{
    public class PoshWriteEventArgs : EventArgs
    {
        /// <summary>
        /// With only the message given, MessageType keeps its default, Info.
        /// </summary>
        public PoshWriteEventArgs(string message)
        {
            Message = message;
        }

        public PoshWriteEventArgs(string message, MessageType messageType)
        {
            Message = message;
            MessageType = messageType;
        }

        public string Message { get; set; }
        public MessageType MessageType { get; set; }
    }
}
