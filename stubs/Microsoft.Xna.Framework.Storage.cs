// Stands in for XNA's Microsoft.Xna.Framework.Storage. The one device is the folder
// <LocalApplicationData>/SavedGames (on Linux $XDG_DATA_HOME or ~/.local/share); a container is
// the folder of its name inside it. The selector shows nothing and picks that device at once. A
// device whose folder cannot be created is not connected.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string path;

        private StorageDevice(string path)
        {
            this.path = path;
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.DoNotVerify);
            // No home folder at all gives a device with no folder, never one relative to here.
            return Completed(new StorageDevice(data.Length > 0 ? Path.Combine(data, "SavedGames") : null), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public bool IsConnected
        {
            get
            {
                try
                {
                    Directory.CreateDirectory(path);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Completed(new StorageContainer(Path.Combine(path, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult Completed<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(state);
            source.SetResult(value);
            if (callback != null)
            {
                callback(source.Task);
            }
            return source.Task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            Directory.CreateDirectory(path);
            return File.Open(Path.Combine(path, file), mode);
        }

        public void Dispose()
        {
        }
    }
}
