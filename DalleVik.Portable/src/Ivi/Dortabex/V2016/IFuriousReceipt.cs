/*
 * Exposes a nullable MessageStatus, so a receipt may carry no status at all.
 */
namespace DalleVik.Portable.Ivi.Dortabex.V2016
{
    public interface IFuriousReceipt
    {
        MessageStatus? Status { get; }
    }
}
