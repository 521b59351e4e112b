/*
 * Carries nothing; only its type matters to whoever subscribes.
 */
namespace DalleVik.Portable
{
    public class NavigatedToRidingConditionsPopupMessage
    {
        public NavigatedToRidingConditionsPopupMessage()
        {
        }
    }
}
