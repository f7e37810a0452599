/*
 * Stores a rectangle's width and height, both starting at 100, and marks the primitive for rebuild
 * on construction and whenever either size is assigned through its property.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Util;

namespace TeltaNex.Core
{
    public class Primitive2D_Rectangle : Primitive2DBase
    {
        private float iWidth = 100.0f;
        private float iHeight = 100.0f;

        public Primitive2D_Rectangle()
        {
            flagForRebuild();
        }

        public float Width
        {
            get { return iWidth; }
            set { iWidth = value; flagForRebuild(); }
        }
        public float Height
        {
            get { return iHeight; }
            set { iHeight = value; flagForRebuild(); }
        }

        protected override void rebuild()
        {

        }
    }
}
