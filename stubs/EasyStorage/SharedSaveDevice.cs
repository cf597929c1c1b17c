using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>What a save device does after a DeviceSelectorCanceled or DeviceDisconnected handler.</summary>
    public enum SaveDeviceEventResponse
    {
        /// <summary>Leave the device unchosen until the next PromptForDevice.</summary>
        Nothing,
        /// <summary>Try to choose a device again on the next update (at most three tries in a row).</summary>
        Prompt,
        /// <summary>Try to choose a device again on the next update (at most three tries in a row).</summary>
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; } = SaveDeviceEventResponse.Prompt;
        public PlayerIndex PlayerToPrompt { get; set; } = PlayerIndex.One;
    }

    /// <summary>
    /// One save device for all players, a game component. On a PC the device is a folder of the
    /// user's, named after the container: LocalApplicationData/&lt;containerName&gt; (on Linux
    /// $XDG_DATA_HOME or ~/.local/share). PromptForDevice asks for a device; it is chosen on the
    /// component's next Update, which then raises DeviceSelected (or DeviceSelectorCanceled when
    /// the folder cannot be made). Nothing is chosen during Initialize. FileExists, Delete, Save
    /// and Load work on files in that folder at once, and throw while no device is chosen.
    /// A folder that cannot be made will not be made a moment later either: after three failed
    /// tries in a row the device stays unchosen until the next PromptForDevice, whatever the
    /// handlers answer, rather than failing (and the game resetting its data) on every update.
    /// </summary>
    public class SharedSaveDevice : GameComponent
    {
        private const int MaxTriesInARow = 3;

        private readonly string _containerName;
        private bool _promptPending;
        private int _failedTries;
        private string _folder;

        public SharedSaveDevice(string containerName)
            : base(null)
        {
            if (string.IsNullOrEmpty(containerName) || containerName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException($"'{containerName}' cannot name a folder.", nameof(containerName));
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
            _failedTries = 0;
        }

        public override void Update(GameTime gameTime)
        {
            if (_promptPending)
            {
                _promptPending = false;
                string folder = MakeFolder();
                if (folder != null)
                {
                    _folder = folder;
                    _failedTries = 0;
                    DeviceSelected?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    _folder = null;
                    Respond(DeviceSelectorCanceled);
                }
            }
            base.Update(gameTime);
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(PathOf(fileName));
        }

        public void Delete(string fileName)
        {
            File.Delete(PathOf(fileName));
        }

        /// <summary>
        /// Writes the file through saveAction. The writer's encoding has no byte order mark, so a
        /// callback that writes writer.BaseStream itself gets exactly its bytes. The file is
        /// replaced only once saveAction has finished.
        /// </summary>
        public void Save(string fileName, Action<StreamWriter> saveAction)
        {
            string path = PathOf(fileName);
            EnsureFolder();
            string temporary = path + ".saving";
            try
            {
                using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    saveAction(writer);
                    writer.Flush();
                    stream.Flush(true);
                }
                File.Move(temporary, path, true);
            }
            finally
            {
                if (File.Exists(temporary))
                    File.Delete(temporary);
            }
        }

        public void Load(string fileName, Action<StreamReader> loadAction)
        {
            string path = PathOf(fileName);
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(stream))
            {
                loadAction(reader);
            }
        }

        private string PathOf(string fileName)
        {
            if (_folder == null)
                throw new InvalidOperationException("No save device has been chosen: call PromptForDevice and wait for DeviceSelected.");
            if (string.IsNullOrEmpty(fileName) || Path.GetFileName(fileName) != fileName)
                throw new ArgumentException($"'{fileName}' is not a plain file name.", nameof(fileName));
            return Path.Combine(_folder, fileName);
        }

        /// <summary>
        /// Remakes the folder if it has gone. When it cannot be, the device is lost: it is dropped,
        /// DeviceDisconnected is raised, and the IOException goes on to the caller.
        /// </summary>
        private void EnsureFolder()
        {
            if (Directory.Exists(_folder))
                return;
            if (MakeFolder() == null)
            {
                _folder = null;
                Respond(DeviceDisconnected);
                throw new IOException("The save folder has gone and cannot be made again.");
            }
        }

        private string MakeFolder()
        {
            // DoNotVerify: a data folder that does not exist yet is made below, not refused.
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            if (string.IsNullOrEmpty(root))
                return null;
            string folder = Path.Combine(root, _containerName);
            try
            {
                Directory.CreateDirectory(folder);
                return folder;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        private void Respond(EventHandler<SaveDeviceEventArgs> handler)
        {
            var args = new SaveDeviceEventArgs();
            handler?.Invoke(this, args);
            if (args.Response != SaveDeviceEventResponse.Nothing && ++_failedTries < MaxTriesInARow)
                _promptPending = true;
        }
    }
}
