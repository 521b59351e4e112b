/*
 * Holds one tracked rider's contact details, optional motion readings and group memberships, with
 * its position stored in the location inherited from ModelWithLocation. Every property simply
 * reads or writes its field, with no validation or change notification.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class BuddyTrackRider : ModelWithLocation
    {
        string email;
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        string phone;
        public string Phone
        {
            get
            {
                return phone;
            }
            set
            {
                phone = value;
            }
        }

        string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        string handle;
        public string Handle
        {
            get
            {
                return handle;
            }
            set
            {
                handle = value;
            }
        }

        /// <summary>
        /// Null means no speed reading is available, which is different from zero speed; Heading
        /// and Color below follow the same rule.
        /// </summary>
        double? speed;
        public double? Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }

        double? heading;
        public double? Heading
        {
            get
            {
                return heading;
            }
            set
            {
                heading = value;
            }
        }

        int? color;
        public int? Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// Gives the inherited GeoCoordinate a second name, so reading or writing either property
        /// affects the same stored position.
        /// </summary>
        public GeoCoordinate Location
        {
            get
            {
                return GeoCoordinate;
            }
            set
            {
                GeoCoordinate = value;
            }
        }

        List<Guid> riderGroups;
        /// <summary>
        /// The setter accepts any list, including null, and replaces the empty list that the
        /// constructor created.
        /// </summary>
        public List<Guid> RiderGroups
        {
            get
            {
                return riderGroups;
            }
            set
            {
                riderGroups = value;
            }
        }

        /// <summary>
        /// Starts RiderGroups as an empty list so a new rider can take groups through Add without a
        /// null check.
        /// </summary>
        public BuddyTrackRider()
        {
            RiderGroups = new List<Guid>();
        }
    }
}
