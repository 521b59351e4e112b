/*
 * Exposes the MessageTypes code that identifies what kind of request this is.
 */
namespace DalleVik.Portable.Ivi.Dortabex.V2016
{
    public interface IFuriousRequest
    {
        MessageTypes MessageType { get; }
    }
}
