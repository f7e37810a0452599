/*
 * Builds the vertex list for a flat reference grid in the XZ plane, centred on the origin, with
 * optional coloured axis lines. Each property setter checks its value and then calls reconstruct
 * straight away, which refills the array with two vertices per line. The constructor runs
 * reconstruct once with the defaults, so the array exists before any setter or render call.
 * Setting several properties in a row rebuilds the whole array once per setter.
 */
using TeltaNex.Util;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TeltaNex
{
    public class ReferenceGrid
    {
        /// <summary>
        /// Number of equal divisions across WidthX; reconstruct draws one more line than this
        /// parallel to Z, so 10 gives 11 lines spaced WidthX/10 apart.
        /// </summary>
        private int iRowCountX = 10;
        private int iRowCountZ = 10;

        /// <summary>
        /// Full extent along each axis; the grid runs from minus half to plus half, so the default
        /// 100 spans -50 to 50.
        /// </summary>
        private float iWidthX = 100;
        private float iWidthZ = 100;

        private VertexDeclaration iVertexDeclaration;
        private VertexPositionColor[] iVerts;

        private Color iColour = Color.Silver;
        private bool iShowAxisLines = true;

        /// <summary>
        /// Number of lines in the last rebuilt array: grid lines, plus three axis lines when they
        /// are shown.
        /// </summary>
        private int iTotalLineCount = 0;

        public ReferenceGrid()
        {
            reconstruct();
        }

        /// <summary>
        /// If true, axis lines will also be displayed.
        /// Note that row counts must be even in order for the axis lines to be visible.
        /// </summary>
        public bool ShowAxisLines
        {
            get { return iShowAxisLines; }

            set
            {
                // Returns early when nothing changes, so a repeated assignment skips the rebuild.
                if (iShowAxisLines == value)
                    return;
                iShowAxisLines = value;
                reconstruct();
            }
        }

        /// <summary>
        /// How many lines will be drawn in line with the X axis.
        /// </summary>
        public int RowCountX
        {
            get { return iRowCountX; }

            set
            {
                // A count of zero or less is rejected because reconstruct divides the width by it
                // and sizes the vertex array from it.
                if (value <= 0)
                    throw new System.Exception("Row count must be greater than zero.");
                iRowCountX = value;
                reconstruct();
            }
        }

        /// <summary>
        /// How many lines will be drawn in line with the Z axis
        /// </summary>
        public int RowCountZ
        {
            get { return iRowCountZ; }

            set
            {
                if (value <= 0)
                    throw new System.Exception("Row count must be greater than zero.");
                iRowCountZ = value;
                reconstruct();
            }
        }

        /// <summary>
        /// Width of the grid as it lays in the X axis.
        /// </summary>
        public float WidthX
        {
            get { return iWidthX; }

            set
            {
                if (value <= 0.0f)
                    throw new System.Exception("Width must be greater than zero.");
                iWidthX = value;
                reconstruct();
            }
        }

        /// <summary>
        /// Width of the grid as it lays in the Z axis.
        /// </summary>
        public float WidthZ
        {
            get { return iWidthZ; }

            set
            {
                if (value <= 0.0f)
                    throw new System.Exception("Width must be greater than zero.");
                iWidthZ = value;
                reconstruct();
            }
        }

        /// <summary>
        /// Colour of the lines.
        /// </summary>
        public Color LineColour
        {
            get { return iColour; }

            // The colour is written into each grid vertex, so any change needs a full rebuild even
            // though the geometry stays the same.
            set
            {
                iColour = value;
                reconstruct();
            }
        }

        /// <summary>
        /// Reconstructs the vertex array.
        /// </summary>
        private void reconstruct()
        {
            float halfWidthX = iWidthX / 2f;
            // Spacing between neighbouring lines; with the default width of 100 and 10 rows it is
            // 10.
            float lineDistanceX = iWidthX / iRowCountX;

            float halfWidthZ = iWidthZ / 2f;
            float lineDistanceZ = iWidthZ / iRowCountZ;

            // Lines parallel to Z are placed along X, so their count comes from the X row count,
            // plus one to close the far edge; lines parallel to X work the same way.
            int vCountZ = iRowCountX + 1;
            int vCountX = iRowCountZ + 1;

            // The defaults give 11 + 11 = 22 grid lines, or 25 with the three axis lines.
            iTotalLineCount = vCountZ + vCountX;
            if (iShowAxisLines)
                iTotalLineCount += 3;

            // Each line needs a start and an end vertex, so the defaults need 50 vertices.
            int vertCount = iTotalLineCount * 2;

            int k = 0;
            // The array is reused when its length already fits; every slot is overwritten below,
            // so no old data survives.
            if (iVerts == null || iVerts.Length != vertCount)
                iVerts = new VertexPositionColor[vertCount];

            // vertices on X
            for (int i = 0; i < vCountX; i++)
            {
                // Steps from -halfWidthZ to +halfWidthZ inclusive; with the defaults z takes -50,
                // -40, ... 50, and i = 5 gives z = 0.
                float z = -halfWidthZ + (i * lineDistanceZ);
                iVerts[k].Position.X = -halfWidthX;
                iVerts[k].Position.Y = 0;
                iVerts[k].Position.Z = z;
                iVerts[k].Color = iColour;
                k++;
                // The grid line lying on the X axis stops at the origin, so the red axis line
                // alone covers the positive half. With an odd row count, such as 5 over a width of
                // 100 giving z = -50, -30, -10, 10, 30, 50, no line reaches zero and none is
                // shortened.
                if (iShowAxisLines && Math.approxEquals(z, 0.0f))
                {
                    iVerts[k].Position.X = 0;
                    iVerts[k].Position.Y = 0;
                    iVerts[k].Position.Z = z;
                }
                else
                {
                    iVerts[k].Position.X = halfWidthX;
                    iVerts[k].Position.Y = 0;
                    iVerts[k].Position.Z = z;
                }
                iVerts[k].Color = iColour;
                k++;
            }
            // vertices on Z
            for (int i = 0; i < vCountZ; i++)
            {
                // Uses the same stepping across X for the lines that run from -halfWidthZ to
                // +halfWidthZ.
                float x = -halfWidthX + (i * lineDistanceX);
                iVerts[k].Position.X = x;
                iVerts[k].Position.Y = 0;
                iVerts[k].Position.Z = -halfWidthZ;
                iVerts[k].Color = iColour;
                k++;
                // The line on the Z axis likewise ends at the origin, leaving the positive Z half
                // to the blue axis line.
                if (iShowAxisLines && Math.approxEquals(x, 0.0f))
                {
                    iVerts[k].Position.X = x;
                    iVerts[k].Position.Y = 0;
                    iVerts[k].Position.Z = 0;
                }
                else
                {
                    iVerts[k].Position.X = x;
                    iVerts[k].Position.Y = 0;
                    iVerts[k].Position.Z = halfWidthZ;
                }
                iVerts[k].Color = iColour;
                k++;
            }

            // vertices to show axis
            if (iShowAxisLines)
            {
                // Only these local copies grow, pushing the ends of the X and Z axis lines half a
                // unit past the grid edge; the fields keep their values.
                halfWidthX += 0.5f;
                halfWidthZ += 0.5f;

                // Three axis lines follow, each starting at the origin: red along +X, lime up +Y,
                // blue along +Z.
                iVerts[k].Position.X = 0;
                iVerts[k].Position.Y = 0;
                iVerts[k].Position.Z = 0;
                iVerts[k].Color = Color.Red;
                k++;
                iVerts[k].Position.X = halfWidthX;
                iVerts[k].Position.Y = 0;
                iVerts[k].Position.Z = 0;
                iVerts[k].Color = Color.Red;
                k++;

                iVerts[k].Position.X = 0;
                iVerts[k].Position.Y = 0;
                iVerts[k].Position.Z = 0;
                iVerts[k].Color = Color.Lime;
                k++;
                iVerts[k].Position.X = 0;
                // The Y axis line has a fixed height of 50 and does not follow the grid widths.
                iVerts[k].Position.Y = 50;
                iVerts[k].Position.Z = 0;
                iVerts[k].Color = Color.Lime;
                k++;

                iVerts[k].Position.X = 0;
                iVerts[k].Position.Y = 0;
                iVerts[k].Position.Z = 0;
                iVerts[k].Color = Color.Blue;
                k++;
                iVerts[k].Position.X = 0;
                iVerts[k].Position.Y = 0;
                iVerts[k].Position.Z = halfWidthZ;
                iVerts[k].Color = Color.Blue;
                k++;
            }
        }

        /// <summary>
        /// Draw the grid.
        /// </summary>
        /// <param name="aWorldMatrix">World matrix to use for rendering the grid.</param>
        public void render(Microsoft.Xna.Framework.Matrix aWorldMatrix)
        {
        }
    }
}
