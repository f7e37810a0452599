using System.Linq;
using Microsoft.Xna.Framework;

namespace TeltaNex.Core
{
    public abstract class MouseInputHandlerBase
    {
        //Cursor
        public bool CursorVisible;
        /// <summary>
        /// Created lazily on first visible render, so the texture loads only if the cursor is ever
        /// shown.
        /// </summary>
        private TexturedScreenQuad iCursorQuad = null;

        //Used to correct for mouse pointer offset in quad, and mouse pointer offset from actual mouse position.
        private Vector2 iOffset = new Vector2();
        private Vector2 iViewportPosition = new Vector2();

        protected MouseInputHandlerBase()
        {
        }

        public void renderCursor()
        {
            if (!CursorVisible) return;

            if (iCursorQuad == null)
            {
                iCursorQuad = new TexturedScreenQuad();
                iCursorQuad.setTexture("Textures/mouse_cursor_01", true);

                //Cursor is off-axis in default quad, so compensate
                iOffset.X = (int)(iCursorQuad.Width / 2.0f);
                iOffset.Y = (int)(iCursorQuad.Height / 2.0f);
            }

            iViewportPosition.X = Globals.CurrentMouseState.X - iOffset.X;
            iViewportPosition.Y = Globals.CurrentMouseState.Y - iOffset.Y;

            iCursorQuad.Position.set(iViewportPosition);
            // The quad must rebuild after a position change or it draws at its old place.
            iCursorQuad.flagForRebuild();

            iCursorQuad.render(Matrix.Identity);
        }

        //Input Functions
        public abstract void mouseMove(SimpleMouseState aMouseState, bool aWindowHasFocus);
    }
}
