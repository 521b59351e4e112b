using Synchronizer2 = DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Synchronizer
{
  /// <summary>
  /// Provides a method to assist in copying extended data (generally a RemoteOperations output DTO) to a model (the extended data).
  /// </summary>
  public interface ISynchronizableWithExtendedData<T> : Synchronizer2.ISynchronizable
    where T : Synchronizer2.ISynchronizable
  {
    /// <summary>
    /// Implementations copy the extended data from source onto this model; source must satisfy the
    /// same ISynchronizable constraint as the model.
    /// </summary>
    void CopyExtendedDataFrom(T source);
  }
}
