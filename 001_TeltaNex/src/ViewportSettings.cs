/*
 * Holds display settings read elsewhere: the television type, a gray background colour and the
 * window scale factor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex
{
    public class ViewportSettings
    {
        public enum TelevisionType
        {
            TelevisionTypeStandard = 0,
            TelevisionTypeWidescreen = 1
        };
        /// <summary>
        /// Left unassigned, so it starts as TelevisionTypeStandard, the enum's zero value.
        /// </summary>
        public TelevisionType CurrentTelevisionType;
        public Color BackColour = Color.Gray;

        /// <summary>
        /// BasicCamera.reset divides its camera distance by this for standard televisions.
        /// </summary>
        public float GameWindowScaleFactor = 0.9f;

        public ViewportSettings()
        {

        }

    }
}
