/*
 * Plain name and description pair describing one permission.
 */
namespace RoleService.Contracts
{
    public class PermissionContract
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
