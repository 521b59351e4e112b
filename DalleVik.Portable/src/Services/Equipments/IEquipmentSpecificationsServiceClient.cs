/*
 * Declares fetching equipment specifications by model and serial number, both of which default to
 * empty strings.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Equipments
{
	public interface IEquipmentSpecificationsServiceClient
	{
		Task<T> GetAsync<T>(string model = "", string serialNumber = "") where T : Equipment;
	}
}
