/*
 * Moves an entity along its parent spline by advancing a progress value in 0..1 on each update and
 * placing its own Transform3D at the spline point for that progress. The increment is WalkSpeed
 * times Globals.iGameSpeedFactor per update, not per millisecond. Loop jumps back to 0 on reaching
 * 1, while PingPong reverses at either end. The spline is sampled even while paused, so a progress
 * set from outside still takes effect. update and render multiply the local transform onto the
 * incoming matrix for children.
 */
using System;
using TeltaNex.Core;
using TeltaNex.Util;
using TeltaNex.Events;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Entities
{
    /// <summary>
    /// Walks along a spline at a user-defined speed.  
    /// </summary>
    public class EntitySplineWalker : EntityBase
    {
        #region Enums
        public enum WalkModeType
        {
            Loop = 0,
            PingPong = 1
        }
        #endregion

        #region Fields
        public Transform3D iTransform = new Transform3D();
        /// <summary>
        /// Per-instance PingPong direction; it lives here, not in Data.
        /// </summary>
        bool iWalkingForwards = true;
        /// <summary>
        /// Static, so one switch pauses every walker.
        /// </summary>
        static bool iAllPaused = false;
        
        #endregion

        #region Constructor
        public EntitySplineWalker()
            : base(EntityBase.EntityTypeEnum.SplineWalker)
        {
            iEntityData = new EntitySplineWalker_Data();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Access this entity's Data
        /// </summary>
        public EntitySplineWalker_Data Data
        {
            get
            {
                return (EntitySplineWalker_Data)iEntityData;
            }
        }

        

        /// <summary>
        /// World position
        /// </summary>
        public override Matrix getWorldTransform()
        {
            return iTransform.TransformMatrix * Parent.getWorldTransform();
        }

        /// <summary>
        /// True if all EntitySplineWalker entities are paused.  They stop walking but still update and render.  Default = false.
        /// </summary>
        public static bool AllPaused
        {
            get { return EntitySplineWalker.iAllPaused; }
            set { EntitySplineWalker.iAllPaused = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Update this entity
        /// </summary>
        /// <param name="aWorldMatrix">The world transformation matrix</param>
        public override void update(ref Matrix aWorldMatrix)
        {
            if (Base_Data.Enabled)
            {
                if (!Globals.GamePaused && !iAllPaused)
                {
                    // Progress only advances under a spline parent, and only a spline parent is
                    // sampled below.
                    if (Parent.Base_Data.Type == EntityTypeEnum.Spline)
                    {
                        // Example: WalkSpeed 0.01 with factor 1 takes 100 updates to cross the
                        // spline once.
                        float lInc = Data.WalkSpeed * Globals.iGameSpeedFactor;
                        switch (Data.WalkMode)
                        {
                            case WalkModeType.PingPong:
                                if (iWalkingForwards)
                                {
                                    Data.Progress += lInc;
                                    if (Data.Progress >= 1)
                                    {
                                        // The forward leg stops just under 1, while the backward
                                        // leg below stops at exactly 0.
                                        Data.Progress = 1 - Util.Math.MinFloat;
                                        iWalkingForwards = false;
                                    }
                                }
                                else
                                {
                                    Data.Progress -= lInc;
                                    if (Data.Progress <= 0)
                                    {
                                        Data.Progress = 0;
                                        iWalkingForwards = true;
                                    }
                                }
                                break;

                            case WalkModeType.Loop:
                                // Any overshoot is dropped: 0.995 + 0.01 = 1.005 resets to 0, not
                                // 0.005.
                                Data.Progress += lInc;   
                                if (Data.Progress >= 1)
                                {
                                    Data.Progress = 0;   
                                }
                                break;
                        }
                    }
                }

                // Runs even when paused, so position always tracks Data.Progress.
                if (Parent.Base_Data.Type == EntityTypeEnum.Spline)
                {
                    EntitySpline lSpline = (EntitySpline)Parent;
                    Transform3D lPoint = lSpline.getTransform(Data.Progress);

                    // Only position is copied from the sample; the rotation and scale of
                    // iTransform are left unchanged.
                    iTransform.Position = lPoint.Position;        
                }
            }

            // Uses a local matrix for the combined transform passed to the base.
            Matrix lWorldMatrix = iTransform.TransformMatrix * aWorldMatrix;
            base.update(ref lWorldMatrix);
        }

        /// <summary>
        /// Render this entity
        /// </summary>
        /// <param name="aWorldMatrix">World transformation matrix</param>
        public override void render(ref Matrix aWorldMatrix)
        {
            Matrix lWorldMatrix = iTransform.TransformMatrix * aWorldMatrix;
            base.render(ref lWorldMatrix);
        }
        #endregion
    }
}
