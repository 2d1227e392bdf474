/*
 * Maintenance state text with a timestamp; a missing status reads as "N/A", and an "N/A" status
 * hides the timestamp.
 */
using System;

namespace BraviDor.Data.Maintenance
{
    public struct MaintenanceStatus
    {
        private string _status;

        private DateTime _dateTime;

        public string Status
        {
            get
            {
                if (!string.IsNullOrEmpty(this._status))
                {
                    return this._status;
                }

                return "N/A";
            }

            set
            {
                this._status = value;
            }
        }

        public DateTime DateTime
        {
            get
            {
                // Compares the stored field, not Status, so only an explicitly stored "N/A"
                // returns MinValue; a null status returns the stored time, which on a default
                // struct is MinValue anyway.
                if (this._status == "N/A")
                {
                    return DateTime.MinValue;
                }

                return this._dateTime;
            }

            set
            {
                this._dateTime = value;
            }
        }

        public override string ToString()
        {
            return this.Status;
        }
    }
}
