/*
 * The static access point, holding one shared instance of each catalogue; static field
 * initializers create them in declaration order before first use.
 */
using AM.Data.WellKnown.Entities;

namespace AM.Data.WellKnown
{
    public static class WellKnown
    {
        public static Plugins Plugins = new Plugins();
        public static EventMaps EventMaps = new EventMaps();
        public static Events Events = new Events();
        public static Filters Filters = new Filters();
        public static ActionItemTemplates ActionItemTemplates = new ActionItemTemplates();
    }
}
