using DalleVik.Portable.PageModels.ExternalLinks;

namespace DalleVik.Portable.PageModels.MoreTab
{
    /// <summary>An external link that the More page lists.</summary>
    public interface IMoreTabExternalLinkViewModel : IExternalLinkViewModel
    {
    }
}
