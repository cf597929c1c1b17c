/*
 * Drives the shared Game1 through GameFixture, one player-facing job per test: start-up screens,
 * menus, level select, each weapon, pickups, passing and failing sites, saving, pause, options,
 * trial limits, the finale and the audio, particle and warp managers. Each test sets up the
 * screens it needs with Reset or Play, feeds keys or pad states to the top screen, steps frames,
 * then reads private fields by name through GameFixture.Field to check the outcome. All tests
 * share one game and one save folder, so results saved by one test stay visible to later ones, and
 * the tests that change a static put it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace PhysicsDemolition.Tests
{
    // One test a job, through the game as Game1 joins it.
    [Collection("Game")]
    public class GameJobTests
    {
        /// <summary>
        /// The single fixture of the "Game" collection, shared with every class in that collection,
        /// so screens, save data and audio settings carry over from test to test.
        /// </summary>
        readonly GameFixture _f;

        public GameJobTests(GameFixture f)
        {
            _f = f;
        }

        // Moves every gameplay body under the threshold and holds it still there.
        static void ClearSite(GameplayScreen screen)
        {
            // Only bodies flagged IsGameplayRelevant are moved; every other body stays where it
            // is.
            foreach (Body body in screen.PhysicsSimulator.BodyList.Where(b => b.IsGameplayRelevant))
            {
                body.Position = new Vector2(body.Position.X, 5000);
                // Velocity is set through the body's private Aether object by reflection: its
                // LinearVelocity gets a freshly created value of the property's own type, which
                // for a vector struct is zero.
                object aether = typeof(Body).GetField("Aether", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(body);
                PropertyInfo velocity = aether.GetType().GetProperty("LinearVelocity");
                velocity.SetValue(aether, Activator.CreateInstance(velocity.PropertyType));
            }
            // With the simulator off, nothing can pull the bodies back up; callers then step
            // frames so the screen can notice the cleared site.
            screen.PhysicsSimulator.Enabled = false;
        }

        [Fact]
        public void StartShowsBackgroundAndPressStartAndACrashEndsInTheErrorBox()
        {
            // StartScreens was captured right after the fixture's first frame, before any Reset,
            // so this checks what the game itself opens with.
            Assert.Equal(new[] { typeof(BackgroundScreen), typeof(PressStartMenuScreen) }, _f.StartScreens);

            // Program runs ExceptionGameXbox when Game1 throws: its box is answered with
            // "Exit to Dashboard", which exits.
            object instance = typeof(Game).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Building a second Game can replace the static Game._instance, which is why the
            // shared game's instance is read just before and written back in finally.
            ExceptionGameXbox crash = new ExceptionGameXbox(new InvalidOperationException("gerbil"));
            try
            {
                // Update is protected, so it is called by reflection; a single call is enough for
                // the error box to be shown and answered.
                typeof(ExceptionGameXbox).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(crash, new object[] { _f.Time });
                // Both private flags must be set: the message was shown, and its answer asked the
                // game to exit.
                Assert.True(GameFixture.Field<bool>(crash, "shownMessage"));
                Assert.True(GameFixture.Field<bool>(crash, "_shouldExit"));
            }
            finally
            {
                // Not disposed: disposing a second Game shuts down the audio the shared Game1 uses.
                GC.SuppressFinalize(crash);
                // Restores the shared Game1 as the current game for every later test.
                typeof(Game).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, instance);
            }
        }

        [Fact]
        public void SiteFileGivenAsFirstArgumentIsPlayedByEveryGameplayScreen()
        {
            // An absolute path under the test's output folder, so it does not depend on the
            // working directory.
            string site = System.IO.Path.Combine(AppContext.BaseDirectory, "Content/LevelData/Tower.xml");
            // Game1 keeps its first argument in the private static _levelFilename; setting it
            // directly acts as if the game had been started with this site file.
            GameFixture.SetStatic(typeof(Game1), "_levelFilename", site);
            try
            {
                // Site 5 is asked for, yet the title read back is Tower from the file: the file
                // wins over the site number.
                GameplayScreen screen = _f.Play(5);
                Assert.Equal("Tower", screen.CurrentLevelTitle);
            }
            finally
            {
                // Back to the empty value the fixture's Game1 was built with, so later Play calls
                // go by site number again.
                GameFixture.SetStatic(typeof(Game1), "_levelFilename", "");
            }
        }

        [Fact]
        public void PressStartOpensMainMenuWhoseEntriesOpenTheirScreens()
        {
            // Fresh start screens, since earlier tests leave whatever screens they ended on.
            _f.Reset(new BackgroundScreen(), new PressStartMenuScreen());
            _f.Press(Keys.Enter);
            MainMenuScreen menu = _f.WaitFor<MainMenuScreen>();

            // Select calls the entry's handler directly without moving the highlight, so the same
            // menu object serves for every entry; each check only looks at the new topmost screen.
            _f.Select(menu, "Select Site");
            Assert.IsType<LevelsMenuScreen>(_f.Top);
            _f.Select(menu, "Help & Options");
            Assert.IsType<OptionsMenuScreen>(_f.Top);
            _f.Select(menu, "Other Games");
            Assert.IsType<OtherGamesMenuScreen>(_f.Top);
            _f.Select(menu, "Unlock Full Game");
            // In trial mode this entry opens a box asking the player to sign in; its text is read
            // from the box's private message field.
            Assert.Contains("sign in", GameFixture.Field<string>(_f.Top, "message"));
            _f.Select(menu, "Exit");
            // Exit only opens a confirmation box; nothing answers it, so the game keeps running.
            Assert.Contains("exit", GameFixture.Field<string>(_f.Top, "message"));

            // A main menu alone on the stack: Escape must lead back to the press-start screen.
            _f.Reset(new MainMenuScreen());
            _f.Press(Keys.Escape);
            _f.WaitFor<PressStartMenuScreen>();
        }

        [Fact]
        public void LevelSelectRefusesLockedSitesAndPlaysUnlockedOnes()
        {
            _f.Reset(new BackgroundScreen(), new LevelsMenuScreen());
            LevelsMenuScreen menu = _f.WaitFor<LevelsMenuScreen>();
            // One entry per site plus one extra entry.
            Assert.Equal(_f.Screens.LevelRepository.LevelCount + 1, GameFixture.Field<List<MenuEntry>>(menu, "_menuEntries").Count);

            List<MenuEntry> entries = GameFixture.Field<List<MenuEntry>>(menu, "_menuEntries");
            // Compared by reference: each entry's private _icon must be the very texture the menu
            // holds for that state, locked for the 24th entry and unlocked for the 2nd.
            Assert.Same(menu.LevelLockedTexture, GameFixture.Field<object>(entries[23], "_icon"));
            Assert.Same(menu.LevelUnlockedTexture, GameFixture.Field<object>(entries[1], "_icon"));

            // A locked site opens nothing, so the menu stays on top.
            _f.Select(menu, "24");
            Assert.Same(menu, _f.Top);

            // StartsWith takes the first match in list order, which is why "1" reaches the first
            // site and not one in the teens.
            _f.Select(menu, "1");
            GameplayScreen screen = _f.WaitFor<GameplayScreen>();
            Assert.Equal("Introduction", screen.CurrentLevelTitle);
        }

        [Fact]
        public void PlayingMovesTheCursorAndUsesBombRopeAndDisintegrator()
        {
            // Site 11, because bomb, rope and disintegrator are all available from there on.
            GameplayScreen screen = _f.Play(11);
            Vector2 start = screen.CursorPositionWorldCoords;
            // Right is down in both frames yet still moves the cursor: cursor movement reads held
            // keys, not new presses.
            _f.Input(new[] { Keys.Right }, new[] { Keys.Right });
            Assert.True(screen.CursorPositionWorldCoords.X > start.X);
            InputState pad = new InputState();
            // Left stick fully up (Y = 1) lowers the cursor's world Y, so stick up and world Y run
            // opposite ways.
            pad.CurrentGamePadStates[0] = new GamePadState(new GamePadThumbSticks(new Vector2(0, 1), Vector2.Zero),
                new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
            screen.HandleInput(pad, _f.Time);
            Assert.True(screen.CursorPositionWorldCoords.Y < start.Y);

            _f.Press(Keys.A);
            Assert.Single(screen.Bombs);

            // The target must have a body and be disintegratable so both rope and disintegrator
            // can act on it.
            Block block = GameFixture.Field<ActorList>(screen, "_actors").OfType<Block>()
                .First(b => b.IsDisintegratable && b.Body != null);
            // The cursor is put on the block so the B and X presses aim at it.
            GameFixture.Field<Cursor>(screen, "_cursor").PositionWorld = block.Position;
            _f.Press(Keys.B);
            Assert.True(block.IsRoped);
            // Release of B: up now, down last frame; that lets the rope go.
            _f.Input(new Keys[0], new[] { Keys.B });
            Assert.False(block.IsRoped);

            _f.Press(Keys.X);
            Assert.False(block.IsActive);
        }

        static int WeaponsLeft(GameplayScreen screen)
        {
            // Sum of the three ammo counters read from their private backing fields, so gaining
            // any one weapon raises it by exactly one.
            return GameFixture.Field<int>(screen, "_bombsLeft_Backer") + GameFixture.Field<int>(screen, "_ropesLeft_Backer")
                + GameFixture.Field<int>(screen, "_disintsLeft_Backer");
        }

        [Fact]
        public void GerbilTouchingAPickupGainsItsWeaponAndTouchingFloraDetonatesIt()
        {
            // Site 10 holds a pickup.
            GameplayScreen screen = _f.Play(10);
            ActorList actors = GameFixture.Field<ActorList>(screen, "_actors");
            Pickup pickup = actors.OfType<Pickup>().First();
            int weapons = WeaponsLeft(screen);
            Assert.True(pickup.IsActive);
            // Switched on so the contact is simulated within the three frames that follow.
            screen.PhysicsSimulator.Enabled = true;
            // The first gameplay block is dropped straight onto the pickup's position to force the
            // touch.
            actors.OfType<Block>().First(b => b.Body != null && b.Body.IsGameplayRelevant).Body.Position = pickup.Position;
            _f.Step(3);
            Assert.False(pickup.IsActive);
            Assert.Equal(weapons + 1, WeaponsLeft(screen));

            // Site 22 holds flora; the same touch, but this time the flora itself ends up
            // inactive.
            screen = _f.Play(22);
            actors = GameFixture.Field<ActorList>(screen, "_actors");
            Flora flora = actors.OfType<Flora>().First();
            Assert.True(flora.IsActive);
            screen.PhysicsSimulator.Enabled = true;
            actors.OfType<Block>().First(b => b.Body != null && b.Body.IsGameplayRelevant).Body.Position = flora.Position;
            _f.Step(3);
            Assert.False(flora.IsActive);
        }

        [Fact]
        public void ExplodingBombThrowsANearbyBlock()
        {
            GameplayScreen screen = _f.Play(1);
            Block block = GameFixture.Field<ActorList>(screen, "_actors").OfType<Block>().First(b => b.Body != null && !b.Body.IsStatic);
            // One second of play lets the site settle, so later movement comes from the bomb.
            _f.Step(60);
            Vector2 before = block.Position;
            // The bomb is dropped 30 units to the right of the block.
            GameFixture.Field<Cursor>(screen, "_cursor").PositionWorld = block.Position + new Vector2(30, 0);
            _f.Press(Keys.A);
            // 200 frames cover fuse and blast; an empty Bombs list shows the bomb went off.
            _f.Step(200);
            Assert.Empty(screen.Bombs);
            // Must move more than 20 units; the message reports the distance actually moved.
            Assert.True(Vector2.Distance(before, block.Position) > 20, "moved " + Vector2.Distance(before, block.Position));
        }

        [Fact]
        public void PassedSiteSavesOnYAndPlaysTheNextUnlockedSite()
        {
            GameplayScreen screen = _f.Play(6);
            ClearSite(screen);
            // 90 frames, 1.5 s of game time, for the screen to mark the cleared site as passed.
            _f.Step(90);
            Assert.Equal(LevelStatus.Passed, screen.LevelStatus);

            // Y on a passed site saves the result first, then opens the next site.
            _f.Press(Keys.Y);
            // The cleared site is saved as Wipeout and the following site, 7, becomes unlocked.
            Assert.Equal(LevelCompletionStatus.Wipeout, _f.Screens.LevelRepository.GetLevelStatus(6));
            Assert.Equal(LevelCompletionStatus.Unlocked, _f.Screens.LevelRepository.GetLevelStatus(7));
            GameplayScreen next = _f.WaitFor<GameplayScreen>();
            Assert.Equal("Shrapnel", next.CurrentLevelTitle);
        }

        [Fact]
        public void SiteWithNoWeaponsLeftFailsAndYRetriesIt()
        {
            GameplayScreen screen = _f.Play(2);
            // Only bombs are zeroed; site 2 gives no other weapon, so nothing is left to use.
            GameFixture.SetField(screen, "_bombsLeft_Backer", 0);
            // 400 frames, about 6.7 s, for the screen to declare the site failed.
            _f.Step(400);
            Assert.Equal(LevelStatus.Failed, screen.LevelStatus);

            _f.Press(Keys.Y);
            GameplayScreen again = _f.WaitFor<GameplayScreen>();
            // Y retries with a new screen instance for the same site.
            Assert.NotSame(screen, again);
            Assert.Equal("Tower", again.CurrentLevelTitle);
        }

        [Fact]
        public void SaveFileIsCreatedWithDefaultsThenLoaded()
        {
            LevelRepository repository = _f.Screens.LevelRepository;
            // With the file gone, the next prompt must write a fresh save holding the defaults.
            File.Delete(_f.SaveFile);
            repository.PromptForSaveDevice();
            // The prompt only completes during the next Update, hence the single frame.
            _f.Step(1);
            Assert.True(File.Exists(_f.SaveFile));
            // In the defaults, site 6 is unlocked and 7 locked, whatever earlier tests had saved.
            Assert.Equal(LevelCompletionStatus.Unlocked, repository.GetLevelStatus(6));
            Assert.Equal(LevelCompletionStatus.Locked, repository.GetLevelStatus(7));

            repository.SaveLevelStatus(20, LevelCompletionStatus.Completed, 77, PlayerIndex.Two);
            // A second repository reads the same file, showing the result reached disk and not
            // just memory.
            LevelRepository other = new LevelRepository(_f.Screens);
            other.Initialize();
            other.PromptForSaveDevice();
            _f.Step(1);
            Assert.Equal(77, other.GetLevelScore(20));
            // The name is made from the PlayerIndex passed to SaveLevelStatus: Two becomes "Player
            // 2".
            Assert.Equal("Player 2", other.GetLevelPlayerName(20));
        }

        [Fact]
        public void PauseMenuResumesRestartsSkipsAndQuitsAfterConfirmation()
        {
            GameplayScreen screen = _f.Play(2);
            _f.Press(Keys.Escape);
            PauseMenuScreen pause = _f.WaitFor<PauseMenuScreen>();
            Assert.True(_f.Screens.IsGamePaused);
            _f.Select(pause, "Resume");
            // 40 frames let the pause menu transition off before the checks.
            _f.Step(40);
            Assert.False(_f.Screens.IsGamePaused);
            Assert.Same(screen, _f.Top);

            int effects = _f.Screens.AudioManager.EffectsVolume;
            _f.Press(Keys.Escape);
            pause = _f.WaitFor<PauseMenuScreen>();
            _f.Select(pause, "Effects Volume");
            _f.Select(pause, "Music Volume");
            // Each selection adds 10 and wraps past 100 to 0: 90 becomes 100, 100 becomes 0, as
            // (effects + 10) % 110 gives.
            Assert.Equal((effects + 10) % 110, _f.Screens.AudioManager.EffectsVolume);
            _f.Select(pause, "Tell A Friend");
            Assert.IsType<MessageBoxScreen>(_f.Top);
            _f.Press(Keys.Escape);
            // Escape closes the box and 40 frames let it leave, so the pause menu is usable again.
            _f.Step(40);

            // The same pause object is reused, since Select calls its handler directly; restarting
            // makes a new screen for site 2, Tower.
            _f.Select(pause, "Restart Site");
            GameplayScreen again = _f.WaitFor<GameplayScreen>();
            Assert.Equal("Tower", again.CurrentLevelTitle);

            _f.Press(Keys.Escape);
            _f.Select(_f.WaitFor<PauseMenuScreen>(), "Skip to Next Site");
            // Skipping from site 2 opens site 3.
            Assert.Equal("Newton's Gerbil", _f.WaitFor<GameplayScreen>().CurrentLevelTitle);

            _f.Press(Keys.Escape);
            // Quit asks for confirmation first; Enter accepts it.
            _f.Select(_f.WaitFor<PauseMenuScreen>(), "Quit");
            _f.WaitFor<MessageBoxScreen>();
            _f.Press(Keys.Enter);
            _f.WaitFor<LevelsMenuScreen>();
            // After quitting, the main menu sits second in the stack, under the level select now
            // on top.
            Assert.IsType<MainMenuScreen>(_f.Screens.GetScreens()[1]);
        }

        [Fact]
        public void HelpAndOptionsOpensItsScreensStepsVolumesAndGoesBack()
        {
            _f.Reset(new BackgroundScreen(), new OptionsMenuScreen());
            OptionsMenuScreen options = _f.WaitFor<OptionsMenuScreen>();
            _f.Select(options, "Controls");
            Assert.IsType<ControlsMenuScreen>(_f.Top);
            _f.Select(options, "Hints & Tips");
            Assert.IsType<HowToPlayMenuScreen>(_f.Top);
            _f.Select(options, "Credits");
            Assert.IsType<CreditsMenuScreen>(_f.Top);
            // A fresh options screen, so the volume entries are selected on a screen with nothing
            // opened over it.
            _f.Reset(new BackgroundScreen(), options = new OptionsMenuScreen());

            AudioManager audio = _f.Screens.AudioManager;
            audio.EffectsVolume = 90;
            audio.MusicVolume = 100;
            _f.Select(options, "Effects Volume");
            _f.Select(options, "Music Volume");
            // Effects 90 steps to 100 and music 100 wraps to 0.
            Assert.Equal(100, audio.EffectsVolume);
            Assert.Equal(0, audio.MusicVolume);
            // The engine globals follow as fractions of 100: 100 gives 1 and 0 gives 0.
            Assert.Equal(1f, SoundEffect.MasterVolume);
            Assert.Equal(0f, MediaPlayer.Volume);

            _f.Select(options, "Back");
            // 40 frames for Back's transition to finish and the screen to be removed.
            _f.Step(40);
            Assert.DoesNotContain(options, _f.Screens.GetScreens());
            // Leaving options writes the settings into the save file.
            Assert.Contains("<EffectsVolume>100</EffectsVolume>", File.ReadAllText(_f.SaveFile));
        }

        [Fact]
        public void OtherGamesShowsItsGamesAndGoesBack()
        {
            _f.Reset(new BackgroundScreen(), new OtherGamesMenuScreen());
            OtherGamesMenuScreen screen = _f.WaitFor<OtherGamesMenuScreen>();
            // 560 frames, about 9.3 s of game time, for the tagged block to be in play.
            _f.Step(560);
            PlainBlock quanoza = GameFixture.Field<PlainBlock>(screen, "_plainBlockQuanoza");
            Assert.NotNull(quanoza);
            // The screen's field and the actor found by the body tag "quanoza" must be one and the
            // same object.
            Assert.Same(quanoza, GameFixture.Field<ActorList>(screen, "_actors").GetActorWithBodyTag("quanoza"));
            _f.Press(Keys.Escape);
            _f.Step(40);
            Assert.DoesNotContain(screen, _f.Screens.GetScreens());
        }

        [Fact]
        public void TrialShowsExpiredBoxPastSiteTenWhoseBuyChoiceAsksToSignIn()
        {
            GameplayScreen screen = _f.Play(10);
            ClearSite(screen);
            _f.Step(90);
            _f.Press(Keys.Y);
            // In trial mode, passing site 10 opens a box about the trial instead of site 11.
            MessageBoxScreen box = _f.WaitFor<MessageBoxScreen>();
            Assert.Contains("Trial", GameFixture.Field<string>(box, "message"));
            // X answers the box with the buy choice, which leads to a sign-in message.
            _f.Press(Keys.X);
            _f.Step(1);
            Assert.Contains("sign in", GameFixture.Field<string>(_f.Top, "message"));
        }

        [Fact]
        public void PaidGamePlaysSiteElevenAfterSiteTen()
        {
            // Guide's private static _isTrialMode set to false makes this a paid game; finally
            // sets it back to true for the other tests.
            GameFixture.SetStatic(typeof(Microsoft.Xna.Framework.GamerServices.Guide), "_isTrialMode", false);
            try
            {
                GameplayScreen screen = _f.Play(10);
                ClearSite(screen);
                _f.Step(90);
                _f.Press(Keys.Y);
                // Sea Saw is site 11.
                Assert.Equal("Sea Saw", _f.WaitFor<GameplayScreen>().CurrentLevelTitle);
            }
            finally
            {
                GameFixture.SetStatic(typeof(Microsoft.Xna.Framework.GamerServices.Guide), "_isTrialMode", true);
            }
        }

        [Fact]
        public void FinaleSaysCompleteKeepsItsPassPlaysTheVideoAndYGoesBackToTheMenu()
        {
            GameFixture.SetStatic(typeof(Microsoft.Xna.Framework.GamerServices.Guide), "_isTrialMode", false);
            try
            {
                GameplayScreen screen = _f.Play(25);
                _f.Step(1);
                // One frame in, a finale block tagged "Letter0C" must be among the actors.
                Assert.Contains(GameFixture.Field<ActorList>(screen, "_actors").OfType<Block>(), b => GameFixture.Field<string>(b, "_tagName") == "Letter0C");

                // A pass on the last site is saved, and there is no next site to go to.
                ClearSite(screen);
                _f.Step(90);
                _f.Press(Keys.Y);
                // Y on the last site saves the pass, but with no next site the same screen stays
                // on top.
                _f.Step(30);
                Assert.Equal(LevelCompletionStatus.Wipeout, _f.Screens.LevelRepository.GetLevelStatus(25));
                Assert.Same(screen, _f.Top);

                // About 6.7 s more for the finale video to start.
                _f.Step(400);
                Assert.True(GameFixture.Field<bool>(screen, "_videoHasStartedPlaying"));
                _f.Press(Keys.Y);
                _f.WaitFor<MainMenuScreen>();
            }
            finally
            {
                GameFixture.SetStatic(typeof(Microsoft.Xna.Framework.GamerServices.Guide), "_isTrialMode", true);
            }
        }

        [Fact]
        public void SoundsMusicParticlesFlashAndWarpRunThroughTheGameManagers()
        {
            GameplayScreen screen = _f.Play(11);
            AudioManager audio = _f.Screens.AudioManager;
            // Every sound the game plays (Silence is listed but never played or loaded).
            foreach (SoundItemID sound in Enum.GetValues(typeof(SoundItemID)))
                if (sound != SoundItemID.Silence)
                    audio.PlaySound(sound, 1f, 0f, 0f);
            // The music manager starts the first song 3.5 s in (under the null OpenAL driver the
            // song ends at once, so only its start is checked).
            _f.Step(240);
            // 240 frames, 4 s, reach past the 3.5 s start; only the queued song's name is checked.
            Assert.Equal("SchemingWeasel", MediaPlayer.Queue.ActiveSong.Name);

            _f.Press(Keys.A);
            // Steps one frame at a time, up to 400, until the bomb is gone, so the flash is caught
            // before its timer runs out.
            for (int i = 0; i < 400 && screen.Bombs.Count > 0; i++)
                _f.Step(1);
            Assert.True(GameFixture.Field<float>(screen, "_bombFlashTimer") > 0);
            _f.Step(1); // draws the flash through the bloom component
            // The list is indexed by ParticleEffectType cast to int.
            List<ProjectMercury.ParticleEffect> effects = GameFixture.Field<List<ProjectMercury.ParticleEffect>>(_f.Screens.EffectsManager, "_particleEffects");
            Assert.True(effects[(int)ParticleEffectType.BombPuff_01].ActiveParticlesCount > 0);

            Block block = GameFixture.Field<ActorList>(screen, "_actors").OfType<Block>()
                .First(b => b.IsActive && b.IsDisintegratable && b.Body != null);
            GameFixture.Field<Cursor>(screen, "_cursor").PositionWorld = block.Position;
            _f.Press(Keys.X);
            _f.Step(1);
            WarpPostProcess warp = _f.Screens.WarpPostProcess;
            Assert.True(warp.IsActive);
            // One disintegration makes exactly one warp bubble.
            Assert.Equal(1, GameFixture.Field<System.Collections.ICollection>(warp, "_warpBubbles").Count);

            // The bubble writes displacement into its buffer, and the screenshot is drawn moved by it.
            _f.Step(20);
            // Draw is called directly so the displacement buffer and back buffer are read from the
            // same frame.
            warp.Draw(_f.Time);
            RenderTarget2D buffer = GameFixture.Field<RenderTarget2D>(warp, "_displacementBufferRenderTarget");
            Vector2[] displacement = new Vector2[buffer.Width * buffer.Height];
            // The buffer is read as one Vector2 per pixel; any non-zero one shows the bubble wrote
            // displacement.
            buffer.GetData(displacement);
            Assert.Contains(displacement, d => d != Vector2.Zero);
            Color[] screenshot = new Color[_f.Screens.WarpFullScreenTexture.Width * _f.Screens.WarpFullScreenTexture.Height];
            _f.Screens.WarpFullScreenTexture.GetData(screenshot);
            Color[] shown = new Color[screenshot.Length];
            _f.Screens.GraphicsDevice.GetBackBufferData(shown);
            // The screenshot and what was shown must differ, which is only possible if the
            // displacement moved its pixels.
            Assert.NotEqual(screenshot, shown);
            _f.Step(120);
            // 120 more frames, 2 s, and the bubble is gone.
            Assert.Equal(0, GameFixture.Field<System.Collections.ICollection>(warp, "_warpBubbles").Count);
        }
    }
}
