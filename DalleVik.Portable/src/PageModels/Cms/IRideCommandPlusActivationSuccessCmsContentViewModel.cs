/*
 * Gives the RideCommandPlus activation success content its own view model type without adding
 * members to IHtmlCmsContentViewModel.
 */
namespace DalleVik.Portable.PageModels.Cms
{
    public interface IRideCommandPlusActivationSuccessCmsContentViewModel : IHtmlCmsContentViewModel
    {
    }
}
