/*
 * Extension methods turn a GroupRideStatus into the two map models, FuriousPOI and WayPointItem.
 * Both share GetRiderIconIndex, which picks a base slot from the rider's connection state and
 * colour, then adds one when the rider moves at 1 km/h or more. ToWayPointItem also maps the
 * colour to a fixed uint track colour. A separate directional path adds one of 16 heading phases
 * to its own base, and it is gated by SupportDirectionalBuddyIcons.
 */
using System;
using System.Text;
using DalleVik.Portable.Models;
using DalleVik.Portable.Ivi.Dortabex.V2017;


namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public static class TrackerToFuriousPOIConverter
    {
        /// <summary>
        /// Static readonly, so it can only be set by an initializer or a static constructor. It is
        /// checked only in GetDirectionalConnectedRiderIconIndex.
        /// </summary>
        private static readonly bool SupportDirectionalBuddyIcons;

        /// <summary>
        /// Coordinates are narrowed to nullable floats, so any precision beyond float is lost.
        /// </summary>
        public static FuriousPOI ToFuriousPOI(this GroupRideStatus rider)
        {
            return new FuriousPOI
            {
                Latitude = (float?)rider.GeoCoordinate.Latitude,
                Longitude = (float?)rider.GeoCoordinate.Longitude,
                Description = rider.GetInitials(),
                IconIndex = GetRiderIconIndex(rider)
            };
        }

        /// <summary>
        /// Unlike ToFuriousPOI, this adds an id and a track colour and stores the initials as UTF-8
        /// bytes.
        /// </summary>
        public static WayPointItem ToWayPointItem(this GroupRideStatus rider)
        {
            // ExternalId is the int hash of GuidKey cast to ulong. In the default unchecked
            // context a negative hash such as -1 becomes 18446744073709551615, and different keys
            // can share a hash.
            var wayPointItem = new WayPointItem
            {
                Latitude = (float) rider.GeoCoordinate.Latitude,
                Longitude = (float) rider.GeoCoordinate.Longitude,
                Description = Encoding.UTF8.GetBytes(rider.GetInitials()),
                ExternalId = (ulong) rider.GuidKey.GetHashCode(),
                IconIndex = GetRiderIconIndex(rider),
                TrackColor = GetRideCommandColor(rider.Color.GetValueOrDefault(EntityColor.Gray))
            };
            return wayPointItem;
        }

        /// <summary>
        /// Maps each named colour to a fixed uint, and any colour without a case falls through to
        /// the Gray value 0x777b82ff. ToWayPointItem passes Gray when the rider has no colour.
        /// </summary>
        private static uint GetRideCommandColor(EntityColor color)
        {
            switch (color)
            {
                case EntityColor.Blue:
                    return 0x009fffff;
                case EntityColor.DarkBlue:
                    return 0x1500ffff;
                case EntityColor.Brown:
                    return 0x89470bff;
                case EntityColor.Gold:
                    return 0xefc310ff;
                case EntityColor.Green:
                    return 0x1dc71bff;
                case EntityColor.DarkGreen:
                    return 0x026b05ff;
                case EntityColor.Orange:
                    return 0xff7300ff;
                case EntityColor.Purple:
                    return 0x8400ffff;
                case EntityColor.Red:
                    return 0xff0000ff;
                case EntityColor.Salmon:
                    return 0xfd8b71ff;
                case EntityColor.Gray:
                default:
                    return 0x777b82ff;
            }
        }

        /// <summary>
        /// Order matters here. Disconnection is checked first and wins over any colour. The
        /// anonymous check must come before GetConnectedRiderIconIndex, which reads Color.Value and
        /// would throw for a rider with no colour.
        /// </summary>
        private static int GetRiderIconIndex(GroupRideStatus rider)
        {
            // Disconnected buddies are always drawn with the disconnected icon, no matter what.
            if (rider.LikelyDisconnected)
            {
                return GetNonDirectionalRiderIconIndex(rider, IconBaseIndex.Disconnected);
            }
            if (RiderIsAnonymous(rider))
            {
                return GetNonDirectionalRiderIconIndex(rider, IconBaseIndex.Anonymous);
            }
            return GetConnectedRiderIconIndex(rider);
        }

        /// <summary>
        /// Rider icons are now only enumerated as non-directional for compatibility with older hardware.
        /// </summary>
        /// <param name="rider"></param>
        /// <returns></returns>
        private static int GetConnectedRiderIconIndex(GroupRideStatus rider)
        {
            // Color.Value throws if Color is null; GetRiderIconIndex reaches this only after
            // ruling that out.
            var baseIndex = GetConnectedRiderBaseIndex(rider.Color.Value);
            return GetNonDirectionalRiderIconIndex(rider, baseIndex);
        }

        private static int GetNonDirectionalRiderIconIndex(GroupRideStatus rider, IconBaseIndex baseIndex)
        {
            // Example: a moving Red rider gives 18 + 1 = 19, and a stopped disconnected rider
            // gives 2 + 0 = 2.
            return (int) baseIndex + GetNonDirectionalMotionIconIndexOffset(rider);
        }

        private static int GetDirectionalConnectedRiderIconIndex(GroupRideStatus rider)
        {
            // All three must hold: a blue colour, the flag set, and motion. Otherwise the ordinary
            // connected icon is used.
            if (rider.Color == EntityColor.Blue && SupportDirectionalBuddyIcons && RiderIsMoving(rider))
            {
                // The result ranges from 24 to 39, one slot per heading phase.
                return (int)IconBaseIndex.BlueDirectional + GetDirectionalMotionIconIndexOffset(rider);
            }

            return GetConnectedRiderIconIndex(rider);
        }

        /// <summary>
        /// Bases step by two because each colour has a stationary slot at the base and a moving
        /// slot at base + 1. BlueDirectional starts a run of 16 heading slots.
        /// </summary>
        private enum IconBaseIndex
        {
            Anonymous = 0,
            Disconnected = 2,
            Blue = 4,
            Brown = 6,
            DarkBlue = 8,
            DarkGreen = 10,
            Green = 12,
            Orange = 14,
            Purple = 16,
            Red = 18,
            Salmon = 20,
            Gold = 22,
            BlueDirectional = 24,
        }

        /// <summary>
        /// Colours without a case, Gray included, get the Anonymous base 0. A connected Gray rider
        /// therefore shares icons 0 and 1 with anonymous riders.
        /// </summary>
        private static IconBaseIndex GetConnectedRiderBaseIndex(EntityColor riderColor)
        {
            switch (riderColor)
            {
                case EntityColor.Blue:
                    return IconBaseIndex.Blue;
                case EntityColor.Brown:
                    return IconBaseIndex.Brown;
                case EntityColor.DarkBlue:
                    return IconBaseIndex.DarkBlue;
                case EntityColor.DarkGreen:
                    return IconBaseIndex.DarkGreen;
                case EntityColor.Green:
                    return IconBaseIndex.Green;
                case EntityColor.Orange:
                    return IconBaseIndex.Orange;
                case EntityColor.Purple:
                    return IconBaseIndex.Purple;
                case EntityColor.Red:
                    return IconBaseIndex.Red;
                case EntityColor.Salmon:
                    return IconBaseIndex.Salmon;
                case EntityColor.Gold:
                    return IconBaseIndex.Gold;
                default:
                    return IconBaseIndex.Anonymous;
            }
        }

        private static bool RiderIsMoving(GroupRideStatus rider)
        {
            // A speed of 1 km/h or more counts as moving; 0.9 does not.
            return rider.Speed.KilometersPerHour >= 1;
        }

        private static bool RiderIsAnonymous(GroupRideStatus rider)
        {
            // A rider with no colour is treated as anonymous.
            return rider.Color == null;
        }

        private static int GetNonDirectionalMotionIconIndexOffset(GroupRideStatus rider)
        {
            return RiderIsMoving(rider) ? 1 : 0;
        }

        /// <summary>
        /// Qualify the rider's Heading into one of 16 directional phases and return the corresponding icon index.
        /// </summary>
        /// <param name="rider"></param>
        /// <returns></returns>
        private static int GetDirectionalMotionIconIndexOffset(GroupRideStatus rider)
        {
            // Scales degrees to sixteenths of a turn, rounds, and keeps the low four bits so the
            // result wraps. For example, 90 gives 4, and 360 gives 16, which masks to 0. A heading
            // of -90 gives -4, which masks to 12, the same phase as 270.
            return (int) Math.Round(rider.Heading.Degrees*16/360) & 15;
        }
    }
}
