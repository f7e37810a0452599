// Stand-in for Farseer Physics 2.x (FarseerGames.FarseerPhysics.Collisions: Geom, Contact,
// ContactList, Vertices), written for this project from its callers; it holds only what the game
// and engine use. A geom sits at its body's position (no offset) and turns with Body.Rotation.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>A polygon outline, in the body's own coordinates.</summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(Vector2[] aVertices) : base(aVertices)
        {
        }

        public Vertices(IEnumerable<Vector2> aVertices) : base(aVertices)
        {
        }
    }

    /// <summary>
    /// One touching point. Normal is a unit vector pointing from the handler's geometry1 toward its
    /// geometry2; Separation is negative while the shapes overlap (minus the depth).
    /// </summary>
    public class Contact
    {
        public Contact(Vector2 aPosition, Vector2 aNormal, float aSeparation)
        {
            Position = aPosition;
            Normal = aNormal;
            Separation = aSeparation;
        }

        public Vector2 Position { get; set; }
        public Vector2 Normal { get; set; }
        public float Separation { get; set; }
    }

    public class ContactList : List<Contact>
    {
    }

    /// <summary>
    /// A collision shape on a body: a circle, or a polygon (rectangles are four-cornered polygons).
    /// Create it through GeomFactory.
    /// </summary>
    public class Geom
    {
        /// <summary>Called for each touching pair; return false to let the shapes pass through.</summary>
        public delegate bool CollisionEventHandler(Geom geometry1, Geom geometry2, ContactList contactList);

        public CollisionEventHandler OnCollision;

        private readonly Body iBody;
        private readonly float iRadius;             // circles only
        private readonly Vector2[] iLocalOutline;   // polygons only, as given
        private readonly Vector2[] iLocalHull;      // convex hull of the outline, counter-clockwise
        private Vector2[] iOutline;                 // world-space copies, refreshed when the body moves
        private Vector2[] iHull;
        private Vector2 iCachedPosition;
        private float iCachedRotation;
        private bool iCacheValid;
        private bool iIsSensor;

        internal Vector2 iBoundsMin;
        internal Vector2 iBoundsMax;
        internal PhysicsSimulator iSimulator;

        internal Geom(Body aBody, float aRadius)
        {
            if (aBody == null) throw new ArgumentNullException("aBody");
            iBody = aBody;
            iRadius = aRadius;
            Init();
        }

        internal Geom(Body aBody, IList<Vector2> aOutline)
        {
            if (aBody == null) throw new ArgumentNullException("aBody");
            if (aOutline == null || aOutline.Count < 3) throw new ArgumentException("A polygon geom needs at least three vertices.");
            iBody = aBody;
            iLocalOutline = new Vector2[aOutline.Count];
            aOutline.CopyTo(iLocalOutline, 0);
            iLocalHull = ConvexHull(iLocalOutline);
            iOutline = new Vector2[iLocalOutline.Length];
            iHull = new Vector2[iLocalHull.Length];
            Init();
        }

        private void Init()
        {
            RestitutionCoefficient = 0f;
            FrictionCoefficient = 0.2f;
            CollisionCategories = CollisionCategory.All;
            CollidesWith = CollisionCategory.All;
        }

        public Body Body
        {
            get { return iBody; }
        }

        public float RestitutionCoefficient { get; set; }
        public float FrictionCoefficient { get; set; }

        /// <summary>Geoms sharing a non-zero group never collide with each other.</summary>
        public int CollisionGroup { get; set; }

        public CollisionCategory CollisionCategories { get; set; }
        public CollisionCategory CollidesWith { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// A sensor reports its contacts through OnCollision but pushes nothing. As in Farseer 2.x,
        /// making a geom a sensor makes its body static.
        /// </summary>
        public bool IsSensor
        {
            get { return iIsSensor; }
            set
            {
                iIsSensor = value;
                if (iIsSensor)
                {
                    iBody.IsStatic = true;
                }
            }
        }

        internal bool IsCircle
        {
            get { return iLocalOutline == null; }
        }

        internal float Radius
        {
            get { return iRadius; }
        }

        internal Vector2[] Outline
        {
            get { return iOutline; }
        }

        internal Vector2[] Hull
        {
            get { return iHull; }
        }

        /// <summary>Brings the world-space shape and bounds up to date with the body.</summary>
        internal void Refresh()
        {
            Vector2 lPosition = iBody.Position;
            float lRotation = iBody.Rotation;
            if (iCacheValid && lPosition == iCachedPosition && lRotation == iCachedRotation)
            {
                return;
            }
            iCachedPosition = lPosition;
            iCachedRotation = lRotation;
            iCacheValid = true;

            if (IsCircle)
            {
                iBoundsMin = lPosition - new Vector2(iRadius);
                iBoundsMax = lPosition + new Vector2(iRadius);
                return;
            }

            float lCos = (float)Math.Cos(lRotation);
            float lSin = (float)Math.Sin(lRotation);
            iBoundsMin = new Vector2(float.MaxValue);
            iBoundsMax = new Vector2(float.MinValue);
            for (int i = 0; i < iLocalOutline.Length; i++)
            {
                iOutline[i] = Transform(iLocalOutline[i], lPosition, lCos, lSin);
                iBoundsMin = Vector2.Min(iBoundsMin, iOutline[i]);
                iBoundsMax = Vector2.Max(iBoundsMax, iOutline[i]);
            }
            for (int i = 0; i < iLocalHull.Length; i++)
            {
                iHull[i] = Transform(iLocalHull[i], lPosition, lCos, lSin);
            }
        }

        private static Vector2 Transform(Vector2 aLocal, Vector2 aPosition, float aCos, float aSin)
        {
            return new Vector2(aPosition.X + aLocal.X * aCos - aLocal.Y * aSin,
                               aPosition.Y + aLocal.X * aSin + aLocal.Y * aCos);
        }

        /// <summary>Monotone-chain convex hull, counter-clockwise, without repeated points.</summary>
        private static Vector2[] ConvexHull(Vector2[] aPoints)
        {
            List<Vector2> lSorted = new List<Vector2>(aPoints);
            lSorted.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            if (lSorted.Count < 3)
            {
                return lSorted.ToArray();
            }
            Vector2[] lHull = new Vector2[lSorted.Count * 2];
            int lCount = 0;
            for (int lPass = 0; lPass < 2; lPass++)
            {
                int lStart = lCount;
                for (int i = 0; i < lSorted.Count; i++)
                {
                    Vector2 lPoint = lPass == 0 ? lSorted[i] : lSorted[lSorted.Count - 1 - i];
                    while (lCount >= lStart + 2 && Cross(lHull[lCount - 2], lHull[lCount - 1], lPoint) <= 0f)
                    {
                        lCount--;
                    }
                    lHull[lCount++] = lPoint;
                }
                lCount--; // the last point of each chain starts the other one
            }
            if (lCount < 2)
            {
                lCount = 2;
                lHull[1] = lSorted[lSorted.Count - 1];
            }
            Array.Resize(ref lHull, lCount);
            return lHull;
        }

        private static float Cross(Vector2 aO, Vector2 aA, Vector2 aB)
        {
            return (aA.X - aO.X) * (aB.Y - aO.Y) - (aA.Y - aO.Y) * (aB.X - aO.X);
        }
    }
}
