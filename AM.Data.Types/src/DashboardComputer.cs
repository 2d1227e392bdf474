/*
 * Holds one computer's dashboard entry: its identity, collection and error count, a status cell,
 * named parameters, and lists of errors, warnings and metrics. The lists and the dictionary are
 * created on first read, so callers can add to them without null checks. Status fills in a
 * placeholder when its value is missing.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data
{
    public class DashboardComputer
    {
        private Dictionary<string, DashboardComputerParamaterData> _parameters;
        private List<DashboardComputerParamaterData> _errors;
        private List<DashboardComputerParamaterData> _warnings;
        private List<DashboardComputerParamaterData> _metrics;
        private DashboardComputerParamaterData _status;

        public Guid Id { get; set; }
        public string Name { get; set; }
        public int ErrorsCount { get; set; }
        public string CollectionName { get; set; }
        public DashboardComputerParamaterData Status {
            get
            {
                // An unset status is shown as "-" with background -1. The stored object itself is
                // changed, so later reads and any other holder of it also see the placeholder.
                if (_status.Value != null)
                {
                    return _status;
                }
                _status.Value = "-";
                _status.BackgroundColor = -1;
                return _status;
            }
            set
            {
                _status = value;
            }
        }
        public Dictionary<string, DashboardComputerParamaterData> Parameters { get => _parameters ?? (_parameters = new Dictionary<string, DashboardComputerParamaterData>()); set => _parameters = value; }

        public List<DashboardComputerParamaterData> Errors { get => _errors ?? (_errors = new List<DashboardComputerParamaterData>()); set => _errors = value; }
        public List<DashboardComputerParamaterData> Warnings { get => _warnings ?? (_warnings = new List<DashboardComputerParamaterData>()); set => _warnings = value; }
        public List<DashboardComputerParamaterData> Metrics { get => _metrics ?? (_metrics = new List<DashboardComputerParamaterData>()); set => _metrics = value; }
    }
}
