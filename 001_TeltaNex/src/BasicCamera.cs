/*
 * Holds the camera's clip planes, field of view and two transforms, and builds the view and
 * projection matrices from the world transform. The view matrix looks from the world position
 * toward a point one unit along the rotation's forward vector, with the rotation's up vector as
 * up. The projection reads the aspect ratio from the current graphics device's viewport, so it can
 * only be read once that device exists. reset touches only the local transform: it places it on
 * the Z axis, adjusts that distance for standard televisions and clears its rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TeltaNex.Core;
using TeltaNex.Util;

namespace TeltaNex
{
    public class BasicCamera
    {
        private float iNearClip = 1.0f;
        private float iFarClip = 1000.0f;
        /// <summary>
        /// Vertical field of view in radians, passed straight to CreatePerspectiveFieldOfView; Pi /
        /// 4 is 45 degrees.
        /// </summary>
        private float iFOV = MathHelper.Pi / 4.0f;

        private Transform3D iLocalTransform = new Transform3D();

        private Transform3D iWorldTransform = new Transform3D();

        public BasicCamera()
        {
            // Runs reset so the local transform starts at its default place; this reads
            // Globals.CurrentViewportSettings, so those settings must exist before a camera is
            // built.
            reset();
        }

        public Transform3D LocalTransform
        {
            get { return this.iLocalTransform; }
        }

        public Transform3D WorldTransform
        {
            get { return this.iWorldTransform; }
            set { this.iWorldTransform = value; }
        }

        public Matrix ViewMatrix
        {
            get
            {
                Matrix lRotMatrix = iWorldTransform.RotationMatrix;

                // CreateLookAt only needs a direction, so any point along forward works; one unit
                // past the position is enough.
                Vector3 lPositionRef = iWorldTransform.Position + lRotMatrix.Forward;

                return Matrix.CreateLookAt(
                    iWorldTransform.Position,
                    lPositionRef,
                    lRotMatrix.Up
                    );
            }
        }

        public Matrix ProjectionMatrix
        {
            get
            {
                // The aspect ratio is read on every call, so a resized viewport is picked up
                // without any extra step.
                return Matrix.CreatePerspectiveFieldOfView(
                             FieldOfView, // FOV
                             Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.AspectRatio,
                             NearClip,
                             FarClip
                             );
            }
        }

        public float NearClip
        {
            get { return this.iNearClip; }
            set { this.iNearClip = value; }
        }

        public float FarClip
        {
            get { return this.iFarClip; }
            set { this.iFarClip = value; }
        }

        public float FieldOfView
        {
            get { return this.iFOV; }
            set { this.iFOV = value; }
        }

        public void reset()
        {
            this.iLocalTransform.Position = new Vector3(0, 0, 141f);

            if (Globals.CurrentViewportSettings.CurrentTelevisionType
                == ViewportSettings.TelevisionType.TelevisionTypeStandard)
            {
                Vector3 lPosition = iLocalTransform.Position;
                // For standard televisions the Z distance is divided by the window scale factor;
                // with the default 0.9, 141 becomes about 156.7.
                lPosition.Z /= Globals.CurrentViewportSettings.GameWindowScaleFactor;
                iLocalTransform.Position = lPosition;
            }

            // A zero-angle rotation about the right axis leaves the local transform with no
            // rotation.
            iLocalTransform.setRotation(Vector3.Right, 0);
        }
    }
}
