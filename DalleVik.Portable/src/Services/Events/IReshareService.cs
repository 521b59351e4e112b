/*
 * Declares two reshare contracts that both yield a Share asynchronously: a client that sends a
 * ReshareRequest, and a generic service that reshares any IShareableModel entity.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Services.Equipments;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Events
{
	public interface IReshareServiceClient
	{
		/// <summary>
		/// The token source defaults to null, so callers may omit it.
		/// </summary>
		Task<Models.Share> Reshare(ReshareRequest request, System.Threading.CancellationTokenSource tokenSource = null);
	}

    /// <summary>
    /// Reshare for any model that can be shared.
    /// </summary>
    public interface IReshareService<T> where T : IShareableModel
    {
        Task<Models.Share> Reshare(T entity);
    }
}
