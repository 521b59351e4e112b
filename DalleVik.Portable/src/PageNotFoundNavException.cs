/*
 * Signals that no page is found for a page model type, keeping that type for callers.
 */
using System;
namespace DalleVik.Portable
{
    public class PageNotFoundNavException : Exception
    {
        public Type PageModelType { get; }

        public PageNotFoundNavException(Type pageModelType) : base($"{pageModelType.Name} not found")
        {
            PageModelType = pageModelType;
        }
    }
}
