#region File Description
//-----------------------------------------------------------------------------
// LevelRepository.cs
//-----------------------------------------------------------------------------
#endregion
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using System.Xml.Schema;
using EasyStorage;
#endregion

namespace PhysicsDemolition
{
    /// <summary>
    /// The level repository 
    /// </summary>
    public class LevelRepository
    {
        #region Properties

        public int? CurrentLevelNumber { get; set; }
        /// <summary>
        /// Counts the names added in Initialize, so it is zero until Initialize has run.
        /// </summary>
        public int LevelCount { get { return _levelList.Count; } }
        /// <summary>
        /// Returns the same list instance, not a copy, so a caller that changes it also changes
        /// level numbering and filenames.
        /// </summary>
        public List<string> LevelList { get { return _levelList; } }
        /// <summary>
        /// Becomes true only in the DeviceSelected handler and is never reset, even after a
        /// disconnect.
        /// </summary>
        public bool StorageDeviceHasBeenSelected { get { return _storageDeviceHasBeenSelected; } }

        /// <summary>
        /// Any exception from HasValidStorageDevice is reported as false, so the save, load and
        /// delete paths treat a throwing device the same as having no device.
        /// </summary>
        private bool _sharedSaveDeviceHasValidStorageDevice_Safe 
        { 
            get
            {
                bool retVal = false;
                try { retVal = _sharedSaveDevice.HasValidStorageDevice; }
                catch { }
                return retVal;
            }
        }

        public int Score { get { return _score; } }
        /// <summary>
        /// The setter rebuilds _scoreString on each assignment, so ScoreString can be read every
        /// frame without building a string. The += in SetScoreDelta goes through get and then set,
        /// so the text stays in step: with a score of 40 and a delta of 15, the result is 55 and
        /// "Score: 55".
        /// </summary>
        private int _score
        {
            get { return _score_Backer; }
            set
            {
                _score_Backer = value;
                _scoreString = "Score: " + _score_Backer.ToString();
            }
        }

        public string ScoreString { get { return _scoreString; } }

        public int ComboCounter { get { return _comboCounter; } }
        /// <summary>
        /// Works like _score: each assignment, including the += in SetComboCounterDelta, rebuilds
        /// _comboCounterString. For example, 2 plus 1 gives "Combos x 3".
        /// </summary>
        private int _comboCounter
        {
            get { return _comboCounter_Backer; }
            set
            {
                _comboCounter_Backer = value;
                _comboCounterString = "Combos x " + _comboCounter_Backer.ToString();
            }
        }

        public string ComboCounterString { get { return _comboCounterString; } }

        #endregion

        #region Fields

        /// <summary>
        /// List position defines the level number: index i is level i + 1. The names also build the
        /// level data filenames in GetLevelFilename.
        /// </summary>
        private List<string> _levelList;

        private bool _storageDeviceHasBeenSelected = false;

        private SharedSaveDevice _sharedSaveDevice;

        private AudioManager _audioManager;
        private ScreenManager _screenManager;

        /// <summary>
        /// Starts as a default struct with null arrays until CreateDefaultSaveFile or a load fills
        /// it.
        /// </summary>
        private HighScoreData _highScoreData;

        private int _score_Backer = 0;
        private int _comboCounter_Backer = 0;

        /// <summary>
        /// These start-up strings must match the zero backing values, because the property setters
        /// do not run until the first assignment.
        /// </summary>
        private string _scoreString = "Score: 0";
        private string _comboCounterString = "Combos x 0";

        readonly string _highScoresFilename = "highscores.xml";

        /// <summary>
        /// Each field holds the count of levels listed before the weapon was enabled, which is the
        /// zero-based index of the first level that has it. GetLevelWeaponStatus compares against
        /// these values.
        /// </summary>
        private int _levelWeaponEnabledFrom_Rope;
        private int _levelWeaponEnabledFrom_Bomb;
        private int _levelWeaponEnabledFrom_Disint;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor keeps the screen manager; the levels are set up in Initialize.
        /// </summary>
        public LevelRepository(ScreenManager screenManager)
            : base()
        {
            // The level list and services are not set here, so Initialize must run before any
            // other member is used.
            _screenManager = screenManager;
        }

