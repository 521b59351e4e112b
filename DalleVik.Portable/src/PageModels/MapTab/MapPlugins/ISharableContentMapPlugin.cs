/*
 * Map plugin contract for shared content. ShowSharedContent accepts any IShareableModel, not only
 * T, so implementations may receive models of other types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins
{
    public interface ISharableContentMapPlugin<T>
        where T : ModelBase, IShareableModel
    {
        MultiSourceObservableCollection<T> Models { get; }

        Task ShowSharedContent(IEnumerable<IShareableModel> models);

        Task HideSharedContent();
    }
}
