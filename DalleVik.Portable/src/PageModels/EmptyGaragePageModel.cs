namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The Maintenance tab of a signed-in user without a vehicle.
    /// </summary>
    public class EmptyGaragePageModel : PageModelBase
    {
    }
}
