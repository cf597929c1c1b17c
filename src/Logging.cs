/*
 * Holds debug helpers, including a keyboard check that gives a place to stop the debugger while D
 * is held.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PhysicsDemolition
{
    static class Logging
    {
        public static void WriteLine(string format, params object[] arg)
        {
        }

        public static void ForDebugPressD()
        {
            // Usage: call this whereever you like, and switch a breakpoint on with the first line inside.

            if (Keyboard.GetState().IsKeyDown(Keys.D))
            {
                // These two statements only give the debugger a line to stop on and change no game
                // state.
                int codeHere = 0;
                codeHere += 1;
            }
        }
    }
}
