/*
 * Draws a counter as a vertical bar that fills upward. Each value change resizes a screen quad
 * against a fixed bottom edge and crops its texture to match, so the bar starts empty because
 * Value begins at 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Entities;

namespace Game_01
{
    //================================================================

    public class GameplayConsecHitBar : GameplayCounterBase
    {
        private EntityScreenQuad iScreenQuad;
        private float iMaxHeight;
        private float iBaseY;

        public GameplayConsecHitBar(EntityScreenQuad aScreenQuad)
        {
            iScreenQuad = aScreenQuad;
            iMaxHeight = iScreenQuad.Data.ScreenQuad.Height;
            iBaseY = iScreenQuad.Data.ScreenQuad.Position.Y + iMaxHeight;

            iBaseY += 1;

            updateDisplay();
        }

        public override void updateDisplay()
        {
            // Fill fraction: e.g. Value 50 of Maximum 100 gives 0.5. With a 100-pixel quad the bar
            // becomes 50 high, its top moves to base minus 50, and the texture rect shows only its
            // lower half.
            float lScale = (float)Value / Maximum;

            iScreenQuad.Data.ScreenQuad.Height = (int)(iMaxHeight * lScale);
            iScreenQuad.Data.ScreenQuad.Position.Y = iBaseY - iScreenQuad.Data.ScreenQuad.Height;

            iScreenQuad.Data.ScreenQuad.TextureRect.Top = 1 - lScale;
            iScreenQuad.Data.ScreenQuad.TextureRect.Height = lScale;
        }
    }
}
