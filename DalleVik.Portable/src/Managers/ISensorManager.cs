using System.Threading.Tasks;


namespace DalleVik.Portable.Managers
{
    /// <summary>
    /// Manager that has access to onboard vehicle sensor data such as
    /// speed, tire pressure, battery, etc.
    /// </summary>
    public interface ISensorManager
    {
        /// <summary>
        /// Call once before reading sensor data. The returned task completes when setup is done.
        /// </summary>
        Task InitializeAsync();
    }
}
