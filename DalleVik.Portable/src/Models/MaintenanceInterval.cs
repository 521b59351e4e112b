/*
 * A plain maintenance interval description. Nullable hours, miles and flags let an item leave a
 * value unset. Calendar is kept as a string.
 */
namespace DalleVik.Portable.Models
{
    public class MaintenanceInterval
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int? Hours { get; set; }
        public string Calendar { get; set; }
        public int? Miles { get; set; }
        public bool? RequiresRensarenDealer { get; set; }
        public bool? IsSevereUseItem { get; set; }
        public bool? IsEmissionItem { get; set; }
        public bool? IsOneTime { get; set; }
    }
}
