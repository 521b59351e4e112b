/*
 * Keeps the map pins for nearby riders in step with rider update messages. The constructor sets up
 * a default rider and subscribes to BuddyTrackUpdateMessage on the main thread. Each message
 * replaces the stored rider and then refreshes, which passes that rider's NearbyRiders to
 * MergeAnnotations. Each pin then gets its image, initial and heading from its own rider.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class BuddyTrackAnnotationManager : AnnotationManagerBase<BuddyTrackRiderDto, BuddyTrackAnnotation>, IEnableLogger, IMessenger
    {
        private BuddyTrackRiderDto rider;

        public BuddyTrackAnnotationManager()
        {
            // Gives RefreshAnnotations a rider to read before the first message arrives.
            rider = new BuddyTrackRiderDto();

            this.SubscribeOnMainThread<BuddyTrackUpdateMessage>(async msg =>
            {
                rider = msg.BuddyTrackRiderDto;

                await RefreshAnnotations();
            });
        }

        protected override async Task RefreshAnnotations()
        {
            await Task.Delay(0);
            MergeAnnotations(rider.NearbyRiders);
        }

        protected override void DecorateAnnotation(BuddyTrackAnnotation annotation, BuddyTrackRiderDto entity, bool isSelected)
        {
            // A likely disconnected rider, or one with no fix time, is drawn grey whatever colour
            // it has.
            if (!entity.LocationTimestamp.HasValue || entity.LikelyDisconnected)
            {
                annotation.PinImageName = "UserLocationGray";
            }
            else if (!string.IsNullOrEmpty(entity.Color.ToString()))
            {
                annotation.PinImageName = "UserLocation" + entity.Color.ToString();
            }
            else
            {
                annotation.PinImageName = "UserLocationWhite";
            }

            if (!string.IsNullOrEmpty(entity.Email))
            {
                // Only the first character of the email is shown, upper-cased, so an email
                // starting with k shows K.
                annotation.OverlayText = entity.Email.Substring(0, 1).ToUpper();
            }

            // With no heading, the pin keeps whatever heading it already had.
            if (entity.Heading.HasValue)
            {
                annotation.Heading = entity.Heading;
            }
        }
    }
}