        /// <summary>
        /// Subscribes to the save-device events before any prompt is made, so PromptForSaveDevice
        /// must follow Initialize for the selection to load or create the save data. EnableWeapon
        /// is called before the Add that follows it, which ties each weapon to the next level
        /// added.
        /// </summary>
        public void Initialize()
        {
            // Find our SharedSaveDevice
            _sharedSaveDevice = (SharedSaveDevice)Game1.GameServices.GetService(typeof(SharedSaveDevice));

            // Hook events to wait for the user to pick a save device
            _sharedSaveDevice.DeviceSelected += OnSharedSaveDevice_DeviceSelected;
            _sharedSaveDevice.DeviceSelectorCanceled += OnSharedSaveDevice_DeviceSelectorCanceled;
            _sharedSaveDevice.DeviceDisconnected += OnSharedSaveDevice_DeviceDisconnected;

            // Find our Audio Manager
            _audioManager = (AudioManager)Game1.GameServices.GetService(typeof(AudioManager));

            // Add levels to the list.
            _levelList = new List<string>();

            // Enable controlled weapons
            EnableWeapon(WeaponType.Bomb, _levelList.Count);
            // At this point the list is empty, so Bomb is recorded as 0 and is available from
            // level 1.
            _levelList.Add("Introduction");             //1
            _levelList.Add("Tower");                    //2
            _levelList.Add("Newton's Gerbil");          //3
            _levelList.Add("Cheops");                   //4
            _levelList.Add("Collateral");               //5
            _levelList.Add("Temple of Doom");           //6
            _levelList.Add("Shrapnel");                 //7

            // The list count is 7 here, so Rope is recorded as 7 and level 8, "Rope Work", is the
            // first level where it is available.
            EnableWeapon(WeaponType.Rope, _levelList.Count);
            _levelList.Add("Rope Work");                //8
            _levelList.Add("Bravo");                    //9
            _levelList.Add("Falling Star");             //10

            // The list count is 10 here, so Disint becomes available from level 11.
            EnableWeapon(WeaponType.Disint, _levelList.Count);
            _levelList.Add("Sea Saw");                  //11
            _levelList.Add("Temple of Mild Peril");     //12
            _levelList.Add("Big Job");                  //13
            _levelList.Add("Impunity");                 //14
            _levelList.Add("Sink");                     //15
            _levelList.Add("Well Well Well");           //16
            _levelList.Add("Avalanche");                //17
            _levelList.Add("Jack Frost's House");       //18
            _levelList.Add("Jack Frost's Tower");       //19
            _levelList.Add("Here Comes The Rain");      //20
            _levelList.Add("Be Decisive");              //21
            _levelList.Add("Blast The Path");           //22
            _levelList.Add("Two Seasons");              //23
            _levelList.Add("Jack Frost's Palace");      //24
            // After this line there are 25 levels. HighScoreData is sized from this count, and
            // GetLevelIsWipeoutAbleFlag uses hard-coded level numbers, so inserting a level
            // anywhere but the end shifts both.
            _levelList.Add("Finale");                   //25
        }

        /// <summary>
        /// Allow the user to select the save device
        /// </summary>
        public void PromptForSaveDevice()
        {
            // Does nothing before Initialize has found the device.
            if(_sharedSaveDevice != null)
                _sharedSaveDevice.PromptForDevice();
        }

        public void SetScoreDelta(int scoreDelta)
        {
            // Score and combo changes stay in memory only; none of these four setters writes to
            // storage.
            _score += scoreDelta;
        }

        public void SetScoreAbsolute(int newScore)
        {
            _score = newScore;
        }

        public void SetComboCounterDelta(int comboDelta)
        {
            _comboCounter += comboDelta;
        }

        public void SetComboCounterAbsolute(int newCombo)
        {
            _comboCounter = newCombo;
        }

