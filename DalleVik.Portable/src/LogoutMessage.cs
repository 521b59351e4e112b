/*
 * Carries a Sync flag; the parameterless constructor chains to the other one with true.
 */
namespace DalleVik.Portable
{
    public class LogoutMessage
    {
        public LogoutMessage(bool sync)
        {
            Sync = sync;
        }

        public LogoutMessage() : this(true)
        {
        }

        public bool Sync { get; private set; }
    }
}
