/*
 * Turns vertical mouse movement into rotation of a Transform3D about one of its own axes, chosen
 * by the held button: left uses the Right axis, middle the Up axis and right the Forward axis.
 * Each call measures the pointer against the position stored on the previous call, and the very
 * first call only stores it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace TeltaNex.Core
{
    public class MouseInputHandlerFreeRotate : MouseInputHandlerBase
    {
        #region Private Members

        private Transform3D iTransform;
        /// <summary>
        /// Multiplier from pixels of vertical movement to rotation amount; a 10 pixel move gives 10
        /// × 0.017453292 ≈ 0.1745.
        /// </summary>
        private float iRotDistPerPixel = 0.017453292f;
        private Vector2 iPreviousMousePosition = new Vector2(0.0f, 0.0f);
        private bool iFirstMouseMove = true;

        private Vector2 iMouseDelta = new Vector2();

        #endregion

        #region Public Functions/Properties

        public MouseInputHandlerFreeRotate(Transform3D aTransform)
        {
            iTransform = aTransform;
        }

        public float RotationDistancePerPixel
        {
            get
            {
                return (iRotDistPerPixel);
            }
            set
            {
                iRotDistPerPixel = value;
            }
        }

        public override void mouseMove(SimpleMouseState aMouseState, bool aWindowHasFocus)
        {
            if (iFirstMouseMove)
            {
                iPreviousMousePosition.X = aMouseState.X;
                iPreviousMousePosition.Y = aMouseState.Y;
                iFirstMouseMove = false;
                return;
            }

            if (aWindowHasFocus &&
                (iTransform != null))
            {
                iMouseDelta.X = aMouseState.X - iPreviousMousePosition.X;
                iMouseDelta.Y = aMouseState.Y - iPreviousMousePosition.Y;

                // Buttons are tested in this order, so with left and right held together only the
                // Right axis turns; horizontal movement never rotates.
                if (aMouseState.LeftButton == ButtonState.Pressed)
                {
                    float rot = iMouseDelta.Y * iRotDistPerPixel;
                    iTransform.rotateOnAxis(iTransform.RotationMatrix.Right, rot);
                }
                else if (aMouseState.MiddleButton == ButtonState.Pressed)
                {
                    float rot = iMouseDelta.Y * iRotDistPerPixel;
                    iTransform.rotateOnAxis(iTransform.RotationMatrix.Up, rot);
                }
                else if (aMouseState.RightButton == ButtonState.Pressed)
                {
                    float rot = iMouseDelta.Y * iRotDistPerPixel;
                    iTransform.rotateOnAxis(iTransform.RotationMatrix.Forward, rot);
                }
            }
            // Stored even without focus or a transform, so the first move after focus returns
            // measures from the last seen position instead of jumping.
            iPreviousMousePosition.X = aMouseState.X;
            iPreviousMousePosition.Y = aMouseState.Y;
        }

        #endregion
    }
}
