using System;
using System.Xml;
using Microsoft.Xna.Framework;
using TeltaNex.Core;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace TeltaNex.Entities
{
    /// <summary>
    /// A Farseer body in Globals.PhysicsSimulator; its EntityFarseerGeometry children give it
    /// shape. Physics runs in the world XY plane.
    /// A static body follows the scene graph: each update puts the body at the world matrix of
    /// Transform (local to the parent). A dynamic body is driven by the physics: each update copies
    /// the body's position into Transform, which then holds the body's world pose, so
    /// Transform.Position and getWorldTransform() both give where the body is in the world.
    /// </summary>
    public class EntityFarseerBody : EntityBase
    {
        /// <summary>
        /// Stored in scene files as its integer; same numbering as
        /// EntityFarseerGeometry.GeometryShape.
        /// </summary>
        public enum BodyShape
        {
            Unknown = 0,
            Rectangle = 1,
            Circle = 2,
            Polygon = 3
        };

        #region Fields
        Transform3D iTransform = new Transform3D();
        /// <summary>
        /// True while Transform holds the body's world pose (dynamic bodies once placed); false
        /// while it is local to the parent (static bodies, and bodies not placed yet).
        /// </summary>
        bool iTransformIsWorld = false;
        /// <summary>Depth kept for a dynamic body, since the physics is 2-D.</summary>
        float iWorldZ = 0;
        /// <summary>Reused between calls to avoid building a new matrix each frame.</summary>
        Matrix iNewWorldMatrix = new Matrix();
        #endregion

        #region Constructor
        public EntityFarseerBody()
            : base(EntityTypeEnum.FarseerBody)
        {
            iEntityData = new EntityFarseerBody_Data();
        }
        #endregion

        #region Properties
        public EntityFarseerBody_Data Data
        {
            get { return (EntityFarseerBody_Data)iEntityData; }
        }

        public Transform3D Transform
        {
            get { return iTransform; }
        }

        public override Matrix getWorldTransform()
        {
            if (iTransformIsWorld || Parent == null)
                return iTransform.TransformMatrix;
            return iTransform.TransformMatrix * Parent.getWorldTransform();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Makes the body a circle of aRadius and aMass, replacing any body it had (its flags,
        /// position and geoms are carried over).
        /// </summary>
        public void makeCircle(float aRadius, float aMass)
        {
            Data.Shape = BodyShape.Circle;
            Data.Circle.Radius = aRadius;
            Data.Mass = aMass;
            createBody(aRadius, aMass);
        }

        /// <summary>
        /// Teleports the body to the translation (and Z rotation) of Transform × aMatrix.
        /// </summary>
        public void moveBodyToTransformMatrix(Matrix aMatrix)
        {
            if (Data.Body == null)
                return;
            Matrix lWorld = iTransform.TransformMatrix * aMatrix;
            setBodyPose(ref lWorld);
            if (!Data.Body.IsStatic)
            {
                iWorldZ = lWorld.Translation.Z;
                iTransformIsWorld = true;
                copyBodyToTransform();
            }
        }

        /// <summary>
        /// Rebuilds the body from Data (shape, sizes, mass), as after reading it from a file.
        /// </summary>
        private void rebuildBody()
        {
            createBody(getShapeRadius(), Data.Mass);
        }

        /// <summary>
        /// Farseer bodies have no shape of their own; the radius only sizes the body. Rectangles
        /// and polygons use the radius of the circle around them.
        /// </summary>
        private float getShapeRadius()
        {
            float lRadius = Data.Circle.Radius;
            if (Data.Shape == BodyShape.Rectangle)
            {
                lRadius = 0.5f * (float)Math.Sqrt(Data.Rect.Width * Data.Rect.Width + Data.Rect.Height * Data.Rect.Height);
            }
            else if (Data.Shape == BodyShape.Polygon)
            {
                lRadius = 0;
                for (int i = 0; i < Data.Poly.PolyVerts.Count; i++)
                    lRadius = Math.Max(lRadius, Data.Poly.PolyVerts[i].Length());
            }
            if (lRadius <= 0)
                lRadius = 1;
            return lRadius;
        }

        private void createBody(float aRadius, float aMass)
        {
            Body lOldBody = Data.Body;
            Body lBody = BodyFactory.Instance.CreateCircleBody(Globals.PhysicsSimulator, aRadius, aMass);
            if (lOldBody != null)
            {
                lBody.IsStatic = lOldBody.IsStatic;
                lBody.IgnoreGravity = lOldBody.IgnoreGravity;
                lBody.Position = lOldBody.Position;
                lBody.Rotation = lOldBody.Rotation;
                Globals.PhysicsSimulator.Remove(lOldBody);
            }
            Data.Body = lBody;

            // Geoms built on the old body went with it; build them again on the new one.
            if (lOldBody != null)
            {
                for (int i = 0; i < iChildren.Count; i++)
                {
                    EntityFarseerGeometry lGeom = iChildren[i] as EntityFarseerGeometry;
                    if (lGeom != null && lGeom.Geometry != null)
                        lGeom.forceRebuild();
                }
            }
        }

        /// <summary>Puts the body at the XY translation and Z rotation of aWorld.</summary>
        private void setBodyPose(ref Matrix aWorld)
        {
            Data.Body.Position = new Vector2(aWorld.Translation.X, aWorld.Translation.Y);
            Data.Body.Rotation = (float)Math.Atan2(aWorld.M12, aWorld.M11);
        }

        private void copyBodyToTransform()
        {
            iTransform.Position = new Vector3(Data.Body.Position.X, Data.Body.Position.Y, iWorldZ);
            iTransform.setRotation(Vector3.UnitZ, Data.Body.Rotation);
        }

        /// <summary>
        /// Sets Transform from a matrix; the scale is kept when aKeepScale is true.
        /// </summary>
        private void setTransformFromMatrix(Matrix aMatrix, bool aKeepScale)
        {
            Vector3 lScale, lTranslation;
            Quaternion lRotation;
            if (!aMatrix.Decompose(out lScale, out lRotation, out lTranslation))
                return;
            iTransform.Position = lTranslation;
            iTransform.setRotation(Matrix.CreateFromQuaternion(lRotation));
            if (!aKeepScale)
                iTransform.Scale = lScale;
        }

        public override void update(ref Matrix aWorldMatrix)
        {
            Body lBody = Data.Body;
            if (lBody == null)
            {
                iNewWorldMatrix = iTransform.TransformMatrix * aWorldMatrix;
            }
            else if (lBody.IsStatic)
            {
                if (iTransformIsWorld)
                {
                    // Became static while driven by the physics: make Transform local again.
                    Matrix lInverseParent;
                    Matrix.Invert(ref aWorldMatrix, out lInverseParent);
                    setTransformFromMatrix(iTransform.TransformMatrix * lInverseParent, true);
                    iTransformIsWorld = false;
                }
                iNewWorldMatrix = iTransform.TransformMatrix * aWorldMatrix;
                setBodyPose(ref iNewWorldMatrix);
            }
            else
            {
                if (!iTransformIsWorld)
                {
                    // First update of a dynamic body nobody has placed (loaded from a file, say):
                    // it starts where the scene graph puts it, at the scene graph's scale.
                    Matrix lWorld = iTransform.TransformMatrix * aWorldMatrix;
                    setBodyPose(ref lWorld);
                    iWorldZ = lWorld.Translation.Z;
                    setTransformFromMatrix(lWorld, false);
                    iTransformIsWorld = true;
                }
                copyBodyToTransform();
                iNewWorldMatrix = iTransform.TransformMatrix;
            }

            base.update(ref iNewWorldMatrix);
        }

        public override void render(ref Matrix aWorldMatrix)
        {
            if (iTransformIsWorld)
                iNewWorldMatrix = iTransform.TransformMatrix;
            else
                iNewWorldMatrix = iTransform.TransformMatrix * aWorldMatrix;
            base.render(ref iNewWorldMatrix);
        }

        /// <summary>
        /// Removes the body from the simulator.
        /// </summary>
        public override void Dispose()
        {
            if (Data.Body != null)
            {
                Globals.PhysicsSimulator.Remove(Data.Body);
                Data.Body = null;
            }
            base.Dispose();
        }
        #endregion

        #region XML
        /// <summary>
        /// EntityFarseerBody_Data writes IsStatic and IgnoreGravity straight from the body, so one
        /// must exist.
        /// </summary>
        public override void writeSettings(XmlTextWriter aWriter)
        {
            if (Data.Body == null)
                Data.Body = new Body();
            base.writeSettings(aWriter);
        }

        /// <summary>
        /// Reads the data into a holder body, then builds the real body in the simulator from the
        /// shape and mass read (keeping the flags read).
        /// </summary>
        public override void readSettings(XmlTextReader aReader)
        {
            if (Data.Body == null)
                Data.Body = new Body();
            base.readSettings(aReader);
            rebuildBody();
        }
        #endregion
    }
}
