namespace DalleVik.Portable.ViewModels
{
    public enum AddOrEditVehicleViewModelType
    {
        Add,
        Edit
    }

    /// <summary>
    /// Whether the vehicle details page adds a vehicle or edits one.
    /// </summary>
    public class AddOrEditVehicleViewModel
    {
        public AddOrEditVehicleViewModelType AddOrEditVehicleViewModelType { get; set; }
    }
}
