/*
 * A mouse handler that moves nothing: each call only stores the latest mouse position and, on the
 * first call, clears the first-move flag, whatever the focus or button state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TeltaNex.Core
{
    public class MouseInputHandlerDefault : MouseInputHandlerBase
    {
        private Vector2 iPreviousMousePosition = new Vector2(0.0f, 0.0f);
        private bool iFirstMouseMove = true;

        public MouseInputHandlerDefault()
            : base()
        {
        }
        
        public override void mouseMove(SimpleMouseState aMouseState, bool aWindowHasFocus)
        {
            iPreviousMousePosition.X = aMouseState.X;
            iPreviousMousePosition.Y = aMouseState.Y;

            if (iFirstMouseMove)
            {
                iFirstMouseMove = false;
            }
        }
    }
}
