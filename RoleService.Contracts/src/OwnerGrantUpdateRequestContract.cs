/*
 * Same Vin and rider pair as the owner grant request, plus a status to set.
 */
namespace RoleService.Contracts
{
    public class OwnerGrantUpdateRequestContract
    {
        public string Vin { get; set; }
        public string RiderId { get; set; }
        public RoleGrantStatusContract Status { get; set; }
    }
}
