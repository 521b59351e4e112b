/*
 * Bindable link with display text and a command invoked when the link is tapped.
 */
using System.Windows.Input;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public interface IExternalLinkViewModel : IBindableViewModel
    {
        string DisplayText { get; }

        ICommand TappedCommand { get; }
    }
}
