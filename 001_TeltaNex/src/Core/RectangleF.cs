/*
 * Holds a rectangle as float left and top edges plus a width and height, all four set by its only
 * constructor.
 */
namespace TeltaNex.Core
{
    public class RectangleF
    {
        public float Left = 0.0f;
        public float Top = 0.0f;
        public float Width = 1.0f;
        public float Height = 1.0f;

        public RectangleF(float aLeft, float aTop, float aWidth, float aHeight)
        {
            Left = aLeft;
            Top = aTop;
            Width = aWidth;
            Height = aHeight;
        }
    }
}
