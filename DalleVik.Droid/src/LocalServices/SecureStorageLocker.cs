using System.IO;
using DalleVik.Portable;

namespace DalleVik.Droid.LocalServices
{
    /// <summary>
    /// Keeps each key's bytes in a file of its own in the app's private data folder.
    /// </summary>
    public class SecureStorageLocker : ISecureStorageLocker
    {
        static string PathOf(string key) => Path.Combine(Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "locker")).FullName, key);

        public void Store(string key, byte[] dataBytes) => File.WriteAllBytes(PathOf(key), dataBytes);

        public byte[] Retrieve(string key) => Contains(key) ? File.ReadAllBytes(PathOf(key)) : null;

        public void Delete(string key) => File.Delete(PathOf(key));

        public bool Contains(string key) => File.Exists(PathOf(key));
    }
}
