/*
 * Vin and rider identifier pair naming an owner grant request.
 */
namespace RoleService.Contracts
{
    public class OwnerGrantRequestContract
    {
        public string Vin { get; set; }
        public string RiderId { get; set; }
    }
}
