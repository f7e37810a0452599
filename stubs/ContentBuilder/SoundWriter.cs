// Part of ContentBuilder, the stand-in for XNA's content pipeline (see Program.cs).
// Writes a silent SoundEffect: 0.1 s of 16-bit mono PCM zeros at 22050 Hz.
namespace ContentBuilder
{
    public static class SoundWriter
    {
        public const int cRate = 22050;
        public const int cSamples = cRate / 10;
        private const string cReader = "Microsoft.Xna.Framework.Content.SoundEffectReader";

        public static void writeSoundEffect(string aPath)
        {
            XnbWriter lXnb = new XnbWriter(0, cReader);
            lXnb.writeObjectStart(cReader);
            lXnb.Body.Write(18);
            lXnb.Body.Write((ushort)1);      // PCM
            lXnb.Body.Write((ushort)1);      // mono
            lXnb.Body.Write(cRate);
            lXnb.Body.Write(cRate * 2);      // bytes per second
            lXnb.Body.Write((ushort)2);      // block align
            lXnb.Body.Write((ushort)16);     // bits
            lXnb.Body.Write((ushort)0);
            lXnb.Body.Write(cSamples * 2);
            lXnb.Body.Write(new byte[cSamples * 2]);
            lXnb.Body.Write(0);              // loop start
            lXnb.Body.Write(cSamples);       // loop length
            lXnb.Body.Write(cSamples * 1000 / cRate);
            lXnb.save(aPath);
        }
    }
}
