/*
 * Vehicle permission policy whose riders are identified by MongoDB ObjectId. HasPermission
 * resolves a user grant through GetUserGrant, which uses IsVehicleOwner to choose between the
 * owner grant and an entry in its UserGrants. PendingOwnerGrant plays no part in these checks.
 */
using MongoDB.Bson;
using System;
using System.Linq;

namespace RoleService.Contracts
{
    public class VehiclePolicyContract
    {
        public Guid Id { get; set; }
        public string Vin { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? ModificationDate { get; set; }
        public DateTime? DeletionDate { get; set; }
        public VehicleSettingsContract Settings { get; set; }
        public OwnerGrantContract OwnerGrant { get; set; }
        public OwnerGrantContract PendingOwnerGrant { get; set; }

        public bool HasPermission(ObjectId riderId, string permission)
        {
            // Without an owner grant, no rider has any permission, whether owner or not.
            if(OwnerGrant == null)
            {
                return false;
            }

            var userGrant = GetUserGrant(riderId);
            if(userGrant == null || userGrant.RoleGrants == null)
            {
                return false;
            }

            return userGrant.RoleGrants.Any(roleGrant => roleGrant.HasPermission(permission));
        }

        public UserGrantContract GetUserGrant(ObjectId riderId)
        {
            if(OwnerGrant == null)
            {
                return null;
            }

            // Rider ids are compared as ObjectId.ToString() strings, ignoring case. The owner gets
            // OwnerGrant itself, and any other rider gets the first UserGrants match or null.
            return IsVehicleOwner(riderId) 
            ? OwnerGrant 
            : OwnerGrant.UserGrants?.FirstOrDefault(userGrant => string.Equals(userGrant.RiderId, riderId.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        public bool IsVehicleOwner(ObjectId riderId)
        {
            // ObjectId.Empty is rejected first, and a blank stored RiderId also means there is no
            // owner.
            return riderId != ObjectId.Empty
            && OwnerGrant != null
            && !string.IsNullOrWhiteSpace(OwnerGrant.RiderId)
            && OwnerGrant.RiderId.Equals(riderId.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
