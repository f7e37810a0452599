/*
 * Moves the global camera rig's camera by changing its local transform according to mouse
 * movement. With both buttons held it pans along the camera's up and right axes; with only the
 * right button held it moves along the forward axis. Each call measures the movement from the
 * position stored on the previous call, then stores the new position. The first call only records
 * a starting position. Without window focus the movement is ignored but the position is still
 * stored, so regaining focus does not cause a jump.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TeltaNex.Util;
using TeltaNex.Core;

namespace TeltaNex.Core
{
    public class MouseInputHandlerCamera2D : MouseInputHandlerBase
    {
        /// <summary>
        /// Scale factors from pixels of mouse movement to world units; the rotation rate is one
        /// degree in radians per pixel.
        /// </summary>
        private float iZoomDistPerPixel = 0.7f;
        private float iPanDistPerPixel = 0.4f;
        private float iRotDistPerPixel = MathHelper.Pi / 180.0f;
        private Vector2 iPreviousMousePosition = new Vector2(0.0f, 0.0f);
        /// <summary>
        /// The first call has no earlier position, so it only records one instead of measuring
        /// movement from (0, 0).
        /// </summary>
        private bool iFirstMouseMove = true;
        private Vector2 iMouseDelta = new Vector2();


        public MouseInputHandlerCamera2D()
            : base()
        {
        }

        public float ZoomDistPerPixel
        {
            get { return iZoomDistPerPixel; }
            set { iZoomDistPerPixel = value; }
        }

        public float PanDistPerPixel
        {
            get { return iPanDistPerPixel; }
            set { iPanDistPerPixel = value; }
        }

        public float RotationDistancePerPixel
        {
            get { return iRotDistPerPixel; }
            set { iRotDistPerPixel = value; }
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

            if (aWindowHasFocus)
            {
                if (Globals.CurrentCameraRig.Camera.LocalTransform != null)
                {
                    // Movement in pixels since the last call; going from (100, 50) to (110, 45)
                    // gives (10, -5).
                    iMouseDelta.X = aMouseState.X - iPreviousMousePosition.X;
                    iMouseDelta.Y = aMouseState.Y - iPreviousMousePosition.Y;

                    if (aMouseState.LeftButton == ButtonState.Pressed)
                    {
                        // Panning needs both buttons; the left button alone does nothing.
                        if (aMouseState.RightButton == ButtonState.Pressed)
                        {
                            // Get camera's rotation matrix...
                            Matrix lCamRotMatrix = Globals.CurrentCameraRig.Camera.LocalTransform.RotationMatrix;

                            // Calculate amount to move up...
                            float lDistUp = iMouseDelta.Y * -iPanDistPerPixel;
                            // Screen Y grows downward, so the sign is flipped: a delta Y of -5 at
                            // 0.4 per pixel moves the camera 2 units up.
                            Vector3 lVDistUp = lCamRotMatrix.Up * lDistUp;

                            // Calculate amount to move right...
                            float lDistRight = iMouseDelta.X * iPanDistPerPixel;
                            // A delta X of 10 at 0.4 per pixel moves the camera 4 units right.
                            Vector3 lVDistRight = lCamRotMatrix.Right * lDistRight;

                            // Update position...
                            Globals.CurrentCameraRig.Camera.LocalTransform.Position
                                = Globals.CurrentCameraRig.Camera.LocalTransform.Position + lVDistUp + lVDistRight;
                        }
                    }
                    else
                    {
                        if (aMouseState.RightButton == ButtonState.Pressed)
                        {
                            // Calculate amount to zoom...
                            Vector3 lVDistForward = Globals.CurrentCameraRig.Camera.LocalTransform.RotationMatrix.Forward;

                            // A delta Y of 10 at 0.7 per pixel gives 7 units.
                            float lDistForward = iMouseDelta.Y * iZoomDistPerPixel;

                            lVDistForward = lVDistForward * lDistForward;

                            // The forward step is subtracted, so moving the mouse down moves the
                            // camera against its forward vector and moving it up moves it forward.
                            Globals.CurrentCameraRig.Camera.LocalTransform.Position
                                = Globals.CurrentCameraRig.Camera.LocalTransform.Position
                                - lVDistForward;
                        }
                    }

                }
            }

            // Stored on every call after the first, whatever the focus or buttons, so the next
            // delta is always measured from the latest position.
            iPreviousMousePosition.X = aMouseState.X;
            iPreviousMousePosition.Y = aMouseState.Y;
            
        }
    }
}
