// Stand-in for Farseer Physics 2.x (FarseerGames.FarseerPhysics.Dynamics.Body), written for this
// project from its callers; it holds only what the game and engine use. Bodies move, they do not
// spin: Rotation is a plain value that turns the body's geoms but is never integrated.
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// A point mass with a position, a rotation and a linear velocity. Dynamic bodies are moved by
    /// PhysicsSimulator.Update; static bodies stay where they are put.
    /// </summary>
    public class Body
    {
        private Vector2 iPosition;
        private float iRotation;
        private Vector2 iLinearVelocity;
        private Vector2 iForce;
        private float iMass = 1f;
        private bool iIsStatic;
        private bool iIgnoreGravity;

        // Set while the body is in a simulator, so adding twice or removing twice is harmless.
        internal PhysicsSimulator iSimulator;

        public Body()
        {
        }

        public Body(float aMass)
        {
            Mass = aMass;
        }

        public Vector2 Position
        {
            get { return iPosition; }
            set { iPosition = value; }
        }

        /// <summary>Radians, counter-clockwise; turns rectangle and polygon geoms.</summary>
        public float Rotation
        {
            get { return iRotation; }
            set { iRotation = value; }
        }

        public Vector2 LinearVelocity
        {
            get { return iLinearVelocity; }
            set { iLinearVelocity = value; }
        }

        /// <summary>A mass of zero or less makes the body unmovable by impulses and contacts.</summary>
        public float Mass
        {
            get { return iMass; }
            set { iMass = value; }
        }

        /// <summary>A static body ignores gravity, forces and impulses, and has no velocity.</summary>
        public bool IsStatic
        {
            get { return iIsStatic; }
            set
            {
                iIsStatic = value;
                if (iIsStatic)
                {
                    iLinearVelocity = Vector2.Zero;
                    iForce = Vector2.Zero;
                }
            }
        }

        public bool IgnoreGravity
        {
            get { return iIgnoreGravity; }
            set { iIgnoreGravity = value; }
        }

        internal float InverseMass
        {
            get { return (iIsStatic || iMass <= 0f) ? 0f : 1f / iMass; }
        }

        internal Vector2 Force
        {
            get { return iForce; }
        }

        /// <summary>Changes the velocity at once by aImpulse / Mass.</summary>
        public void ApplyImpulse(Vector2 aImpulse)
        {
            iLinearVelocity += aImpulse * InverseMass;
        }

        /// <summary>Adds a force that acts during the next PhysicsSimulator.Update only.</summary>
        public void ApplyForce(Vector2 aForce)
        {
            if (!iIsStatic)
            {
                iForce += aForce;
            }
        }

        /// <summary>Stops the body: clears its velocity and any pending force. Position is kept.</summary>
        public void ResetDynamics()
        {
            iLinearVelocity = Vector2.Zero;
            iForce = Vector2.Zero;
        }

        internal void ClearForce()
        {
            iForce = Vector2.Zero;
        }
    }
}
