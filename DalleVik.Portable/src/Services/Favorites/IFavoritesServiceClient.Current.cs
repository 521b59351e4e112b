/*
 * Declares the favorites client as a collection client and adds one call that reads the full
 * contents for a Guid, with optional cancellation.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Synchronizer2;
using System.Threading;

namespace DalleVik.Portable.Services.Favorites
{
	public interface IFavoritesServiceClient : ICollectionServiceClient
    {
        Task<CollectionContents> GetFullContents(Guid guid, CancellationTokenSource tokenSource = null);
	}
}
