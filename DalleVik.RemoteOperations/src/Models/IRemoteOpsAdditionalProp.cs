/*
 * Exposes a Vin; ParseRemoteOpsUpdate returns a sequence of these.
 */
namespace DalleVik.RemoteOperations.Models
{
    public interface IRemoteOpsAdditionalProp
    {
        string Vin { get; }
    }
}
