namespace DalleVik.Portable.Sync
{
    /// <summary>
    /// Which side a merge has changes to push to.
    /// </summary>
    public enum PushAction
    {
        Remote,
        Local,
        Both,
    }
}
