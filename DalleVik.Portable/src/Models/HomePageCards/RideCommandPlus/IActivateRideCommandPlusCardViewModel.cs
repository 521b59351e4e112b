using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.Models.HomePageCards.RideCommandPlus
{
    /// <summary>
    /// Activate ride command plus card view model.
    /// </summary>
    public interface IActivateRideCommandPlusCardViewModel : IRideCommandCardViewModel, IBindableViewModel
    {
        /// <summary>
        /// Gets or sets the activate ride command plus message.
        /// </summary>
        /// <value>The activate ride command plus message.</value>
        string ActivateRideCommandPlusMessage { get; set; }
        /// <summary>
        /// Gets or sets the activate ride command plus button text.
        /// </summary>
        /// <value>The activate ride command plus button text.</value>
        string ActivateRideCommandPlusButtonText { get; set; }
    }
}
