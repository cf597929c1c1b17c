/*
 * Keeps the Game passed to its constructor and offers an Initialise step whose body is empty, so
 * creating and initialising it has no effect beyond storing that reference.
 */
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhysicsDemolition
{
    public class Engine
    {
        Game _game;

        public Engine(Game game)
        {
            _game = game;
        }

        public void Initialise()
        {
            // We have nothing here, but you could do general game wide init here.
        }
    }
}
