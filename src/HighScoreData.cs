#region File Information
//-----------------------------------------------------------------------------
// HighScoreData.cs
//-----------------------------------------------------------------------------
#endregion

using System;

namespace PhysicsDemolition
{
    /// <summary>
    /// Holds the saved options and the per-level records in one value, which LevelRepository writes
    /// and reads as XML through XmlSerializer, so each member that must persist is a public field.
    /// </summary>
    [Serializable]
    public struct HighScoreData
    {
        public int MusicVolume;
        public int EffectsVolume;
        public bool UseMouse;

        /// <summary>
        /// These are parallel arrays: index i in Status, PlayerName, Score and CreateDate all
        /// describe level number i + 1.
        /// </summary>
        public LevelCompletionStatus[] Status;
        public string[] PlayerName;
        public int[] Score;
        public DateTime[] CreateDate;

        public string[] SR_PlayerName;
        public int[] SR_SecondsToComplete;
        public DateTime[] SR_CreateDate;

        /// <summary>
        /// Set to the array length passed to the constructor.
        /// </summary>
        public int Count;

        /// <summary>
        /// A default-constructed instance leaves every array null, so callers that index the arrays
        /// need this constructor, which allocates all seven with the same length.
        /// </summary>
        public HighScoreData(int count)
        {
            MusicVolume = 0;
            EffectsVolume = 0;
            UseMouse = false;

            Status = new LevelCompletionStatus[count];
            PlayerName = new string[count];
            Score = new int[count];
            CreateDate = new DateTime[count];

            SR_PlayerName = new string[count];
            SR_SecondsToComplete = new int[count];
            SR_CreateDate = new DateTime[count];

            Count = count;
        }
    }

}