        private void EnableWeapon(WeaponType weaponType, int levelEnabledFrom)
        {
            switch (weaponType)
            {
                // An unlisted weapon type matches no case and leaves all three fields unchanged.
                case WeaponType.Bomb: _levelWeaponEnabledFrom_Bomb = levelEnabledFrom; break;
                case WeaponType.Rope: _levelWeaponEnabledFrom_Rope = levelEnabledFrom; break;
                case WeaponType.Disint: _levelWeaponEnabledFrom_Disint = levelEnabledFrom; break;
            }
        }

        #endregion

        #region Load/Save To Storage
        #region OnSharedSaveDevice_DeviceDisconnected, OnSharedSaveDevice_DeviceSelectorCanceled, OnSharedSaveDevice_DeviceSelected

        /// <summary>
        ///     Our device has been disconnected: force the device selector to show
        ///     for the controlling player, if known.
        /// </summary>
        private void OnSharedSaveDevice_DeviceDisconnected(object sender, SaveDeviceEventArgs e)
        {
            // ask the device selector to show this time
            e.Response = SaveDeviceEventResponse.Force;

            // When no controlling player is known, PlayerToPrompt is left as it came in the event
            // args.
            if(_screenManager.ControllingPlayerLastSeen != null)
                e.PlayerToPrompt = _screenManager.ControllingPlayerLastSeen.Value;
        }

        /// <summary>
        ///     If for some reason the user failed to select a save device, force the
        ///     device selector to show again and start from default data.
        /// </summary>
        private void OnSharedSaveDevice_DeviceSelectorCanceled(object sender, SaveDeviceEventArgs e)
        {
            // ask the device selector to show this time
            e.Response = SaveDeviceEventResponse.Force;

            // The prompt is forced and in-memory defaults are rebuilt at once, so the game has
            // valid data while the selector shows again.
            if (_screenManager.ControllingPlayerLastSeen != null)
                e.PlayerToPrompt = _screenManager.ControllingPlayerLastSeen.Value;


            // start from default data
            CreateDefaultSaveFile();
        }

        private void OnSharedSaveDevice_DeviceSelected(object sender, EventArgs e)
        {
            // Set before the file check, so it stays true even if the load that follows fails.
            _storageDeviceHasBeenSelected = true;

            bool resultFileExists = false;
            // An exception during the existence check counts as "no file", which leads to the
            // default data being written over whatever is there.
            try { resultFileExists = _sharedSaveDevice.FileExists(_highScoresFilename);  }
            catch { }

            if (!resultFileExists)
                CreateDefaultSaveFile();
            else
                LoadHighScores();
        }

        public void LoadContent()
        {
        }

        /// <summary>
        /// Delete is attempted only with a valid device. CreateDefaultSaveFile always runs, so
        /// in-memory progress resets even when there is no device to write to.
        /// </summary>
        public void DeleteAndRecreateSaveFile()
        {
            if (_sharedSaveDeviceHasValidStorageDevice_Safe)
            {
                try { _sharedSaveDevice.Delete(_highScoresFilename);  }
                catch {}
            }

            CreateDefaultSaveFile();
        }

        #endregion

        #region Level status operations

        /// <summary>
        /// Get the current level status log
        /// </summary>
        public LevelCompletionStatus GetLevelStatus(int levelNumber)
        {
            // safety check
            if (levelNumber < 1 || levelNumber > _levelList.Count)
                return LevelCompletionStatus.Locked;

            // If the loaded data has fewer entries than there are levels, the whole save is
            // replaced with defaults, which discards earlier progress for every level.
            if (levelNumber > _highScoreData.Status.Count())
            {
                CreateDefaultSaveFile(); // should never happen
            }

            // Level numbers are 1-based, so level 1 reads index 0.
            return _highScoreData.Status[levelNumber -1];
        }

