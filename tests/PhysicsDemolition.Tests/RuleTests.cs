/*
 * Checks the rules the GameJobTests jobs rest on: when a pass is a wipeout, failure blocks, gerbil
 * scoring and combos, which result a save keeps, weapons and trial limits by site, and menu
 * navigation. The game tests share the "Game" collection's Game1, set private fields through
 * GameFixture to build a case, step frames, and read private state back. InputStateTests stands
 * apart: it builds InputState objects by hand and needs no game.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PhysicsDemolition.Tests
{
    // The rules the jobs rest on.
    [Collection("Game")]
    public class RuleTests
    {
        readonly GameFixture _f;

        public RuleTests(GameFixture f)
        {
            _f = f;
        }

        // Just under the threshold line, where the actor is still in play.
        static void MoveBelowThreshold(GameplayScreen screen, Block block)
        {
            // Keeps X and sets Y 40 units past the end of the threshold line.
            block.Body.Position = new Vector2(block.Body.Position.X, screen.Threshold.EndPosition.Y + 40);
        }

        [Fact]
        public void ThresholdPassIsAWipeoutOnlyForASingleOrFastDeploy()
        {
            // Weapon usage in milliseconds from the first to the last weapon: under 1300 is fast.
            foreach (var (last, wipeout) in new[] { (2000f, true), (3000f, false) })
            {
                // A fresh site 3 for each case, so the first case's pass does not carry into the
                // second.
                GameplayScreen screen = _f.Play(3);
                GameFixture.SetField(screen, "_weaponUsageTime_First", 1000f);
                // From 1000 to 2000 is 1000 ms, a fast deploy and a wipeout; to 3000 is 2000 ms, a
                // plain pass.
                GameFixture.SetField(screen, "_weaponUsageTime_Last", last);
                // Off before moving, so gravity and contacts cannot shift the blocks back.
                screen.PhysicsSimulator.Enabled = false;
                foreach (Block block in GameFixture.Field<ActorList>(screen, "_actors").OfType<Block>().Where(b => b.Body != null && b.Body.IsGameplayRelevant))
                    MoveBelowThreshold(screen, block);
                _f.Step(90);
                Assert.Equal(LevelStatus.Passed, screen.LevelStatus);
                Assert.Equal(wipeout, GameFixture.Field<bool>(screen, "_levelStatusWipeout"));
            }
        }

        [Fact]
        public void GerbilHittingAFailureBlockFailsTheSite()
        {
            // Site 5 holds a failure block.
            GameplayScreen screen = _f.Play(5);
            List<Block> blocks = GameFixture.Field<ActorList>(screen, "_actors").OfType<Block>().ToList();
            Block failure = blocks.First(b => GameFixture.Field<bool>(b, "_isFailureBlock"));
            screen.PhysicsSimulator.Enabled = true;
            // A gameplay block is moved onto the failure block; with the simulator on, the contact
            // happens within three frames.
            blocks.First(b => b.Body != null && b.Body.IsGameplayRelevant).Body.Position = failure.Body.Position;
            _f.Step(3);
            Assert.Equal(LevelStatus.Failed, screen.LevelStatus);
        }

        [Fact]
        public void GerbilScoresOnceBelowThresholdTimesTheComboUnlessItFellInItsFirstTwoSeconds()
        {
            GameplayScreen screen = _f.Play(3);
            // Off so the gerbils stay exactly where they are moved.
            screen.PhysicsSimulator.Enabled = false;
            LevelRepository repository = _f.Screens.LevelRepository;
            List<Block> gerbils = GameFixture.Field<ActorList>(screen, "_actors").OfType<Block>()
                .Where(b => b.BlockPersonality == BlockPersonality.Gerbil && b.Body.IsGameplayRelevant).ToList();
            Assert.True(gerbils.Count >= 3);

            MoveBelowThreshold(screen, gerbils[0]);
            _f.Step(30);
            // The first gerbil falls within its first two seconds, so it scores nothing.
            Assert.Equal(0, repository.Score);

            _f.Step(120);
            // The score is read before the fall, and it must reach the repository exactly once,
            // with combo 1.
            int second = GameFixture.Field<int>(gerbils[1], "_score");
            MoveBelowThreshold(screen, gerbils[1]);
            _f.Step(30);
            Assert.Equal(second, repository.Score);
            Assert.Equal(1, repository.ComboCounter);

            int third = GameFixture.Field<int>(gerbils[2], "_score");
            MoveBelowThreshold(screen, gerbils[2]);
            _f.Step(30);
            // The next gerbil counts double at combo 2: with both worth 100, 100 + 200 = 300.
            Assert.Equal(second + third * 2, repository.Score);
            Assert.Equal(2, repository.ComboCounter);
            _f.Step(30);
            // 30 more frames add nothing, so each gerbil scores only once.
            Assert.Equal(second + third * 2, repository.Score);
        }

        [Fact]
        public void BetterResultReplacesAWorseOneOnly()
        {
            LevelRepository repository = _f.Screens.LevelRepository;
            int site = 22;
            repository.SaveLevelStatus(site, LevelCompletionStatus.Completed, 50, PlayerIndex.One);
            // Same status with a lower score: the 50 is kept.
            repository.SaveLevelStatus(site, LevelCompletionStatus.Completed, 40, PlayerIndex.Two);
            Assert.Equal(50, repository.GetLevelScore(site));
            // A lower status does not replace Completed, even with a far higher score.
            repository.SaveLevelStatus(site, LevelCompletionStatus.Unlocked, 999, PlayerIndex.Two);
            Assert.Equal(LevelCompletionStatus.Completed, repository.GetLevelStatus(site));
            // Wipeout ranks above Completed, so score and player are replaced, even though 5 is
            // lower.
            repository.SaveLevelStatus(site, LevelCompletionStatus.Wipeout, 5, PlayerIndex.Three);
            Assert.Equal(LevelCompletionStatus.Wipeout, repository.GetLevelStatus(site));
            Assert.Equal("Player 3", repository.GetLevelPlayerName(site));
            Assert.Equal(5, repository.GetLevelScore(site));
            // The new result is also written to the save file.
            Assert.Contains("<int>5</int>", System.IO.File.ReadAllText(_f.SaveFile));
        }

        [Fact]
        public void SitesOutOfRangeAreLockedAndWeaponsComeAtSitesOneEightAndEleven()
        {
            LevelRepository repository = _f.Screens.LevelRepository;
            Assert.Equal(LevelCompletionStatus.Locked, repository.GetLevelStatus(0));
            // Only 1 to 25 are sites; 0 and 26 fall outside and report Locked.
            Assert.Equal(LevelCompletionStatus.Locked, repository.GetLevelStatus(26));
            Assert.True(repository.GetLevelWeaponStatus(1, WeaponType.Bomb));
            Assert.False(repository.GetLevelWeaponStatus(7, WeaponType.Rope));
            Assert.True(repository.GetLevelWeaponStatus(8, WeaponType.Rope));
            Assert.False(repository.GetLevelWeaponStatus(10, WeaponType.Disint));
            Assert.True(repository.GetLevelWeaponStatus(11, WeaponType.Disint));
        }

        [Fact]
        public void TrialRefusesSitesPastTenFromLevelSelectAndPause()
        {
            // Site 11 is unlocked in the save, so only the trial can stop it.
            _f.Screens.LevelRepository.SaveLevelStatus(11, LevelCompletionStatus.Unlocked, 0, PlayerIndex.One);
            _f.Reset(new BackgroundScreen(), new LevelsMenuScreen());
            _f.Select(_f.WaitFor<LevelsMenuScreen>(), "11");
            Assert.Contains("Trial", GameFixture.Field<string>(_f.Top, "message"));

            _f.Play(10);
            _f.Press(Keys.Escape);
            _f.Select(_f.WaitFor<PauseMenuScreen>(), "Skip to Next Site");
            Assert.Contains("Trial", GameFixture.Field<string>(_f.Top, "message"));
        }

        [Fact]
        public void LevelGridMovesByRowsOfEightAndDownFromTheLastRowReachesBack()
        {
            // Current level 17 opens the grid on index 16.
            _f.Screens.LevelRepository.CurrentLevelNumber = 17;
            _f.Reset(new BackgroundScreen(), new LevelsMenuScreen());
            LevelsMenuScreen menu = _f.WaitFor<LevelsMenuScreen>();
            // From 16, Down adds a row of eight to reach 24, the last site; Down from the last row
            // reaches 25, the entry after the sites; Left there and Right on 24 stay put; Up goes
            // 25 to 24, then 24 to 16; Left is 15.
            var moves = new[] { (Keys.Down, 24), (Keys.Down, 25), (Keys.Left, 25), (Keys.Up, 24), (Keys.Right, 24), (Keys.Up, 16), (Keys.Left, 15) };
            foreach (var (key, expected) in moves)
            {
                _f.Press(key);
                Assert.Equal(expected, GameFixture.Field<int>(menu, "_selectedEntry"));
            }
        }

        [Fact]
        public void MenuSelectionWrapsAtBothEnds()
        {
            _f.Reset(new MainMenuScreen());
            MainMenuScreen menu = _f.WaitFor<MainMenuScreen>();
            int last = GameFixture.Field<List<MenuEntry>>(menu, "_menuEntries").Count - 1;
            // Up from the first entry wraps to the last, and Down from the last wraps back to 0.
            _f.Press(Keys.Up);
            Assert.Equal(last, GameFixture.Field<int>(menu, "_selectedEntry"));
            _f.Press(Keys.Down);
            Assert.Equal(0, GameFixture.Field<int>(menu, "_selectedEntry"));
        }
    }

    /// <summary>
    /// No game or fixture needed: InputState is built and read alone.
    /// </summary>
    public class InputStateTests
    {
        static InputState Keyboard(Keys[] current, Keys[] last)
        {
            InputState input = new InputState();
            // Slot 1 is player two's keyboard.
            input.CurrentKeyboardStates[1] = new KeyboardState(current);
            input.LastKeyboardStates[1] = new KeyboardState(last);
            return input;
        }

        [Fact]
        public void MenuKeysCountOnlyWhenNewlyPressedAndReportThePlayer()
        {
            PlayerIndex player;
            foreach (Keys key in new[] { Keys.Space, Keys.Enter, Keys.A })
            {
                // A null player accepts input from any player and reports which one it came from.
                Assert.True(Keyboard(new[] { key }, new Keys[0]).IsMenuSelect(null, out player));
                Assert.Equal(PlayerIndex.Two, player);
                // A key held from the last frame is not a new press.
                Assert.False(Keyboard(new[] { key }, new[] { key }).IsMenuSelect(null, out player));
            }
            Assert.True(Keyboard(new[] { Keys.Escape }, new Keys[0]).IsMenuCancel(null, out player));
            Assert.True(Keyboard(new[] { Keys.B }, new Keys[0]).IsMenuCancel(null, out player));
            Assert.True(Keyboard(new[] { Keys.Escape }, new Keys[0]).IsPauseGame(null, out player));
            // Asking for player one ignores the Enter that only player two pressed.
            Assert.False(Keyboard(new[] { Keys.Enter }, new Keys[0]).IsMenuSelect(PlayerIndex.One, out player));
            // A key down last frame and up now counts as newly released.
            Assert.True(Keyboard(new Keys[0], new[] { Keys.B }).IsNewKeyRelease(Keys.B, null, out player));
        }
    }
}
