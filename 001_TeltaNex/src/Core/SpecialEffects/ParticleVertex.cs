using System;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TeltaNex.Core.SpecialEffects
{
    // 360 : MUST BE INTERNAL
#if XBOX
    internal struct ParticleVertex
#else
    public struct ParticleVertex
#endif
    {

        public Vector3 Position;        // Current position of the particle, in 3D world space.

        public Vector3 Velocity;        // Velocity vector, indicating what direction the particle is
                                        // moving, how fast, and which way it will accelerate.

        public Color Random;            // Four random values, used to make each particle look slightly
                                        // different from the others. Layed out the same way as a color,
                                        // and can be accessed using pixel shader functions such as
                                        // r=location.x; g=location.y; b=location.z; a=location.q.

        public float Time;              // Age of the particle, in seconds.

        // Describe the layout of this vertex structure.
        public const int SizeInBytes = 32;
        public static readonly VertexElement[] VertexElements = new[]
        {
            new VertexElement(0, VertexElementFormat.Vector3, 
                                    VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, 
                                    VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Color,
                                    VertexElementUsage.Color, 0),
            new VertexElement(28, VertexElementFormat.Single, 
                                    VertexElementUsage.TextureCoordinate, 0),
        };


    }
}
