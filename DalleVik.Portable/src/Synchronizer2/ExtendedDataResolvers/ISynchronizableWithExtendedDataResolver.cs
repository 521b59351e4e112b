using System.Threading.Tasks;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Synchronizer2.ExtendedDataResolvers
{
  /// <summary>
  /// Provides a method to resolve why we cannot simply overwrite the object with a copy from extended data (generally a RemoteOperations output DTO).
  /// </summary>
  public interface ISynchronizableWithExtendedDataResolver<T>
    : ISynchronizableWithExtendedDataResolver
       where T : ISynchronizable
  {
    /// <summary>
    /// Runs when the model cannot be overwritten directly from the extended data and the resolver
    /// must copy it across.
    /// </summary>
    Task SynchronizeExtendedDataToModelAsync(T model);
  }
}
