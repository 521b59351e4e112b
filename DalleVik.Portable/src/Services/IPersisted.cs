/*
 * Holds one readable and writable value of type T behind Value.
 */
namespace DalleVik.Portable.Services
{
    public interface IPersisted<T>
    {
        T Value { get; set; }

    }

}
