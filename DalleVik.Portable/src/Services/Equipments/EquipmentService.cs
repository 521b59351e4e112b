using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services.Equipments
{
    /// <summary>
    /// An <c>IEquipmentService</c> that handles standard CRUD operations via a remote service.
    /// </summary> 
    public class EquipmentService : IEquipmentService, IEnableLogger
    {
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IEquipmentServiceClient equipmentServiceClient;

        /// <summary>
        /// Initializes a new instance of the <c>EquipmentService</c> class.
        /// </summary>
        /// <param name="equipmentRepository">An equipment repository.</param>
        /// <param name="equipmentServiceClient">An equipment service.</param>
        public EquipmentService(IEquipmentRepository equipmentRepository, IEquipmentServiceClient equipmentServiceClient)
        {
            this.equipmentRepository = equipmentRepository;
            this.equipmentServiceClient = equipmentServiceClient;
        }

        /// <summary>
        /// Creates the equipment.
        /// </summary>
        /// <returns>The equipment that was created.</returns>
        /// <param name="model">The equipment to create.</param>
        /// <typeparam name="T">The subclass of type Equipment.</typeparam>
        public async Task<T> CreateEquipment<T>(T model) where T : Equipment
        {

            // Null is rejected before anything is written.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            try
            {
                // The local save comes first. If the service call fails, the local copy remains,
                // the error is only logged, and the caller gets the model either way.
                await this.equipmentRepository.Create(model);
                await this.equipmentServiceClient.Create(model);
            }
            catch (Exception exception)
            {
                this.Log().Error(exception, "Failed to create equipment for rider.");
            }
            return model;
        }

        /// <summary>
        /// Update the specified model with the remote service.
        /// </summary>
        /// <returns>The equipment that was updated.</returns>
        /// <param name="model">The equipment to update.</param>
        /// <typeparam name="T">The subclass of type Equipment.</typeparam>
        public async Task<T> UpdateEquipment<T>(T model) where T : Equipment
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Stamped before both writes so the local and remote copies carry the same time.
            model.LastModifiedDate = SyncTime.UtcNow;
            try
            {
                // If the local upsert throws, the service update is not attempted.
                await equipmentRepository.Upsert(model, false, false);
                await equipmentServiceClient.Update(model);
            }
            catch (Exception exception)
            {
                this.Log().Error(exception, "Failed to update equipment data.");
            }
            return model;
        }

        /// <summary>
        /// Gets all equipment.
        /// </summary>
        public async Task<IEnumerable<Equipment>> GetAllEquipment()
        {
            var equipment = await this.equipmentRepository.GetAll();
            return equipment ?? new List<Equipment>();
        }

        /// <summary>
        /// Gets the equipment.
        /// </summary>
        /// <returns>The equipment.</returns>
        /// <param name="id">Identifier.</param>
        public async Task<T> GetEquipment<T>(Guid id) where T : Equipment
        {
            try
            {
                // `as T` yields null when the stored item is a different Equipment subclass. Any
                // repository exception also yields null.
                return await this.equipmentRepository.Get(id.ToString()) as T;
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Deletes the equipment.
        /// </summary>
        /// <param name="model">The equipment to delete.</param>
        /// <typeparam name="T">The subclass of type Equipment.</typeparam>
        public async Task DeleteEquipment<T>(T model) where T : Equipment
        {
            if (model == null)
            {
                // A null model is a no-op.
                return;
            }
            try
            {
                // Local delete first. If it throws, the service delete is skipped and the failure
                // is only logged.
                await equipmentRepository.Delete(model.GuidKey);
                await equipmentServiceClient.Delete(model);
            }
            catch (Exception exception)
            {
                this.Log().Error(exception, "Failed to delete equipment for rider.");
            }
        }
    }
}
