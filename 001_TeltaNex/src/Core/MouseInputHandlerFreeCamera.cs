using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TeltaNex.Core
{
    /// <summary>
    /// Left drag rotates, right drag zooms along forward, both buttons pan.
    /// </summary>
    public class MouseInputHandlerFreeCamera : MouseInputHandlerBase
    {
        private float iZoomDistPerPixel = 0.7f; //distance to move camera in direction of forward vector per pixel of mouse movement.
        private float iPanDistPerPixel = 0.4f; //distance to move camera in direction of right vector per pixel of mouse movement.
        /// <summary>
        /// One degree per pixel in radians.
        /// </summary>
        private float iRotDistPerPixel = ((float)Math.PI / 180.0f) * 1.0f; //angle to rotate camera per pixel of mouse movement.
        private Vector2 iPreviousMousePosition = new Vector2(0.0f, 0.0f);
        private bool iFirstMouseMove = true;
        Vector2 iMouseDelta = new Vector2();

        public MouseInputHandlerFreeCamera()
        {
        }

        public float ZoomDistPerPixel { get { return iZoomDistPerPixel; } set { iZoomDistPerPixel = value; } }
        public float PanDistPerPixel { get { return iPanDistPerPixel; } set { iPanDistPerPixel = value; } }
        public float RotationDistancePerPixel { get { return iRotDistPerPixel; } set { iRotDistPerPixel = value; } }

        //Input Functions
        public override void mouseMove(SimpleMouseState aMouseState, bool aWindowHasFocus)
        {
            //set prev position first, because there's no delta for iPreviousPosition - aMouseState for frame 1
            if (iFirstMouseMove)
            {
                iPreviousMousePosition.X = aMouseState.X;
                iPreviousMousePosition.Y = aMouseState.Y;
                iFirstMouseMove = false;
                return;
            }

            // Without focus the previous position still updates below, so regaining focus does not
            // cause a jump.
            if (aWindowHasFocus && Globals.CurrentCameraRig.Camera.LocalTransform != null)
            {
                iMouseDelta.X = (aMouseState.X - iPreviousMousePosition.X);
                iMouseDelta.Y = (aMouseState.Y - iPreviousMousePosition.Y);

                if (aMouseState.LeftButton == ButtonState.Pressed)
                {
                    if (aMouseState.RightButton == ButtonState.Pressed)
                    {
                        //Pan along camera right vector and local up vector
                        Matrix cameraMatrix = Globals.CurrentCameraRig.Camera.LocalTransform.RotationMatrix;
                        // Screen Y grows downward, so it is negated to move up when dragging up.
                        float yDist = iMouseDelta.Y * -iPanDistPerPixel;
                        Vector3 upMovement = cameraMatrix.Up * yDist;
                        float xDist = iMouseDelta.X * iPanDistPerPixel;
                        Vector3 rightMovement = cameraMatrix.Right * xDist;
                        Globals.CurrentCameraRig.Camera.LocalTransform.Position += upMovement + rightMovement;
                    }
                    else
                    {
                        //Rotate around world up, and this camera's local right
                        float verticalTurnAngle = iMouseDelta.X * -iRotDistPerPixel;
                        float horizontalTurnAngle = iMouseDelta.Y * -iRotDistPerPixel;
                        Globals.CurrentCameraRig.Camera.LocalTransform.rotateOnAxis(Vector3.Up, verticalTurnAngle);
                        // Pitch uses the right vector after the yaw is applied, so rotation order
                        // matters.
                        Globals.CurrentCameraRig.Camera.LocalTransform.rotateOnAxis(Globals.CurrentCameraRig.Camera.LocalTransform.RotationMatrix.Right, horizontalTurnAngle);
                    }
                }
                else if (aMouseState.RightButton == ButtonState.Pressed)
                {
                    //Move along forward vector
                    Vector3 movement = Globals.CurrentCameraRig.Camera.LocalTransform.RotationMatrix.Forward;
                    float dist = iMouseDelta.Y * iZoomDistPerPixel;
                    movement *= dist;
                    // Subtracted, so dragging down (positive Y delta) moves backward.
                    Globals.CurrentCameraRig.Camera.LocalTransform.Position -= movement;
                }
            }

            iPreviousMousePosition.X = aMouseState.X;
            iPreviousMousePosition.Y = aMouseState.Y;
        }
    }
}
