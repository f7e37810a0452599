/*
 * Places a BasicCamera from the rig's local transform combined with the parent's world matrix on
 * each update, and can glide the camera's world position to another rig or to a fixed point. A
 * glide is driven by a ValueModifier stepping from 0 to 1 over the transition time. Its callback
 * interpolates from the saved start position and, at 1, snaps to the end, clears the glide state
 * and then calls the completion callback. While iMoving is set, update uses the interpolated
 * position instead of the transform. Starting a new glide cancels the modifier already running.
 */
using Microsoft.Xna.Framework;
using TeltaNex.Core;

namespace TeltaNex.Entities
{
    public class EntityCameraRig : EntityBase
    {
        private BasicCamera iCamera = new BasicCamera();

        //Transition
        private bool iMoving = false;
        private Vector3 iMoveToTransitionalPos = Vector3.Zero; //Position is updated as camera moves towards target
        private Vector3 iInitialTransitionPos = Vector3.Zero;  //Camera's initial position at start of move
        /// <summary>
        /// Holds the target rig during a rig glide; it is null for point glides and after
        /// completion, and moveTo uses it to ignore a repeated request.
        /// </summary>
        private EntityCameraRig iMoveToRig;
        private Vector3 iMoveToPosition = Vector3.Zero;
        public delegate void MoveToCompleteCallbackType();
        private MoveToCompleteCallbackType iMoveToCompleteCB;
        private ValueModifier iMoveModifier;

        public EntityCameraRig() : 
         base(EntityBase.EntityTypeEnum.CameraRig) 
        { }

        public BasicCamera Camera { get { return iCamera; } }

        public override void update(ref Matrix aWorldMatrix)
        {
            // Composes the local camera transform with the parent's world matrix; the result is
            // also passed to children, so entities under the rig follow the camera.
            Matrix cameraMatrix = this.Camera.LocalTransform.TransformMatrix * aWorldMatrix;

            if (Base_Data.Enabled)
            {
                if(iMoving)
                {
                    this.Camera.WorldTransform.Position = iMoveToTransitionalPos;
                } else {
                    // When the rig is disabled, neither branch runs and the camera keeps its last
                    // world position.
                    this.Camera.WorldTransform.Position = cameraMatrix.Translation;
                }
            }
            base.update(ref cameraMatrix);
        }

        /// <summary>
        /// Returns with nothing changed when the target is this rig or the rig already being
        /// approached.
        /// </summary>
        public void moveTo(ref EntityCameraRig aTargetRig, float aTransitionTime, ValueModifier.InterpolationStyleType aInterpolationType, MoveToCompleteCallbackType aCallback)
        {
            if(ReferenceEquals(aTargetRig, this))
                return; //Already there

            if(ReferenceEquals(iMoveToRig, aTargetRig))
                return; //Already working on this move

            if (iMoveModifier != null)
            {
                iMoveModifier.cancel();
            }
            iMoveToRig = aTargetRig;
            iMoveToCompleteCB = aCallback;
            iMoveToTransitionalPos = iInitialTransitionPos = new Vector3(this.Camera.WorldTransform.Position.X, this.Camera.WorldTransform.Position.Y, this.Camera.WorldTransform.Position.Z); 

            // The modifier is kept so that a later move can cancel it; progress arrives only
            // through the callback from 0 to 1.
            iMoveModifier = new ValueModifier(0.0f, 1.0f, aTransitionTime, new ValueModifier.ValueModifierCallbackType(MoveToRigCallback));
            iMoveModifier.InterpolationStyle = aInterpolationType;
            iMoving = true;
        }
        private void MoveToRigCallback(float aValue)
        {
            if (!iMoving)
                return;

            if (iMoveToRig == null) return;

            // Reads the target rig's position at every step, so a moving target is tracked. For
            // example, start (0,0,0), target (10,0,20) and aValue 0.25 give (2.5,0,5).
            iMoveToTransitionalPos = iInitialTransitionPos + (iMoveToRig.Camera.WorldTransform.Position - iInitialTransitionPos) * aValue;

            if (aValue >= 1.0f)
            {
                Vector3 endValue = new Vector3(iMoveToRig.Camera.WorldTransform.Position.X, iMoveToRig.Camera.WorldTransform.Position.Y, iMoveToRig.Camera.WorldTransform.Position.Z);

                // The glide is cleared before the callback runs, so a move the callback starts
                // keeps its own target and callback.
                MoveToCompleteCallbackType lCallback = iMoveToCompleteCB;
                iMoveToRig = null;
                iMoveToCompleteCB = null;
                iMoving = false;
                this.Camera.WorldTransform.Position = endValue;

                if (lCallback != null)
                    lCallback();
            }
        }

        /// <summary>
        /// Replaces any running glide, so a later rig move to the same rig starts again.
        /// </summary>
        public void moveTo(Vector3 aTargetPos, float aTransitionTime, ValueModifier.InterpolationStyleType aInterpolationType, MoveToCompleteCallbackType aCallback)
        {
            // Unlike the rig overload, this has no duplicate check, so calling it again restarts
            // the glide from the current position.
            if (iMoveModifier != null)
            {
                iMoveModifier.cancel();
            }
            iMoveToRig = null;
            iMoveToCompleteCB = aCallback;
            iMoveToPosition = aTargetPos;
            iMoveToTransitionalPos = iInitialTransitionPos = new Vector3(this.Camera.WorldTransform.Position.X, this.Camera.WorldTransform.Position.Y, this.Camera.WorldTransform.Position.Z);

            iMoveModifier = new ValueModifier(0.0f, 1.0f, aTransitionTime, new ValueModifier.ValueModifierCallbackType(MoveToPositionCallback));
            iMoveModifier.InterpolationStyle = aInterpolationType;
            iMoving = true;
        }
        private void MoveToPositionCallback(float aValue)
        {
            if (!iMoving)
                return;

            // Blends linearly from the saved start toward the fixed point; aValue 0.5 lands
            // halfway.
            iMoveToTransitionalPos = iInitialTransitionPos + (iMoveToPosition - iInitialTransitionPos) * aValue;

            if (aValue >= 1.0f)
            {
                Vector3 endValue = new Vector3(iMoveToPosition.X, iMoveToPosition.Y, iMoveToPosition.Z);

                MoveToCompleteCallbackType lCallback = iMoveToCompleteCB;
                iMoveToCompleteCB = null;
                iMoving = false;
                this.Camera.WorldTransform.Position = endValue;

                if (lCallback != null)
                    lCallback();
            }
        }
    }
}
