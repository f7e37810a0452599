/*
 * Keeps one Farseer physics Geom attached to the body of the parent entity, which must be an
 * EntityFarseerBody. Each make method removes any current geom from the simulator and builds a
 * rectangle, circle or polygon geom. It then copies the collision filters from Data, tags the geom
 * with this entity, hooks its collision handler and records the shape in Data. forceRebuild uses
 * that record to build the geom again. Each collision is raised as an EventGeometryCollision.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TeltaNex;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using TeltaNex.Util;
using TeltaNex.Events;

namespace TeltaNex.Entities
{
    public class EntityFarseerGeometry : EntityBase
    {
        public enum GeometryShape
        {
            Unknown,
            Rectangle,
            Circle,
            Polygon
        };

        /// <summary>
        /// Null until a make method runs.
        /// </summary>
        Geom iGeometry;

        public EntityFarseerGeometry() : base(EntityTypeEnum.FarseerGeometry)
        {
            iEntityData = new EntityFarseerGeometry_Data();
        }

        public EntityFarseerGeometry_Data Data
        {
            get { return (EntityFarseerGeometry_Data)iEntityData; }
        }

        public Geom Geometry
        {
            get { return iGeometry; }
            set { iGeometry = value; }
        }

        public void makeRectangle(float aWidth, float aHeight)
        {
            // Takes the old geom out of the simulator first, so repeated calls leave only one geom
            // in the simulation.
            if (Geometry != null) Globals.PhysicsSimulator.Remove(Geometry);

            // The cast throws if the parent is not an EntityFarseerBody.
            EntityFarseerBody lBody = (EntityFarseerBody)Parent;

            Data.Shape = GeometryShape.Rectangle;
            Geometry = FarseerGames.FarseerPhysics.Factories.GeomFactory.Instance.CreateRectangleGeom(Globals.PhysicsSimulator, lBody.Data.Body, aWidth, aHeight);
            // Rectangles and circles use restitution 0.4 and friction 0.2; polygons swap these
            // values.
            Geometry.RestitutionCoefficient = 0.4f;
            Geometry.FrictionCoefficient = 0.2f;
            Geometry.CollisionGroup = Data.CollisionGroup;
            Geometry.CollisionCategories = Data.CollisionCategories;
            Geometry.CollidesWith = Data.CollidesWith;
            // The tag lets onCollision map both colliding geoms back to their entities.
            Geometry.Tag = this;
            Geometry.OnCollision += onCollision;

            // Set the same geometry details for the data source
            Data.Rect.Width = aWidth;
            // The recorded size lets forceRebuild build the same rectangle again.
            Data.Rect.Height = aHeight;
        }
        public void makeCircle(float aRadius, int aNumOfEdges)
        {
            if (Geometry != null) Globals.PhysicsSimulator.Remove(Geometry);

            EntityFarseerBody lBody = (EntityFarseerBody)Parent;

            Data.Shape = GeometryShape.Circle;
            Geometry = FarseerGames.FarseerPhysics.Factories.GeomFactory.Instance.CreateCircleGeom(Globals.PhysicsSimulator, lBody.Data.Body, aRadius, aNumOfEdges);
            Geometry.RestitutionCoefficient = 0.4f;
            Geometry.FrictionCoefficient = 0.2f;
            Geometry.CollisionGroup = Data.CollisionGroup;
            Geometry.CollisionCategories = Data.CollisionCategories;
            Geometry.CollidesWith = Data.CollidesWith;
            Geometry.Tag = this;
            Geometry.OnCollision += onCollision;

            // Set the same geometry details for the data source
            Data.Circle.Radius = aRadius;
            Data.Circle.NumOfEdges = aNumOfEdges;
        }

        public void makePolygon()
        {
            if (Geometry != null) Globals.PhysicsSimulator.Remove(Geometry);

            EntityFarseerBody lBody = (EntityFarseerBody)Parent;

            Data.Shape = GeometryShape.Polygon;
            // The vertices come from Data.Poly.PolyVerts, which must be filled before this call.
            Vector2[] lVertexData = new Vector2[Data.Poly.PolyVerts.Count];

            // The physics engine doesn't like polygons with counter-clockwise winding, it just won't work correctly, so reverse the order of points
            for (int i = 0; i < Data.Poly.PolyVerts.Count; i++)
            {
                // Fills the array back to front: A,B,C becomes C,B,A, since i=0 writes index 2.
                lVertexData[(Data.Poly.PolyVerts.Count - i) - 1] = Data.Poly.PolyVerts[i];
            }
            Vertices lVertices = new Vertices(lVertexData);
            Geometry = FarseerGames.FarseerPhysics.Factories.GeomFactory.Instance.CreatePolygonGeom(Globals.PhysicsSimulator, lBody.Data.Body, lVertices, 0);
            Geometry.RestitutionCoefficient = 0.2f;
            Geometry.FrictionCoefficient = 0.4f;
            Geometry.CollisionGroup = Data.CollisionGroup;
            Geometry.CollisionCategories = Data.CollisionCategories;
            Geometry.CollidesWith = Data.CollidesWith;
            Geometry.Tag = this;
            Geometry.OnCollision += onCollision;
            Data.Poly.flagForRebuild();
        }

        public bool onCollision(Geom g1, Geom g2, ContactList contactList)
        {
            EventGeometryCollision collisionEvent = new EventGeometryCollision(this);
            // Both casts throw if either geom's Tag is set to something other than an
            // EntityFarseerGeometry.
            collisionEvent.EntityA = (EntityFarseerGeometry)g1.Tag;
            collisionEvent.EntityB = (EntityFarseerGeometry)g2.Tag;
            collisionEvent.ContactList = contactList;
            collisionEvent.trigger();
            // Returning true accepts the contact, so the simulator goes on to resolve the
            // collision.
            return true;
        }

        public void forceRebuild()
        {
            // If Data.Shape is Unknown, no branch matches and Geometry stays null.
            if (Geometry != null)
            {
                Globals.PhysicsSimulator.Remove(Geometry);
                Geometry = null;
            }
            if (Data.Shape == GeometryShape.Rectangle)
            {
                makeRectangle(Data.Rect.Width, Data.Rect.Height);
            }
            else if (Data.Shape == GeometryShape.Circle)
            {
                makeCircle(Data.Circle.Radius, Data.Circle.NumOfEdges);
            }
            else if (Data.Shape == GeometryShape.Polygon)
            {
                makePolygon();
            }
        }
        public override void Dispose()
        {
            // Removes the geom from the simulator before the base class disposes the entity.
            Globals.PhysicsSimulator.Remove(Geometry);
            base.Dispose();
        }
        public override void update(ref Matrix aWorldMatrix)
        {
            base.update(ref aWorldMatrix);
        }
        public override void render(ref Matrix aWorldMatrix)
        {
            base.render(ref aWorldMatrix);
        }
    }
}
