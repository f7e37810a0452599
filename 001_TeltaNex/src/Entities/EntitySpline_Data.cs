/*
 * Stores a spline's tangent length, 25 by default, and its auto-smooth flag, and saves or loads
 * them as one SplineData element with two attributes.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using TeltaNex.Util;
using TeltaNex.Core;

namespace TeltaNex.Entities
{
public class EntitySpline_Data : Entity_Data_Base
{
	private float		iTangentLength = 25f;
	private bool		iAutoSmooth;

	public float TangentLength
	{
		get { return iTangentLength; }
		set { iTangentLength = value; }
	}

	public bool AutoSmooth
	{
		get { return iAutoSmooth; }
		set { iAutoSmooth = value; }
	}

	public override void write(System.Xml.XmlTextWriter aWriter)
	{
		aWriter.WriteStartElement("SplineData");
	
		Xml.writeAttribute("TangentLength",		TangentLength,		aWriter);
		Xml.writeAttribute("AutoSmooth",		AutoSmooth,			aWriter);
	
		aWriter.WriteEndElement();
	}

	public override void read(XmlTextReader aReader)
	{
		if (aReader.Name.ToUpperInvariant() != "SPLINEDATA")
		{ throw new Exception("Read error");}

		// Attributes are taken by position, so read depends on write keeping TangentLength first
		// and AutoSmooth second.
		aReader.MoveToFirstAttribute();
		TangentLength			=			Utils.SAFE_READ_FLOAT(aReader.Value);
		aReader.MoveToNextAttribute();
		AutoSmooth				=			bool.Parse(aReader.Value);

		//read in end element
		aReader.Read();
		// Moves past this element to the next content node for the caller.
		aReader.MoveToContent();
	}
}
}
