// Stand-in for Farseer Physics 2.x (FarseerGames.FarseerPhysics: PhysicsSimulator and
// CollisionCategory), written for this project from its callers; it holds only what the game and
// engine use. It integrates bodies, finds touching geoms, reports them through Geom.OnCollision
// and pushes them apart with restitution and friction. Bodies do not spin.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>Collision categories; a geom may belong to and collide with several.</summary>
    [Flags]
    public enum CollisionCategory
    {
        None = 0,
        Cat1 = 1 << 0, Cat2 = 1 << 1, Cat3 = 1 << 2, Cat4 = 1 << 3, Cat5 = 1 << 4,
        Cat6 = 1 << 5, Cat7 = 1 << 6, Cat8 = 1 << 7, Cat9 = 1 << 8, Cat10 = 1 << 9,
        Cat11 = 1 << 10, Cat12 = 1 << 11, Cat13 = 1 << 12, Cat14 = 1 << 13, Cat15 = 1 << 14,
        Cat16 = 1 << 15, Cat17 = 1 << 16, Cat18 = 1 << 17, Cat19 = 1 << 18, Cat20 = 1 << 19,
        Cat21 = 1 << 20, Cat22 = 1 << 21, Cat23 = 1 << 22, Cat24 = 1 << 23, Cat25 = 1 << 24,
        Cat26 = 1 << 25, Cat27 = 1 << 26, Cat28 = 1 << 27, Cat29 = 1 << 28, Cat30 = 1 << 29,
        Cat31 = 1 << 30,
        All = int.MaxValue
    }

    /// <summary>
    /// The world: holds bodies and geoms and advances them in Update. OnCollision handlers run
    /// inside Update, once per touching pair per Update call; the normal they get points from
    /// their own geom (geometry1) toward the other (geometry2).
    /// </summary>
    public class PhysicsSimulator
    {
        private const float MAX_STEP = 1f / 240f;   // longest sub-step, so fast balls don't tunnel
        private const int MAX_SUB_STEPS = 16;
        private const float RESTING_SPEED = 1f;     // approach speeds below this don't bounce
        private const float SLOP = 0.005f;          // overlap left in place to keep contacts steady

        private readonly List<Body> iBodies = new List<Body>();
        private readonly List<Geom> iGeoms = new List<Geom>();
        private readonly List<Body> iBodySnapshot = new List<Body>();
        private readonly List<Geom> iGeomSnapshot = new List<Geom>();
        // The handlers' verdict for each pair that has touched during the current Update.
        private readonly Dictionary<(Geom, Geom), bool> iReportedPairs = new Dictionary<(Geom, Geom), bool>();

        public PhysicsSimulator() : this(Vector2.Zero)
        {
        }

        public PhysicsSimulator(Vector2 aGravity)
        {
            Gravity = aGravity;
        }

        public Vector2 Gravity { get; set; }

        public void Add(Body aBody)
        {
            if (aBody == null || aBody.iSimulator == this) return;
            if (aBody.iSimulator != null) aBody.iSimulator.Remove(aBody);
            aBody.iSimulator = this;
            iBodies.Add(aBody);
        }

        public void Add(Geom aGeom)
        {
            if (aGeom == null || aGeom.iSimulator == this) return;
            if (aGeom.iSimulator != null) aGeom.iSimulator.Remove(aGeom);
            aGeom.iSimulator = this;
            iGeoms.Add(aGeom);
        }

        /// <summary>Removes the body and every geom on it. Null or an absent body is ignored.</summary>
        public void Remove(Body aBody)
        {
            if (aBody == null || aBody.iSimulator != this) return;
            aBody.iSimulator = null;
            iBodies.Remove(aBody);
            for (int i = iGeoms.Count - 1; i >= 0; i--)
            {
                if (iGeoms[i].Body == aBody)
                {
                    Remove(iGeoms[i]);
                }
            }
        }

        /// <summary>Null or an absent geom is ignored.</summary>
        public void Remove(Geom aGeom)
        {
            if (aGeom == null || aGeom.iSimulator != this) return;
            aGeom.iSimulator = null;
            iGeoms.Remove(aGeom);
        }

        /// <summary>Advances the world by aDtSeconds, in sub-steps of at most 1/240 s.</summary>
        public void Update(float aDtSeconds)
        {
            if (!(aDtSeconds > 0f) || float.IsInfinity(aDtSeconds)) return;

            int lSteps = Math.Clamp((int)Math.Ceiling(aDtSeconds / MAX_STEP), 1, MAX_SUB_STEPS);
            float lStep = aDtSeconds / lSteps;
            iReportedPairs.Clear();
            for (int i = 0; i < lSteps; i++)
            {
                Step(lStep);
            }
            iReportedPairs.Clear();
            foreach (Body lBody in iBodies)
            {
                lBody.ClearForce();
            }
        }

        private void Step(float aDt)
        {
            // Handlers may add or remove things; work on copies and skip whatever has gone.
            iBodySnapshot.Clear();
            iBodySnapshot.AddRange(iBodies);
            foreach (Body lBody in iBodySnapshot)
            {
                if (lBody.IsStatic) continue;
                Vector2 lAcceleration = lBody.Force * lBody.InverseMass;
                if (!lBody.IgnoreGravity) lAcceleration += Gravity;
                lBody.LinearVelocity += lAcceleration * aDt;
                lBody.Position += lBody.LinearVelocity * aDt;
            }

            iGeomSnapshot.Clear();
            iGeomSnapshot.AddRange(iGeoms);
            // Each pair once, with a moving geom first: static pairs are never looked at.
            for (int i = 0; i < iGeomSnapshot.Count; i++)
            {
                if (iGeomSnapshot[i].Body.IsStatic) continue;
                for (int j = 0; j < iGeomSnapshot.Count; j++)
                {
                    Geom lA = iGeomSnapshot[i];
                    Geom lB = iGeomSnapshot[j];
                    if (j == i || (j < i && !lB.Body.IsStatic)) continue;
                    if (lA.iSimulator != this || lB.iSimulator != this || !MayCollide(lA, lB)) continue;

                    lA.Refresh();
                    lB.Refresh();
                    if (lA.iBoundsMax.X < lB.iBoundsMin.X || lB.iBoundsMax.X < lA.iBoundsMin.X ||
                        lA.iBoundsMax.Y < lB.iBoundsMin.Y || lB.iBoundsMax.Y < lA.iBoundsMin.Y) continue;

                    Vector2 lNormal, lPosition;
                    float lSeparation;
                    if (!Narrowphase.Test(lA, lB, out lNormal, out lSeparation, out lPosition)) continue;

                    bool lAccepted;
                    if (!iReportedPairs.TryGetValue((lA, lB), out lAccepted))
                    {
                        lAccepted = Report(lA, lB, lNormal, lSeparation, lPosition);
                        iReportedPairs[(lA, lB)] = lAccepted;
                    }
                    if (!lAccepted || lA.IsSensor || lB.IsSensor) continue;
                    if (lA.iSimulator != this || lB.iSimulator != this) continue;
                    Resolve(lA, lB, lNormal, lSeparation);
                }
            }
        }

        private static bool MayCollide(Geom aA, Geom aB)
        {
            if (aA.Body == aB.Body) return false;
            if (aA.Body.IsStatic && aB.Body.IsStatic) return false;
            if (aA.CollisionGroup != 0 && aA.CollisionGroup == aB.CollisionGroup) return false;
            // A pair is tested when either geom accepts the other's category.
            return (aA.CollisionCategories & aB.CollidesWith) != 0 || (aB.CollisionCategories & aA.CollidesWith) != 0;
        }

        /// <summary>Calls both handlers, each with the normal pointing away from its own geom.</summary>
        private static bool Report(Geom aA, Geom aB, Vector2 aNormal, float aSeparation, Vector2 aPosition)
        {
            bool lAccepted = true;
            Geom.CollisionEventHandler lHandlerA = aA.OnCollision;
            Geom.CollisionEventHandler lHandlerB = aB.OnCollision;
            if (lHandlerA != null)
            {
                ContactList lContacts = new ContactList();
                lContacts.Add(new Contact(aPosition, aNormal, aSeparation));
                lAccepted &= lHandlerA(aA, aB, lContacts);
            }
            if (lHandlerB != null)
            {
                ContactList lContacts = new ContactList();
                lContacts.Add(new Contact(aPosition, -aNormal, aSeparation));
                lAccepted &= lHandlerB(aB, aA, lContacts);
            }
            return lAccepted;
        }

        /// <summary>Bounces and pushes apart two overlapping geoms; aNormal points from aA to aB.</summary>
        private static void Resolve(Geom aA, Geom aB, Vector2 aNormal, float aSeparation)
        {
            Body lBodyA = aA.Body;
            Body lBodyB = aB.Body;
            float lInvA = lBodyA.InverseMass;
            float lInvB = lBodyB.InverseMass;
            float lInvSum = lInvA + lInvB;
            if (lInvSum <= 0f) return;

            Vector2 lRelative = Velocity(lBodyB) - Velocity(lBodyA);
            float lApproach = Vector2.Dot(lRelative, aNormal);
            if (lApproach < 0f)
            {
                float lRestitution = -lApproach < RESTING_SPEED ? 0f : Math.Max(aA.RestitutionCoefficient, aB.RestitutionCoefficient);
                float lImpulse = -(1f + lRestitution) * lApproach / lInvSum;
                ApplyImpulse(lBodyA, lBodyB, aNormal * lImpulse);

                // Friction: slow the sliding along the surface, at most mu times the normal impulse.
                lRelative = Velocity(lBodyB) - Velocity(lBodyA);
                Vector2 lTangent = lRelative - Vector2.Dot(lRelative, aNormal) * aNormal;
                float lSlide = lTangent.Length();
                if (lSlide > 1e-6f)
                {
                    float lFriction = (float)Math.Sqrt(Math.Max(0f, aA.FrictionCoefficient * aB.FrictionCoefficient));
                    float lTangentImpulse = Math.Min(lSlide / lInvSum, lFriction * lImpulse);
                    ApplyImpulse(lBodyA, lBodyB, lTangent * (-lTangentImpulse / lSlide));
                }
            }

            float lDepth = -aSeparation - SLOP;
            if (lDepth > 0f)
            {
                Vector2 lPush = aNormal * (lDepth / lInvSum);
                lBodyA.Position -= lPush * lInvA;
                lBodyB.Position += lPush * lInvB;
            }
        }

        private static Vector2 Velocity(Body aBody)
        {
            return aBody.IsStatic ? Vector2.Zero : aBody.LinearVelocity;
        }

        /// <summary>Applies aImpulse to aB and its opposite to aA.</summary>
        private static void ApplyImpulse(Body aA, Body aB, Vector2 aImpulse)
        {
            aA.ApplyImpulse(-aImpulse);
            aB.ApplyImpulse(aImpulse);
        }
    }
}
