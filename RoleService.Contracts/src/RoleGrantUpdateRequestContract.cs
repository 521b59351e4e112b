/*
 * Change to one role grant: its role name, new status and optional validity window dates.
 */
using System;

namespace RoleService.Contracts
{
    public class RoleGrantUpdateRequestContract
    {
        public string Role { get; set; }
        public RoleGrantStatusContract Status { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
