/*
 * Declares the remote client for events, extending ISynchronizableSource<Event>. Every call
 * accepts an optional CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System.Threading;

namespace DalleVik.Portable.Services.Events
{
	public interface IEventServiceClient : ISynchronizableSource<Event>
	{
		Task Delete(Event model, System.Threading.CancellationTokenSource tokenSource = null);
		Task<Event> Get(Guid id, System.Threading.CancellationTokenSource tokenSource = null);
		/// <summary>
		/// receivedAfter must be passed, although null is allowed. Deleted events are included by
		/// default.
		/// </summary>
		Task<IEnumerable<Event>> GetAll(DateTime? receivedAfter, bool includeDeleted = true, System.Threading.CancellationTokenSource tokenSource = null);
		Task Update(Event model, System.Threading.CancellationTokenSource tokenSource = null);
		/// <summary>
		/// Takes an ILatLon and a radius in plain meters, and gives no defaults for searchString or
		/// maxResults. This differs from IEventService, which takes a GeoCoordinate and a Distance.
		/// </summary>
		Task<IEnumerable<Event>> GetPublicEvents(ILatLon position, double metersRadius, string searchString, int maxResults, System.Threading.CancellationTokenSource tokenSource = null);
		Task<IEnumerable<Event>> GetPublicEvents(string searchString, int maxResults, System.Threading.CancellationTokenSource tokenSource = null);
		/// <summary>
		/// The caller states whether the event is public and passes that alongside its id.
		/// </summary>
		Task<CollectionContents> GetEventContent(bool isPublicEvent, Guid id, System.Threading.CancellationTokenSource tokenSource = null);
		Task<CollectionContents> GetEventCollectionContent(Guid eventId, Guid collectionId, System.Threading.CancellationTokenSource tokenSource = null);
	}
}
