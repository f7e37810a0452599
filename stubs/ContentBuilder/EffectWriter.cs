// Part of ContentBuilder, the stand-in for XNA's effect compiler (see Program.cs). Packs the
// project's GLSL shaders (002_Game01/Content/Shaders/*.vert, *.frag) into MonoGame's MGFX v10
// OpenGL effect format. This file describes each effect's parameters,
// constant-buffer layout, samplers and techniques; the shader text itself is read from the
// source Content folder.
//
// The three bloom effects are pixel-shader-only, as in XNA: SpriteBatch.Begin(..., effect)
// keeps SpriteBatch's own vertex shader (which sets MatrixTransform) and the pixel shader reads
// its varyings vFrontColor and vTexCoord0.
namespace ContentBuilder
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public static class EffectWriter
    {
        private const string cReader = "Microsoft.Xna.Framework.Content.EffectReader";
        private const byte cScalar = 0, cVector = 1, cMatrix = 2, cObject = 3;
        private const byte cSingle = 3, cTexture2D = 7;

        private sealed class Parameter
        {
            public string Name;
            public byte Class;
            public byte Type;
            public byte Rows;
            public byte Columns;
            public int Elements;
        }

        private sealed class Sampler
        {
            public int Slot;
            public string Uniform;
            public int Parameter;
            public bool Point;
            public bool HasState;
        }

        private sealed class Shader
        {
            public bool IsVertex;
            public string File;
            public List<Sampler> Samplers = new List<Sampler>();
            public int ConstantBuffer = -1;
        }

        private sealed class Pass
        {
            public string Technique;
            public int VertexShader;
            public int PixelShader;
        }

        private sealed class Description
        {
            public List<Parameter> Parameters = new List<Parameter>();
            public string BufferName;
            public List<int[]> BufferMembers = new List<int[]>(); // parameter index, byte offset
            public int BufferSize;
            public List<Shader> Shaders = new List<Shader>();
            public List<Pass> Passes = new List<Pass>();
        }

        public static void write(string aPath, string aAssetName, string aSourceDir)
        {
            Description lEffect = describe(Path.GetFileName(aAssetName));
            string lShaderDir = Path.Combine(aSourceDir, Path.GetDirectoryName(aAssetName));
            byte[] lBody = body(lEffect, lShaderDir);
            MemoryStream lStream = new MemoryStream();
            BinaryWriter lW = new BinaryWriter(lStream);
            lW.Write(Encoding.ASCII.GetBytes("MGFX"));
            lW.Write((byte)10);
            lW.Write((byte)0);   // OpenGL
            // The effect key is a per-device cache key, so it must differ between effects.
            lW.Write(BitConverter.ToInt32(SHA256.HashData(lBody), 0));
            lW.Write(lBody);
            lW.Write(Encoding.ASCII.GetBytes("MGFX"));
            byte[] lMgfx = lStream.ToArray();

            XnbWriter lXnb = new XnbWriter(0, cReader);
            lXnb.writeObjectStart(cReader);
            lXnb.Body.Write(lMgfx.Length);
            lXnb.Body.Write(lMgfx);
            lXnb.save(aPath);
        }

        /// <summary>
        /// Effect layouts are fixed here per asset name, and any other name throws
        /// InvalidDataException. MonoGame's effect compiler instead derives the parameters,
        /// buffers, samplers and techniques from the effect source it compiles.
        /// </summary>
        private static Description describe(string aName)
        {
            Description lD = new Description();
            switch (aName)
            {
                case "BasicEffects":
                    // Techniques Textured (linear) and TexturedPointFilter (point) share the shaders.
                    addParameter(lD, "xWorld", cMatrix, cSingle, 4, 4, 0);
                    addParameter(lD, "xView", cMatrix, cSingle, 4, 4, 0);
                    addParameter(lD, "xProjection", cMatrix, cSingle, 4, 4, 0);
                    addParameter(lD, "xTexture", cObject, cTexture2D, 0, 0, 0);
                    setBuffer(lD, "vs_uniforms_vec4", 192, 0, 0, 1, 64, 2, 128);
                    lD.Shaders.Add(new Shader { IsVertex = true, File = "BasicEffects.vert", ConstantBuffer = 0 });
                    lD.Shaders.Add(pixelShader("BasicEffects.frag", -1, new Sampler { Slot = 0, Uniform = "ps_s0", Parameter = 3, HasState = true }));
                    lD.Shaders.Add(pixelShader("BasicEffects.frag", -1, new Sampler { Slot = 0, Uniform = "ps_s0", Parameter = 3, HasState = true, Point = true }));
                    lD.Passes.Add(new Pass { Technique = "Textured", VertexShader = 0, PixelShader = 1 });
                    lD.Passes.Add(new Pass { Technique = "TexturedPointFilter", VertexShader = 0, PixelShader = 2 });
                    break;
                case "BloomExtract":
                    addParameter(lD, "BloomThreshold", cScalar, cSingle, 1, 1, 0);
                    addParameter(lD, "Texture", cObject, cTexture2D, 0, 0, 0);
                    setBuffer(lD, "ps_uniforms_vec4", 16, 0, 0);
                    lD.Shaders.Add(pixelShader("BloomExtract.frag", 0, new Sampler { Slot = 0, Uniform = "ps_s0", Parameter = 1 }));
                    lD.Passes.Add(new Pass { Technique = "BloomExtract", VertexShader = -1, PixelShader = 0 });
                    break;
                case "GaussianBlur":
                    // BloomComponent sizes its arrays from SampleWeights.Elements.Count: 15 taps.
                    addParameter(lD, "SampleWeights", cScalar, cSingle, 1, 1, 15);
                    addParameter(lD, "SampleOffsets", cVector, cSingle, 1, 2, 15);
                    addParameter(lD, "Texture", cObject, cTexture2D, 0, 0, 0);
                    setBuffer(lD, "ps_uniforms_vec4", 480, 0, 0, 1, 240);
                    lD.Shaders.Add(pixelShader("GaussianBlur.frag", 0, new Sampler { Slot = 0, Uniform = "ps_s0", Parameter = 2 }));
                    lD.Passes.Add(new Pass { Technique = "GaussianBlur", VertexShader = -1, PixelShader = 0 });
                    break;
                case "BloomCombine":
                    // Sampler 0 is the sprite texture (the bloom image); sampler 1 takes BaseTexture.
                    addParameter(lD, "BloomIntensity", cScalar, cSingle, 1, 1, 0);
                    addParameter(lD, "BaseIntensity", cScalar, cSingle, 1, 1, 0);
                    addParameter(lD, "BloomSaturation", cScalar, cSingle, 1, 1, 0);
                    addParameter(lD, "BaseSaturation", cScalar, cSingle, 1, 1, 0);
                    addParameter(lD, "BloomTexture", cObject, cTexture2D, 0, 0, 0);
                    addParameter(lD, "BaseTexture", cObject, cTexture2D, 0, 0, 0);
                    setBuffer(lD, "ps_uniforms_vec4", 64, 0, 0, 1, 16, 2, 32, 3, 48);
                    lD.Shaders.Add(pixelShader("BloomCombine.frag", 0,
                                               new Sampler { Slot = 0, Uniform = "ps_s0", Parameter = 4 },
                                               new Sampler { Slot = 1, Uniform = "ps_s1", Parameter = 5, HasState = true }));
                    lD.Passes.Add(new Pass { Technique = "BloomCombine", VertexShader = -1, PixelShader = 0 });
                    break;
                default:
                    throw new InvalidDataException("no effect description for " + aName);
            }
            return lD;
        }

        private static void addParameter(Description aD, string aName, byte aClass, byte aType, byte aRows, byte aColumns, int aElements)
        {
            aD.Parameters.Add(new Parameter { Name = aName, Class = aClass, Type = aType, Rows = aRows, Columns = aColumns, Elements = aElements });
        }

        private static void setBuffer(Description aD, string aName, int aSize, params int[] aMembers)
        {
            aD.BufferName = aName;
            aD.BufferSize = aSize;
            for (int i = 0; i < aMembers.Length; i += 2)
            {
                aD.BufferMembers.Add(new int[] { aMembers[i], aMembers[i + 1] });
            }
        }

        private static Shader pixelShader(string aFile, int aConstantBuffer, params Sampler[] aSamplers)
        {
            Shader lShader = new Shader { IsVertex = false, File = aFile, ConstantBuffer = aConstantBuffer };
            lShader.Samplers.AddRange(aSamplers);
            return lShader;
        }

        private static byte[] body(Description aD, string aShaderDir)
        {
            MemoryStream lStream = new MemoryStream();
            BinaryWriter lW = new BinaryWriter(lStream);
            // Constant buffers.
            lW.Write(1);
            lW.Write(aD.BufferName);
            lW.Write((short)aD.BufferSize);
            lW.Write(aD.BufferMembers.Count);
            foreach (int[] lMember in aD.BufferMembers)
            {
                lW.Write(lMember[0]);
                lW.Write((ushort)lMember[1]);
            }
            // Shaders.
            lW.Write(aD.Shaders.Count);
            foreach (Shader lShader in aD.Shaders)
            {
                // The shader text is copied from the GLSL files as written, whereas MonoGame's
                // effect compiler produces it by translating the effect's HLSL; File.ReadAllText
                // throws if a listed file is missing.
                byte[] lCode = Encoding.ASCII.GetBytes(File.ReadAllText(Path.Combine(aShaderDir, lShader.File)));
                lW.Write(lShader.IsVertex);
                lW.Write(lCode.Length);
                lW.Write(lCode);
                lW.Write((byte)lShader.Samplers.Count);
                foreach (Sampler lSampler in lShader.Samplers)
                {
                    lW.Write((byte)0); // 2D
                    lW.Write((byte)lSampler.Slot);
                    lW.Write((byte)lSampler.Slot);
                    lW.Write(lSampler.HasState);
                    if (lSampler.HasState)
                    {
                        // Sampler state is fixed at clamp addressing with no anisotropy or mip
                        // settings, and only the filter varies, rather than being taken from the
                        // effect's sampler declarations as MonoGame's compiler does.
                        lW.Write(new byte[] { 1, 1, 1 });       // address U V W: clamp
                        lW.Write(new byte[] { 0, 0, 0, 0 });    // border colour
                        lW.Write((byte)(lSampler.Point ? 1 : 0)); // filter: point or linear
                        lW.Write(0);                            // max anisotropy
                        lW.Write(0);                            // max mip level
                        lW.Write(0f);                           // mip bias
                    }
                    lW.Write(lSampler.Uniform);
                    lW.Write((byte)lSampler.Parameter);
                }
                if (lShader.ConstantBuffer >= 0)
                {
                    lW.Write((byte)1);
                    lW.Write((byte)lShader.ConstantBuffer);
                }
                else
                {
                    lW.Write((byte)0);
                }
                if (lShader.IsVertex)
                {
                    // POSITION0 and TEXCOORD0; the colour is not used.
                    lW.Write((byte)2);
                    // The vertex attribute list is the same for every vertex shader instead of
                    // being read from the shader's inputs.
                    writeAttribute(lW, "vs_v0", 0, 0);
                    writeAttribute(lW, "vs_v1", 2, 1);
                }
                else
                {
                    lW.Write((byte)0);
                }
            }
            // Parameters.
            lW.Write(aD.Parameters.Count);
            foreach (Parameter lParameter in aD.Parameters)
            {
                writeParameter(lW, lParameter.Name, lParameter);
            }
            // Techniques, one pass each, no state blocks.
            lW.Write(aD.Passes.Count);
            foreach (Pass lPass in aD.Passes)
            {
                lW.Write(lPass.Technique);
                lW.Write(0);
                lW.Write(1);
                lW.Write("P0");
                lW.Write(0);
                lW.Write(lPass.VertexShader);
                lW.Write(lPass.PixelShader);
                lW.Write(false);
                lW.Write(false);
                lW.Write(false);
            }
            return lStream.ToArray();
        }

        private static void writeAttribute(BinaryWriter aW, string aName, byte aUsage, short aLocation)
        {
            aW.Write(aName);
            aW.Write(aUsage);
            aW.Write((byte)0);
            aW.Write(aLocation);
        }

        private static void writeParameter(BinaryWriter aW, string aName, Parameter aParameter)
        {
            aW.Write(aParameter.Class);
            aW.Write(aParameter.Type);
            aW.Write(aName);
            aW.Write("");          // semantic
            aW.Write(0);           // annotations
            aW.Write(aParameter.Rows);
            aW.Write(aParameter.Columns);
            // Array elements: each a full parameter with an empty name.
            aW.Write(aParameter.Elements);
            for (int i = 0; i < aParameter.Elements; i++)
            {
                writeParameter(aW, "", new Parameter { Class = aParameter.Class, Type = aParameter.Type, Rows = aParameter.Rows, Columns = aParameter.Columns });
            }
            aW.Write(0);           // struct members
            // Every non-array float parameter gets an all-zero default, where MonoGame's compiler
            // stores the initial values that the effect source declares; semantics and annotations
            // are likewise always empty here.
            if (aParameter.Elements == 0 && aParameter.Type == cSingle)
            {
                for (int i = 0; i < aParameter.Rows * aParameter.Columns; i++)
                {
                    aW.Write(0f);
                }
            }
        }
    }
}
