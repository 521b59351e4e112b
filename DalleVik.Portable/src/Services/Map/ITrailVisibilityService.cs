using System.Collections.Generic;
using System.Threading.Tasks;
using static DalleVik.Portable.TrailSystem;

namespace DalleVik.Portable.Services.Map
{
    /// <summary>
    /// Controls trail display on the map: opacity for one vehicle class, default opacity for a list
    /// of classes, overall trail visibility and the selected class, which may be null.
    /// </summary>
    public interface ITrailVisibilityService
    {
        void SetOpacityForVehicleClassCode(bool isOpaque, TrailSystemVehicleClass trailType);
        void SetDefaultOpacityForTrailTypes(List<TrailSystemVehicleClass> trailTypes);
        Task SetVisiblityForTrails(bool trailsAreVisible);
        Task<TrailSystemVehicleClass?> GetSelectedVehicleClass();
    }
}
