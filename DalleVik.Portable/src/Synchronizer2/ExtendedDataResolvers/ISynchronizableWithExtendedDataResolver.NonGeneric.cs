namespace DalleVik.Portable.Synchronizer2.ExtendedDataResolvers
{
    /// <summary>
    /// Any extended data resolver, whatever model type it resolves.
    /// </summary>
    public interface ISynchronizableWithExtendedDataResolver
    {
    }
}
