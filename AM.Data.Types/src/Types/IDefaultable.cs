/*
 * Contract for objects that can reset to a default and report whether they hold it.
 */
namespace BraviDor.Data.Types
{
    public interface IDefaultable
    {
        void DefaultValue();

        bool IsDefault();
    }
}
