/*
 * Scope of a variable, with fixed values Local 0, Global 1 and ActionItem 2.
 */
using System.ComponentModel;

namespace BraviDor.Data
{
    public enum VariableScope
    {
        [Description(@"Local")]
        Local = 0,

        [Description(@"Global")]
        Global = 1,
        [Description(@"ActionItem")]
        ActionItem = 2
    }
}
