/*
 * Exposes the environment name of the application configuration.
 */
namespace DalleVik.RemoteOperations.Models
{
    public interface ISupportAppConfig
    {
        string EnvironmentName { get; }
    }
}
