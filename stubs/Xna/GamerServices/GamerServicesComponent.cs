/*
 * Stand-in for the XNA component that pumps the gamer services; there is nothing to pump.
 */
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
