using System;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TeltaNex.Util;
using TeltaNex.Core;

namespace TeltaNex.Entities
{
	/// <summary>
	/// Particle emitter settings that round-trip through XML. The reader takes attributes by
	/// position, so the order in write and read must match exactly.
	/// </summary>
	public class EntityParticleEmitter_Data : Entity_Data_Base
	{
		// this is the file name
		public string		TextureName = @"Textures/fire";

		// this is our particle limit
		public int MaxParticles = 75;

		// the emission rate is the level at which we actually make new particles
		public float		EmissionRate = 50.0f;

		 //The emitter duration is the time it lasts for if not using repeating emitters
		public int			EmitterDuration = 0;

		public bool			Repeat;

		// this controls the "lifespan" of the particles before they begin fading
		public TimeSpan Duration = TimeSpan.FromSeconds(1.0f);
		// this allows for some randomness in the life of each particle
		public float		DurationRandomness = 0.0f;

		// this is how much influence the emitter has on the initial
		// velocity of the particle
		public float		EmitterVelocitySensitivity = 1.0f;

		// these particles will be created at a random velocity between
		// these numbers
		public float MinHorizontalVelocity = 1.0f;
		public float MaxHorizontalVelocity = 9.0f;
		public float MinVerticalVelocity = 0.0f;
		public float MaxVerticalVelocity = 5.0f;

		// this is a constant acceleration on the particle
		public Vector3 Gravity = new Vector3(0.0f, 10.0f, 0.0f);

		//this is an artificial dampener on the particle speed, should
		//be a positive number between 0 and 1
		public float EndVelocity = 1.0f;

		// the particle's color will also vary in its life
		public Color MinColor = Color.White;
		public Color MaxColor = Color.White;

		// to give some more life to the particle effect, we'll
		// randomize the rotation speed of the particle
		public float MinRotateSpeed = 0.0f;
		public float MaxRotateSpeed = 2.0f;

		// each particle has a random size and will grow over its lifespan
		// scaled from its initial size to its max size
		public float MinStartSize = 1.0f;
		public float MaxStartSize = 5.0f;
		public float MinEndSize = 5.0f;
		public float MaxEndSize = 20.0f;

		public Blend SourceBlend = Blend.SourceAlpha;
		public Blend DestinationBlend = Blend.InverseSourceAlpha;

		public EntityParticleEmitter_Data() { }

		/// <summary>
		/// Copy constructor. Every field is a value type or a string, so the copy shares no mutable
		/// state with the source. A new field must be added here as well as to write and read.
		/// </summary>
		public EntityParticleEmitter_Data(EntityParticleEmitter_Data aRHS)
		{
			TextureName							= aRHS.TextureName;
			MaxParticles						= aRHS.MaxParticles;
			EmissionRate						= aRHS.EmissionRate;
			EmitterDuration						= aRHS.EmitterDuration;
			Repeat								= aRHS.Repeat;
			Duration							= aRHS.Duration;
			DurationRandomness					= aRHS.DurationRandomness;
			EmitterVelocitySensitivity			= aRHS.EmitterVelocitySensitivity;
			MinHorizontalVelocity				= aRHS.MinHorizontalVelocity;
			MaxHorizontalVelocity				= aRHS.MaxHorizontalVelocity;
			MinVerticalVelocity					= aRHS.MinVerticalVelocity;
			MaxVerticalVelocity					= aRHS.MaxVerticalVelocity;
			Gravity								= aRHS.Gravity;
			EndVelocity							= aRHS.EndVelocity;
			MinColor							= aRHS.MinColor;
			MaxColor							= aRHS.MaxColor;
			MinRotateSpeed						= aRHS.MinRotateSpeed;
			MaxRotateSpeed						= aRHS.MaxRotateSpeed;
			MinStartSize						= aRHS.MinStartSize;
			MaxStartSize						= aRHS.MaxStartSize;
			MinEndSize							= aRHS.MinEndSize;
			MaxEndSize							= aRHS.MaxEndSize;
			SourceBlend							= aRHS.SourceBlend;
			DestinationBlend					= aRHS.DestinationBlend;
		}

