namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The test-only Furious connection status screen that the More tab and the debug page open.
    /// </summary>
    public class FuriousStatusPageModel : PageModelBase
    {
    }
}
