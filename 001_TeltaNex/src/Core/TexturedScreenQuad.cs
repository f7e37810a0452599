/*
 * Draws a ScreenQuad as a tinted, textured two-triangle strip. The first instance loads one shared
 * effect, and every instance reuses it. render builds the orthographic projection again only when
 * the viewport size changes. When the rebuild flag is set, render rebuilds the four vertices, with
 * positions from getVertices and texture coordinates from TextureRect, then draws once per effect
 * pass. Saving writes a TexturedScreenQuadData element before the base ScreenQuadData element, and
 * read takes them back in that order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using TeltaNex.Entities;
using TeltaNex.Core;
using TeltaNex.Util;

namespace TeltaNex.Core
{
    public class TexturedScreenQuad : ScreenQuad
    {
        /// <summary>
        /// Shared by every instance and loaded by the first constructor that finds it null.
        /// </summary>
        static Effect sEffect = null;
        
        Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] iTriVerts;

        Texture2D iTexture;
        String iTextureName;
        /// <summary>
        /// Normalised texture coordinates.
        /// </summary>
        RectangleF iTextureRect = new RectangleF(0, 0, 1, 1); // The texture coordinates for this quad (default to full size texture)

        /// <summary>
        /// Flips Y and Z, so with the projection below a pixel y of 100 becomes -100, which is 100
        /// pixels down from the top edge at 0, and a depth d becomes -d in front of the view.
        /// </summary>
        static Matrix sViewMatrix = new Matrix(1.0f, 0.0f, 0.0f, 0.0f, 0.0f, -1.0f, 0.0f, 0.0f, 0.0f, 0.0f, -1.0f, 0.0f, 0.0f, 0.0f, 0.0f, 1.0f);
        public static VertexDeclaration sVertexDeclaration = null;
        static Matrix sProjMatrix = new Matrix();
        /// <summary>
        /// Starting at zero makes the first render build the projection.
        /// </summary>
        static int sPrevScreenWidth = 0, sPrevScreenHeight = 0;

        /// <summary>
        /// White with alpha 128 on all four vertices.
        /// </summary>
        Color iVertexCol = new Color(Color.White, 128);
        Vector3[] iScreenVerts = new Vector3[4];

        public RectangleF TextureRect
        {
            get { return iTextureRect; }
            set { iTextureRect = value; flagForRebuild(); }
        }

        public TexturedScreenQuad()
        {
            // Needs Globals.CurrentContentManager to be ready when the first quad is constructed,
            // and the shader must have xView, xWorld and the TexturedPointFilter technique.
            if (sEffect == null)
            {
                sEffect = Globals.CurrentContentManager.Load<Effect>("Shaders/BasicEffects");
                sEffect.Parameters["xView"].SetValue(sViewMatrix);
                sEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
                sEffect.CurrentTechnique = sEffect.Techniques["TexturedPointFilter"];
            }
            iTriVerts = new VertexPositionColorTexture[4];
            flagForRebuild();
        }

        public String TextureName
        {
            get { return iTextureName; }
        }

        public override void render(Matrix aWorldMatrix)
        {
            // Example: a 1024x768 viewport gives a projection of x 0 to 1024 and y -768 to 0.
            if ((sPrevScreenWidth != Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width) ||
                (sPrevScreenHeight != Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height))
            {
                Viewport lViewport = Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport;
                sPrevScreenWidth = lViewport.Width;
                sPrevScreenHeight = Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height;

                sProjMatrix = Matrix.CreateOrthographicOffCenter(0.0f, sPrevScreenWidth, -sPrevScreenHeight, 0.0f, 0.0f, 1.0f);
                sEffect.Parameters["xProjection"].SetValue(sProjMatrix);
            }

            // Every instance shares the one effect, so each render sets all the parameters,
            // including its own texture, before drawing.
            sEffect.Parameters["xView"].SetValue(sViewMatrix);
            sEffect.Parameters["xProjection"].SetValue(sProjMatrix);
            sEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
            sEffect.Parameters["xTexture"].SetValue(iTexture);

            // This class's private rebuild runs here, not the base class's rebuild override, and
            // only while the flag is set.
            if (iFlagForRebuild == true)
            {
                rebuild();
                iFlagForRebuild = false;
            }
            
            // Keep the vertex type's own declaration
            if (sVertexDeclaration == null)
            {
                sVertexDeclaration = VertexPositionColorTexture.VertexDeclaration;
            }

            for (int i = 0; i < sEffect.CurrentTechnique.Passes.Count; i++)
            {
                sEffect.CurrentTechnique.Passes[i].Apply();
                // Four vertices as a TriangleStrip give two triangles, drawn once per pass.
                Globals.CurrentGraphicsDeviceManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, iTriVerts, 0, 2);
            }
        }

        public void setTexture(String aTextureName, bool aAutoSize)
        {
            iTexture = Globals.CurrentContentManager.Load<Texture2D>(aTextureName);
            iTextureName = aTextureName;
            if (aAutoSize == true)
            {
                // Assigning through the properties flags a rebuild, so the new size shows on the
                // next render.
                Width = iTexture.Width;
                Height = iTexture.Height;
            }
        }

        private void rebuild()
        {            
            getVertices(ref iScreenVerts);
            iTriVerts[0].Position = iScreenVerts[0];
            iTriVerts[0].Color = iVertexCol;
            iTriVerts[1].Position = iScreenVerts[1];
            iTriVerts[1].Color = iVertexCol;
            iTriVerts[2].Position = iScreenVerts[2];
            iTriVerts[2].Color = iVertexCol;
            iTriVerts[3].Position = iScreenVerts[3];
            iTriVerts[3].Color = iVertexCol;
            
            float lTexScaling = 0;
            float lTexCoordOffsetY = 0;

            // Each vertex gets the TextureRect corner that matches its screen corner. Vertex 0 is
            // bottom-left, so it takes Left and Top+Height. With TextureRect (0.5,0,0.5,0.5),
            // vertex 2 gets (1.0,0.5).
            iTriVerts[0].TextureCoordinate.X = iTextureRect.Left + lTexScaling;
            iTriVerts[0].TextureCoordinate.Y = iTextureRect.Top + iTextureRect.Height+ lTexCoordOffsetY;

            iTriVerts[1].TextureCoordinate.X = iTextureRect.Left + lTexScaling;
            iTriVerts[1].TextureCoordinate.Y = iTextureRect.Top + lTexCoordOffsetY;

            iTriVerts[2].TextureCoordinate.X = iTextureRect.Left + iTextureRect.Width + lTexScaling;
            iTriVerts[2].TextureCoordinate.Y = iTextureRect.Top + iTextureRect.Height + lTexCoordOffsetY;

            iTriVerts[3].TextureCoordinate.X = iTextureRect.Left + iTextureRect.Width + lTexScaling;
            iTriVerts[3].TextureCoordinate.Y = iTextureRect.Top + lTexCoordOffsetY;
        }

        public override void write(System.Xml.XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("TexturedScreenQuadData");
            Xml.writeAttribute("TextureName", TextureName, aWriter);
            // The texture element is closed before the base element starts, so the two are
            // siblings.
            aWriter.WriteEndElement();
            base.write(aWriter);
        }

        /// <summary>
        /// This method hides ScreenQuad.read rather than overriding it, so it runs only when called
        /// through a TexturedScreenQuad reference.
        /// </summary>
        public void read(System.Xml.XmlTextReader aReader)
        {
            if (aReader.Name.ToUpperInvariant() != "TEXTUREDSCREENQUADDATA")
            {
                throw new Exception("Read error");
            }

            aReader.MoveToFirstAttribute();
            // TextureName is the only attribute. Auto-sizing sets the texture's pixel size first,
            // then base.read replaces it with the stored Width and Height.
            setTexture(aReader.Value, true);
            
            aReader.Read();
            aReader.MoveToContent();
            // Read and MoveToContent leave the reader on the ScreenQuadData element that base.read
            // requires.
            base.read(aReader);
        }
    }
}
