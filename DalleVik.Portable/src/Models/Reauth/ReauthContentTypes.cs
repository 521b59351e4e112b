/*
 * How reauthentication content is supplied: as a custom control, as static HTML or as CMS HTML.
 */
namespace DalleVik.Portable.Models.Reauth
{
    public enum ReauthContentTypes
    {
        CustomControl,
        StaticHtml,
        CmsHtml
    }
}
