/*
 * Batch of role grant changes for one rider on one vehicle, one entry per role.
 */
using System.Collections.Generic;

namespace RoleService.Contracts
{
    public class RoleGrantsUpdateRequestContract
    {
        public string RiderId { get; set; }
        public string Vin { get; set; }
        public IReadOnlyCollection<RoleGrantUpdateRequestContract> RoleGrants { get; set; }
    }
}
