/*
 * Wraps the equipment HTTP endpoint for direct callers and for the synchronizer. The
 * synchronizer's GetModel, GetModels, StoreModel and DeleteModel methods forward to Get, GetAll,
 * Update and Delete. Each request builds a path under the controller route and sends it through a
 * base-class helper. EnsureSuccessStatusCode turns any non-success status into an exception.
 * Equipment is converted to EquipmentDto before sending, and back again on reading. Reads with no
 * body give null for a single item or an empty list for many.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services.Equipments
{
    public class EquipmentServiceClient : ServiceClientBase, IEquipmentServiceClient, ISynchronizableSource<Equipment>
    {
        private const string ControllerName = "v1/equipment";

        public SyncType SyncType => SyncType.CVC;

        public EquipmentServiceClient(System.Net.Http.HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        public async System.Threading.Tasks.Task<Equipment> GetModel(System.Guid id, bool summaryDataOnly = false) => await Get(id);

        public async System.Threading.Tasks.Task<IEnumerable<Equipment>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null) => await GetAll(receivedAfter);

        public async System.Threading.Tasks.Task StoreModel(Equipment model) => await Update(model);

        public async System.Threading.Tasks.Task DeleteModel(Equipment model) => await Delete(model);

        /// <summary>
        /// A null model is ignored without sending anything. Otherwise the item is addressed by its
        /// GuidKey, giving a path like "v1/equipment/{GuidKey}" that is formatted with the
        /// invariant culture.
        /// </summary>
        public async System.Threading.Tasks.Task Delete(Equipment model, System.Threading.CancellationTokenSource tokenSource = null)
        {
            if (model == null)
            {
                return;
            }
            string uri = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, model.GuidKey);
            using (var deleteResponse = await MakeDeleteRequest(uri, tokenSource))
            {
                // A failure status throws here, so callers see a rejected delete as an exception,
                // not as a return value.
                deleteResponse.EnsureSuccessStatusCode();
            }
        }

        public async System.Threading.Tasks.Task<Equipment> Get(System.Guid id, System.Threading.CancellationTokenSource tokenSource = null)
        {
            // The id is written in the Guid's default hyphenated form after the controller route.
            using (System.Net.Http.HttpResponseMessage httpResponse = await MakeGetRequest(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, id.ToString()), tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();
                // An empty body, or a body that deserializes to null, falls through to the null
                // return below instead of throwing.
                if (HasContent(httpResponse))
                {
                    EquipmentDto dto = await httpResponse.DeserializeResponse<EquipmentDto>();
                    if (dto != null)
                    {
                        return dto.ToEquipmentModel();
                    }
                }
            }
            return null;
        }

        public async System.Threading.Tasks.Task<IEnumerable<Equipment>> GetAll(DateTime? receivedAfter = null, bool includeDeleted = true, System.Threading.CancellationTokenSource tokenSource = null)
        {
            List<Equipment> equipmentList = new List<Equipment>();
            // A receivedAfter value is converted to UTC and written in the round-trip "o" format,
            // so local and UTC inputs reach the server on one offset. A null value sends an empty
            // string. bool.ToString writes "True" or "False".
            QueryStringCollection queryStringCollection = new QueryStringCollection()
            {
                ["receivedAfter"] = receivedAfter?.ToUniversalTime().ToString("o") ?? string.Empty,
                ["includeDeleted"] = includeDeleted.ToString(),
                ["allAppSkus"] = "true"
            };
            using (System.Net.Http.HttpResponseMessage httpResponse = await MakeGetRequest(ControllerName, tokenSource, queryStringCollection))
            {
                httpResponse.EnsureSuccessStatusCode();
                if (HasContent(httpResponse))
                {
                    List<EquipmentDto> equipmentDtoList = await httpResponse.DeserializeResponse<List<EquipmentDto>>();
                    if (equipmentDtoList != null)
                    {
                        equipmentList = equipmentDtoList.Select(dto => dto.ToEquipmentModel()).ToList();
                    }
                }
            }
            // With no content, the empty list created at the top is returned.
            return equipmentList ?? new List<Equipment>();
        }

        public async System.Threading.Tasks.Task Update(Equipment model, System.Threading.CancellationTokenSource tokenSource = null)
        {
            if (model == null)
            {
                return;
            }

            var dto = new EquipmentDto(model);

            // The update is a PUT to the controller root with the whole DTO as the body. No id
            // appears in the path.
            using (System.Net.Http.HttpResponseMessage updateResponse = await MakePutRequest(ControllerName, dto, tokenSource))
            {
                updateResponse.EnsureSuccessStatusCode();
            }
        }

        public async System.Threading.Tasks.Task Create(Equipment model, System.Threading.CancellationTokenSource tokenSource = null)
        {
            if (model == null)
            {
                return;
            }

            var dto = new EquipmentDto(model);
            using (System.Net.Http.HttpResponseMessage createResponse = await MakePostRequest(ControllerName, dto, tokenSource))
            {
                // Only a successful POST reaches the next line. A failure throws before
                // ClientGuidKey is set.
                createResponse.EnsureSuccessStatusCode();
                //Store off the client generated identifier
                model.ClientGuidKey = System.Guid.NewGuid().ToString();
            }
        }
    }
}
