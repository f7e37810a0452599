using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Core.SpecialEffects
{
    /// <summary>
    /// A ribbon trail, an alternative to particle trails. Can be cheaper with less quality cost.
    /// </summary>
    public class Ribbon
    {
        #region Private Types

        /// <summary>
        /// A trail sample: its position plus the two unit normals on either side of the travel
        /// direction.
        /// </summary>
        private class Segment
        {
            public Vector2 iPosition = new Vector2();
            public Vector2 iDirA = new Vector2();
            public Vector2 iDirB = new Vector2();

            /// <summary>
            /// aWidth is not used. Width is applied in rebuild instead.
            /// </summary>
            public void set(Vector2 aPos, Vector2 aDir, float aWidth)
            {
                iPosition = aPos;
                iDirA.X = -aDir.Y;
                iDirA.Y = aDir.X;
                iDirB.X = aDir.Y;
                iDirB.Y = -aDir.X;
                // A zero direction leaves zero-length normals, so this segment has no width.
                if (aDir != Vector2.Zero)
                {
                    iDirA.Normalize();
                    iDirB.Normalize();
                }
            }
        }

        #endregion

        #region Private Members

        private VertexDeclaration iVertexDeclaration;

        private List<Segment> iSegments;

        Texture2D iTexture;

        /// <summary>
        /// Ribbon trail colour set on creation. 
        /// </summary>
        protected Color iColour = Color.Magenta;

        /// <summary>
        /// Width of the ribbon trail set on creation.
        /// </summary>
        private float iWidth = 0.1f;

        /// <summary>
        /// Max number of trail segments to be drawn, each added update cycle.
        /// </summary>
        private uint iMaxSegments = 2;

        /// <summary>
        /// Number of updates to run before adding a new trail segment 
        /// </summary>
        private uint iUpdateInterval = 60;

        /// <summary>
        /// Array of vertices used for each quad screen.
        /// </summary>
        protected VertexPositionColorTexture[] iVerts;

        // current count of primitives
        protected int iPrimitiveCount;

        // internal used vars
        private Vector3 iV1 = new Vector3();
        private Vector3 iV2 = new Vector3();
        private Vector3 iV3 = new Vector3();
        private Vector3 iV4 = new Vector3();
        /// <summary>
        /// Starts pointing along +Y, so a trail that has not moved yet still has a valid direction.
        /// </summary>
        private Vector2 iDirectionOfTravel = new Vector2(0, 1);

        private Vector2 iPrevPos = new Vector2();
        private uint iUpdateCounter = 0;
        private bool iFirstUpdate = true;

        #endregion

        #region Public Functions/Properties

        /// <summary>
        /// Initializes the Ribbon trail to take the max number of segments with a designated update interval. 
        /// </summary>
        /// <param name="aWidth">Width in world units of the trail.</param>
        /// <param name="aMaxSegments">Max number of trail segments to have.</param>
        /// <param name="aUpdateInterval">Number of updates to wait before adding new trail segments.</param>
        /// <param name="aTextureName">Texture name to use for the trail.</param>
        public Ribbon(float aWidth, uint aMaxSegments, uint aUpdateInterval, string aTextureName)
        {
            if (aMaxSegments < 2)
            {
                throw (new Exception("Ribbon must have at least 2 segments"));
            }
            if (aWidth <= 0)
            {
                throw (new Exception("Ribbon must have +ve width"));
            }
            iWidth = aWidth;
            iMaxSegments = aMaxSegments;
            iUpdateInterval = aUpdateInterval;
            iSegments = new List<Segment>();
            iTexture = Globals.CurrentContentManager.Load<Texture2D>(aTextureName);
        }

        /// <summary>
        /// Builds two triangles between each pair of neighbouring segments. For example, 5 segments
        /// give 8 triangles and 24 vertices.
        /// </summary>
        private void rebuild()
        {
            float theZ = -0.01f;


            iPrimitiveCount = (iSegments.Count - 1) * 2;

            if (iPrimitiveCount <= 0)
            {
                iPrimitiveCount = 0;
                return;
            }

            // The vertex array is reallocated only when the segment count changes.
            if ((iVerts == null) ||
                (iVerts.Length != (iPrimitiveCount * 3)))
            {
                iVerts = new VertexPositionColorTexture[iPrimitiveCount * 3];
            }
            int vertInd = 0;
            float width1 = 0;
            float width2 = 0;
            for (int i = 0; i < iSegments.Count - 1; i++)
            {
                // The fade grows from the oldest segment to the newest. With 5 segments, the first
                // pair has fade1 = 0 and fade2 = sin(pi/8) ≈ 0.38.
                float fade1 = (float)System.Math.Sin(((float)i / (float)(iSegments.Count - 1)) * (System.Math.PI / 2));
                float fade2 = (float)System.Math.Sin(((float)(i + 1) / (float)(iSegments.Count - 1)) * (System.Math.PI / 2));
                // The constant 0.1 is the minimum half-width, so even the oldest end keeps some
                // width.
                width1 = (fade1 * (iWidth / 2)) + (0.1f);
                width2 = (fade2 * (iWidth / 2)) + (0.1f);

                iV1.X = iSegments[i].iPosition.X + (iSegments[i].iDirB.X * width1);
                iV1.Y = iSegments[i].iPosition.Y + (iSegments[i].iDirB.Y * width1);
                iV1.Z = theZ;
                iV2.X = iSegments[i].iPosition.X + (iSegments[i].iDirA.X * width1);
                iV2.Y = iSegments[i].iPosition.Y + (iSegments[i].iDirA.Y * width1);
                iV2.Z = theZ;
                iV3.X = iSegments[i + 1].iPosition.X + (iSegments[i + 1].iDirB.X * width2);
                iV3.Y = iSegments[i + 1].iPosition.Y + (iSegments[i + 1].iDirB.Y * width2);
                iV3.Z = theZ;
                iV4.X = iSegments[i + 1].iPosition.X + (iSegments[i + 1].iDirA.X * width2);
                iV4.Y = iSegments[i + 1].iPosition.Y + (iSegments[i + 1].iDirA.Y * width2);
                iV4.Z = theZ;

                // create 2 triangles to form a quad
                //
                iVerts[vertInd].Position = iV1;
                iVerts[vertInd].TextureCoordinate.X = 0;
                iVerts[vertInd].TextureCoordinate.Y = 1;
                iVerts[vertInd + 1].Position = iV2;
                iVerts[vertInd + 1].TextureCoordinate.X = 0;
                iVerts[vertInd + 1].TextureCoordinate.Y = 0;
                iVerts[vertInd + 2].Position = iV3;
                iVerts[vertInd + 2].TextureCoordinate.X = 1;
                iVerts[vertInd + 2].TextureCoordinate.Y = 1;

                iVerts[vertInd + 3].Position = iV2;
                iVerts[vertInd + 3].TextureCoordinate.X = 0;
                iVerts[vertInd + 3].TextureCoordinate.Y = 0;
                iVerts[vertInd + 4].Position = iV4;
                iVerts[vertInd + 4].TextureCoordinate.X = 1;
                iVerts[vertInd + 4].TextureCoordinate.Y = 0;
                iVerts[vertInd + 5].Position = iV3;
                iVerts[vertInd + 5].TextureCoordinate.X = 1;
                iVerts[vertInd + 5].TextureCoordinate.Y = 1;

                vertInd += 6;
                // setting successive Z values makes sure that segments drawn later are always closer
                // to the camera
                theZ += 0.0001f;
            }

            for (int i = 0; i < (iPrimitiveCount * 3); i++)
            {
                iVerts[i].Color = iColour;
            }
        }

        /// <summary>
        /// Method to update the trail ribbon, call from each XNA update cycle, position will be based on object calling it.
        /// </summary>
        public void update(Vector2 aPosition)
        {
            // Pausing freezes the trail without recording any movement.
            if (Globals.GamePaused == true)
            {
                return;
            }
            // The first call only stores the position, since a direction of travel needs two
            // samples.
            if (iFirstUpdate == true)
            {
                iPrevPos = aPosition;
                iFirstUpdate = false;
                return;
            }

            iDirectionOfTravel.X = aPosition.X - iPrevPos.X;
            iDirectionOfTravel.Y = aPosition.Y - iPrevPos.Y;
            if (iDirectionOfTravel.Length() != 0.0f)
            {
                iDirectionOfTravel.Normalize();
            }

            iPrevPos = aPosition;

            // A new segment is added once every iUpdateInterval calls. In between, the newest
            // segment follows the current position.
            if (iUpdateCounter == 0)
            {
                // Discards the oldest segment, so the list never grows past iMaxSegments.
                if (iSegments.Count == iMaxSegments)
                {
                    iSegments.RemoveAt(0);
                }
                Segment newSegment = new Segment();
                newSegment.set(aPosition, iDirectionOfTravel, iWidth);
                iSegments.Add(newSegment);
            }
            else
            {
                iSegments[iSegments.Count - 1].set(aPosition, iDirectionOfTravel, iWidth);
            }

            iUpdateCounter++;

            // With an interval of 0 the counter would never return to 0 here. It only wraps after
            // overflowing the uint.
            if (iUpdateCounter == iUpdateInterval)
            {
                iUpdateCounter = 0;
            }
        }

        /// <summary>
        /// Method to be called in Game.Draw() to draw your trail. The trail is rebuilt each time it is drawn.
        /// </summary>
        public void render()
        {
            // Rebuilt on every draw, so it reflects the latest update.
            rebuild();
            if (iPrimitiveCount == 0)
            {                
                return;
            }

            Shaders.BasicEffect.CurrentTechnique = Shaders.BasicEffect.Techniques["TexturedPointFilter"];
            Shaders.BasicEffect.Parameters["xView"].SetValue(Globals.CurrentRenderOptions.iViewMatrix);
            Shaders.BasicEffect.Parameters["xProjection"].SetValue(Globals.CurrentRenderOptions.iProjectionMatrix);
		    Shaders.BasicEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
            Shaders.BasicEffect.Parameters["xTexture"].SetValue(iTexture);

  
            // Taken from the vertex type on the first draw.
            if (iVertexDeclaration == null)
            {
                iVertexDeclaration = VertexPositionColorTexture.VertexDeclaration;
        	}

            Globals.CurrentRenderOptions.iDevice.BlendState = BlendState.NonPremultiplied;
            // Depth testing is turned off for the trail, so it draws over the scene. Both states
            // are restored after the passes.
            Globals.CurrentRenderOptions.iDevice.DepthStencilState = DepthStencilState.None;


            for (int i = 0; i < Shaders.BasicEffect.CurrentTechnique.Passes.Count; ++i)
            {
                Shaders.BasicEffect.CurrentTechnique.Passes[i].Apply();

                try
                {
                    Globals.CurrentRenderOptions.iDevice.DrawUserPrimitives(PrimitiveType.TriangleList, iVerts, 0, iPrimitiveCount);
                }
                catch (Exception e)
                {
                    // Draw errors are swallowed, so the remaining passes still run and the render
                    // states are restored.
                    string dummy = e.Message;
                }
 
            }


            Globals.CurrentRenderOptions.iDevice.BlendState = BlendState.Opaque;
            Globals.CurrentRenderOptions.iDevice.DepthStencilState = DepthStencilState.Default;
        }

        #endregion

    }
}
