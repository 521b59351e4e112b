/*
 * Kinds of contact entries, from a postal address to info.
 */
namespace DalleVik.Portable
{
    public enum ContactType
    {
        Address,
        Email,
        Phone,
        Website,
        Message,
        Save,
        Info
    }
}
