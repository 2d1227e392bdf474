/*
 * Install target kind with fixed numeric values, Image 0 and Appstack 1.
 */
using System.ComponentModel;

namespace BraviDor.Data
{
    public enum InstallTargetType
    {
        [Description(@"Image")]
        Image = 0,

        [Description(@"Appstack")]
        Appstack = 1
    }
}
