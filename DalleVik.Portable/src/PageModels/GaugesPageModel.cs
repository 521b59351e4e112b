namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The Performance tab: a promotion of the link module with a link to its web page.
    /// </summary>
    public class GaugesPageModel : PageModelBase
    {
        public CommandEx NavigateToUrlCommand => new CommandEx(() => NavigateToExternalUri("https://www.vehiclelink.example/en-us/link"), "NavigateToUrlCommand");
    }
}