		public override void write(System.Xml.XmlTextWriter aWriter)
		{
			aWriter.WriteStartElement("ParticleEmitterData");
			
			Xml.writeAttribute("TextureName",				TextureName,				aWriter);
			Xml.writeAttribute("MaxParticles",				MaxParticles,				aWriter);
			Xml.writeAttribute("EmissionRate",				EmissionRate,				aWriter);
			Xml.writeAttribute("EmitterDuration",			EmitterDuration,			aWriter);
			Xml.writeAttribute("Repeat",					Repeat,						aWriter);
			// Stored as whole milliseconds, so any fraction of a millisecond is lost. For example,
			// 1.5 ms is saved as 1.
			Xml.writeAttribute("Duration",					(int)Duration.TotalMilliseconds,						aWriter);
			Xml.writeAttribute("DurationRandomness",		DurationRandomness,			aWriter);
			Xml.writeAttribute("EmitterVelocitySensitivity",EmitterVelocitySensitivity,	aWriter);
			Xml.writeAttribute("MinHorizontalVelocity",		MinHorizontalVelocity,		aWriter);
			Xml.writeAttribute("MaxHorizontalVelocity",		MaxHorizontalVelocity,		aWriter);
			Xml.writeAttribute("MinVerticalVelocity",		MinVerticalVelocity,		aWriter);
			Xml.writeAttribute("MaxVerticalVelocity",		MaxVerticalVelocity,		aWriter);
			Xml.writeAttribute("EndVelocity",				EndVelocity,				aWriter);
			// The two colors go out through the shared helper with "Min_" and "Max_" prefixes.
			// They sit between EndVelocity and MinRotateSpeed, and read depends on that position.
			Utils.write(aWriter,MinColor,					"Min_");
			Utils.write(aWriter,MaxColor,					"Max_");
			Xml.writeAttribute("MinRotateSpeed",			MinRotateSpeed,				aWriter);
			Xml.writeAttribute("MaxRotateSpeed",			MaxRotateSpeed,				aWriter);
			Xml.writeAttribute("MinStartSize",				MinStartSize,				aWriter);
			Xml.writeAttribute("MaxStartSize",				MaxStartSize,				aWriter);
			Xml.writeAttribute("MinEndSize",				MinEndSize,					aWriter);
			Xml.writeAttribute("MaxEndSize",				MaxEndSize,					aWriter);
			Xml.writeAttribute("SourceBlend",				(int)SourceBlend,			aWriter);
			Xml.writeAttribute("DestinationBlend",			(int)DestinationBlend,		aWriter);
			// Gravity is written last. read expects it after DestinationBlend and reaches it with
			// Read() rather than by walking attributes.
			Xml.writeAttribute("Gravity",					Gravity,					aWriter);

			aWriter.WriteEndElement();
		}

		public override void read(XmlTextReader aReader)
		{
			// The reader must already sit on this element. Any other element throws before
			// anything is assigned.
			if (aReader.Name.ToUpperInvariant() != "PARTICLEEMITTERDATA")
			{ throw new Exception("Read error");}

			Color color = new Color();

			// Attributes are taken by position and their names are never checked. A missing or
			// reordered attribute puts values into the wrong fields or fails in Parse.
			aReader.MoveToFirstAttribute();
			TextureName				=			aReader.Value;
			aReader.MoveToNextAttribute();
			MaxParticles			=			int.Parse(aReader.Value);
			aReader.MoveToNextAttribute();
			EmissionRate			=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			EmitterDuration			=			int.Parse(aReader.Value);
			aReader.MoveToNextAttribute();
			Repeat					=			bool.Parse(aReader.Value);
			aReader.MoveToNextAttribute();
			Duration				=			TimeSpan.FromMilliseconds( (double)int.Parse(aReader.Value));
			aReader.MoveToNextAttribute();
			DurationRandomness		=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			EmitterVelocitySensitivity =		Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MinHorizontalVelocity	=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MaxHorizontalVelocity	=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MinVerticalVelocity		=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MaxVerticalVelocity		=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			EndVelocity				=			Utils.SAFE_READ_FLOAT(aReader.Value);
			// Utils.read advances the reader itself, so no MoveToNextAttribute comes before either
			// color. The same local is reused, so each field gets the value read just before it.
			Utils.read(aReader,ref color);
			MinColor								= color;
			Utils.read(aReader,ref color);
			MaxColor								= color;
			aReader.MoveToNextAttribute();
			MinRotateSpeed			=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MaxRotateSpeed			=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MinStartSize			=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MaxStartSize			=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MinEndSize				=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			MaxEndSize				=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			// Blend values are stored as their integer codes, and the cast does not reject an
			// out-of-range number.
			SourceBlend				=			(Blend)int.Parse(aReader.Value);
			aReader.MoveToNextAttribute();
			DestinationBlend		=			(Blend)int.Parse(aReader.Value);
		
			// Gravity is read after this Read() and MoveToContent(), as a separate node with X, Y
			// and Z in that order.
			aReader.Read();
			aReader.MoveToContent();

			aReader.MoveToFirstAttribute();
			Gravity.X				=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			Gravity.Y				=			Utils.SAFE_READ_FLOAT(aReader.Value);
			aReader.MoveToNextAttribute();
			Gravity.Z				=			Utils.SAFE_READ_FLOAT(aReader.Value);
		
			aReader.Read();
			aReader.MoveToContent();

			//read in end element
			aReader.Read();
			aReader.MoveToContent();

		}	
	}
}
