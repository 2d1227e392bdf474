/*
 * Combinable bit flags for directory object kinds; None is 0 and All is 63, the sum of the six
 * kinds.
 */
using System;

namespace BraviDor.Data.Plugins.ActiveDirectory
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 1,
        Groups = 2,
        Computers = 4,
        Contacts = 8,
        BuiltInGroups = 16,
        WellKnownPrincipals = 32,
        All = Users | Groups | Computers | Contacts | BuiltInGroups | WellKnownPrincipals
    }
}
