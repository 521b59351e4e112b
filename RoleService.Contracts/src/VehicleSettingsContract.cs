/*
 * Per-vehicle flags; a true value marks that feature as disabled or hidden.
 */
namespace RoleService.Contracts
{
    public class VehicleSettingsContract
    {
        public bool LocationServicesDisabled { get; set; }
        public bool TelemetryDisabled { get; set; }
        public bool NavigationServicesDisabled { get; set; }
        public bool OwnerInformationHidden { get; set; }
    }
}
