/*
 * Two share contracts. IExternalShareService creates, updates, deletes and loads Share records,
 * resolves the items, collections and event content of an external share into shareable models,
 * and saves them as copies. INativeShareService passes a link with a title, or a whole Share, to
 * Share.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Share
{
    public interface IExternalShareService
    {
        void Share(string title, string url);

        /// <summary>
        /// Create has three overloads: a title with any number of ShareItem values, a prepared
        /// ShareRequest, or a single IShareableModel.
        /// </summary>
        Task<Models.Share> Create(string title, params ShareItem[] shareItems);
        Task<Models.Share> Create(ShareRequest request);
        Task<Models.Share> Create(IShareableModel model);
        Task Update(Models.Share share);
        Task Delete(Models.Share share);
        /// <summary>
        /// forceUpdate defaults to false on both Get and GetAll.
        /// </summary>
        Task<Models.Share> Get(Guid shareId, bool forceUpdate = false);
        Task<IEnumerable<Models.Share>> GetAll(bool forceUpdate = false);
        Task<Models.Share> GetExternalShare(Guid id);
        Task<IEnumerable<IShareableModel>> GetExternalShareModels(Guid shareId, IEnumerable<ShareItem> shareItems);
        Task<IEnumerable<IShareableModel>> GetExternalShareCollectionModels(Guid shareId, Guid collectionId, IEnumerable<CollectionItem> shareItems);
        Task<IEnumerable<IShareableModel>> GetExternalShareEventContent(Guid shareId, Guid eventId);

        /// <summary>
        /// Returns ShareItemCopy results, the same type that
        /// IShareServiceClient.CopyShareItemsToMyAccount yields.
        /// </summary>
        Task<IEnumerable<ShareItemCopy>> SaveExternalShareModels(Guid shareId, IEnumerable<ShareItem> shareItems);
    }

    public interface INativeShareService
    {
        void Share(string link, string title, string description = null);
        void Share(Models.Share share);
    }

}
