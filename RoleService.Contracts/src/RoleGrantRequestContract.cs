/*
 * Names a single role to grant, by its name string.
 */
namespace RoleService.Contracts
{
    public class RoleGrantRequestContract
    {
        public string Role { get; set; }
    }
}
