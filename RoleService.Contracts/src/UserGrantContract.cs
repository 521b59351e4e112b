/*
 * A user's grant record with lifecycle dates and role grants; HasPermission defers to each role
 * grant's own status, date and role check.
 */
using System;
using System.Collections.Generic;

namespace RoleService.Contracts
{
    public class UserGrantContract
    {
        public Guid Id { get; set; }
        public string UserId { get; set; }
        public string RiderId { get; set; }
        public string Email { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? ModificationDate { get; set; }
        public DateTime? DeletionDate { get; set; }
        public IReadOnlyCollection<RoleGrantContract> RoleGrants { get; set; }

        /// <summary>
        /// Returns true at the first role grant that passes its own check, without looking at the
        /// rest.
        /// </summary>
        public bool HasPermission(string permission)
        {
            // Null RoleGrants means no permissions, so the method returns false rather than
            // throwing.
            if (RoleGrants != null)
            {
                foreach (var roleGrant in RoleGrants)
                {
                    if (roleGrant.HasPermission(permission))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
