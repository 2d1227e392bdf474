/*
 * Contract for types that run their own mapping step when DoCustomMapping is called.
 */
namespace BraviDor.Data.Mapping
{
    public interface ICustomMapping
    {
        void DoCustomMapping();
    }
}
