/*
 * Event maps (which plugins run on which event), events, filters and configuration categories.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Types
{
    public enum ActionPreference
    {
        SilentlyContinue,
        Stop,
        Continue,
        Inquire,
        Ignore,
        Suspend
    }

    public class EventMap
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public ActionPreference ErrorActionPreference { get; set; }
        public Dictionary<Guid, EventMapEvent> Events { get; set; } = new Dictionary<Guid, EventMapEvent>();
    }

    public class EventMapEvent
    {
        public List<Guid> Plugins { get; set; } = new List<Guid>();
    }

    public class Event
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Filter : IAMObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FilterExpression { get; set; }
    }

    public class ConfigurationCategory : IAMObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
