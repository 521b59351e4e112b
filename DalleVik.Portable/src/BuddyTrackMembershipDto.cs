/*
 * Pairs a group identifier with a password string, each kept in a debugger-hidden field behind a
 * pass-through property that does no validation.
 */
using System;
using System.Diagnostics;

namespace DalleVik.Portable
{
    public class BuddyTrackMembershipDto
    {
        #region Private Variables
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid _riderGroupId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _password;

        #endregion

        /// <summary>
        /// Both fields keep their defaults, so Password is null until assigned.
        /// </summary>
        public BuddyTrackMembershipDto()
        {
        }

        public Guid RiderGroupId
        {
            get { return _riderGroupId; }
            set { _riderGroupId = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
