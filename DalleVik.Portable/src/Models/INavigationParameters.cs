namespace DalleVik.Portable.Models
{
    /// <summary>The parameters handed to a page model on navigation.</summary>
    public interface INavigationParameters : IParameters
    {
    }
}
