/*
 * Batch of role names to grant to one rider on one vehicle.
 */
using System.Collections.Generic;

namespace RoleService.Contracts
{
    public class RoleGrantsRequestContract
    {
        public string RiderId { get; set; }
        public string Vin { get; set; }
        public IReadOnlyCollection<RoleGrantRequestContract> RoleGrants { get; set; }
    }
}
