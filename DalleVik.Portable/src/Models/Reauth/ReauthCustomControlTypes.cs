/*
 * Which custom control a reauthentication screen uses.
 */
namespace DalleVik.Portable.Models.Reauth
{
    public enum ReauthCustomControlTypes
    {
        ConfirmAccount,
        OwnerControls
    }
}
