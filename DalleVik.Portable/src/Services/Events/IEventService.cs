/*
 * Declares the app-facing event operations: create, read, update and delete, synchronization,
 * public event search, and reading the contents of an event or of a collection within it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Services.Events
{
	public interface IEventService
	{
		Task<IEnumerable<Event>> GetEvents();
		Task<Event> GetEvent(Guid id);
		Task<Event> CreateEvent(Event eventModel);
		Task DeleteEvent(Event eventModel);
		Task<Event> UpdateEvent(Event eventModel);
		Task SynchronizeEvent(Guid id);
		Task SynchronizeEvents();
		/// <summary>
		/// Searches public events within searchDistance of position. searchString defaults to empty
		/// and maxResults defaults to 20.
		/// </summary>
		Task<IEnumerable<Event>> GetPublicEvents(GeoCoordinate position, Distance searchDistance, string searchString = "", int maxResults = 20);
		Task<IEnumerable<Event>> GetPublicEvents(string searchString = "", int maxResults = 20);
		Task<CollectionContents> GetEventContent(Event eventModel);
		/// <summary>
		/// Reads the contents of one collection within the given event.
		/// </summary>
		Task<CollectionContents> GetEventCollectionContent(Guid eventGuid, Guid collectionGuid);
	}
}
