// Stands in for the EasyStorage save-device library, which no package registry serves. As on a
// PC, no device dialog is shown: PromptForDevice picks a per-user folder (or the folder named by
// the GAME_SAVE_DIR environment variable) and DeviceSelected is raised on the next Update. Each
// file is <folder>/<container>/<file>; SaveAsync writes it at once.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);

    public enum Language
    {
        Chinese,
        English,
        French,
        German,
        Italian,
        Spanish
    }

    public enum SaveDeviceEventResponse
    {
        Nothing,
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public static class EasyStorageSettings
    {
        /// <summary>
        /// The languages pick the text of the device dialogs. No dialog is shown here, so the
        /// choice changes nothing.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
        void Load(string containerName, string fileName, FileAction loadAction);
        bool FileExists(string containerName, string fileName);
    }

    public abstract class SaveDevice : IAsyncSaveDevice, IGameComponent, IUpdateable
    {
        private string folder;
        private bool isPrompting;
        private bool enabled = true;
        private int updateOrder;

        public event EventHandler<EventArgs> DeviceSelected;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        // A folder on a fixed disk is never unplugged, so this is not raised.
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<EventArgs> EnabledChanged;
        public event EventHandler<EventArgs> UpdateOrderChanged;

        public bool IsReady
        {
            get { return folder != null; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
            }
        }

        public int UpdateOrder
        {
            get { return updateOrder; }
            set
            {
                if (updateOrder == value)
                    return;
                updateOrder = value;
                if (UpdateOrderChanged != null)
                    UpdateOrderChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The folder that holds the containers.
        /// </summary>
        protected abstract string ChooseFolder();

        public void Initialize()
        {
        }

        /// <summary>
        /// Starts the selection; the next Update finishes it and raises DeviceSelected or
        /// DeviceSelectorCanceled.
        /// </summary>
        public void PromptForDevice()
        {
            isPrompting = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!isPrompting)
                return;

            string chosen = ChooseFolder();
            try
            {
                Directory.CreateDirectory(chosen);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // The folder cannot be made: the selection is cancelled, and Force tries again
                // on the next Update.
                SaveDeviceEventArgs args = new SaveDeviceEventArgs();
                if (DeviceSelectorCanceled != null)
                    DeviceSelectorCanceled(this, args);
                isPrompting = args.Response == SaveDeviceEventResponse.Force;
                return;
            }

            isPrompting = false;
            folder = chosen;
            if (DeviceSelected != null)
                DeviceSelected(this, EventArgs.Empty);
        }

        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            string path = PathOf(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                saveAction(stream);
            }
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (FileStream stream = File.OpenRead(PathOf(containerName, fileName)))
            {
                loadAction(stream);
            }
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(PathOf(containerName, fileName));
        }

        private string PathOf(string containerName, string fileName)
        {
            if (folder == null)
                throw new InvalidOperationException("No save device has been selected.");
            return Path.Combine(folder, containerName, fileName);
        }
    }

    /// <summary>
    /// One save folder for every player on this machine user.
    /// </summary>
    public class SharedSaveDevice : SaveDevice
    {
        protected override string ChooseFolder()
        {
            string root = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
            if (!String.IsNullOrEmpty(root))
                return root;

            Assembly entry = Assembly.GetEntryAssembly();
            string name = entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);
        }
    }
}
