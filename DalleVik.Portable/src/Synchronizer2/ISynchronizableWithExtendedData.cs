/*
 * A synchronizable model that copies extended data from a T source.
 */
namespace DalleVik.Portable.Synchronizer2
{
  public interface ISynchronizableWithExtendedData<T> : ISynchronizable
    where T : ISynchronizable
  {
    void CopyExtendedDataFrom(T source);
  }
}
