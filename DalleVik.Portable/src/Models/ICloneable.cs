/*
 * A generic clone contract that returns a typed copy rather than an object.
 */
namespace DalleVik.Portable.Models
{
    public interface ICloneable<TModel>
    {
        TModel Clone();
    }
}
