/*
 * Grant lifecycle states; Approved is the only one RoleGrantContract.HasPermission accepts.
 */
namespace RoleService.Contracts
{
    public enum RoleGrantStatusContract
    {
        Unknown,
        Pending,
        Approved,
        Denied
    }
}
