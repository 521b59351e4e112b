/*
 * A position sample of five doubles; with no JSON attributes, it binds by property name.
 */
namespace DalleVik.RemoteOperations.Contracts
{
    public class LocationUpdateContract
    {
      public double Lat { get; set; }
      public double Lon { get; set; }
      public double Alt { get; set; }
      public double Bear { get; set; }
      public double Ts { get; set; }
    }
}
