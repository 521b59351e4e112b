/*
 * Contract for a home-page card with a visibility flag and dismiss and continue commands.
 * InitializeAsync loads the card, and UpdateAsync refreshes it from a vehicle and its policy.
 */
using System.Threading.Tasks;
using DalleVik.Portable.PageModels.Base;
using RoleService.Contracts;

namespace DalleVik.Portable.Models.HomePageCards.RideCommandPlus
{
    public interface IRideCommandCardViewModel : IBindableViewModel
    {
        bool IsVisible { get; }

        CommandEx DismissCommand { get; }

        CommandEx ContinueCommand { get; }

        Task InitializeAsync();

        Task UpdateAsync(Vehicle vehicle, VehiclePolicyContract vehiclePolicy);
    }
}
