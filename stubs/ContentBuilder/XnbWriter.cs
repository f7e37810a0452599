// Part of ContentBuilder, the stand-in for XNA's content pipeline (see Program.cs).
// Writes the uncompressed XNB container MonoGame 3.8.3 reads.
namespace ContentBuilder
{
    using System.Collections.Generic;
    using System.IO;

    public sealed class XnbWriter
    {
        private readonly List<string> iReaders;
        private readonly MemoryStream iStream = new MemoryStream();
        private int iSharedCount;

        public XnbWriter(int aSharedCount, params string[] aReaders)
        {
            iReaders = new List<string>(aReaders);
            iSharedCount = aSharedCount;
            Body = new BinaryWriter(iStream);
        }

        /// <summary>The primary object followed by the shared resources.</summary>
        public BinaryWriter Body { get; private set; }

        /// <summary>Writes the 7-bit reader index (from 1) that starts an object.</summary>
        public void writeObjectStart(string aReader)
        {
            int lIndex = iReaders.IndexOf(aReader);
            if (lIndex < 0)
            {
                throw new InvalidDataException("reader not listed: " + aReader);
            }
            Body.Write7BitEncodedInt(lIndex + 1);
        }

        public void save(string aPath)
        {
            MemoryStream lHead = new MemoryStream();
            BinaryWriter lWriter = new BinaryWriter(lHead);
            lWriter.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
            lWriter.Write(0);
            lWriter.Write7BitEncodedInt(iReaders.Count);
            foreach (string lReader in iReaders)
            {
                lWriter.Write(lReader);
                lWriter.Write(0);
            }
            lWriter.Write7BitEncodedInt(iSharedCount);
            Body.Flush();
            iStream.WriteTo(lHead);
            byte[] lBytes = lHead.ToArray();
            // The file size field, after the 6 header bytes.
            System.BitConverter.GetBytes(lBytes.Length).CopyTo(lBytes, 6);
            writeIfChanged(aPath, lBytes);
        }

        /// <summary>Leaves an unchanged file alone so repeated builds do not touch its time.</summary>
        public static void writeIfChanged(string aPath, byte[] aBytes)
        {
            if (File.Exists(aPath) && new FileInfo(aPath).Length == aBytes.Length &&
                System.Linq.Enumerable.SequenceEqual(File.ReadAllBytes(aPath), aBytes))
            {
                return;
            }
            File.WriteAllBytes(aPath, aBytes);
        }
    }
}
