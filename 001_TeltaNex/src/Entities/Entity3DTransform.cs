/*
 * An entity with its own Transform3D, which it multiplies onto the matrix passed down the entity
 * tree. It can spin about RotationAxis at RotationSpeed degrees per second and run a timed scale
 * animation sampled from a Wave3. update changes rotation and scale only when the entity is
 * enabled, the game is not paused and the static AllPaused switch is off or the entity is exempt.
 * It then refreshes the transform and hands the combined matrix to the base. render applies the
 * same combination without changing any state. writeSettings and readSettings store the axis and
 * speed as attributes, followed by the transform's own settings.
 */
using System;
using Microsoft.Xna.Framework;
using TeltaNex.Core;
using TeltaNex.Events;
using System.Xml;

namespace TeltaNex.Entities
{
    public class Entity3DTransform : EntityBase
    {
        
        #region Fields
        public Transform3D iTransform = new Transform3D();
        public Vector3 RotationAxis = new Vector3(0,0,1);
        public float RotationSpeed = 0;
        public bool RotationPaused = false;
        /// <summary>
        /// Scale animation state: the wave to sample, its length in milliseconds, its start in
        /// total game milliseconds, and whether it is running.
        /// </summary>
        Wave3 iScaleModifier = new Wave3();
        bool iModifyingScale = false;
        int iScaleModifierDuration = 0;
        double iScaleModifierStartTime = 0;
        /// <summary>
        /// Reused field that holds the combined matrix passed by ref to the base class.
        /// </summary>
        Matrix iNewWorldMatrix = new Matrix();

        /// <summary>
        /// Static, so one switch pauses every instance at once.
        /// </summary>
        static bool iAllPaused = false;
        public bool ExemptFromAllPause = false;
        #endregion

        #region Constructor
        public Entity3DTransform()
            :base(EntityBase.EntityTypeEnum.Transform3D)
        {
            
        }
        #endregion

        #region Properties

        /// <summary>
        /// World position
        /// </summary>
        public override Matrix getWorldTransform()
        {            
            // The local transform is applied first and the parent's world transform after it.
            return iTransform.TransformMatrix * Parent.getWorldTransform();
        }

        /// <summary>
        /// Get the world position
        /// </summary>
        public Vector3 WorldPosition
        {
            get
            {
                return getWorldTransform().Translation;
            }
        }
        /// <summary>
        /// True if all 3DTransform entities are paused.  They will still render.  Default = false.
        /// </summary>
        public static bool AllPaused
        {
            get { return Entity3DTransform.iAllPaused; }
            set { Entity3DTransform.iAllPaused = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Trigger a modification to scale
        /// </summary>
        /// <param name="aModification">Scale wave to apply</param>
        /// <param name="aDurationMS">Duration in milliseconds</param>
        public void triggerScaleModifier(Wave3 aModification, int aDurationMS)
        {
            iScaleModifier = aModification;
            iScaleModifierDuration = aDurationMS;
            // Timing uses total game time, while rotation uses Globals.ModifiedElapsedGameTimeMS.
            iScaleModifierStartTime = Globals.LatestGameTime.TotalGameTime.TotalMilliseconds;
            iModifyingScale = true;
        }
       
        public override void writeSettings(XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("Entity3DTransformData");

            aWriter.WriteStartAttribute("RotationAxis_X");
            aWriter.WriteValue(RotationAxis.X);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("RotationAxis_Y");
            aWriter.WriteValue(RotationAxis.Y);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("RotationAxis_Z");
            aWriter.WriteValue(RotationAxis.Z);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("RotationSpeed");
            aWriter.WriteValue(RotationSpeed);
            aWriter.WriteEndAttribute();

            aWriter.WriteEndElement();

            // The transform's settings follow as a sibling after the closing Entity3DTransformData
            // element.
            iTransform.writeSettings(aWriter);
            
        }

        
        public override void readSettings(XmlTextReader aReader)
        {
            //Settings tag            
            if (aReader.Name.ToUpperInvariant() != "SETTINGS") { throw new Exception("Read error"); }

            //Data tag
            aReader.Read();
            aReader.MoveToContent();
            // The data element is optional; without it, axis and speed keep their current values
            // and reading moves on to the transform.
            if (aReader.Name.ToUpperInvariant() == "ENTITY3DTRANSFORMDATA")
            {
                // Attributes are read by position, not by name, so their order must stay X, Y, Z,
                // speed as written in writeSettings.
                aReader.MoveToFirstAttribute();
                RotationAxis.X = Utils.SAFE_READ_FLOAT(aReader.Value);
                aReader.MoveToNextAttribute();
                RotationAxis.Y = Utils.SAFE_READ_FLOAT(aReader.Value);
                aReader.MoveToNextAttribute();
                RotationAxis.Z = Utils.SAFE_READ_FLOAT(aReader.Value);
                aReader.MoveToNextAttribute();                
                RotationSpeed = Utils.SAFE_READ_FLOAT(aReader.Value);
                aReader.Read();
                aReader.MoveToContent();
            }

           //Transform3D tag
            iTransform.readSettings(aReader);

            aReader.Read();
            aReader.MoveToContent();
        }

        /// <summary>
        /// Update this entity
        /// </summary>
        /// <param name="aWorldMatrix">The world transformation matrix</param>
        public override void update(ref Matrix aWorldMatrix)
        {
            if (Base_Data.Enabled)
            {
                if (!Globals.GamePaused)
                {
                    // Skips animation only when AllPaused is set and this entity is not exempt.
                    if (!(AllPaused && !ExemptFromAllPause))
                    {
                        if ((!RotationPaused) && (RotationSpeed != 0))
                        {
                            // Converts degrees to radians, then scales by frame seconds: 90°/s
                            // over a 16 ms frame gives π/2 × 0.016 ≈ 0.025 rad.
                            float lInc = RotationSpeed / 180f * (float)System.Math.PI;
                            lInc *= Globals.ModifiedElapsedGameTimeMS / 1000f; 
                            iTransform.rotateOnAxis(RotationAxis, lInc);
                        }

                        //Apply scale modifiers
                        if (iModifyingScale)
                        {
                           // Example: started at 1000 ms, now 1250 ms, duration 500 gives progress
                           // 0.5.
                           double lProgress = (Globals.LatestGameTime.TotalGameTime.TotalMilliseconds - iScaleModifierStartTime) / iScaleModifierDuration;
                           if (lProgress >= 1)
                           {
                               iModifyingScale = false;
                               // Ending the animation restores an unmodified scale.
                               iTransform.ScaleModifier = Vector3.One;
                           }
                           else
                           {
                               iTransform.ScaleModifier = iScaleModifier.getValueAt(lProgress);
                           }
                        }
                    }
                    
                }
                

                
                
                // Runs even while paused, so the transform matrix reflects any direct changes to
                // iTransform.
                iTransform.update();
            }
            
            // Computed even when disabled, so children still receive this entity's last transform.
            iNewWorldMatrix = iTransform.TransformMatrix * aWorldMatrix;
            base.update(ref iNewWorldMatrix);
        }

        /// <summary>
        /// Render this entity
        /// </summary>
        /// <param name="aWorldMatrix">World transformation matrix</param>
        public override void render(ref Matrix aWorldMatrix)
        {
            iNewWorldMatrix = iTransform.TransformMatrix * aWorldMatrix;
            base.render(ref iNewWorldMatrix);
        }
        #endregion
    }
}
