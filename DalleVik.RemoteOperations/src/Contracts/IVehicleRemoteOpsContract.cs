/*
 * Contract exposing only a Vin string, read-only to consumers.
 */
namespace DalleVik.RemoteOperations.Contracts
{
    public interface IVehicleRemoteOpsContract
    {
        string Vin { get; }
    }
}
