/*
 * Role name with its permission names, which answers permission membership checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoleService.Contracts
{
    public class RoleSummaryContract
    {
        public string Name { get; set; }
        public IReadOnlyCollection<string> Permissions { get; set; }

        public bool HasPermission(string permission)
        {
            // Matches with a case-insensitive ordinal comparison, so "Read" matches "read"; null
            // Permissions yields false.
            return Permissions?.Any(p => string.Equals(p, permission, StringComparison.OrdinalIgnoreCase)) ?? false;
        }
    }
}
