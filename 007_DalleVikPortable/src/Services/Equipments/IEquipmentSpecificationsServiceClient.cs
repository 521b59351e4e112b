using System.Threading.Tasks;
using Rensaren.ConnectedVehicle.Contracts._0_1_x.ConnectedVehicleV2.Parameters.Responses;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Equipments
{
	public interface IEquipmentSpecificationsServiceClient
	{
		/// <summary>
		/// Both filters default to empty strings.
		/// </summary>
		Task<T> GetAsync<T>(string model = "", string serialNumber = "") where T : Equipment;
	}
}
