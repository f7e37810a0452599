/*
 * Holds a physics body's shape choice, mass and shape dimensions, and saves or loads them as one
 * FarseerBodyData XML element. write emits the attributes in a fixed order and read takes them
 * back by position in that same order, so changing the order in one requires the same change in
 * the other. Body must be assigned before either call, because both use its IsStatic and
 * IgnoreGravity.
 */
using System;
using System.Xml;

using Microsoft.Xna.Framework;


using TeltaNex.Core;
using TeltaNex.Util;
using FarseerGames.FarseerPhysics.Dynamics;

namespace TeltaNex.Entities
{
	public class EntityFarseerBody_Data : Entity_Data_Base
	{
		protected Body				iBody;
		protected EntityFarseerBody.BodyShape	iBodyShape;
		protected Primitive2D_Rectangle	iRectangle = new Primitive2D_Rectangle();
		protected Primitive2D_Circle	iCircle = new Primitive2D_Circle();
		/// <summary>
		/// Serialized only when Shape is Polygon; for other shapes its contents are neither written
		/// nor read.
		/// </summary>
		public Primitive2D_Polygon	Poly = new Primitive2D_Polygon();
		protected float				iMass;

		public Body Body
		{
			get { return iBody; }
			set { iBody = value; }
		}

		public EntityFarseerBody.BodyShape Shape
		{
			get { return iBodyShape; }
			set {iBodyShape = value;}
		}

		public Primitive2D_Rectangle Rect
		{
			get { return iRectangle; }
		}

		public Primitive2D_Circle Circle
		{
			get { return iCircle; }
		}


		public float Mass
		{
			get { return iMass; }
			set {iMass = value;}
		}


		
		public override void write(System.Xml.XmlTextWriter aWriter)
		{
			aWriter.WriteStartElement("FarseerBodyData");
			
			// The enum is stored as its integer value, and read casts the parsed int straight
			// back, so renumbering BodyShape changes the meaning of saved files.
			Xml.writeAttribute("Shape",				(int)iBodyShape,				aWriter); //saved as int
			Xml.writeAttribute("IsStatic",			Body.IsStatic,					aWriter);
			Xml.writeAttribute("IgnoreGravity",		Body.IgnoreGravity,				aWriter);
			Xml.writeAttribute("Mass",				Mass,							aWriter);
			// Rectangle and circle sizes are written for every shape, so read always finds eight
			// attributes whatever the shape.
			Xml.writeAttribute("Width",				Rect.Width,						aWriter);
			Xml.writeAttribute("Height",			Rect.Height,					aWriter);
			Xml.writeAttribute("Radius",			Circle.Radius,					aWriter);
			Xml.writeAttribute("NumOfEdges",		Circle.NumOfEdges,				aWriter);

			aWriter.WriteEndElement();

			// Polygon data is written after the end element, as a following sibling rather than a
			// child.
			if (iBodyShape == EntityFarseerBody.BodyShape.Polygon)
			{
				Poly.write(aWriter);
			}
		}

		public override void read(XmlTextReader aReader)
		{
			if (aReader.Name.ToUpperInvariant() != "FARSEERBODYDATA")
			{ throw new Exception("Read error");}

			// Attributes are read by position, not by name, so a missing or reordered attribute
			// assigns the wrong field or fails to parse.
			aReader.MoveToFirstAttribute();
			iBodyShape				=			(EntityFarseerBody.BodyShape)int.Parse(aReader.Value); // read in the int
			aReader.MoveToNextAttribute();
			Body.IsStatic			=			bool.Parse(aReader.Value);
			aReader.MoveToNextAttribute();
			Body.IgnoreGravity		=			bool.Parse(aReader.Value);
			aReader.MoveToNextAttribute();
			Mass					=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			Rect.Width				=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			Rect.Height				=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			Circle.Radius			=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			Circle.NumOfEdges		=			int.Parse(aReader.Value);

			if (iBodyShape == EntityFarseerBody.BodyShape.Polygon)
			{
				Poly.read(aReader);
			}

			//read in end element
			aReader.Read();
			// Leaves the reader on the next content node so the caller can continue with the
			// following element.
			aReader.MoveToContent();

		}
	}
}
