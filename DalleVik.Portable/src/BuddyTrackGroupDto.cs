/*
 * A plain data holder for a rider group: each public property reads and writes one private field
 * with no checks, so any value given, including null strings, negative sizes or a closest distance
 * larger than the furthest, is stored as it is. The DebuggerBrowsable(Never) attributes hide the
 * private fields from the debugger's variable view, so only the properties show there. Nothing
 * ties the fields to one another; callers must keep them consistent themselves.
 */
using System;
using System.Diagnostics;

namespace DalleVik.Portable
{
    public class BuddyTrackGroupDto
    {
        #region Private Variables
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid _riderGroupId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _size;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isPrivate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _password;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _closestRiderDistance;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _furthestRiderDistance;

        #endregion

        /// <summary>
        /// Sets nothing, so every field keeps its type's default: strings stay null, numbers stay
        /// zero and IsPrivate stays false until assigned.
        /// </summary>
        public BuddyTrackGroupDto()
        {
            
        }

        public Guid RiderGroupId
        {
            get { return _riderGroupId; }
            set { _riderGroupId = value; }
        }

        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public bool IsPrivate
        {
            get { return _isPrivate; }
            set { _isPrivate = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }


        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Neither distance property checks the other or the sign of its value.
        /// </summary>
        public double ClosestRiderDistance
        {
            get { return _closestRiderDistance; }
            set { _closestRiderDistance = value; }
        }

        public double FurthestRiderDistance
        {
            get { return _furthestRiderDistance; }
            set { _furthestRiderDistance = value; }
        }
    }
}
