// Replacement for EasyStorage's SharedSaveDevice: one save device for all players, as a game
// component. On a PC the device is a folder of the user's named after the container:
// LocalApplicationData/<containerName> (on Linux $XDG_DATA_HOME or ~/.local/share). PromptForDevice
// asks for a device; it is chosen on the component's next Update, which raises DeviceSelected, or
// DeviceSelectorCanceled when the folder cannot be made. Nothing is chosen during Initialize.
// FileExists, Delete, Save and Load work on files in that folder at once.
using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>What the device does after a DeviceSelectorCanceled or DeviceDisconnected handler.</summary>
    public enum SaveDeviceEventResponse
    {
        // Leave the device unchosen until the next PromptForDevice.
        Nothing,
        // Try to choose a device again on the next update.
        Prompt,
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; } = SaveDeviceEventResponse.Prompt;
        public PlayerIndex PlayerToPrompt { get; set; } = PlayerIndex.One;
    }

    public class SharedSaveDevice : GameComponent
    {
        private readonly string _containerName;
        private bool _promptPending;
        private string _folder;

        public SharedSaveDevice(string containerName)
            : base(null)
        {
            _containerName = containerName;
        }

        public event EventHandler DeviceSelected;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public bool HasValidStorageDevice { get { return _folder != null; } }

        /// <summary>Asks for a device; it is chosen, and DeviceSelected raised, on the next Update.</summary>
        public void PromptForDevice()
        {
            _promptPending = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (_promptPending)
            {
                _promptPending = false;
                _folder = MakeFolder();
                if (_folder != null)
                    DeviceSelected?.Invoke(this, EventArgs.Empty);
                else
                    Respond(DeviceSelectorCanceled);
            }
            base.Update(gameTime);
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(Path.Combine(_folder, fileName));
        }

        public void Delete(string fileName)
        {
            File.Delete(Path.Combine(_folder, fileName));
        }

        /// <summary>
        /// Writes the file through saveAction. The writer's encoding has no byte order mark, so a
        /// callback that writes writer.BaseStream itself gets exactly its bytes. A folder that has
        /// gone and cannot be made again is a lost device: DeviceDisconnected is raised.
        /// </summary>
        public void Save(string fileName, Action<StreamWriter> saveAction)
        {
            if (MakeFolder() == null)
            {
                _folder = null;
                Respond(DeviceDisconnected);
                return;
            }
            using (var writer = new StreamWriter(Path.Combine(_folder, fileName), false, new UTF8Encoding(false)))
            {
                saveAction(writer);
            }
        }

        public void Load(string fileName, Action<StreamReader> loadAction)
        {
            using (var reader = new StreamReader(Path.Combine(_folder, fileName)))
            {
                loadAction(reader);
            }
        }

        private string MakeFolder()
        {
            // DoNotVerify: a data folder that does not exist yet is made here, not refused.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), _containerName);
            try
            {
                Directory.CreateDirectory(folder);
                return folder;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        private void Respond(EventHandler<SaveDeviceEventArgs> handler)
        {
            var args = new SaveDeviceEventArgs();
            handler?.Invoke(this, args);
            if (args.Response != SaveDeviceEventResponse.Nothing)
                _promptPending = true;
        }
    }
}
