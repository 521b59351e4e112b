using System.Threading.Tasks;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Trouble codes are read from the vehicle when shown and none are kept on the device, so
    /// clearing finds nothing to remove.
    /// </summary>
    public class TroubleCodeRepository : IWipeable
    {
        public Task DeleteAll(bool syncDelete = true, bool sendMessageOnComplete = false) => Task.CompletedTask;

        public Task Wipe() => Task.CompletedTask;
    }
}
