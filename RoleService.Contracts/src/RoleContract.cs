/*
 * Role with its name, description and the names of its permissions as plain strings.
 */
using System.Collections.Generic;

namespace RoleService.Contracts
{
    public class RoleContract
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IReadOnlyCollection<string> Permissions { get; set; }
    }
}
