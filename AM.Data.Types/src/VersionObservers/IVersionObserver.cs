/*
 * Observer contract with a single parameterless Notify callback.
 */
namespace BraviDor.Data.VersionObservers
{
    public interface IVersionObserver
    {
        void Notify();
    }
}
