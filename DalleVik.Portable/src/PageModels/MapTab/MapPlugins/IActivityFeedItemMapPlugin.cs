/*
 * Contract for a map plugin that holds models of one ModelBase type and asynchronously shows the
 * activity feed content for a given set of models, or hides it.
 */
using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins
{
    public interface IActivityFeedItemMapPlugin<T>
        where T : ModelBase
    {
        MultiSourceObservableCollection<T> Models { get; }

        Task ShowActivityFeedItemContent(IEnumerable<T> models);

        Task HideActivityFeedItemContent();
    }
}
