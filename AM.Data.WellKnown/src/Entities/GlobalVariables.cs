/*
 * Declares an empty container; constructing it creates no entries and sets no state.
 */
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    public class GlobalVariables
    {
        public GlobalVariables()
        {
        }
    }
}
