// Stand-in for Acr.XamForms.Mobile's file system (IO) and media picker (Media): files and folders on this machine under the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.XamForms.Mobile.IO
{
    /// <summary>
    /// Files and folders map straight onto System.IO on the local disk. Public resolves a folder
    /// under the app data directory and creates it on each access. A file that is moved updates its
    /// FullName to the new path.
    /// </summary>
    public interface IFile
    {
        string FullName { get; }
        bool Exists { get; }
        void Delete();
        void MoveTo(string path);
        Task<Stream> OpenReadAsync();
        Task<Stream> OpenWriteAsync();
    }

    public interface IDirectory
    {
        string FullName { get; }
        IEnumerable<IFile> Files { get; }
        IFile GetFile(string fileName);
    }

    public interface IFileSystem
    {
        IDirectory Public { get; }
        IFile GetFile(string path);
    }

    // Public is the "public" folder inside Xamarin.Essentials' app data folder.
    public class FileSystemImpl : IFileSystem
    {
        public IDirectory Public => new DirectoryImpl(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "public"));

        public IFile GetFile(string path) => new FileImpl(path);
    }

    internal sealed class DirectoryImpl : IDirectory
    {
        public DirectoryImpl(string path)
        {
            FullName = Directory.CreateDirectory(path).FullName;
        }

        public string FullName { get; }

        public IEnumerable<IFile> Files => Directory.GetFiles(FullName).Select(f => (IFile)new FileImpl(f)).ToList();

        public IFile GetFile(string fileName) => new FileImpl(Path.Combine(FullName, fileName));
    }

    internal sealed class FileImpl : IFile
    {
        public FileImpl(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; private set; }

        public bool Exists => File.Exists(FullName);

        public void Delete() => File.Delete(FullName);

        public void MoveTo(string path)
        {
            File.Move(FullName, path);
            FullName = Path.GetFullPath(path);
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullName));

        public Task<Stream> OpenWriteAsync() => Task.FromResult<Stream>(File.Create(FullName));
    }
}

namespace Acr.XamForms.Mobile.Media
{
    public interface IMediaFile
    {
        string Path { get; }
    }

    public interface IMediaPicker
    {
        bool IsCameraAvailable { get; }
        bool IsPhotoGalleryAvailable { get; }
        Task<IMediaFile> PickPhoto();
        Task<IMediaFile> TakePhoto();
    }
}
