using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Ivi.Polaris;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Newtonsoft.Json;

namespace DalleVik.Portable.Ivi
{
    /// <summary>
    /// Copies models between the phone's repository and a display: the display gets a copy under its own name,
    /// and display items whose key no phone item has are stored on the phone.
    /// </summary>
    public class IviSynchronizer<T> : IIviSynchronizer<T> where T : ModelBase
    {
        private readonly IRepository<T> repository;

        public IviSynchronizer(IRepository<T> repository)
        {
            this.repository = repository;
        }

        public async Task<bool> CopyItemToIvi(T item, string nameOnIvi, Func<T, T, Task<bool>> storeOnIvi)
        {
            var iviCopy = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));
            iviCopy.Name = nameOnIvi ?? item.Name;
            return await storeOnIvi(iviCopy, item);
        }

        public async Task CopyItemsToPhone(IEnumerable<T> iviItems, Func<T, string> itemKey)
        {
            var phoneKeys = new HashSet<string>((await repository.GetAll()).Select(itemKey));
            foreach (var item in iviItems ?? Enumerable.Empty<T>())
            {
                if (phoneKeys.Add(itemKey(item)))
                {
                    await repository.Create(item);
                }
            }
        }
    }
}
