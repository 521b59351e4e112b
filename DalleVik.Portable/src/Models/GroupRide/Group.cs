/*
 * Holds a group ride's identity, privacy flag, name, passcode and display state, and offers three
 * ways to build it. The default constructor gives it a fresh random Id. A second constructor
 * copies four fields from a TrackerGroup. Two factory methods validate their input before setting
 * IsPrivate. All other properties are plain settable values that each creation path leaves at
 * their defaults.
 */
using System;

namespace DalleVik.Portable.Models.GroupRide
{
    public class Group
    {
        public Group()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Copies only Guid, Passcode, IsPrivate and Name. A null argument throws before any field
        /// is set, and everything else keeps its default.
        /// </summary>
        public Group(TrackerGroup trackerGroup)
        {
            if(trackerGroup == null)
            {
                throw new ArgumentNullException(nameof(trackerGroup));
            }

            Id = trackerGroup.Guid;
            Passcode = trackerGroup.Passcode;
            IsPrivate = trackerGroup.IsPrivate;
            Name = trackerGroup.Name;
        }
     
        public Guid Id { get; set; }
        public int Size { get; set; }
        /// <summary>
        /// Nullable, but starts as true on every instance, including ones built from a
        /// TrackerGroup.
        /// </summary>
        public bool? IsActive { get; set; } = true;
        public bool IsPrivate { get; set; }
        public bool IsHidden { get; set; }
        public bool Joined { get; set; }
        public string Name { get; set; }
        public Units.Distance? ClosestRider { get; set; }
        public Units.Distance? FurthestRider { get; set; }
        public string InviteUrl { get; set; }
        public string Passcode { get; set; }
        public string OwnerId { get; set; }
        public string DeviceId { get; set; }


        /// <summary>
        /// A whitespace-only name or passcode such as "  " is rejected with ArgumentNullException,
        /// the same as null or empty.
        /// </summary>
        public static Group CreatePrivateGroup(string name, string passcode)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrWhiteSpace(passcode))
            {
                throw new ArgumentNullException(nameof(passcode));
            }

            var group = new Group
            {
                Id = System.Guid.NewGuid(),
                IsPrivate = true,
                Name = name,
                Passcode = passcode
            };

            return group;
        }

        /// <summary>
        /// Passcode stays null and IsPrivate stays false, so a public group has no passcode unless
        /// one is set later.
        /// </summary>
        public static Group CreatePublicGroup(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            var group = new Group
            {
                Id = System.Guid.NewGuid(),
                IsPrivate = false,
                Name = name
            };

            return group;
        }
    }
}
