/*
 * Steps of the passcode page: enter the current passcode, enter a new one, confirm the new one.
 */
namespace DalleVik.Portable.PageModels
{
    public enum PasscodePageState
    {
        EnterCurrent,
        EnterNew,
        ConfirmNew
    }
}
