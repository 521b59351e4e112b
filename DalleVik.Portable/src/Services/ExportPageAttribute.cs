using System;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Names the page key a page model is shown under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportPageAttribute : Attribute
    {
        public ExportPageAttribute(string pageKey)
        {
            PageKey = pageKey;
        }

        public string PageKey { get; }
    }

    public static class PageKeys
    {
        public const string RIDES_GUEST = nameof(RIDES_GUEST);
        public const string WAYPOINTS_GUEST = nameof(WAYPOINTS_GUEST);
        public const string REAUTH = nameof(REAUTH);
    }
}
