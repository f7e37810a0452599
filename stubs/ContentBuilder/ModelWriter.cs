// Part of ContentBuilder, the stand-in for XNA's model importer and the project's missing
// TrianglePickingProcessor (see Program.cs). Writes a placeholder box model: one bone, one mesh
// part drawn with a BasicEffect, and Model.Tag = Dictionary<string, object> holding
// "BoundingSphere" (BoundingSphere) and "Vertices" (Vector3[], three per triangle), which is
// what Utils.RayIntersectsModel reads.
namespace ContentBuilder
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public static class ModelWriter
    {
        private const string cModel = "Microsoft.Xna.Framework.Content.ModelReader";
        private const string cString = "Microsoft.Xna.Framework.Content.StringReader";
        private const string cVertexBuffer = "Microsoft.Xna.Framework.Content.VertexBufferReader";
        private const string cVertexDeclaration = "Microsoft.Xna.Framework.Content.VertexDeclarationReader";
        private const string cIndexBuffer = "Microsoft.Xna.Framework.Content.IndexBufferReader";
        private const string cBasicEffect = "Microsoft.Xna.Framework.Content.BasicEffectReader";
        private const string cDictionary = "Microsoft.Xna.Framework.Content.DictionaryReader`2[[System.String, System.Private.CoreLib],[System.Object, System.Private.CoreLib]]";
        private const string cBoundingSphere = "Microsoft.Xna.Framework.Content.BoundingSphereReader";
        private const string cVector3Array = "Microsoft.Xna.Framework.Content.ArrayReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]";
        // Listed because ArrayReader<Vector3> looks it up, though no index points at it.
        private const string cVector3 = "Microsoft.Xna.Framework.Content.Vector3Reader";

        public static void write(string aPath, string aAssetName, float aSizeX, float aSizeY, float aSizeZ)
        {
            List<float[]> lVertices = new List<float[]>(); // x y z, nx ny nz, u v
            List<ushort> lIndices = new List<ushort>();
            // Whatever the asset, the mesh is an axis-aligned box centred on the origin with the
            // sizes given by the caller, in place of the geometry and materials that XNA's model
            // importer reads from a model file.
            buildBox(aSizeX / 2, aSizeY / 2, aSizeZ / 2, lVertices, lIndices);
            float lRadius = (float)Math.Sqrt(aSizeX * aSizeX + aSizeY * aSizeY + aSizeZ * aSizeZ) / 2;

            XnbWriter lXnb = new XnbWriter(3, cModel, cString, cVertexBuffer, cVertexDeclaration, cIndexBuffer,
                                           cBasicEffect, cDictionary, cBoundingSphere, cVector3Array, cVector3);
            BinaryWriter lW = lXnb.Body;
            lXnb.writeObjectStart(cModel);
            // One bone "Root" with the identity transform, no parent, no children.
            lW.Write(1u);
            lXnb.writeObjectStart(cString);
            lW.Write("Root");
            float[] lIdentity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
            foreach (float lValue in lIdentity)
            {
                lW.Write(lValue);
            }
            lW.Write((byte)0);
            lW.Write(0u);
            // One mesh on bone 1 with one part using shared resources 1 (vertices), 2 (indices), 3 (effect).
            lW.Write(1);
            lXnb.writeObjectStart(cString);
            lW.Write(Path.GetFileName(aAssetName));
            lW.Write((byte)1);
            writeSphere(lW, lRadius);
            lW.Write7BitEncodedInt(0);
            lW.Write(1);
            lW.Write(0);
            lW.Write(lVertices.Count);
            lW.Write(0);
            lW.Write(lIndices.Count / 3);
            lW.Write7BitEncodedInt(0);
            lW.Write7BitEncodedInt(1);
            lW.Write7BitEncodedInt(2);
            lW.Write7BitEncodedInt(3);
            // Root bone, then the picking Tag.
            lW.Write((byte)1);
            lXnb.writeObjectStart(cDictionary);
            lW.Write(2);
            lXnb.writeObjectStart(cString);
            lW.Write("BoundingSphere");
            lXnb.writeObjectStart(cBoundingSphere);
            writeSphere(lW, lRadius);
            lXnb.writeObjectStart(cString);
            lW.Write("Vertices");
            lXnb.writeObjectStart(cVector3Array);
            lW.Write((uint)lIndices.Count);
            foreach (ushort lIndex in lIndices)
            {
                lW.Write(lVertices[lIndex][0]);
                lW.Write(lVertices[lIndex][1]);
                lW.Write(lVertices[lIndex][2]);
            }
            // Shared 1: VertexPositionNormalTexture vertices.
            lXnb.writeObjectStart(cVertexBuffer);
            lW.Write(32);
            lW.Write(3);
            int[] lElements = { 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0 }; // offset, format, usage, usage index
            foreach (int lValue in lElements)
            {
                lW.Write(lValue);
            }
            lW.Write((uint)lVertices.Count);
            foreach (float[] lVertex in lVertices)
            {
                foreach (float lValue in lVertex)
                {
                    lW.Write(lValue);
                }
            }
            // Shared 2: 16-bit indices.
            lXnb.writeObjectStart(cIndexBuffer);
            lW.Write(true);
            lW.Write(lIndices.Count * 2);
            foreach (ushort lIndex in lIndices)
            {
                lW.Write(lIndex);
            }
            // Shared 3: BasicEffect with no texture and a colour taken from the asset name.
            lXnb.writeObjectStart(cBasicEffect);
            lW.Write("");
            float[] lColour = colourFor(aAssetName);
            lW.Write(lColour[0]);
            lW.Write(lColour[1]);
            lW.Write(lColour[2]);
            lW.Write(0f);
            lW.Write(0f);
            lW.Write(0f);
            lW.Write(0.2f);
            lW.Write(0.2f);
            lW.Write(0.2f);
            lW.Write(16f);
            lW.Write(1f);
            lW.Write(false);
            lXnb.save(aPath);
        }

        private static void writeSphere(BinaryWriter aWriter, float aRadius)
        {
            aWriter.Write(0f);
            aWriter.Write(0f);
            aWriter.Write(0f);
            aWriter.Write(aRadius);
        }

        /// <summary>Six faces of four vertices; triangles wound clockwise seen from outside (XNA front faces).</summary>
        private static void buildBox(float aHalfX, float aHalfY, float aHalfZ, List<float[]> aVertices, List<ushort> aIndices)
        {
            for (int lAxis = 0; lAxis < 3; lAxis++)
            {
                for (int lSign = -1; lSign <= 1; lSign += 2)
                {
                    float[] lNormal = new float[3];
                    lNormal[lAxis] = lSign;
                    int lU = (lAxis + 1) % 3;
                    int lV = (lAxis + 2) % 3;
                    ushort lFirst = (ushort)aVertices.Count;
                    float[] lHalf = { aHalfX, aHalfY, aHalfZ };
                    for (int lCorner = 0; lCorner < 4; lCorner++)
                    {
                        float lCu = (lCorner == 1 || lCorner == 2) ? 1 : -1;
                        float lCv = (lCorner >= 2) ? 1 : -1;
                        float[] lPosition = new float[3];
                        lPosition[lAxis] = lSign * lHalf[lAxis];
                        lPosition[lU] = lCu * lHalf[lU];
                        lPosition[lV] = lCv * lHalf[lV];
                        aVertices.Add(new float[] { lPosition[0], lPosition[1], lPosition[2], lNormal[0], lNormal[1], lNormal[2],
                                                    (lCu + 1) / 2, (1 - lCv) / 2 });
                    }
                    addTriangle(aVertices, aIndices, lNormal, lFirst, (ushort)(lFirst + 1), (ushort)(lFirst + 2));
                    addTriangle(aVertices, aIndices, lNormal, lFirst, (ushort)(lFirst + 2), (ushort)(lFirst + 3));
                }
            }
        }

        private static void addTriangle(List<float[]> aVertices, List<ushort> aIndices, float[] aNormal, ushort aA, ushort aB, ushort aC)
        {
            float[] lA = aVertices[aA];
            float[] lB = aVertices[aB];
            float[] lC = aVertices[aC];
            float lE1x = lB[0] - lA[0], lE1y = lB[1] - lA[1], lE1z = lB[2] - lA[2];
            float lE2x = lC[0] - lA[0], lE2y = lC[1] - lA[1], lE2z = lC[2] - lA[2];
            float lDot = (lE1y * lE2z - lE1z * lE2y) * aNormal[0] + (lE1z * lE2x - lE1x * lE2z) * aNormal[1] +
                         (lE1x * lE2y - lE1y * lE2x) * aNormal[2];
            // Clockwise seen from outside means the right-handed cross product points inwards.
            aIndices.Add(aA);
            aIndices.Add(lDot < 0 ? aB : aC);
            aIndices.Add(lDot < 0 ? aC : aB);
        }

        /// <summary>
        /// The diffuse colour comes from the first word in this list that the lower-cased asset
        /// name contains, so a name holding both "blue" and "red" turns blue, and any other name
        /// gets grey; an imported model would take its colour from its material instead.
        /// </summary>
        private static float[] colourFor(string aAssetName)
        {
            string lName = aAssetName.ToLowerInvariant();
            string[] lWords = { "blue", "yellow", "black", "orange", "red", "green", "purple", "gold", "bronze" };
            float[][] lColours =
            {
                new float[] { 0.2f, 0.4f, 1f }, new float[] { 1f, 0.9f, 0.2f }, new float[] { 0.15f, 0.15f, 0.15f },
                new float[] { 1f, 0.5f, 0f }, new float[] { 0.9f, 0.1f, 0.1f }, new float[] { 0.2f, 0.8f, 0.2f },
                new float[] { 0.6f, 0.2f, 0.8f }, new float[] { 1f, 0.8f, 0.3f }, new float[] { 0.7f, 0.45f, 0.2f }
            };
            for (int i = 0; i < lWords.Length; i++)
            {
                if (lName.Contains(lWords[i]))
                {
                    return lColours[i];
                }
            }
            return new float[] { 0.35f, 0.35f, 0.35f };
        }
    }
}
