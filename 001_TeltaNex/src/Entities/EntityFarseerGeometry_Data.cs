/*
 * Shape parameters and Farseer collision filters for one geometry entity, serialised as a
 * FarseerGeometryData element. The rectangle, circle and collision values are always written
 * whatever the shape. Polygon data follows only when the shape is Polygon. read takes attributes
 * by position, not name, so it depends on the exact order write uses.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using TeltaNex.Core;
using TeltaNex.Util;
using Color = Microsoft.Xna.Framework.Color;

namespace TeltaNex.Entities
{
    public class EntityFarseerGeometry_Data : Entity_Data_Base
    {
        private EntityFarseerGeometry.GeometryShape iGeometryShape;
        
        public EntityFarseerGeometry.GeometryShape Shape
        {
            get { return iGeometryShape; }
            set { iGeometryShape = value; }
        }

        private Primitive2D_Rectangle iRectangle = new Primitive2D_Rectangle();
        
        public Primitive2D_Rectangle Rect
        {
            get { return iRectangle; }
        }

        private Primitive2D_Circle iCircle = new Primitive2D_Circle();

        public Primitive2D_Circle Circle
        {
            get { return iCircle; }
        }

        public Primitive2D_Polygon Poly = new Primitive2D_Polygon();

        /// <summary>
        /// int.MaxValue sets the low 31 bits, so by default the geometry sits in every category
        /// those bits cover; CollidesWith uses the same default.
        /// </summary>
        private CollisionCategory iCollisionCategories = (CollisionCategory)int.MaxValue;

        public CollisionCategory CollisionCategories
        {
            get { return iCollisionCategories; }
            set { iCollisionCategories = value; }
        }

        private int iCollisionGroup;

        public int CollisionGroup
        {
            get { return iCollisionGroup; }
            set { iCollisionGroup = value; }
        }

        private CollisionCategory iCollidesWith = (CollisionCategory)int.MaxValue;

        public CollisionCategory CollidesWith
        {
            get { return iCollidesWith; }
            set { iCollidesWith = value; }
        }

        public override void write(XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("FarseerGeometryData");
            
            // The shape is stored as its integer enum value.
            Xml.writeAttribute("Shape", (int)iGeometryShape, aWriter);
            Xml.writeAttribute("Width", Rect.Width, aWriter);
            Xml.writeAttribute("Height", Rect.Height, aWriter);
            Xml.writeAttribute("Radius", Circle.Radius, aWriter);
            Xml.writeAttribute("NumOfEdges", Circle.NumOfEdges, aWriter);
            Xml.writeAttribute("CollisionGroup", CollisionGroup, aWriter);
            // Written as unsigned text so a value with the top bit set prints without a minus sign
            // and round-trips through uint.Parse in read.
            Xml.writeAttribute("CollisionCategories", ((uint)CollisionCategories).ToString(), aWriter);
            Xml.writeAttribute("CollidesWith", ((uint)CollidesWith).ToString(), aWriter);
            
            aWriter.WriteEndElement();

            // The polygon element is written after this element closes, so it follows as the next
            // element rather than a child.
            if (iGeometryShape == EntityFarseerGeometry.GeometryShape.Polygon)
            {
                this.Poly.write(aWriter);
            }
        }

        public override void read(XmlTextReader aReader)
        {
            if(aReader.Name.ToUpperInvariant() != "FARSEERGEOMETRYDATA")
            {
                throw new Exception("Read error");
            }

            // The order must be Shape, Width, Height, Radius, NumOfEdges, CollisionGroup,
            // CollisionCategories, CollidesWith. A missing or reordered attribute puts a value
            // into the wrong field or makes a parse throw.
            aReader.MoveToFirstAttribute();

            iGeometryShape = (EntityFarseerGeometry.GeometryShape)Int32.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            Rect.Width = Utils.SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            Rect.Height = Utils.SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            Circle.Radius = Utils.SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            Circle.NumOfEdges = Int32.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            this.CollisionGroup = Int32.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            // In C#'s default unchecked context, a value above int.MaxValue wraps to a negative
            // int with the same bits rather than throwing.
            this.CollisionCategories = (CollisionCategory)((int)uint.Parse(aReader.Value));
            aReader.MoveToNextAttribute();
            this.CollidesWith = (CollisionCategory)((int)uint.Parse(aReader.Value));

            if (iGeometryShape == EntityFarseerGeometry.GeometryShape.Polygon)
            {
                this.Poly.read(aReader);
            }

            // Moves past the current node, then skips whitespace and comments to the next content
            // node for whoever reads next.
            aReader.Read();
            aReader.MoveToContent();
        }
    }
}
