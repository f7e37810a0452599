/*
 * Holds a spline walker's walk mode, progress and speed, defaulting to PingPong and 0.005. It
 * saves them as attributes of a SplineWalkerData element in the fixed order WalkMode, Progress,
 * WalkSpeed, and loads them back in that order.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using TeltaNex;
using TeltaNex.Core;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Util;
using TeltaNex.Entities;

namespace TeltaNex.Entities
{
    public class EntitySplineWalker_Data : Entity_Data_Base
    {
        public EntitySplineWalker.WalkModeType WalkMode
        {
            get { return iWalkMode; }
            set { iWalkMode = value; }
        }
        public float Progress;

        public float WalkSpeed
        {
            get { return iWalkSpeed; }
            set { iWalkSpeed = value; }
        }

        protected EntitySplineWalker.WalkModeType iWalkMode = EntitySplineWalker.WalkModeType.PingPong;
        protected float iWalkSpeed = 0.005f;

        public override void write(System.Xml.XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("SplineWalkerData");

            // The mode is stored as its integer value, so the enum's numbering must not change
            // between saving and loading.
            Xml.writeAttribute("WalkMode", (int)WalkMode, aWriter);
            Xml.writeAttribute("Progress", Progress, aWriter);        
            Xml.writeAttribute("WalkSpeed", WalkSpeed, aWriter);
            aWriter.WriteEndElement();
        }

        public override void read(System.Xml.XmlTextReader aReader)
        {
            // The reader must sit on the SplineWalkerData element, and the attributes are taken by
            // position, so their order must match write.
            if (aReader.Name.ToUpperInvariant() != "SPLINEWALKERDATA")
            {
                throw new Exception("Read error");
            }
            aReader.MoveToFirstAttribute();
            // Any integer casts to the enum without error, even one with no named value.
            WalkMode = (EntitySplineWalker.WalkModeType) int.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            Progress = Core.Utils.SAFE_READ_FLOAT(aReader.Value);
            aReader.MoveToNextAttribute();
            WalkSpeed = Core.Utils.SAFE_READ_FLOAT(aReader.Value);
            // Leaves the reader on the next content node after this element.
            aReader.Read(); aReader.MoveToContent();
        }

    }
}
