/*
 * Window display states with explicit, non-consecutive values 1, 3 and 7; casting any other
 * integer gives an unnamed value.
 */
namespace BraviDor.Plugins.Windows
{
    public enum WindowStyle
    {
        Normal = 1,
        Maximized = 3,
        Minimized = 7
    }
}
