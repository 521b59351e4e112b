/*
 * Message kinds. Unknown is zero and so is the default value.
 */
namespace DalleVik.Portable.Models.Messages
{
    public enum MessageType
    {
        Unknown,
        IsWinchInstalled,
        IsInPlowMode,
        Vin,
        Response
    }
}
