/*
 * Lets a page declare whether its logo should be shown.
 */
namespace DalleVik.Portable.Pages
{
    public interface IPageWithLogo
    {
        bool ShowLogo { get; }
    }
}
