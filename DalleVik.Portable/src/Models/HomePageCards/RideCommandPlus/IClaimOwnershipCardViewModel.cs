/*
 * A ride command card that adds the text shown for claiming ownership.
 */
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.Models.HomePageCards.RideCommandPlus
{
    public interface IClaimOwnershipCardViewModel : IRideCommandCardViewModel
    {
        string ClaimOwnershipCardMessage { get; }
    }
}
