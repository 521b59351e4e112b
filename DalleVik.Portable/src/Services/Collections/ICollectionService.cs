/*
 * Declares the app-facing operations on collections: reading, creating, upserting, deleting and
 * synchronizing them, and reading their contents, bounds and member entities. Every member is
 * asynchronous except AddModelsToCollection, which returns a Collection directly.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Collections
{
	public interface ICollectionService
	{
		Task<IEnumerable<Collection>> GetCollections();
		Task<Collection> GetCollection(Guid id);
		Task<CollectionContents> GetCollectionContent(Collection collectionModel);
		Task DeleteCollection(Collection collection);
		/// <summary>
		/// setLastModifiedDate defaults to true, so a caller that omits it asks for the
		/// modification date to be set.
		/// </summary>
		Task UpsertCollection(Collection collection, bool setLastModifiedDate = true);
		Task CreateCollection(Collection collection);
		Task SynchronizeCollection(Guid id);
		Task SynchronizeCollections();
		Task<Bounds> GetBounds(Collection collection);
		Task<IEnumerable<ModelBase>> GetCollectionEntities(Collection collection);
		Collection AddModelsToCollection(Collection collection, IEnumerable<ModelBase> modelsToAddToCollection);
	}
}
