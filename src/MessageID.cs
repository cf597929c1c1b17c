/*
 * Identifies tutorial pages, and in the same file defines the mouse buttons. The six Introduction
 * values come before NoDemolish, so values 0 to 5 are the learn-button pages and 6 is the gameplay
 * prompt.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// The message ID has a type for
    /// each possible in-game level tutorial page.
    /// 
    /// The first six are shown before a level's contents
    /// have been declared and are associated with a
    /// learn button.  The last one is triggered
    /// during gameplay if a weapon is fired and there's
    /// nothing destructible to hit.
    /// </summary>
    public enum MessageID
    {
        IntroductionBomb,
        IntroductionRope,
        IntroductionPickup,
        IntroductionDisint,
        IntroductionNoDemolish,
        IntroductionFlora,
        /// <summary>
        /// Kept last. Inserting a value before it would shift its number and split the run of
        /// Introduction pages.
        /// </summary>
        NoDemolish
    }
}

namespace PhysicsDemolition
{
    /// <summary>
    /// Enumeration of mouse buttons.
    /// </summary>
    public enum MouseButtons
    {
        /// <summary>
        /// Five buttons numbered 0 to 4. The trailing comma after ExtraButton2 is allowed and adds
        /// no value.
        /// </summary>
        LeftButton,
        MiddleButton,
        RightButton,
        ExtraButton1,
        ExtraButton2,
    }
}
