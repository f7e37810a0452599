/*
 * Draws a textured quad over the whole viewport as a scrolling background. setTexture loads the
 * texture. Each render call sets the effect's textured technique and matrices, rebuilds the four
 * vertices from the viewport and texture sizes, then draws them as a two-triangle strip.
 * setTexture must run before render, because rebuildQuad divides by the texture's width and
 * height. The horizontal scroll value picks which slice of the texture's width is shown.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TeltaNex.Core
{
    public class BackgroundImage
    {
        /// <summary>
        /// Negates Y and Z. Positions with Y growing downward then land inside the projection's
        /// -height to 0 range, and the quad's Z of 1 becomes -1, which the 0 to 1 orthographic
        /// depth range maps to the far depth.
        /// </summary>
        static Matrix sViewMatrix = new Matrix( 1, 0, 0, 0,
                                                0, -1, 0, 0,
                                                0, 0, -1, 0,
                                                0, 0, 0,1);

        VertexDeclaration iVertexDeclaration;
        VertexPositionColorTexture[] iVerts;
        Texture2D iTexture;

        Color iVertexCol = Color.Magenta;

        public BackgroundImage()
        {
            iVerts = new VertexPositionColorTexture[4];
        }
        public void setTexture(string aTextureName)
        {
            iTexture = Globals.CurrentContentManager.Load<Texture2D>(aTextureName);
        }

        public void render( float aHScroll)
        {
            try
            {
                Matrix lProjection = Matrix.CreateOrthographicOffCenter(0, Globals.CurrentRenderOptions.iDevice.Viewport.Width, -Globals.CurrentRenderOptions.iDevice.Viewport.Height, 0, 0, 1);
                Shaders.BasicEffect.CurrentTechnique = Shaders.BasicEffect.Techniques["Textured"];
                Shaders.BasicEffect.Parameters["xView"].SetValue(sViewMatrix);
                Shaders.BasicEffect.Parameters["xProjection"].SetValue(lProjection);
                Shaders.BasicEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
                Shaders.BasicEffect.Parameters["xTexture"].SetValue(iTexture);



                // The quad spans the viewport from 0,0 to width,height.
                this.rebuildQuad(Globals.CurrentRenderOptions.iDevice.Viewport.Width, Globals.CurrentRenderOptions.iDevice.Viewport.Height, 0, 0, Globals.CurrentRenderOptions.iDevice.Viewport.Width, Globals.CurrentRenderOptions.iDevice.Viewport.Height,aHScroll);

                if (iVertexDeclaration == null)
                {
                    // Taken from the vertex type on first render and reused.
                    iVertexDeclaration = VertexPositionColorTexture.VertexDeclaration;
                }



                for (int pass = 0; pass < Shaders.BasicEffect.CurrentTechnique.Passes.Count; pass++)
                {
                    Shaders.BasicEffect.CurrentTechnique.Passes[pass].Apply();

                    Globals.CurrentRenderOptions.iDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, iVerts, 0, 2);

                }
            }
            catch( Exception e)
            {
                String s = e.Message;
            }
        }
        /// <summary>
        /// Shows a horizontal slice of the texture whose width matches the viewport's aspect ratio,
        /// over the full texture height. Example: a 1280x720 viewport and a 2048x512 texture give
        /// vScale 1.778 / 4 = 0.444 and spare room 0.556. With aHScroll 0.5 the U range is 0.278 to
        /// 0.722; aHScroll 0 shows the left edge and 1 the right edge.
        /// </summary>
        void rebuildQuad( int aViewportWidth, int aViewportHeight, int aLeft, int aTop, int aRight, int aBottom, float aHScroll)
        {
            float vScale = (float)aViewportWidth / (float)aViewportHeight / ((float)iTexture.Width / (float)iTexture.Height);
            float spareRoom = 1.0f - vScale;
            float startUV = spareRoom * aHScroll;
            float endUV = startUV + vScale;


            // Vertices go bottom-left, top-left, bottom-right, top-right, the order a two-triangle
            // strip needs to cover the rectangle. V is 1 on the bottom edge and 0 on the top.
            iVerts[0].Position.X = aLeft;
            iVerts[0].Position.Y = aBottom;
            iVerts[0].Position.Z = 1;
            iVerts[0].Color = iVertexCol;
            iVerts[0].TextureCoordinate.X = startUV;
            iVerts[0].TextureCoordinate.Y = 1;

            iVerts[1].Position.X = aLeft;
            iVerts[1].Position.Y = aTop;
            iVerts[1].Position.Z = 1;

            iVerts[1].Color = iVertexCol;
            iVerts[1].TextureCoordinate.X = startUV;
            iVerts[1].TextureCoordinate.Y = 0;

            iVerts[2].Position.X = aRight;
            iVerts[2].Position.Y = aBottom;
            iVerts[2].Position.Z = 1;
            iVerts[2].Color = iVertexCol;
            iVerts[2].TextureCoordinate.X = endUV;
            iVerts[2].TextureCoordinate.Y = 1;

            iVerts[3].Position.X = aRight;
            iVerts[3].Position.Y = aTop;
            iVerts[3].Position.Z = 1;
            iVerts[3].Color = iVertexCol;
            iVerts[3].TextureCoordinate.X = endUV;
            iVerts[3].TextureCoordinate.Y = 0;
        }
    }
}
