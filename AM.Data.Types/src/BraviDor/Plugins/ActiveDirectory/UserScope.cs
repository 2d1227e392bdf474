/*
 * User scope with fixed values, Local 0 and Domain 1.
 */
namespace BraviDor.Plugins.ActiveDirectory
    {
    public enum UserScope
    {
        Local = 0,
        Domain=1
    }
}
