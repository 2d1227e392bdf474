/*
 * Serializable holder for one InstallTargetType, stored as a public field.
 */
using System;

namespace BraviDor.Data
{
    [Serializable]
    public class InstallTarget
    {
        public InstallTargetType InstallTargetType;
    }
}
