/*
 * Plays the game's background music and sound effects as one game component that other components
 * reach through the game's services. LoadContent fills a list of three songs and a table that maps
 * each SoundItemID to a SoundItem holding one or more effects plus pitch and probability settings.
 * PlaySound looks an ID up in that table, may skip it at random, and plays one of its effects with
 * a jittered pitch. Update counts down a poll timer, and on each expiry
 * PlayNextSongIfNothingPlaying compares the MediaPlayer state with the one seen last time to step
 * through the songs in order. The two volume properties write straight into the global SoundEffect
 * and MediaPlayer volumes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace PhysicsDemolition
{
    public class AudioManager : DrawableGameComponent
    {
        /// <summary>
        /// Effects volume as a percentage, kept in 0..100 by the EffectsVolume setter.
        /// </summary>
        private int _effectsVolume;

        public int EffectsVolume
        {
            get { return _effectsVolume; }
            // Out-of-range values wrap instead of clamping. For example, 105 becomes 0 and -5
            // becomes 100, so repeated steps of 10 cycle 90, 100, 0, 10 and so on. The result is
            // then applied to every sound effect as a 0..1 fraction.
            set 
            {
                _effectsVolume = value;
                if (_effectsVolume > 100)
                {
                    _effectsVolume = 0;
                }
                if (_effectsVolume < 0)
                {
                    _effectsVolume = 100;
                }

                // SoundEffect.MasterVolume is process-wide, so this scales all effects played
                // anywhere in the game, not just those started by PlaySound.
                SoundEffect.MasterVolume = _effectsVolume / 100.0f;
            }
        }


        /// <summary>
        /// Music volume as a percentage, kept in 0..100 by the MusicVolume setter.
        /// </summary>
        private int _musicVolume;

        public int MusicVolume
        {
            get { return _musicVolume; }
            // Wraps the same way as EffectsVolume: above 100 becomes 0 and below 0 becomes 100.
            // For example, setting 60 gives MediaPlayer.Volume 0.6.
            set 
            {
                _musicVolume = value;
                if (_musicVolume > 100)
                {
                    _musicVolume = 0;
                }
                if (_musicVolume < 0)
                {
                    _musicVolume = 100;
                }

                MediaPlayer.Volume = _musicVolume / 100.0f;
            
            }
        }				
	

        /// <summary>
        /// This component's own ContentManager, rooted at "Content"; UnloadContent unloads it.
        /// </summary>
        ContentManager _content;

        /// <summary>
        /// Keyed by SoundItemID. Filled with Dictionary.Add, so registering the same ID twice
        /// throws, and looking up an ID that was never registered throws in PlaySound.
        /// </summary>
        Dictionary<SoundItemID, SoundItem> _soundItems;
        
        /// <summary>
        /// Songs played in list order by PlayNextSongIfNothingPlaying; _nextSong indexes into this
        /// list.
        /// </summary>
        List<Song> _songs;

        /// <summary>
        /// Seconds left until the next music poll. It starts at the full delay, so the first poll
        /// happens one delay after the component begins updating.
        /// </summary>
        private float _timer = Dashboard.DelayBetweenAudioPolls;


        /// <summary>
        /// Index of the song to start next. With three songs it runs 0, 1, 2, 0, …
        /// </summary>
        private int _nextSong;

        /// <summary>
        /// MediaPlayer state recorded at the previous poll. Together with the current state it
        /// decides whether a song has just ended.
        /// </summary>
        MediaState _previousMediaState;


        /// <summary>
        /// Registers the component under its own type. GameServiceContainer.AddService throws if
        /// that type is already registered, so one Game can hold only one AudioManager.
        /// </summary>
        public AudioManager(Game game)
            : base(game)
        {
            // Register the service, so other components can use it.
            game.Services.AddService(typeof(AudioManager), this);

            _content = new ContentManager(game.Services);
            _content.RootDirectory = "Content";
        }

        public override void Initialize()
        {
            base.Initialize();

            // Stops any music so the player starts from Stopped.
            MediaPlayer.Stop();

            // With repeat off, the player goes to Stopped after each song. That transition is what
            // the poll uses to move on to the next song.
            MediaPlayer.IsRepeating = false;
            MediaPlayer.IsShuffled = false;

            // Assigned through the property so the setter also pushes 0.6 into MediaPlayer.Volume.
            MusicVolume = 60;

            // Seeded as Playing so that the first poll, finding the player Stopped, reads this as
            // "a song just ended" and starts song 0.
            _previousMediaState = MediaState.Playing;

            _nextSong = 0;

            // Assigned through the property, which also sets SoundEffect.MasterVolume to 0.9.
            EffectsVolume = 90;
        }

        protected override void LoadContent()
        {
            // Filled with three songs; PlayNextSongIfNothingPlaying wraps on _songs.Count, so
            // adding or removing entries here changes the cycle length.
            _songs = new List<Song>(4);

            _songs.Add(Game.Content.Load<Song>("Audio\\Music\\SchemingWeasel"));
            _songs.Add(Game.Content.Load<Song>("Audio\\Music\\Machinations"));
            _songs.Add(Game.Content.Load<Song>("Audio\\Music\\Sovereign"));

            // Each SoundItem pairs a list of alternative effects with a pitch variance and, for
            // some items, a play probability. PlaySound picks one effect per call. Items that do
            // not set ProbabilityOfPlayingAtAll keep whatever default SoundItem gives it.
            _soundItems = new Dictionary<SoundItemID, SoundItem>();
            
            _soundItems.Add(SoundItemID.Alarm, new SoundItem
            {
                PitchVariance = 1.0f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Alarm/alarm_01"),
                    Game.Content.Load<SoundEffect>("Audio/Alarm/alarm_02")
                }
            });

            // A probability of 0.9 means that, per call, PlaySound goes ahead only when its random
            // draw does not exceed 0.9.
            _soundItems.Add(SoundItemID.BlockIdle, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                ProbabilityOfPlayingAtAll = 0.9f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_idle_tumtetum_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_idle_tumtetum_02")
                }
            });

            _soundItems.Add(SoundItemID.BlockFear, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                ProbabilityOfPlayingAtAll = 0.15f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_fear_safe_02"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_oh_surprise_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_what_is_that_01")
                }
            });

            _soundItems.Add(SoundItemID.BlockRope, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                ProbabilityOfPlayingAtAll = 0.8f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_fear_rope_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_oh_surprise_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_what_is_that_02")
                }
            });

            _soundItems.Add(SoundItemID.BlockFly, new SoundItem
            {
                PitchVariance = 0.15f,
                MaxSoundsPerSecond = 4.0f,
                ProbabilityOfPlayingAtAll = 0.35f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_fly_oh_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_fly_oh_02"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_fly_ah_short_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_fly_oh_short_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_fly_wee_01")
                }
            });

            _soundItems.Add(SoundItemID.BlockScoreEffect, new SoundItem()
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                ProbabilityOfPlayingAtAll = 0.9f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_score_01")
                }
            });

            _soundItems.Add(SoundItemID.BlockScoreVoice, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                ProbabilityOfPlayingAtAll = 0.4f,
                SoundEffects = new List<SoundEffect>() {
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_score_yeah_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_score_made_it_01")
                }
            });

            // Uses the same two clips as BlockScoreVoice, but with a higher probability (0.9 vs
            // 0.4) and wider pitch variance (0.2 vs 0.1).
            _soundItems.Add(SoundItemID.BlockScoreHighCombo, new SoundItem
            {
                PitchVariance = 0.2f,
                MaxSoundsPerSecond = 4.0f,
                ProbabilityOfPlayingAtAll = 0.9f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_score_yeah_01"),
                    Game.Content.Load<SoundEffect>("Audio/Blocks/block_score_made_it_01")
                }
            });

            _soundItems.Add(SoundItemID.CollisionWeak, new SoundItem
            {
                PitchVariance = 1.0f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Collisions/thump_01"),
                    Game.Content.Load<SoundEffect>("Audio/Collisions/thump_02"),
                }
            });

            _soundItems.Add(SoundItemID.CollisionMedium, new SoundItem
            {
                PitchVariance = 1.0f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Collisions/Body_Hit_05"),
                    Game.Content.Load<SoundEffect>("Audio/Collisions/Body_Hit_06"),
                    Game.Content.Load<SoundEffect>("Audio/Collisions/Body_Hit_07"),
                    Game.Content.Load<SoundEffect>("Audio/Collisions/Body_Hit_08"),
                    Game.Content.Load<SoundEffect>("Audio/Collisions/Body_Hit_09"),
                    Game.Content.Load<SoundEffect>("Audio/Collisions/Body_Hit_10")
                }
            });

            _soundItems.Add(SoundItemID.CollisionStrong, new SoundItem
            {
                PitchVariance = 1.0f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Collisions/crash_01"),
                    Game.Content.Load<SoundEffect>("Audio/Collisions/bash_01")
                }
            });
         
            _soundItems.Add(SoundItemID.Disintegrate, new SoundItem()
            {
                PitchVariance = 0.5f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Disintegrate/magic_01")
                }
            });

       

            _soundItems.Add(SoundItemID.Explosion, new SoundItem()
            {
                PitchVariance = 1.0f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Bomb/explosion_01"),
                    Game.Content.Load<SoundEffect>("Audio/Bomb/explosion_02"),
                    Game.Content.Load<SoundEffect>("Audio/Bomb/explosion_03"),
                }
            });

            _soundItems.Add(SoundItemID.Hiss, new SoundItem()
            {
                PitchVariance = 0.0f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Bomb/hiss_01"),
                    Game.Content.Load<SoundEffect>("Audio/Bomb/hiss_02"),
                }
            });

            // The four menu sounds have zero pitch variance, so they play at exactly the pitch the
            // caller passes.
            AddSoundSimple(SoundItemID.MenuCancel, Game.Content.Load<SoundEffect>("Audio/Menus/menu_cancel_01"), 0f);
            AddSoundSimple(SoundItemID.MenuError, Game.Content.Load<SoundEffect>("Audio/Menus/menu_error_01"), 0f);
            AddSoundSimple(SoundItemID.MenuMove, Game.Content.Load<SoundEffect>("Audio/Menus/menu_move_01"), 0f);
            AddSoundSimple(SoundItemID.MenuSelect, Game.Content.Load<SoundEffect>("Audio/Menus/menu_select_01"), 0f);

            _soundItems.Add(SoundItemID.RopeAttach, new SoundItem()
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Rope/rope_thunk_01")
                }
            });

            _soundItems.Add(SoundItemID.RopeStretch, new SoundItem()
            {
                PitchVariance = 0,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Rope/rope_stretch_01")
                }
            });

            _soundItems.Add(SoundItemID.RopeSnap, new SoundItem()
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Rope/rope_snap_01"),
                    Game.Content.Load<SoundEffect>("Audio/Rope/rope_snap_02")
                }
            });

            _soundItems.Add(SoundItemID.RopeRelease, new SoundItem()
            {
                PitchVariance = 0.5f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Rope/rope_release_01")
                }
            });

            _soundItems.Add(SoundItemID.Wipeout, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Wipeout/wipeout_01_yippee1"),
                    Game.Content.Load<SoundEffect>("Audio/Wipeout/wipeout_03_tooeasy"),
                    Game.Content.Load<SoundEffect>("Audio/Wipeout/wipeout_04_excellent"),
                    Game.Content.Load<SoundEffect>("Audio/Wipeout/wipeout_05_yourock"),
                    Game.Content.Load<SoundEffect>("Audio/Wipeout/wipeout_06_wizard")
                }
            });

            _soundItems.Add(SoundItemID.Failure, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Failure/failure_01_total"),
                    Game.Content.Load<SoundEffect>("Audio/Failure/failure_02_abject"),
                    Game.Content.Load<SoundEffect>("Audio/Failure/failure_03_loser")
                }
            });

            _soundItems.Add(SoundItemID.Hurry, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Hurry/hurry_01_no_rush"),
                    Game.Content.Load<SoundEffect>("Audio/Hurry/hurry_02_hurry_up"),
                    Game.Content.Load<SoundEffect>("Audio/Hurry/hurry_03_press_y")
                }
            });

            _soundItems.Add(SoundItemID.HurryMore, new SoundItem
            {
                PitchVariance = 0.1f,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    Game.Content.Load<SoundEffect>("Audio/Hurry/hurrymore_01_mean_it"),
                    Game.Content.Load<SoundEffect>("Audio/Hurry/hurrymore_02_get_move_on")
                }
            });



            base.LoadContent();
        }

        /// <summary>
        /// Shorthand for a single-effect item with MaxSoundsPerSecond 4 and the default play
        /// probability. Like the other entries it uses Dictionary.Add, so a repeated ID throws.
        /// </summary>
        private void AddSoundSimple(SoundItemID soundItemID, SoundEffect soundEffect, float pitchVariance)
        {
            _soundItems.Add(soundItemID, new SoundItem
            {
                PitchVariance = pitchVariance,
                MaxSoundsPerSecond = 4.0f,
                SoundEffects = new List<SoundEffect>()
                {
                    soundEffect
                }
            });
        }

        protected override void UnloadContent()
        {
            // Unload all content
            _content.Unload();

            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Converts the frame's elapsed time to seconds before the countdown below.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            base.Update(gameTime);

            _timer -= elapsed;

            // When the timer expires it is reset to the full delay rather than carrying over the
            // overshoot, so the polls are spaced at least one delay apart.
            if (_timer < 0.0f)
            {
                _timer = Dashboard.DelayBetweenAudioPolls;
                PlayNextSongIfNothingPlaying();

            }
            
        }

        /// <summary>
        /// Precondition: soundID must have been registered in LoadContent, or the dictionary lookup
        /// throws KeyNotFoundException. XNA's SoundEffect.Play takes volume 0..1 and pitch and pan
        /// in -1..1.
        /// </summary>
        public void PlaySound(SoundItemID soundID, float volume, float pitch, float pan)
        {
            SoundItem soundItem = _soundItems[soundID];

            // Should we even play this sound?
            if (RandomHelper.NextFloat() > soundItem.ProbabilityOfPlayingAtAll)
            {
                // Skipped plays return silently, so callers cannot tell whether a sound was heard.
                return;
            }

            // Passes minus and plus PitchVariance as the bounds of the random offset. With
            // variance 0.1 and a caller pitch of 0, the final pitch is a value drawn within those
            // bounds.
            pitch += RandomHelper.NextFloat(-soundItem.PitchVariance, soundItem.PitchVariance);


            // GetRandomEntry chooses which of the item's alternative effects to play.
            soundItem.SoundEffects.GetRandomEntry().Play(volume, pitch, pan);
        }


        /// <summary>
        /// While the player is Paused, the poll records Paused and starts no new song.
        /// </summary>
        public void PauseMusic()
        {
            MediaPlayer.Pause();
        }

        public void ResumeMusic()
        {
            MediaPlayer.Resume();
        }

        /// <summary>
        /// Check whether a song stopped playing and start a new one if so
        /// </summary>
        private void PlayNextSongIfNothingPlaying()
        {
            // Don't play anything if the Guide is currently open, etc.
            if (!MediaPlayer.GameHasControl)
            {
                // Returns before reading or recording the state, so _previousMediaState keeps its
                // older value until control comes back.
                return;
            }

            MediaState currentMediaState = MediaPlayer.State;

            // Starts the next song only when the player is stopped now and was Playing at the last
            // poll. For example, after song 1 ends, this plays _songs[1] and moves _nextSong to 2.
            if (currentMediaState == MediaState.Stopped && _previousMediaState == MediaState.Playing)
            {
                MediaPlayer.Play(_songs[_nextSong]);
                _nextSong++;
                // Wraps the index after the last song so the list loops.
                if (_nextSong > _songs.Count - 1)
                {
                    _nextSong = 0;
                }
            }

            // Two Stopped polls in a row reset the remembered state to Playing. If the player
            // stays stopped, the following poll starts the next song in order, so a stalled player
            // gets a new song every other poll.
            if (currentMediaState == MediaState.Stopped && _previousMediaState == MediaState.Stopped)
            {
                _previousMediaState = MediaState.Playing;
            }
            else
            {
                // Records the state read before any Play call above. After starting a song, this
                // therefore stores Stopped, and the next poll finds Playing if the song took hold.
                _previousMediaState = currentMediaState;
            }
        }
    }
}
