/*
 * Computes a pop-in bounce from a countdown: small and faint at first, then overshooting to 1.1,
 * dipping to 0.9 and settling at full size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public static class AnimationHelper
    {

        public static void GetBounce_AlphaAndScale(float timeRemaining, float totalTime, ref byte drawAlpha, ref Vector2 scale)
        {


            float elapsedTime = totalTime - timeRemaining;

            // Elapsed time is split into sevenths of totalTime. For example, totalTime 0.7 and
            // timeRemaining 0.4 give 0.3 elapsed and frame 3, so scale 1.1. Once timeRemaining
            // reaches zero the frame is 7 and scale is back to 1.
            float timePerFrame = totalTime /7;

        int frameIndex =(int)( elapsedTime / timePerFrame);

        if (frameIndex <= 1)
        {

            // Alpha is scaled from the value passed in, so the fade compounds unless callers pass
            // the full alpha on each call. Frames 3 and later leave alpha as it was passed.
            drawAlpha = (byte)(drawAlpha*.4f);
            scale = new Vector2(.4f, .4f);
            return;
        }

        else if (frameIndex == 2)
        {
            drawAlpha = (byte)(drawAlpha*.8f);
            scale = new Vector2(.6f, .6f);
            return;
        }

        else if (frameIndex == 3 || frameIndex == 4)
        {
            scale = new Vector2(1.1f, 1.1f);
            return;
        }

        else if (frameIndex == 5 || frameIndex == 6)
        {
            scale = new Vector2(.9f, .9f);
            return;
        }

        else
        {
            scale = new Vector2(1, 1);
            return;
        }
 
        }








    }
}
