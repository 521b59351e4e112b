/*
 * Message carrying one flag, set at construction, for whether the map crosshair is shown.
 */
namespace DalleVik.Portable
{
    public class ChangeMapCrosshairMessage
    {
        public ChangeMapCrosshairMessage(bool showCrosshair)
        {
            ShowCrosshair = showCrosshair;
        }

        public bool ShowCrosshair { get; private set; }
    }
}
