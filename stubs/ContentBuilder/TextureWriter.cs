// Part of ContentBuilder, the stand-in for XNA's content pipeline (see Program.cs).
// Writes a blank, opaque Texture2D (SurfaceFormat.Color, one level).
namespace ContentBuilder
{
    using System.Globalization;

    public static class TextureWriter
    {
        private const string cReader = "Microsoft.Xna.Framework.Content.Texture2DReader";

        public static void write(string aPath, int aWidth, int aHeight, string aRgbHex)
        {
            int lRgb = int.Parse(aRgbHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            byte[] lPixels = new byte[aWidth * aHeight * 4];
            // Every pixel gets the one hex colour (R, G, B, alpha 255), whereas XNA's pipeline
            // converts a source image.
            for (int i = 0; i < lPixels.Length; i += 4)
            {
                lPixels[i] = (byte)(lRgb >> 16);
                lPixels[i + 1] = (byte)(lRgb >> 8);
                lPixels[i + 2] = (byte)lRgb;
                lPixels[i + 3] = 255;
            }
            XnbWriter lXnb = new XnbWriter(0, cReader);
            lXnb.writeObjectStart(cReader);
            lXnb.Body.Write(0); // SurfaceFormat.Color
            lXnb.Body.Write(aWidth);
            lXnb.Body.Write(aHeight);
            lXnb.Body.Write(1);
            lXnb.Body.Write(lPixels.Length);
            lXnb.Body.Write(lPixels);
            lXnb.save(aPath);
        }
    }
}
