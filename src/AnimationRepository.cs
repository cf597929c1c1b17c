/*
 * Stores a fixed table of expression-change animation strips and finds the one matching a
 * requested change. Each strip is keyed by a from-state, a to-state, a colour string and a
 * shape/configuration string. Initialise must run before LoadContent, because LoadContent adds to
 * the list that Initialise creates. LoadContent fills the table and then initialises every strip.
 * GetAnimationStrip folds grid-style configuration strings onto the "1x1" entries and then returns
 * the first strip whose four keys all match, or null when none does.
 */
using System.Collections.Generic;

namespace PhysicsDemolition
{
    /// <summary>
    /// Lookups scan the list in insertion order, so the order of the Add calls in LoadContent
    /// decides which strip wins if two ever share all four keys.
    /// </summary>
    public class AnimationRepository
    {
        /// <summary>
        /// Stays null until Initialise runs; calling LoadContent or GetAnimationStrip before that
        /// throws a NullReferenceException.
        /// </summary>
        private List<AnimationStrip> _animationStrips;

        /// <summary>
        /// Replaces any existing list with an empty one, so calling this again after LoadContent
        /// discards every loaded strip until LoadContent runs again.
        /// </summary>
        public void Initialise()
        {
            _animationStrips = new List<AnimationStrip>();
        }

        /// <summary>
        /// Each call appends the whole table again. A second call leaves duplicates, but lookups
        /// still return the first copy of each key.
        /// </summary>
        public void LoadContent()
        {
            // The Frames = { ... } syntax is a collection initializer: it calls Add on the Frames
            // collection that AnimationStrip already holds, so that collection must exist once the
            // strip is constructed. This red pyramid strip lists 21 frames, the Scream01 to
            // Scream05 run four times over, then ends on Scream00. It plays a single cycle of 2.5
            // seconds with no looping.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.Idle,
                    Key_StateTo = ExpressionState.AlarmedDueToHit,
                    Key_ImageColorString = "Red",
                    Key_ImageConfigString = "Pyramid",
                    Frames =
                    {
                        {"TriangleRed-Scream01"},
                        {"TriangleRed-Scream02"},
                        {"TriangleRed-Scream03"},
                        {"TriangleRed-Scream04"},
                        {"TriangleRed-Scream05"},
                        {"TriangleRed-Scream01"},
                        {"TriangleRed-Scream02"},
                        {"TriangleRed-Scream03"},
                        {"TriangleRed-Scream04"},
                        {"TriangleRed-Scream05"},
                        {"TriangleRed-Scream01"},
                        {"TriangleRed-Scream02"},
                        {"TriangleRed-Scream03"},
                        {"TriangleRed-Scream04"},
                        {"TriangleRed-Scream05"},
                        {"TriangleRed-Scream01"},
                        {"TriangleRed-Scream02"},
                        {"TriangleRed-Scream03"},
                        {"TriangleRed-Scream04"},
                        {"TriangleRed-Scream05"},
                        {"TriangleRed-Scream00"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 2.5f,
                });

            // Lists the same two frames as the Flying-to-Idle strip below, in reverse order, so
            // entering and leaving the flying expression mirror each other.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.Idle,
                    Key_StateTo = ExpressionState.HappyDueToFlying,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "1x1",
                    Frames =
                    {
                        {"TealNorm1x1_to_Fly02"},
                        {"TealNorm1x1_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.35f,
                });

            // Reverse of the Idle-to-Flying strip above, ending on the Fly02 image that strip
            // starts from.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.HappyDueToFlying,
                    Key_StateTo = ExpressionState.Idle,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "1x1",
                    Frames =
                    {
                        {"TealNorm1x1_to_Fly01"},
                        {"TealNorm1x1_to_Fly02"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.35f,
                });

            // Plays the six-frame sequence Bomb01, Bomb02, Bomb01, Bomb03, Bomb04, Bomb03, with
            // CycleCount requesting nine cycles of 0.25 seconds each rather than an endless loop.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.Idle,
                    Key_StateTo = ExpressionState.FearOfBomb,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "1x1",
                    Frames =
                    {
		                {"TealNorm1x1_to_Bomb01"},
		                {"TealNorm1x1_to_Bomb02"},
		                {"TealNorm1x1_to_Bomb01"},
		                {"TealNorm1x1_to_Bomb03"},
		                {"TealNorm1x1_to_Bomb04"},
		                {"TealNorm1x1_to_Bomb03"},
	                },
                    InfiniteRepeats = false,
                    CycleCount = 9,
                    CycleDuration = 0.25f,
                });

