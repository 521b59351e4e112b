
/*
 * States of the riding conditions popup: rating, submitting, or showing an error.
 */
namespace DalleVik.Portable.Pages
{
    public enum RidingConditionsPopupState
    {
        Rating,
        Submitting,
        Error
    }
}
