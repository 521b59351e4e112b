/*
 * Contract for tutorials grouped by category: fetch the current one, step to the next or previous
 * from a given tutorial, mark tutorials viewed singly or per category, dismiss by control name,
 * and reset all.
 */
using DalleVik.Portable.Models;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IDynamicTutorialService
    {
        Task MarkAllTutorialsInCategoryAsViewed(string category);
        Task<DynamicTutorial> GetCurrentTutorial(string category);
        Task<DynamicTutorial> ShowNextTutorial(DynamicTutorial currentTutorial, bool sendMessage = false);
        Task<DynamicTutorial> ShowPreviousTutorial(DynamicTutorial currentTutorial, bool sendMessage = false);
        Task SetViewed(DynamicTutorial tutorial);
        void DismissCurrentTutorial(string controlName);
        Task ResetAllTutorials(bool sendMessage = false);
    }
}
