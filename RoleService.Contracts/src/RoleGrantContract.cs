/*
 * A role granted to a user, with an approval status and an optional validity window.
 */
using System;

namespace RoleService.Contracts
{
    public class RoleGrantContract
    {
        public Guid Id { get; set; }
        public RoleSummaryContract Role { get; set; }
        public RoleGrantStatusContract Status { get; set; }
        public string GrantAuthority { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? DeletionDate { get; set; }

        /// <summary>
        /// True only if the grant is Approved, the current UTC time lies strictly between whichever
        /// effective and expiration dates are set, and the role lists the permission; a null Role
        /// gives false.
        /// </summary>
        public bool HasPermission(string permission)
        {
            return Status == RoleGrantStatusContract.Approved
            && (!EffectiveDate.HasValue || EffectiveDate < DateTime.UtcNow)
            && (!ExpirationDate.HasValue || ExpirationDate > DateTime.UtcNow)
            && Role?.HasPermission(permission) == true;
        }
    }
}
