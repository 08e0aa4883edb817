// Replacement for XNA's storage devices (Microsoft.Xna.Framework.Storage), which MonoGame does
// not serve. There is one device, the user's local application data folder, chosen at once;
// a container is a real folder below it, named after the container, and its files are real files.
// Only the members that the game calls are here.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The device that holds the containers.
    /// </summary>
    public class StorageDevice
    {
        #region Selection
        /// <summary>
        /// Chooses the one device at once and runs the callback before returning.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        /// <summary>
        /// Returns the chosen device.
        /// </summary>
        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        /// <summary>
        /// The folder is always there.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }
        #endregion

        #region Containers
        /// <summary>
        /// Opens the container's folder, creating it if needed, and runs the callback before
        /// returning; the result's wait handle is then already set.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), displayName);
            Directory.CreateDirectory(folder);
            return Complete(new StorageContainer(folder), callback, state);
        }

        /// <summary>
        /// Returns the opened container.
        /// </summary>
        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        /// <summary>
        /// Makes a finished result of the value and hands it to the callback.
        /// </summary>
        private static IAsyncResult Complete<T>(T value, AsyncCallback callback, object state)
        {
            Task<T> task = new Task<T>(s => value, state);
            task.RunSynchronously();
            if (callback != null) callback(task);
            return task;
        }
        #endregion
    }

    /// <summary>
    /// A container: one folder of files.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        private string folder; // Folder of this container.

        public StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        /// <summary>
        /// Files are closed by their streams; nothing else is held.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
