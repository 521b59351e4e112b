namespace Polaris.ConnectedVehicle.Contracts
{
    /// <summary>Same values as the app's POIStatus, which is cast to it.</summary>
    public enum PointOfInterestStatus
    {
        Active,
        Inactive
    }
}
