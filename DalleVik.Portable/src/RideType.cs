namespace DalleVik.Portable
{
    /// <summary>
    /// The ride types the ride type service switches between, as the app SKUs that stand for them.
    /// </summary>
    public static class RideType
    {
        public const AppSku UTV = AppSku.ORV;
        public const AppSku Snow = AppSku.SNO;
    }
}
