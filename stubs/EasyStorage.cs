// Stand-in for the EasyStorage library (save devices on top of XNA's storage), which cannot be had
// here. There is one device: a folder named after the save device under the user's data folder.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);

    public enum SaveDeviceEventResponse { Force }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response;
        public PlayerIndex PlayerToPrompt;
    }

    public class SaveDevicePromptEventArgs : EventArgs
    {
        public bool ShowDeviceSelector;
    }

    public class SharedSaveDevice : IGameComponent
    {
        string folder;

        public event EventHandler DeviceSelected;
        /// <summary>
        /// This stub never raises this event, DeviceReselectPromptClosed or DeviceDisconnected,
        /// because it shows no selector and its folder cannot be removed. The EasyStorage device
        /// raises them when the player cancels the selector, closes the reselect prompt or removes
        /// the device.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDevicePromptEventArgs> DeviceReselectPromptClosed;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public SharedSaveDevice(string name)
        {
            folder = name;
        }

        string FolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), folder); }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// The one device there is here is selected at once.
        /// </summary>
        public void PromptForDevice()
        {
            if (DeviceSelected != null)
                DeviceSelected(this, EventArgs.Empty);
        }

        public bool Save(string fileName, FileAction saveAction)
        {
            try
            {
                Directory.CreateDirectory(FolderPath);
                using (FileStream stream = File.Create(Path.Combine(FolderPath, fileName)))
                    saveAction(stream);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("save failed: " + e.Message);
                return false;
            }
        }

        public bool Load(string fileName, FileAction loadAction)
        {
            string path = Path.Combine(FolderPath, fileName);
            if (!File.Exists(path))
                return false;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    loadAction(stream);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("load failed: " + e.Message);
                return false;
            }
        }
    }
}
