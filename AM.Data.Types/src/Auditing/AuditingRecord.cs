/*
 * One audit entry: when it happened, who made it, the kind of change and a description of it.
 */
using System;

namespace BraviDor.Data.Auditing
{
    public class AuditingRecord
    {
        public DateTime Time { get; set; }
        public string Author { get; set; }
        public ChangeType ChangeType { get; set; }
        public string Change { get; set; }
    }
}
