namespace DalleVik.Portable.Models
{
    /// <summary>The EULA version a rider accepted for one edition of the app.</summary>
    public class AcceptedEula
    {
        public AppSku Type { get; set; }

        public string Version { get; set; }
    }
}
