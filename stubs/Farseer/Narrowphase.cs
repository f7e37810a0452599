// Part of the stand-in for Farseer Physics 2.x, written for this project from its callers: the
// overlap tests between two geoms. Circles are true circles (the edge count is not used); a
// circle meets a polygon's own outline, concave or not; two polygons meet through the separating
// axis test on their convex hulls.
using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    internal static class Narrowphase
    {
        /// <summary>
        /// True if the geoms overlap (or touch). aNormal is a unit vector from aA toward aB, the way
        /// aB must move to get clear; aSeparation is minus the overlap depth; aPosition is a point
        /// of the contact. Both geoms must have been refreshed.
        /// </summary>
        internal static bool Test(Geom aA, Geom aB, out Vector2 aNormal, out float aSeparation, out Vector2 aPosition)
        {
            if (aA.IsCircle && aB.IsCircle)
            {
                return CircleCircle(aA, aB, out aNormal, out aSeparation, out aPosition);
            }
            if (aA.IsCircle)
            {
                return CirclePolygon(aA, aB, out aNormal, out aSeparation, out aPosition);
            }
            if (aB.IsCircle)
            {
                bool lHit = CirclePolygon(aB, aA, out aNormal, out aSeparation, out aPosition);
                aNormal = -aNormal;
                return lHit;
            }
            return PolygonPolygon(aA, aB, out aNormal, out aSeparation, out aPosition);
        }

        private static bool CircleCircle(Geom aA, Geom aB, out Vector2 aNormal, out float aSeparation, out Vector2 aPosition)
        {
            Vector2 lDelta = aB.Body.Position - aA.Body.Position;
            float lDistance = lDelta.Length();
            aSeparation = lDistance - aA.Radius - aB.Radius;
            aNormal = lDistance > 1e-6f ? lDelta / lDistance : Vector2.UnitY;
            aPosition = aA.Body.Position + aNormal * (aA.Radius + aSeparation * 0.5f);
            return aSeparation <= 0f;
        }

        /// <summary>aCircle is the first geom: the normal points from the circle into the polygon.</summary>
        private static bool CirclePolygon(Geom aCircle, Geom aPolygon, out Vector2 aNormal, out float aSeparation, out Vector2 aPosition)
        {
            Vector2 lCentre = aCircle.Body.Position;
            Vector2[] lOutline = aPolygon.Outline;
            Vector2 lClosest = lOutline[0];
            float lBest = float.MaxValue;
            bool lInside = false;
            for (int i = 0, j = lOutline.Length - 1; i < lOutline.Length; j = i++)
            {
                Vector2 lPoint = ClosestOnSegment(lOutline[j], lOutline[i], lCentre);
                float lDistanceSquared = Vector2.DistanceSquared(lPoint, lCentre);
                if (lDistanceSquared < lBest)
                {
                    lBest = lDistanceSquared;
                    lClosest = lPoint;
                }
                // Even-odd rule: count the edges a ray to the right of the centre crosses.
                if ((lOutline[i].Y > lCentre.Y) != (lOutline[j].Y > lCentre.Y) &&
                    lCentre.X < lOutline[j].X + (lCentre.Y - lOutline[j].Y) * (lOutline[i].X - lOutline[j].X) / (lOutline[i].Y - lOutline[j].Y))
                {
                    lInside = !lInside;
                }
            }

            float lDistance = (float)Math.Sqrt(lBest);
            aPosition = lClosest;
            if (lDistance > 1e-6f)
            {
                // Outside: the polygon lies toward the closest point. Inside: the circle must go
                // out through the closest point, so the polygon lies the other way.
                aNormal = (lInside ? lCentre - lClosest : lClosest - lCentre) / lDistance;
            }
            else
            {
                aNormal = Centroid(lOutline) - lCentre;
                aNormal = aNormal.LengthSquared() > 1e-12f ? Vector2.Normalize(aNormal) : Vector2.UnitY;
            }
            aSeparation = lInside ? -(lDistance + aCircle.Radius) : lDistance - aCircle.Radius;
            return aSeparation <= 0f;
        }

        private static bool PolygonPolygon(Geom aA, Geom aB, out Vector2 aNormal, out float aSeparation, out Vector2 aPosition)
        {
            Vector2[] lHullA = aA.Hull;
            Vector2[] lHullB = aB.Hull;
            float lLeast = float.MaxValue;
            aNormal = Vector2.UnitY;
            aPosition = Vector2.Zero;
            aSeparation = 0f;
            for (int lSide = 0; lSide < 2; lSide++)
            {
                Vector2[] lHull = lSide == 0 ? lHullA : lHullB;
                for (int i = 0, j = lHull.Length - 1; i < lHull.Length; j = i++)
                {
                    Vector2 lEdge = lHull[i] - lHull[j];
                    if (lEdge.LengthSquared() < 1e-12f) continue;
                    // A two-point hull (a flat polygon) also needs the axis along itself.
                    for (int lTurn = 0; lTurn < (lHull.Length < 3 ? 2 : 1); lTurn++)
                    {
                        Vector2 lAxis = Vector2.Normalize(lTurn == 0 ? new Vector2(-lEdge.Y, lEdge.X) : lEdge);
                        float lMinA, lMaxA, lMinB, lMaxB;
                        Project(lHullA, lAxis, out lMinA, out lMaxA);
                        Project(lHullB, lAxis, out lMinB, out lMaxB);
                        float lOverlap = Math.Min(lMaxA, lMaxB) - Math.Max(lMinA, lMinB);
                        if (lOverlap < 0f) return false;
                        if (lOverlap < lLeast)
                        {
                            lLeast = lOverlap;
                            aNormal = lAxis;
                        }
                    }
                }
            }

            if (Vector2.Dot(Centroid(lHullB) - Centroid(lHullA), aNormal) < 0f)
            {
                aNormal = -aNormal;
            }
            aSeparation = -lLeast;
            // The contact point: the corner of B reaching deepest into A.
            float lDeepest = float.MaxValue;
            foreach (Vector2 lPoint in lHullB)
            {
                float lReach = Vector2.Dot(lPoint, aNormal);
                if (lReach < lDeepest)
                {
                    lDeepest = lReach;
                    aPosition = lPoint;
                }
            }
            return true;
        }

        private static void Project(Vector2[] aPoints, Vector2 aAxis, out float aMin, out float aMax)
        {
            aMin = float.MaxValue;
            aMax = float.MinValue;
            foreach (Vector2 lPoint in aPoints)
            {
                float lValue = Vector2.Dot(lPoint, aAxis);
                aMin = Math.Min(aMin, lValue);
                aMax = Math.Max(aMax, lValue);
            }
        }

        private static Vector2 ClosestOnSegment(Vector2 aStart, Vector2 aEnd, Vector2 aPoint)
        {
            Vector2 lEdge = aEnd - aStart;
            float lLengthSquared = lEdge.LengthSquared();
            if (lLengthSquared < 1e-12f) return aStart;
            float lT = MathHelper.Clamp(Vector2.Dot(aPoint - aStart, lEdge) / lLengthSquared, 0f, 1f);
            return aStart + lEdge * lT;
        }

        /// <summary>The average of the points; enough to tell which side a shape lies on.</summary>
        private static Vector2 Centroid(Vector2[] aPoints)
        {
            Vector2 lSum = Vector2.Zero;
            foreach (Vector2 lPoint in aPoints)
            {
                lSum += lPoint;
            }
            return lSum / aPoints.Length;
        }
    }
}