        public bool GetLevelIsWipeoutAbleFlag(int levelNumber)
        {
            // safety check
            if (levelNumber < 1 || levelNumber > _levelList.Count)
                return false;

            // The answers follow the level order from Initialize: level n here is the nth name
            // added there.
            if (levelNumber == 1) return true;      // Introduction
            if (levelNumber == 2) return true;      // Tower
            if (levelNumber == 3) return false;     // Newton's Gerbil
            if (levelNumber == 4) return true;      // Cheops
            if (levelNumber == 5) return true;      // Collateral
            if (levelNumber == 6) return false;     // Temple of Doom
            if (levelNumber == 7) return false;     // Shrapnel
            if (levelNumber == 8) return true;      // Rope Work
            if (levelNumber == 9) return false;     // Bravo
            if (levelNumber == 10) return true;     // Falling Star
            if (levelNumber == 11) return false;    // Sea Saw
            if (levelNumber == 12) return true;     // Temple of Mild Peril
            if (levelNumber == 13) return false;    // Big Job
            if (levelNumber == 14) return true;     // Impunity
            if (levelNumber == 15) return false;    // Sink
            if (levelNumber == 16) return true;     // Well Well Well
            if (levelNumber == 17) return false;    // Avalanche
            if (levelNumber == 18) return true;     // Jack Frost's House
            if (levelNumber == 19) return true;     // Jack Frost's Tower
            if (levelNumber == 20) return false;    // Here Comes The Rain
            if (levelNumber == 21) return true;     // Be Decisive
            if (levelNumber == 22) return false;    // Blast The Path
            if (levelNumber == 23) return true;     // Two Seasons
            if (levelNumber == 24) return true;     // Jack Frost's Palace
            // ... but cannot wipeout Finale ...
            return false;
        }

