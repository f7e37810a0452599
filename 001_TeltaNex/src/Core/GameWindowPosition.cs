/*
 * Holds a point in a fixed 800x600 design layout and maps it to and from viewport pixels, with
 * (400,300) as the layout centre. notifyScreenResize reads the current viewport and caches a
 * half-size and a scale factor in statics that every instance shares. It must run after each
 * viewport change and before any conversion, or the mappings use stale values. toViewportPosition
 * and fromViewportPosition are inverses of each other. On each call, both read the television type
 * from Globals.CurrentViewportSettings. In widescreen mode they scale by that object's
 * GameWindowScaleFactor instead of the cached factor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TeltaNex.Core;

namespace TeltaNex.Core
{
    public class GameWindowPosition
    {
        /// <summary>
        /// Until notifyScreenResize runs, the half sizes stay zero, so conversions centre the
        /// layout on the viewport origin instead of its middle.
        /// </summary>
        private static float sHalfWidth;
        private static float sHalfHeight;
        /// <summary>
        /// Starting at 1 makes the unscaled branches run before the first resize notification.
        /// </summary>
        private static float sScaleFactor = 1.0f;

        /// <summary>
        /// Stored in design-layout units, not pixels.
        /// </summary>
        private Vector2 iPos = new Vector2();
        
        public GameWindowPosition()
        {
        }

        public GameWindowPosition(float aX, float aY)
        {
            set(aX, aY);
        }

        public float X
        {
            get
            {
                return iPos.X;
            }
            set
            {
                iPos.X = value;
            }
        }

        public float Y
        {
            get
            {
                return iPos.Y;
            }
            set
            {
                iPos.Y = value;
            }
        }

        /// <summary>
        /// Vector2 is a struct, so this copies the value and later changes to aRHS do not affect
        /// this position.
        /// </summary>
        public void set(Vector2 aRHS) 
        {
            iPos = aRHS;
        }

        public void set(float aX, float aY) 
        {
            iPos.X = aX; 
            iPos.Y = aY;
        }

        public Vector2 Position
        {
            get { return iPos; }
            set { iPos = value; }
        }

        /// <summary>
        /// Globals.CurrentGraphicsDeviceManager must already be assigned, since every value here
        /// comes from its device's viewport.
        /// </summary>
        public static void notifyScreenResize()
        {
            float v_width_to_height_ratio;

            v_width_to_height_ratio =  (float)Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width / (float)Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height;

            // The side that is short for the 4:3 layout sets the scale: a 1280x720 viewport gives
            // 720/600 = 1.2 and a 750x600 one 750/800, so the layout fits without clipping.
            if (v_width_to_height_ratio > (800.0f / 600.0f))
            {
                sScaleFactor = ((float)Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height / 600);
            }
            else
            {
                sScaleFactor = ((float)Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width / 800);
            }

            // The half sizes are the viewport centre, which both conversions use as the pixel
            // origin for layout point (400,300).
            sHalfWidth = ((float)Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width / 2);
            sHalfHeight = ((float)Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height / 2);
        }

        /// <summary>
        /// Both modes put the layout centre (400,300) at the viewport centre; widescreen scales by
        /// GameWindowScaleFactor, otherwise by sScaleFactor. Example: 1280x720 standard, design
        /// (500,300) maps to 640 + 100*1.2 = 760.
        /// </summary>
        public void toViewportPosition(ref Vector2 aOut)
        {
            if (
                (Globals.CurrentViewportSettings.CurrentTelevisionType == ViewportSettings.TelevisionType.TelevisionTypeWidescreen)
               )
            {
                aOut.X = ((iPos.X - 400.0f) * Globals.CurrentViewportSettings.GameWindowScaleFactor) + sHalfWidth;
                aOut.Y = ((iPos.Y - 300.0f) * Globals.CurrentViewportSettings.GameWindowScaleFactor) + sHalfHeight;
            }
            else
            {
                // A scale of exactly 1 needs no multiply; only the centre offset is applied.
                if (sScaleFactor == 1.0f)
                {
                    aOut.X = sHalfWidth + (iPos.X - 400.0f);
                    aOut.Y = sHalfHeight + (iPos.Y - 300.0f);
                }
                else
                {
                    aOut.X = (sHalfWidth + (iPos.X - 400.0f) * sScaleFactor);
                    aOut.Y = (sHalfHeight + (iPos.Y - 300.0f) * sScaleFactor);
                }
            }
        }

        /// <summary>
        /// Subtracts the viewport centre, divides by the scale toViewportPosition multiplied by,
        /// and adds back (400,300); with a 1280x720 standard viewport, pixel x 760 gives
        /// (760-640)/1.2+400 = 500.
        /// </summary>
        public void fromViewportPosition(Vector2 aVPPos)
        {
            if (
                (Globals.CurrentViewportSettings.CurrentTelevisionType == ViewportSettings.TelevisionType.TelevisionTypeWidescreen)
               )
            {
                iPos.X = ((aVPPos.X - sHalfWidth) / Globals.CurrentViewportSettings.GameWindowScaleFactor) + 400.0f;
                iPos.Y = ((aVPPos.Y - sHalfHeight) / Globals.CurrentViewportSettings.GameWindowScaleFactor) + 300.0f;
            }
            else
            {
                // Uses the same exact test as toViewportPosition, so both directions always pick
                // matching branches for one scale.
                if (sScaleFactor == 1.0f)
                {
                    X = (aVPPos.X - sHalfWidth) + 400.0f;
                    Y = (aVPPos.Y - sHalfHeight) + 300.0f;
                }
                else
                {
                    X = (((aVPPos.X - sHalfWidth) / sScaleFactor) + 400.0f);
                    Y = (((aVPPos.Y - sHalfHeight) / sScaleFactor) + 300.0f);
                }
            }
        }
    }
}
