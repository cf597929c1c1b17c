/*
 * Stand-in for XNA gamer profiles. No gamer is ever signed in: SignedInGamers is always empty and
 * nothing outside this assembly can make a gamer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection();

        internal Gamer()
        {
        }

        /// <summary>The gamers signed in on this machine: none.</summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return _signedInGamers; }
        }
    }

    /// <summary>A gamer signed in on this machine (never made).</summary>
    public sealed class SignedInGamer : Gamer
    {
        private SignedInGamer()
        {
        }
    }

    /// <summary>The signed-in gamers: always empty.</summary>
    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection()
            : base(new List<SignedInGamer>())
        {
        }
    }
}
