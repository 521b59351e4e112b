/*
 * Carries a NavigateToPageType value that is fixed at construction, since its setter is private.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class DismissToolsPageMessage
    {
        public DismissToolsPageMessage(NavigateToPageType type)
        {
            Type = type;
        }
        public NavigateToPageType Type { get; private set; }
    }
}
