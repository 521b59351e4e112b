namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// The app's name for DalleVik.RemoteOperations' one-holder lock.
    /// </summary>
    public class SafeMutex : DalleVik.RemoteOperations.Threading.SafeMutex, ISafeMutex
    {
        public SafeMutex()
        {
        }

        public SafeMutex(int timeout) : base(timeout)
        {
        }
    }
}
