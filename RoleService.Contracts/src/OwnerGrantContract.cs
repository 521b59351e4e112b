/*
 * Owner's user grant, plus the grant list where non-owner riders are looked up.
 */
using System.Collections.Generic;

namespace RoleService.Contracts
{
    public class OwnerGrantContract : UserGrantContract
    {
        public IReadOnlyCollection<UserGrantContract> UserGrants { get; set; }
    }
}
