/*
 * Gives the RideCommandPlus subscription content its own view model type without adding members to
 * IHtmlCmsContentViewModel.
 */
namespace DalleVik.Portable.PageModels.Cms
{
    public interface IRideCommandPlusSubscriptionCmsContentViewModel : IHtmlCmsContentViewModel
    {
    }
}
