/*
 * Stand-in for the outside CSI.Core.Interface library: the installer activity manifest that
 * AM.Utilities reads. The program that loads activities hands them in through ActivityRegistry.
 */
using CSI.Core;

namespace CSI.Core.Interface
{
    public interface IActivityManifest
    {
        string ObjectFQName { get; }

        PropertyDictionary Properties { get; }
    }
}
