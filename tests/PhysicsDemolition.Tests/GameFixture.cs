using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PhysicsDemolition.Tests
{
    // One Game1 for every test that needs the game, run under Xvfb, with its save folder in a
    // temporary folder so no real save file is touched.
    public sealed class GameFixture : IDisposable
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const double FrameSeconds = 1.0 / 60.0;

        public readonly string DataHome = Path.Combine(Path.GetTempPath(), "pd-tests-" + Guid.NewGuid().ToString("N"));
        public readonly Game1 Game;
        public readonly Type[] StartScreens;
        double _totalSeconds;

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new Game1("", 0);
            Game.RunOneFrame();
            StartScreens = Screens.GetScreens().Select(s => s.GetType()).ToArray();
            // As the main menu does on load: the first player seen is asked for the save device.
            Screens.ControllingPlayerLastSeen = PlayerIndex.One;
            Step(1);
        }

        public string SaveFile
        {
            get { return Path.Combine(DataHome, "PhysicsDemolition", "highscores.xml"); }
        }

        public ScreenManager Screens
        {
            get { return (ScreenManager)Game.Services.GetService(typeof(ScreenManager)); }
        }

        // The screen that gets the input: the topmost one turning on or active.
        public GameScreen Top
        {
            get
            {
                return Screens.GetScreens().Last(s => !s.IsExiting &&
                    (s.ScreenState == ScreenState.Active || s.ScreenState == ScreenState.TransitionOn));
            }
        }

        public GameTime Time
        {
            get { return new GameTime(TimeSpan.FromSeconds(_totalSeconds), TimeSpan.FromSeconds(FrameSeconds)); }
        }

        // Runs the game's own Update with a fixed 1/60 s step, without waiting for the clock, and
        // its Draw every tenth frame and on the last (drawing is slow under Xvfb).
        public void Step(int frames)
        {
            MethodInfo update = typeof(Game).GetMethod("Update", AnyInstance);
            MethodInfo draw = typeof(Game).GetMethod("Draw", AnyInstance);
            for (int i = 0; i < frames; i++)
            {
                _totalSeconds += FrameSeconds;
                update.Invoke(Game, new object[] { Time });
                if (i % 10 == 0 || i == frames - 1)
                    draw.Invoke(Game, new object[] { Time });
            }
        }

        public T WaitFor<T>(int maxFrames = 120) where T : GameScreen
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (Screens.GetScreens().Any(s => s is T && !s.IsExiting) && Top is T)
                    return (T)Top;
                Step(1);
            }
            throw new Xunit.Sdk.XunitException("No " + typeof(T).Name + " on top, but: " + Describe());
        }

        public string Describe()
        {
            return string.Join(", ", Screens.GetScreens().Select(s => s.GetType().Name + ":" + s.ScreenState));
        }

        // Replaces every screen with the given ones, controlled by player one.
        public void Reset(params GameScreen[] screens)
        {
            foreach (GameScreen screen in Screens.GetScreens())
                Screens.RemoveScreen(screen);
            Screens.IsGamePaused = false;
            foreach (GameScreen screen in screens)
                Screens.AddScreen(screen, PlayerIndex.One);
            Step(2);
        }

        // Replaces every screen with the site and waits until it is the screen that gets the input.
        public GameplayScreen Play(int site)
        {
            Reset(new GameplayScreen(site));
            return WaitFor<GameplayScreen>();
        }

        // Presses the keys for one frame, as newly down, on the screen that gets the input.
        public void Press(params Keys[] keys)
        {
            Input(keys, new Keys[0]);
        }

        public void Input(Keys[] current, Keys[] last)
        {
            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(current);
            input.LastKeyboardStates[0] = new KeyboardState(last);
            Top.HandleInput(input, Time);
        }

        // Selects a menu entry through the handlers the menu wires to it.
        public void Select(GameScreen menu, string textStart)
        {
            MenuEntry entry = Field<System.Collections.Generic.List<MenuEntry>>(menu, "_menuEntries")
                .First(e => e.Text.StartsWith(textStart));
            entry.OnSelectEntry(PlayerIndex.One);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)FieldOf(target, name).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            FieldOf(target, name).SetValue(target, value);
        }

        // The named instance field, private ones of base classes included.
        static FieldInfo FieldOf(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void SetStatic(Type type, string name, object value)
        {
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        public void Dispose()
        {
            Game.Dispose();
            try { Directory.Delete(DataHome, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
