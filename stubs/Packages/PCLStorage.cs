// Stand-in for the PCLStorage package (not served here): the app's local storage as plain
// folders and files under one root folder, set by the environment variable GARVEVIA_STORAGE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum FileAccess { Read, ReadAndWrite }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFolder> GetFolderAsync(string name);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFolder>> GetFoldersAsync();
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task DeleteAsync();
    }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public static class FileSystem
    {
        static readonly Lazy<IFileSystem> current = new Lazy<IFileSystem>(() => new LocalFileSystem());

        public static IFileSystem Current => current.Value;
    }

    public static class FileExtensions
    {
        public static Task<string> ReadAllTextAsync(this IFile file)
        {
            return Task.FromResult(File.ReadAllText(file.Path));
        }
    }

    class LocalFileSystem : IFileSystem
    {
        public IFolder LocalStorage { get; }

        public LocalFileSystem()
        {
            // The root comes from GARVEVIA_STORAGE, or else a .garvevia folder in the user
            // profile, whereas PCLStorage's LocalStorage is the folder the platform gives the app.
            string root = Environment.GetEnvironmentVariable("GARVEVIA_STORAGE");
            if (String.IsNullOrEmpty(root))
            {
                root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".garvevia");
            }
            Directory.CreateDirectory(root);
            LocalStorage = new LocalFolder(System.IO.Path.GetFullPath(root));
        }
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        string Child(string name) => System.IO.Path.Combine(Path, name);

        public Task<IFolder> GetFolderAsync(string name)
        {
            // A missing folder gives null in this stub, whereas PCLStorage throws a not-found
            // exception.
            return Task.FromResult<IFolder>(Directory.Exists(Child(name)) ? new LocalFolder(Child(name)) : null);
        }

        /// <summary>
        /// Only ReplaceExisting is acted on in this stub; GenerateUniqueName and FailIfExists open
        /// the existing folder, whereas PCLStorage makes a new name or throws.
        /// </summary>
        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = Child(desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = Child(desiredName);
            // Every option except OpenIfExists empties an existing file in this stub, whereas
            // PCLStorage makes a new name for GenerateUniqueName and throws for FailIfExists.
            if (option != CreationCollisionOption.OpenIfExists || !File.Exists(path))
            {
                File.WriteAllBytes(path, new byte[0]);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            // A missing file gives null in this stub, whereas PCLStorage throws a not-found
            // exception.
            return Task.FromResult<IFile>(File.Exists(Child(name)) ? new LocalFile(Child(name)) : null);
        }

        public Task<IList<IFolder>> GetFoldersAsync()
        {
            IList<IFolder> folders = Directory.GetDirectories(Path).Select(d => (IFolder)new LocalFolder(d)).ToList();
            return Task.FromResult(folders);
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = Child(name);
            ExistenceCheckResult result = File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound;
            return Task.FromResult(result);
        }

        public Task DeleteAsync()
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read ? File.OpenRead(Path) : File.Open(Path, FileMode.OpenOrCreate);
            return Task.FromResult(stream);
        }
    }
}
