// Part of ContentBuilder, the stand-in for the XACT tool (see Program.cs). Writes an XACT
// project as MonoGame 3.8.3 reads it: an engine file with one category
// "Default", a sound bank holding every cue name as a simple cue, and an in-memory wave bank with
// one short silent 16-bit PCM wave that every cue's sound plays.
namespace ContentBuilder
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public static class XactWriter
    {
        private const string cWaveBankName = "Wave Bank";

        public static void write(string aEnginePath, string aSoundBankPath, string aWaveBankPath, List<string> aCues)
        {
            XnbWriter.writeIfChanged(aEnginePath, engine());
            XnbWriter.writeIfChanged(aSoundBankPath, soundBank(aCues));
            XnbWriter.writeIfChanged(aWaveBankPath, waveBank());
        }

        /// <summary>The start both the engine and the sound bank file share.</summary>
        private static void writeHeader(BinaryWriter aW, string aMagic, ushort aFormatVersion)
        {
            aW.Write(Encoding.ASCII.GetBytes(aMagic));
            aW.Write((ushort)0);         // tool version
            aW.Write(aFormatVersion);
            aW.Write((ushort)0);         // crc (unchecked)
            aW.Write(0u);
            aW.Write(0u);
            aW.Write((byte)1);           // platform
        }

        private static byte[] engine()
        {
            MemoryStream lStream = new MemoryStream();
            BinaryWriter lW = new BinaryWriter(lStream);
            const int cCategories = 77;
            const int cNames = cCategories + 10;
            writeHeader(lW, "XGSF", 42);
            lW.Write((ushort)1);         // categories
            lW.Write((ushort)0);         // variables
            lW.Write((ushort)0);
            lW.Write((ushort)0);
            lW.Write((ushort)0);         // rpc curves
            lW.Write((ushort)0);         // dsp presets
            lW.Write((ushort)0);         // dsp parameters
            uint[] lOffsets = { cCategories, cNames, 0, 0, 0, 0, cNames, cNames + 8, 0, 0, 0 };
            foreach (uint lOffset in lOffsets)
            {
                lW.Write(lOffset);
            }
            // Category "Default": no instance limit, no fades, 0 dB, public.
            lW.Write((byte)0xFF);
            lW.Write((ushort)0);
            lW.Write((ushort)0);
            lW.Write((byte)0);
            lW.Write((ushort)0);
            lW.Write((byte)0xB4);
            lW.Write((byte)2);
            lW.Write(Encoding.ASCII.GetBytes("Default\0"));
            return lStream.ToArray();
        }

        private static byte[] soundBank(List<string> aCues)
        {
            byte[] lCueNames = Encoding.UTF8.GetBytes(string.Join("\0", aCues) + "\0");
            const int cWaveBankNames = 74;
            const int cSound = cWaveBankNames + 64;
            const int cSimpleCues = cSound + 12;
            int lCueNamesOffset = cSimpleCues + 5 * aCues.Count;

            MemoryStream lStream = new MemoryStream();
            BinaryWriter lW = new BinaryWriter(lStream);
            writeHeader(lW, "SDBK", 43);
            lW.Write((ushort)aCues.Count); // simple cues
            lW.Write((ushort)0);         // complex cues
            lW.Write((ushort)0);
            lW.Write((ushort)aCues.Count); // total cues
            lW.Write((byte)1);           // wave banks
            lW.Write((ushort)1);         // sounds
            lW.Write((ushort)lCueNames.Length);
            lW.Write((ushort)0);
            uint[] lOffsets = { cSimpleCues, 0, (uint)lCueNamesOffset, 0, 0, 0, cWaveBankNames, 0, 0, cSound };
            foreach (uint lOffset in lOffsets)
            {
                lW.Write(lOffset);
            }
            lW.Write(padded(cWaveBankName, 64));
            // The one simple sound: category 0, 0 dB, no pitch, track 0 of wave bank 0.
            lW.Write((byte)0);
            lW.Write((ushort)0);
            lW.Write((byte)0xB4);
            lW.Write((short)0);
            lW.Write((byte)0);
            lW.Write((ushort)0);
            lW.Write((ushort)0);
            lW.Write((byte)0);
            foreach (string lCue in aCues)
            {
                lW.Write((byte)0);
                lW.Write((uint)cSound);
            }
            lW.Write(lCueNames);
            return lStream.ToArray();
        }

        private static byte[] waveBank()
        {
            const int cRate = SoundWriter.cRate;
            const int cDataLength = SoundWriter.cSamples * 2;
            const int cBankData = 4 + 4 + 4 + 5 * 8;
            const int cMetadata = cBankData + 96;
            const int cWaveData = cMetadata + 24;

            MemoryStream lStream = new MemoryStream();
            BinaryWriter lW = new BinaryWriter(lStream);
            lW.Write(Encoding.ASCII.GetBytes("WBND"));
            lW.Write(46);                // version
            lW.Write(44);                // header version
            int[] lSegments = { cBankData, 96, cMetadata, 24, 0, 0, 0, 0, cWaveData, cDataLength };
            foreach (int lValue in lSegments)
            {
                lW.Write(lValue);
            }
            lW.Write(0);                 // flags: in memory, no names
            lW.Write(1);                 // entries
            lW.Write(padded(cWaveBankName, 64));
            lW.Write(24);                // metadata size
            lW.Write(0);                 // name size
            lW.Write(4);                 // alignment
            lW.Write(0);                 // compact format
            lW.Write(0L);                // build time
            // PCM (codec 0), 1 channel, 22050 Hz, block align 2, 16-bit.
            int lFormat = (1 << 2) | (cRate << 5) | (2 << 23) | (1 << 31);
            lW.Write(0);
            lW.Write(lFormat);
            lW.Write(0);                 // play offset
            lW.Write(cDataLength);
            lW.Write(0);
            lW.Write(0);
            lW.Write(new byte[cDataLength]);
            return lStream.ToArray();
        }

        private static byte[] padded(string aText, int aLength)
        {
            byte[] lBytes = new byte[aLength];
            Encoding.ASCII.GetBytes(aText).CopyTo(lBytes, 0);
            return lBytes;
        }
    }
}