            // Jumps straight from the bomb-fear look to flying with a single frame, so no
            // fear-to-idle step is needed on the way.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.FearOfBomb,
                    Key_StateTo = ExpressionState.HappyDueToFlying,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "1x1",
                    Frames =
                    {
                        {"TealBomb1x1_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.25f,
                });

            // The only kind of strip here with InfiniteRepeats set, so the victory expression
            // keeps cycling. Repeated entries hold an image for more slots of the 0.66-second
            // cycle: Victory01 and Victory04 appear twice each in a row, Victory02 three times.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.HappyDueToBelowThreshold,
                    Key_StateTo = ExpressionState.HappyDueToLevelComplete,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "1x1",
                    Frames =
                    {
                        {"TealWin1x1_to_Victory01"},
                        {"TealWin1x1_to_Victory01"},
                        {"TealWin1x1_to_Victory02"},
                        {"TealWin1x1_to_Victory02"},
                        {"TealWin1x1_to_Victory02"},
                        {"TealWin1x1_to_Victory01"},
                        {"TealWin1x1_to_Victory03"},
                        {"TealWin1x1_to_Victory04"},
                        {"TealWin1x1_to_Victory04"},
                        {"TealWin1x1_to_Victory03"},
                    },
                    InfiniteRepeats = true,
                    CycleCount = 1,
                    CycleDuration = 0.66f,
                });

            // The pyramid shape uses a single frame for the flying transition, and the reverse
            // strip below uses that same frame.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.Idle,
                    Key_StateTo = ExpressionState.HappyDueToFlying,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Pyramid",
                    Frames =
                    {
                        {"TealNormPyramid_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.25f,

                });

            // Shares its one frame with the Idle-to-Flying pyramid strip, so leaving flying shows
            // the same image as entering it.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.HappyDueToFlying,
                    Key_StateTo = ExpressionState.Idle,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Pyramid",
                    Frames =
                    {
                        {"TealNormPyramid_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.25f,

                });

            // Same six-frame fear pattern and nine 0.25-second cycles as the teal "1x1" strip,
            // using pyramid images.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.Idle,
                    Key_StateTo = ExpressionState.FearOfBomb,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Pyramid",
                    Frames =
                    {
		                {"TealNormPyramid_to_Bomb01"},
		                {"TealNormPyramid_to_Bomb02"},
		                {"TealNormPyramid_to_Bomb01"},
		                {"TealNormPyramid_to_Bomb03"},
		                {"TealNormPyramid_to_Bomb04"},
		                {"TealNormPyramid_to_Bomb03"},
	                },
                    InfiniteRepeats = false,
                    CycleCount = 9,
                    CycleDuration = 0.25f,
                });

            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.FearOfBomb,
                    Key_StateTo = ExpressionState.HappyDueToFlying,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Pyramid",
                    Frames =
                    {
                        {"TealBombPyramid_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.25f,
                });

            // Pyramid copy of the looping victory strip, with the same frame order and the same
            // 0.66-second cycle.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.HappyDueToBelowThreshold,
                    Key_StateTo = ExpressionState.HappyDueToLevelComplete,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Pyramid",
                    Frames =
                    {
                        {"TealWinPyramid_to_Victory01"},
                        {"TealWinPyramid_to_Victory01"},
                        {"TealWinPyramid_to_Victory02"},
                        {"TealWinPyramid_to_Victory02"},
                        {"TealWinPyramid_to_Victory02"},
                        {"TealWinPyramid_to_Victory01"},
                        {"TealWinPyramid_to_Victory03"},
                        {"TealWinPyramid_to_Victory04"},
                        {"TealWinPyramid_to_Victory04"},
                        {"TealWinPyramid_to_Victory03"},
                    },
                    InfiniteRepeats = true,
                    CycleCount = 1,
                    CycleDuration = 0.66f,
                });


            // The circle shape has flying, bomb-to-flying and victory strips but no
            // Idle-to-FearOfBomb strip, so that lookup for "Teal"/"Circle" returns null.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.Idle,
                    Key_StateTo = ExpressionState.HappyDueToFlying,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Circle",
                    Frames =
                    {
                        {"TealNormCircle_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.25f,

                });

            // Reuses the single Idle-to-Flying circle frame for the way back to idle.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.HappyDueToFlying,
                    Key_StateTo = ExpressionState.Idle,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Circle",
                    Frames =
                    {
                        {"TealNormCircle_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.25f,

                });

            // Single-frame exit from the bomb-fear look for circles, matching the "1x1" and
            // pyramid versions.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.FearOfBomb,
                    Key_StateTo = ExpressionState.HappyDueToFlying,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Circle",
                    Frames =
                    {
                        {"TealBombCircle_to_Fly01"},
                    },
                    InfiniteRepeats = false,
                    CycleCount = 1,
                    CycleDuration = 0.25f,
                });

            // Circle copy of the looping victory strip.
            _animationStrips.Add(
                new AnimationStrip()
                {
                    Key_StateFrom = ExpressionState.HappyDueToBelowThreshold,
                    Key_StateTo = ExpressionState.HappyDueToLevelComplete,
                    Key_ImageColorString = "Teal",
                    Key_ImageConfigString = "Circle",
                    Frames =
                    {
                        {"TealWinCircle_to_Victory01"},
                        {"TealWinCircle_to_Victory01"},
                        {"TealWinCircle_to_Victory02"},
                        {"TealWinCircle_to_Victory02"},
                        {"TealWinCircle_to_Victory02"},
                        {"TealWinCircle_to_Victory01"},
                        {"TealWinCircle_to_Victory03"},
                        {"TealWinCircle_to_Victory04"},
                        {"TealWinCircle_to_Victory04"},
                        {"TealWinCircle_to_Victory03"},
                    },
                    InfiniteRepeats = true,
                    CycleCount = 1,
                    CycleDuration = 0.66f,
                });

            // Strips are initialised only after every Add above has run, so each strip's
            // Initialise sees its complete Frames list and timing values.
            foreach (var animationStrip in _animationStrips)
            {
                animationStrip.Initialise();
            }
        }

        /// <summary>
        /// Returns the first stored strip whose four keys match, or null, so callers must handle a
        /// missing combination. The string keys use ==, which compares ordinally and
        /// case-sensitively, so "teal" does not match "Teal".
        /// </summary>
        public AnimationStrip GetAnimationStrip(
                ExpressionState key_StateFrom,
                ExpressionState key_StateTo,
                string key_ImageColorString,
                string key_ImageConfigString)
        {
            // Any configuration whose second character is 'x' maps to the "1x1" strips. For
            // example, "2x3" and "3x1" both become "1x1", while "Pyramid" (second character 'y')
            // and "Circle" (second character 'i') stay unchanged. Substring throws for a null
            // string or one shorter than two characters. The colour key is not normalised.
            if (key_ImageConfigString.Substring(1, 1) == "x")
            {
                key_ImageConfigString = "1x1";
            }

            // A linear scan is used, so the cost grows with the number of strips, and insertion
            // order breaks any ties.
            foreach (var animationStrip in this._animationStrips)
            {
                if (animationStrip.Key_StateFrom == key_StateFrom &&
                    animationStrip.Key_StateTo == key_StateTo &&
                    animationStrip.Key_ImageColorString == key_ImageColorString &&
                    animationStrip.Key_ImageConfigString == key_ImageConfigString)
                {
                    return animationStrip;
                }
            }

            // Reached when no strip matches all four keys, including pairs of states with no strip
            // at all, such as Idle to HappyDueToLevelComplete.
            return null;
        }
    }
}
