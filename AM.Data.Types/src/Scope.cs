/*
 * Only Environment is numbered explicitly; the rest follow in order, so Collection is 1 and
 * ActionItem is 5.
 */
using System.ComponentModel;

namespace BraviDor.Data
{
    /// <summary>
    ///     Indicates if setting is available on all components 
    /// </summary>
    public enum Scope
    {
        Environment = 0,
        Collection,
        Computer,
        Package,
        Plugin,
        [Description("ActionItem")]
        ActionItem
    }
}
