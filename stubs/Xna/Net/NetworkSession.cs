/*
 * Stand-in for an XNA network session. There is no networking here, so no session is ever made;
 * the type exists for the parameters that take one (and get null).
 */
namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession
    {
        private NetworkSession()
        {
        }
    }
}
