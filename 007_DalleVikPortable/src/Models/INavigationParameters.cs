namespace DalleVik.Portable.Models
{
    /// <summary>The parameters handed to a page model on navigation.</summary>
    public interface INavigationParameters : IParameters
    {
        void Add(string key, object value);

        bool ContainsKey(string key);

        bool TryGetValue<T>(string key, out T value);
    }
}
