/*
 * Adds a typed async step, applying extended data onto a model, to the non-generic resolver from
 * Synchronizer2.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Synchronizer2.ExtendedDataResolvers;

namespace DalleVik.Portable.Synchronizer
{
  public interface ISynchronizableWithExtendedDataResolver<T>
    : ISynchronizableWithExtendedDataResolver
       where T : Synchronizer2.ISynchronizable
  {
    Task SynchronizeExtendedDataToModelAsync(T model);
  }
}
