/*
 * Keeps three geofences in memory and serves them through both the geofence client interface and
 * the synchronizer source interface. GetModel, GetModels, StoreModel and DeleteModel only forward
 * to Get, GetGeofences, Put and Delete. Writes replace the geofences field with a new sequence, so
 * changes are seen only through the same instance. CreateDto separately returns a fixed DTO with
 * one polygon feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    public class FakeGeofenceServiceClient : IGeofenceServiceClient, ISynchronizableSource<Geofence>
    {
        /// <summary>
        /// Replaced rather than mutated by Put and Delete; after a Delete it holds a deferred LINQ
        /// query, not a list.
        /// </summary>
        IEnumerable<Geofence> geofences;

        public FakeGeofenceServiceClient()
        {
            geofences = CreateGeofences();
        }

        /// <summary>
        /// Static and independent of the instance's geofences; the fixed ticks, Guid and
        /// coordinates make every call return equal data.
        /// </summary>
        public static GeofenceContainerDto CreateDto()
        {
            return new GeofenceContainerDto()
            {
                CreationDate = new DateTime(636487049990000000),
                DeletionDate = new DateTime(636487150290000000),
                ModificationDate = new DateTime(636487078770000000),
                OwnerEmail = "test@test.com",
                Type = FeatureCollectionContainerDto.FeatureCollectionContainerType.Geofence,
                Guid = new Guid("0a169eef-5426-4361-b74b-d3c8687822ff"),
                FeatureCollection = new GeofenceFeatureCollectionDto
                {
                    Type = FeatureCollectionContainerDto.FeatureCollectionContainerType.Geofence.ToString(),
                    Features = new List<GeofenceFeatureDto>
                    {
                        new GeofenceFeatureDto
                        {
                            Geometry = new PolygonGeometryDto
                            {
                                Type = GeometryDto.GeometryType.Polygon.ToString(),
                                Coordinates = new List<List<double[]>>
                                {
                                    new List<double[]>                                    
                                    {
                                        // The pairs follow GeoJSON order, longitude then latitude,
                                        // and the ring repeats its first point at the end to close
                                        // it.
                                        new double[]{ -93.39728057384491, 45.05190021699853 },
                                        new double[]{ -93.42008471488953, 45.05161977267959 },
                                        new double[]{ -93.41819107532501, 45.06429902896394 },
                                        new double[]{ -93.39934051036835, 45.065988878862086 },
                                        new double[]{ -93.39728057384491, 45.05190021699853 } 
                                    }
                                }
                            },
                            Properties = new GeofencePropertiesDto
                            {
                                FeatureType = FeaturePropertiesDto.PropFeatureType.Geofence.ToString(),
                                Name = "Test Geofence",
                                Area = 55,
                                Color = EntityColor.Blue,
                                Description = "Test Description"
                            },
                            Type = "Feature"
                        }
                    }
                }
            };
        }

        public async Task Delete(Geofence geofence, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            // The filter is deferred and re-applied on each enumeration. Repeated deletes stack as
            // nested Where calls, and an unknown Guid leaves the set unchanged.
            geofences = geofences.Where(g => g.Guid != geofence.Guid);
        }

        public async Task<Geofence> Get(Guid id, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            // First throws InvalidOperationException when no geofence has the id, rather than
            // returning null.
            return geofences.First(g => g.Guid == id);
        }

        public async Task<List<Geofence>> GetGeofences(DateTime? modifiedAfter = null, bool includeDeleted = true, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            // modifiedAfter, includeDeleted and the token are all ignored; ToList turns any
            // pending Delete filters into a fresh list.
            return geofences.ToList();
        }

        public SyncType SyncType => SyncType.CVC;

        public Task<Geofence> GetModel(Guid id, bool summaryDataOnly = false) => Get(id);

        /// <summary>
        /// receivedAfter arrives as modifiedAfter, which GetGeofences ignores, so every geofence is
        /// returned.
        /// </summary>
        public async Task<IEnumerable<Geofence>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null) => await GetGeofences(receivedAfter);

        public Task StoreModel(Geofence model) => Put(model);

        public Task DeleteModel(Geofence model) => Delete(model);

        /// <summary>
        /// Upserts by Guid: a geofence with the same Guid is dropped and the given one appended, so
        /// an update moves it to the end. When Snapshots is null or empty, the caller's object
        /// first gets one 1000 × 1000 placeholder snapshot.
        /// </summary>
        public async Task Put(Geofence geofence, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);

            if (geofence.Snapshots == null || !geofence.Snapshots.Any())
            {
                geofence.Snapshots = new List<Snapshot> { new Snapshot { Height = 1000, Width = 1000, Url = "test.com" } };
            }

            var allOthers = geofences.Where(g => g.Guid != geofence.Guid).ToList();
            allOthers.Add(geofence);
            geofences = allOthers;
        }

        IEnumerable<Geofence> CreateGeofences()
        {
            // Guid.NewGuid gives fresh ids on every construction, so tests must read ids from
            // GetGeofences rather than hard-code them.
            var office = new Geofence
            {
                Guid = Guid.NewGuid(),
                Name = "The Office",
                Points = new List<GeoCoordinate>
                {
                    new GeoCoordinate(latitude: 45.059351, longitude: -93.406767),
                    new GeoCoordinate(latitude: 45.059002, longitude: -93.405506),
                    new GeoCoordinate(latitude: 45.058578, longitude: -93.406118),
                    new GeoCoordinate(latitude: 45.058692, longitude: -93.407008),
                    new GeoCoordinate(latitude: 45.059154, longitude: -93.407673),
                    new GeoCoordinate(latitude: 45.059434, longitude: -93.407131)
                }.ToList()
            };

            var dealership = new Geofence
            {
                Guid = Guid.NewGuid(),
                Name = "The Ford Dealership",
                Points = new List<GeoCoordinate>
                {
                    new GeoCoordinate(latitude: 45.059434, longitude: -93.407131),
                    new GeoCoordinate(latitude: 45.056316, longitude: -93.402438),
                    new GeoCoordinate(latitude: 45.056172, longitude: -93.404015),
                    new GeoCoordinate(latitude: 45.057286, longitude: -93.404648),
                }.ToList()
            };

            var superAmerica = new Geofence
            {
                Guid = Guid.NewGuid(),
                Name = "Super America",
                Points = new List<GeoCoordinate>
                {
                    new GeoCoordinate(latitude: 45.058127, longitude: -93.407534),
                    new GeoCoordinate(latitude: 45.057634, longitude: -93.406987),
                    new GeoCoordinate(latitude: 45.057831, longitude: -93.408103),
                }.ToList()
            };

            // Each Points list has three to six vertices with no repeated closing point, unlike
            // the ring in CreateDto.
            return new List<Geofence>
            {
                office,
                dealership,
                superAmerica
            };
        }
    }
}
