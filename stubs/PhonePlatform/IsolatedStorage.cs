// Stands in for the phone platform (Forms.Init and a platform head): the app's isolated storage,
// which Xamarin.Forms' UriImageSource keeps its image cache in.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace PhonePlatform
{
    /// <summary>
    /// Isolated storage in a folder of the phone's local data folder: paths are relative to it.
    /// </summary>
    internal sealed class IsolatedStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public IsolatedStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(_root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(_root, path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Path.Combine(_root, path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(_root, path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(File.Open(Path.Combine(_root, path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(File.Open(Path.Combine(_root, path), mode, access, share));
        }
    }
}
