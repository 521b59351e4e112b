namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// A debug screen that the configuration (debug) page opens; only the screen itself is known from its caller.
    /// </summary>
    public class IntegrationTestsPageModel : PageModelBase
    {
    }
}
