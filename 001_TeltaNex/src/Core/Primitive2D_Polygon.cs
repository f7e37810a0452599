/*
 * Stores a 2D polygon as a list of vertices around the origin. The vertices are produced as a
 * regular polygon or a star, or loaded from XML, and they can be saved back out. Each generator
 * clears the list, appends points by stepping an angle, sets PrimitiveCount to the number of
 * vertices added and calls flagForRebuild. write emits one child element per vertex. read expects
 * the matching wrapper element and collects child nodes until the reader reaches that element's
 * name again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Core
{
    public class Primitive2D_Polygon : Primitive2DBase
    {
        /// <summary>
        /// The getter below returns this list itself, not a copy.
        /// </summary>
        private List<Vector2> iPolyVerts = new List<Vector2>();
        public List<Vector2> PolyVerts
        {
            get { return iPolyVerts; }
        }
        
        #region Constructor
        public Primitive2D_Polygon()
        {
            // Starts as a radius-10 triangle: angles 0, 2π/3 and 4π/3 give (0, 10), (8.66, -5) and
            // (-8.66, -5).
            makeCircle(10, 3);
            flagForRebuild();
        }
        #endregion

        #region Methods

        #region MakeStar
        /// <summary>
        /// Make a multipoint star
        /// </summary>
        /// <param name="aOuterRadius">Radius of points</param>
        /// <param name="aInnerRadius">Radius of inner triangle</param>
        /// <param name="aNumOfPoints">Number of points</param>
        public void makeStar(float aOuterRadius, float aInnerRadius, int aNumOfPoints)
        {
            float lAngleInc;
            float lAngle = 0;

            iPolyVerts.Clear();
            // Each star point takes two vertices, outer then inner, so the step is half of 2π/n.
            // For 5 points the step is π/5, giving outer vertices at 0°, 72°, … and inner ones at
            // 36°, 108°, ….
            lAngleInc = MathHelper.TwoPi / aNumOfPoints / 2;
            for (int i = 0; i < aNumOfPoints; ++i)
            {
                // Sin goes to X and cos to Y, so angle 0 lies on +Y and angles grow toward +X.
                PolyVerts.Add(new Vector2((float)(aOuterRadius * Math.Sin(lAngle)),
                                          (float)(aOuterRadius * Math.Cos(lAngle))));
                lAngle += lAngleInc;
                PolyVerts.Add(new Vector2((float)(aInnerRadius * Math.Sin(lAngle)),
                                          (float)(aInnerRadius * Math.Cos(lAngle))));
                lAngle += lAngleInc;
            }
            // Matches the 2n vertices added above.
            PrimitiveCount = aNumOfPoints * 2;
            flagForRebuild();
        }
        #endregion

        #region MakeCircle
        public void makeCircle(float aRadius, int aNumOfPoints)
        {
            float lAngle = 0;

            iPolyVerts.Clear();
            float lAngleInc = MathHelper.TwoPi / aNumOfPoints;
            for (int i = 0; i < aNumOfPoints; ++i)
            {
                PolyVerts.Add(new Vector2((float)(aRadius * Math.Sin(lAngle)),
                                          (float)(aRadius * Math.Cos(lAngle))));
                lAngle += lAngleInc;
            }
            PrimitiveCount = aNumOfPoints;
            flagForRebuild();
        }
        #endregion

        protected override void rebuild()
        {
               
        }
       

        #region Write
        public void write(System.Xml.XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("Primitive2D_PolygonData");

            for (int i = 0; i < PolyVerts.Count; i++)
            {
                // The Vector2 overload writes a child element named Vertex_0, Vertex_1, … with X
                // and Y attributes.
                Util.Xml.writeAttribute("Vertex_" + i.ToString(), PolyVerts[i], aWriter);
            }
            aWriter.WriteEndElement();
        }
        #endregion

        #region Read
        public void read(System.Xml.XmlTextReader aReader)
        {
            PolyVerts.Clear();
            aReader.Read();
            aReader.MoveToContent();
            if (aReader.Name.ToUpperInvariant() != "PRIMITIVE2D_POLYGONDATA") { throw new Exception("Read error"); }

            int lReadCount = 0;
            while (true)
            {
                // The check fires on the 10000th pass, so at most 9999 vertices are read before an
                // exception.
                if (lReadCount++ == 9999) { throw new Exception("Read error"); }

                aReader.Read();
                aReader.MoveToContent();
                // Reaching the wrapper name again, normally its end tag, ends the list.
                if (aReader.Name.ToUpperInvariant() == "PRIMITIVE2D_POLYGONDATA") { break; }

                Vector2 lP = new Vector2();
                Utils.read(aReader, ref lP);
                PolyVerts.Add(lP);

            }
            // Kept equal to the vertex count, as in makeCircle.
            PrimitiveCount = PolyVerts.Count;
            flagForRebuild();
        }
        #endregion
        #endregion
    }
}
