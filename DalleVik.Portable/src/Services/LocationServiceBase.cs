/*
 * Keeps the best position and the best heading from possibly several location sources, each chosen
 * by its own LocationFilter, and republishes accepted updates. ReportGpsUpdate stamps each
 * incoming message with SyncTime, offers it to the position filter if it has a position and to the
 * heading filter if it has a heading. If either ReportUpdate returns true, it builds a delta
 * holding only the parts whose best source is this message's source and publishes it through the
 * event hub (when SetEventHub was called) and the messenger. GetCurrentLocation turns the best
 * position update into a PositionDetail.
 */
using System;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using Splat;

namespace DalleVik.Portable.Services
{
    public abstract class LocationServiceBase : ILocationService, ILocationReporter, IEnableLogger, IDebugAttributes, IMessenger
    {
        /// <summary>
        /// Two independent filters mean the position and the heading can each come from a different
        /// source, and one message can update both.
        /// </summary>
        private readonly LocationFilter positionFilter;
        private readonly LocationFilter headingFilter;
        private IEventHub eventHub;

        protected LocationServiceBase()
        {
            positionFilter = new LocationFilter();
            headingFilter = new LocationFilter();
        }

        public void SetEventHub(IEventHub eventHub)
        {
            this.eventHub = eventHub;
        }

        /// <inheritdoc />
        public LocationUpdateMessage BestPositionUpdate => positionFilter.BestUpdate;

        public abstract bool IsLocationServiceEnabled();

        public abstract bool HasGpsModuleEnabled();

        public abstract string GetCityName(GeoCoordinate coordinate);

        public bool HasValidCurrentLocation()
        {
            return this.BestPositionUpdate.HasPosition;
        }
        
        public PositionDetail GetCurrentLocation()
        {
            var update = this.BestPositionUpdate;
            // With no best update or no coordinate, a zero latitude/longitude stamped
            // DateTime.MinValue is returned instead of null, so callers must not treat it as a
            // real fix.
            if (update?.GeoCoordinate == null)
            {
                return new PositionDetail
                {
                    Latitude = 0,
                    Longitude = 0,
                    DateTime = DateTime.MinValue,
                };
            }

            var position = new PositionDetail
            {
                Latitude = update.GeoCoordinate.Value.Latitude,
                Longitude = update.GeoCoordinate.Value.Longitude,
                DateTime = update.Timestamp,
                HorzAccuracy = update.Error.Meters,
                Heading = update.Heading?.Degrees
            };

            return position;
        }

        public void ReportGpsUpdate(LocationUpdateMessage updateMessage)
        {
            // synctime: stamp incoming GPS data.
            updateMessage.Timestamp = SyncTime.UtcNow;

            var updated = false;

            if (updateMessage.HasPosition)
            {
                // The non-short-circuit |= means the heading filter is still offered the message
                // even when the position filter already accepted it.
                updated |= positionFilter.ReportUpdate(updateMessage);
            }

            if (updateMessage.HasHeading)
            {
                updated |= headingFilter.ReportUpdate(updateMessage);
            }

            if (updated)
            {
                var updateDelta = this.GetUpdateDelta(updateMessage);
                if (updateDelta != null && updateDelta.HasPosition)
                {
                    this.eventHub?.Publish(updateDelta);
                    this.Publish(updateDelta);
                }
            }
        }

        private LocationUpdateMessage GetUpdateDelta(LocationUpdateMessage updateMessage)
        {
            LocationUpdateMessage result = null;

            // Each part is forwarded only when this message's source is the current best source
            // for that part; with neither match the delta stays null and nothing is published.
            var positionMatch = positionFilter.BestUpdate.Source == updateMessage.Source;
            var headingMatch = headingFilter.BestUpdate.Source == updateMessage.Source;

            if (positionMatch || headingMatch)
            {
                result = new LocationUpdateMessage(updateMessage.Source, updateMessage.Timestamp, updateMessage.Error);

                if (positionMatch)
                {
                    result.Position = updateMessage.Position;
                    result.Speed = updateMessage.Speed;

                    if (updateMessage.HasHeading)
                    {
                        result.Heading = updateMessage.Heading;
                    }
                }

                if (headingMatch)
                {
                    result.Heading = updateMessage.Heading;
                }
            }

            return result;
        }

    }
}