        /// <summary>
        /// Relies on the declared order of LevelCompletionStatus, where Completed and anything
        /// ranked above it count as done. For example, a wipeout-able level at Completed fails this
        /// check, while a level that cannot be wiped out passes at Completed. An empty level list
        /// returns true.
        /// </summary>
        public bool GetLevelsPerfectlyCompleteFlag()
        {
            for (int levelIndex = 0; levelIndex < LevelCount; levelIndex++)
            {
                int levelNumber = levelIndex + 1;
                LevelCompletionStatus status = GetLevelStatus(levelNumber);

                // must at least complete each level
                if (status < LevelCompletionStatus.Completed)
                    return false;

                // wipeoutable levels must have been wiped out
                if (GetLevelIsWipeoutAbleFlag(levelNumber) && status != LevelCompletionStatus.Wipeout)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Get the date for a level number
        /// </summary>
        public string GetLevelDate(int levelNumber)
        {
            // safety check
            if (levelNumber < 1 || levelNumber > _levelList.Count)
                return "Not known";

            // The date is formatted with DateTime.ToString, so the text follows the current
            // culture.
            return _highScoreData.CreateDate[levelNumber - 1].ToString();
        }

        /// <summary>
        /// Get the score for a level number
        /// </summary>
        public int GetLevelScore(int levelNumber)
        {
            // safety check
            if (levelNumber < 1 || levelNumber > _levelList.Count)
                return 0;

            return _highScoreData.Score[levelNumber - 1];
        }

        /// <summary>
        /// Get the player name for a level number
        /// </summary>
        public string GetLevelPlayerName(int levelNumber)
        {
            // safety check
            if (levelNumber < 1 || levelNumber > _levelList.Count)
                return "Not known";

            // Calls ToString on the stored name, so a null entry would throw here, unlike the
            // range check above.
            return _highScoreData.PlayerName[levelNumber - 1].ToString();
        }


        /// <summary>
        /// Save the current level status log
        /// </summary>
        public void SaveLevelStatus(int levelNumber, LevelCompletionStatus newLevelCompletionStatus, int newScore, PlayerIndex playerIndex )
        {
            // safety check
            if (levelNumber < 1 || levelNumber > _levelList.Count)
                return;

            // Records are replaced only on improvement. For example, with a stored status of
            // Completed and a score of 500: a new Completed run with 400 is ignored, a new
            // Completed run with 600 replaces the record, and a higher-ranked status replaces it
            // even with a score of 100.
            bool didSave = false;
            LevelCompletionStatus oldLevelCompletionStatus = _highScoreData.Status[levelNumber - 1];
            int oldScore = _highScoreData.Score[levelNumber - 1];

            // if new status is better, always save it
            if (newLevelCompletionStatus > oldLevelCompletionStatus)
            {
                _highScoreData.Status[levelNumber - 1] = newLevelCompletionStatus;
                // Name, score and date are always replaced together with the status, so the four
                // arrays keep describing the same run.
                _highScoreData.PlayerName[levelNumber - 1] = MainMenuScreen.GetPlayerName(playerIndex);
                _highScoreData.Score[levelNumber - 1] = newScore;
                _highScoreData.CreateDate[levelNumber - 1] = DateTime.Now;
                didSave = true;
            }

            // but if new status is the same, we will only save it if it is better  
            if (newLevelCompletionStatus == oldLevelCompletionStatus && newScore > oldScore)
            {
                _highScoreData.Status[levelNumber - 1] = newLevelCompletionStatus;
                _highScoreData.PlayerName[levelNumber - 1] = MainMenuScreen.GetPlayerName(playerIndex);
                _highScoreData.Score[levelNumber - 1] = newScore;
                _highScoreData.CreateDate[levelNumber - 1] = DateTime.Now;
                didSave = true;
            }

            // save if we need to
            if (didSave)
            {
                // Writes the whole file, including the current option values held in
                // _highScoreData, but only when a record changed.
                SaveHighScores();
            }
        }

        public void SaveOptions()
        {
            // The option values must be copied in before saving, or the file keeps the values from
            // the last load or default.
            PrepareSaveOptions();
            SaveHighScores();
        }

        /// <summary>
        /// Pulls the live volume and mouse settings into _highScoreData. LoadHighScores applies
        /// these same fields in the other direction.
        /// </summary>
        private void PrepareSaveOptions()
        {
            _highScoreData.EffectsVolume = _audioManager.EffectsVolume;
            _highScoreData.MusicVolume = _audioManager.MusicVolume;
            _highScoreData.UseMouse = _screenManager.UseMouse;
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// Replaces all in-memory data. The first six levels are unlocked with placeholder records
        /// and the rest are locked with a score of 0. The current options are kept through
        /// PrepareSaveOptions. The save at the end is skipped when no device is valid.
        /// </summary>
        private void CreateDefaultSaveFile()
        {
            _highScoreData = new HighScoreData(_levelList.Count);
            PrepareSaveOptions();

            // Create dummy high score data
            _highScoreData.Status[0] = LevelCompletionStatus.Unlocked;
            _highScoreData.PlayerName[0] = "Alvevan Games";
            _highScoreData.Score[0] = 10;
            _highScoreData.CreateDate[0] = DateTime.Now;

            _highScoreData.Status[1] = LevelCompletionStatus.Unlocked;
            _highScoreData.PlayerName[1] = "Moss Tinker";
            _highScoreData.Score[1] = 20;
            _highScoreData.CreateDate[1] = DateTime.Now;

            _highScoreData.Status[2] = LevelCompletionStatus.Unlocked;
            _highScoreData.PlayerName[2] = "Quillby";
            _highScoreData.Score[2] = 30;
            _highScoreData.CreateDate[2] = DateTime.Now;

            _highScoreData.Status[3] = LevelCompletionStatus.Unlocked;
            _highScoreData.PlayerName[3] = "A Gerbil";
            _highScoreData.Score[3] = 30;
            _highScoreData.CreateDate[3] = DateTime.Now;

            _highScoreData.Status[4] = LevelCompletionStatus.Unlocked;
            _highScoreData.PlayerName[4] = "A Gerbil";
            _highScoreData.Score[4] = 30;
            _highScoreData.CreateDate[4] = DateTime.Now;

            _highScoreData.Status[5] = LevelCompletionStatus.Unlocked;
            _highScoreData.PlayerName[5] = "A Gerbil";
            _highScoreData.Score[5] = 30;
            _highScoreData.CreateDate[5] = DateTime.Now;


            // Create dummy high score data
            for (int levelIndex = 6; levelIndex < _levelList.Count; levelIndex++)
            {
                _highScoreData.Status[levelIndex] = LevelCompletionStatus.Locked;
                _highScoreData.PlayerName[levelIndex] = "A Gerbil";
                _highScoreData.Score[levelIndex] = 0;
                _highScoreData.CreateDate[levelIndex] = DateTime.Now;
            }

            _highScoreData.Count = _levelList.Count;

            SaveHighScores();
        }

        /// <summary>
        /// A missing or failing device only logs a line. The in-memory data stays as it is, and
        /// callers are not told whether the save happened.
        /// </summary>
        private void SaveHighScores()
        {
            // don't do anything unless we have a device

            if (!_sharedSaveDeviceHasValidStorageDevice_Safe)
            {
                Logging.WriteLine("==> In LevelRepository.SaveHighScore no storageDevice so skipping save");
                return;
            }

            // Save the high score data
            try
            {
                // Save calls WriteHighScoreData with a writer on the file. Any exception from it,
                // or from serialization, is caught below.
                _sharedSaveDevice.Save(_highScoresFilename, WriteHighScoreData);
            }
            catch
            {
                Logging.WriteLine("==> Error in LevelRepository.SaveHighScores, probably nothing was saved");
            }
        }

        private void LoadHighScores()
        {
            if (!_sharedSaveDeviceHasValidStorageDevice_Safe)
            {
                Logging.WriteLine("==> In LevelRepository.LoadHighScores no storageDevice so skipping load");
                // Falls back to defaults, so the game still has in-memory data without a device.
                CreateDefaultSaveFile();
                return;
            }

            try
            {
                // ReadHighScoreData replaces _highScoreData. Only after that are the saved
                // settings pushed to the audio and screen managers. If the load throws, those
                // settings are not applied, and the defaults written below overwrite the
                // unreadable file when the device accepts the save.
                _sharedSaveDevice.Load(_highScoresFilename, ReadHighScoreData);
                
                // Music
                _audioManager.MusicVolume = _highScoreData.MusicVolume;

                // Effects
                _audioManager.EffectsVolume = _highScoreData.EffectsVolume;

                // Mouse
                _screenManager.UseMouse = _highScoreData.UseMouse;
            }
            catch
            {
                Logging.WriteLine("==> Error in LevelRepository.LoadHighScores, re-creating a new default file");
                CreateDefaultSaveFile();
            }
        }

        /// <summary>
        /// A new serializer is built on each call. It writes straight to the writer's BaseStream,
        /// so no text goes through the StreamWriter itself.
        /// </summary>
        private void WriteHighScoreData(StreamWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));

            serializer.Serialize(writer.BaseStream, _highScoreData);
        }

        private void ReadHighScoreData(StreamReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));

