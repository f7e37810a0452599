// Stand-in for Farseer Physics 2.x (FarseerGames.FarseerPhysics.Factories: BodyFactory and
// GeomFactory), written for this project from its callers; it holds only what the game and engine
// use. Everything a factory makes is added to the simulator it is given (if not null).
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Factories
{
    public class BodyFactory
    {
        private static readonly BodyFactory sInstance = new BodyFactory();

        private BodyFactory()
        {
        }

        public static BodyFactory Instance
        {
            get { return sInstance; }
        }

        /// <summary>A dynamic body of the given mass; the radius only describes it (bodies don't spin).</summary>
        public Body CreateCircleBody(PhysicsSimulator aPhysicsSimulator, float aRadius, float aMass)
        {
            Body lBody = new Body(aMass);
            if (aPhysicsSimulator != null) aPhysicsSimulator.Add(lBody);
            return lBody;
        }
    }

    public class GeomFactory
    {
        private static readonly GeomFactory sInstance = new GeomFactory();

        private GeomFactory()
        {
        }

        public static GeomFactory Instance
        {
            get { return sInstance; }
        }

        /// <summary>A box of the given size centred on the body, turned with it.</summary>
        public Geom CreateRectangleGeom(PhysicsSimulator aPhysicsSimulator, Body aBody, float aWidth, float aHeight)
        {
            float lX = aWidth * 0.5f;
            float lY = aHeight * 0.5f;
            Vector2[] lCorners = { new Vector2(-lX, -lY), new Vector2(lX, -lY), new Vector2(lX, lY), new Vector2(-lX, lY) };
            return Added(aPhysicsSimulator, new Geom(aBody, lCorners));
        }

        /// <summary>A true circle centred on the body; aNumberOfEdges is accepted and not used.</summary>
        public Geom CreateCircleGeom(PhysicsSimulator aPhysicsSimulator, Body aBody, float aRadius, int aNumberOfEdges)
        {
            return Added(aPhysicsSimulator, new Geom(aBody, aRadius));
        }

        /// <summary>
        /// A polygon from aVertices, in the body's coordinates (copied; either winding works).
        /// aCollisionGridCellSize is accepted and not used.
        /// </summary>
        public Geom CreatePolygonGeom(PhysicsSimulator aPhysicsSimulator, Body aBody, Vertices aVertices, float aCollisionGridCellSize)
        {
            return Added(aPhysicsSimulator, new Geom(aBody, aVertices));
        }

        private static Geom Added(PhysicsSimulator aPhysicsSimulator, Geom aGeom)
        {
            if (aPhysicsSimulator != null) aPhysicsSimulator.Add(aGeom);
            return aGeom;
        }
    }
}
