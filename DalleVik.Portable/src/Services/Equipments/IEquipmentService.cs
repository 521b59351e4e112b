/*
 * Declares the app-facing equipment operations: listing all equipment, plus generic get, create,
 * update and delete. The generic methods are constrained to Equipment subtypes, so callers receive
 * the concrete type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Equipments
{
	public interface IEquipmentService
	{
		Task<IEnumerable<Equipment>> GetAllEquipment();
		Task<T> GetEquipment<T>(Guid id) where T : Equipment;
		Task<T> CreateEquipment<T>(T model) where T : Equipment;
		Task DeleteEquipment<T>(T model) where T : Equipment;
		Task<T> UpdateEquipment<T>(T model) where T : Equipment;
	}
}