            // Replaces the whole struct, so the arrays and Count come from the file, and their
            // length can differ from the current level count.
            _highScoreData = (HighScoreData) serializer.Deserialize(reader.BaseStream);
        }

        #endregion

        #region Filename operations

        public string GetLevelFilename(int levelNumber)
        {
            // Takes a 1-based level number; values outside 1 to LevelCount throw from the list
            // indexer. Level 3 gives "Content/LevelData/Newton's Gerbil.xml".
            return "Content/LevelData/" + _levelList[levelNumber-1] + ".xml";
        }

        public string GetBackgroundFilename(string background)
        {
            return "Content/LevelData/" + background + ".xml";
        }

        /// <summary>
        /// Uses a strict less-than because the stored values are zero-based indexes while
        /// levelNumber is 1-based. Rope is stored as 7, so level 7 returns false and level 8
        /// returns true; Bomb is stored as 0, so it is true for every level from 1.
        /// </summary>
        public bool GetLevelWeaponStatus(int levelNumber, WeaponType weaponType)
        {
            switch (weaponType)
            {
                case WeaponType.Bomb: if (_levelWeaponEnabledFrom_Bomb < levelNumber) return true; else return false;
                case WeaponType.Rope: if (_levelWeaponEnabledFrom_Rope < levelNumber) return true; else return false;
                case WeaponType.Disint: if (_levelWeaponEnabledFrom_Disint < levelNumber) return true; else return false;
            }
            // Reached only for a weapon type that none of the cases above matches.
            return false;
        }

        #endregion
        #endregion
    }
}
