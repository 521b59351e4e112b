using DalleVik.RemoteOperations.Models;

namespace DalleVik.Portable.Services.RemoteOperations
{
    /// <summary>
    /// Remote operations setting that carries the running environment's name.
    /// </summary>
    public class RemoteOperationsAppConfig : ISupportAppConfig
    {
        /// <summary>
        /// Gets or sets the name of the app's running environment.
        /// </summary>
        public string EnvironmentName { get; set; }
    }
}
