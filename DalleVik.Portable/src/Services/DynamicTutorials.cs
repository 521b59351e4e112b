/*
 * Supplies tutorials to DynamicTutorialService; GetTutorials returns a new empty list on every
 * call and keeps it in a field.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class DynamicTutorials : IDynamicTutorials
    {
        List<DynamicTutorial> tutorials;

        public List<DynamicTutorial> GetTutorials()
        {
            tutorials = new List<DynamicTutorial>();

            return tutorials;
        }
    }
}
