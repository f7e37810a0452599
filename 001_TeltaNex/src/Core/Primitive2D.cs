/*
 * Provides a base for 2D primitives that rebuild their geometry lazily: changes only set a flag,
 * and the next render call runs rebuild once and clears it. The circle subclass flags a rebuild
 * when its radius or edge count changes, and keeps the edge count in the shared PrimitiveCount
 * field.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using TeltaNex.Util;

namespace TeltaNex.Core
{
    public abstract class Primitive2DBase
    {
        protected Color iColour = Color.LightGray;
        /// <summary>
        /// Starts true so the first render always triggers a rebuild.
        /// </summary>
        protected bool iFlagForRebuild = true;

        public Color LineColour
        {
            get { return iColour; }
            set { iColour = value;  }
        }

        public int PrimitiveCount = 0;

        protected Primitive2DBase()
        {
        }

        public void flagForRebuild()
        {
            iFlagForRebuild = true;
        }

        /// <summary>
        /// Renders the item.
        /// </summary>
        /// <param name="aWorldMatrix">World matrix.</param>
        public virtual void render(Matrix aWorldMatrix)
        {
            if (iFlagForRebuild)
            {
                rebuild();
                // Cleared only after rebuild returns, so if rebuild throws, the next render tries
                // again.
                iFlagForRebuild = false;
            }
        }

        protected abstract void rebuild();

    }
}

namespace TeltaNex.Core
{
    public class Primitive2D_Circle : Primitive2DBase
    {
        private float iRadius = 5;

        public Primitive2D_Circle()
        {
            PrimitiveCount = 32;
        }

        public float Radius
        {
            get { return iRadius; }
            set { iRadius = value; flagForRebuild(); }
        }

        public int NumOfEdges
        {
            get { return PrimitiveCount; }
            set { PrimitiveCount = value; flagForRebuild(); }
        }

        protected override void rebuild()
        {
        }
    }
}
