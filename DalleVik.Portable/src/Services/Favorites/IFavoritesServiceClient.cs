/*
 * Extends the general collection client with a call that fetches a collection's full contents by
 * guid.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Collections;

namespace DalleVik.Portable.Services.Favorites
{
    public interface IFavoritesServiceClient : ICollectionServiceClient
    {
        Task<CollectionContents> GetFullContents(Guid guid, CancellationTokenSource tokenSource = null);
    }
}
