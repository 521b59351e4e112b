/*
 * Supplies the list of dynamic tutorials the app can show.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IDynamicTutorials
    {
        List<DynamicTutorial> GetTutorials();
    }
}
