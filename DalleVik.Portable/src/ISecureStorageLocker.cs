/*
 * Stores, retrieves, deletes and checks for byte arrays under string keys.
 */
namespace DalleVik.Portable
{
    public interface ISecureStorageLocker
    {
        void Store(string key, byte[] dataBytes);
        byte[] Retrieve(string key);
        void Delete(string key);
        bool Contains(string key);
    }
}
