/*
 * Common entity fields (type, GUID, label, user tag, enabled and visible flags, remaining
 * lifetime), written to and read from an EntityBaseData XML element. write emits one attribute per
 * field except the GUID. create reads them back by name, in any order and without regard to case.
 * set copies one instance into another.
 */
using System;
using System.Xml;
using TeltaNex.Core;
using TeltaNex.Util;

namespace TeltaNex.Entities
{
    public class EntityBase_Data
    {
        /// <summary>
        /// Internal so create and set can assign it while outside code only reads it through Type.
        /// </summary>
        internal EntityBase.EntityTypeEnum iType;

        public EntityBase.EntityTypeEnum Type
        {
            get { return iType; }
        }

        /// <summary>
        /// Not written by write, not read by create and not copied by set, so it keeps whatever
        /// value it already had.
        /// </summary>
        internal uint iGUID;

        public uint GUID
        {
            get { return iGUID; }
        }

        protected bool iIsVisible = true;

        protected int iUserTag;
        protected string iLabel;

        public string Label
        {
            get { return iLabel; }
            set { iLabel = value; }
        }

        public int UserTag
        {
            get { return iUserTag; }
            set { iUserTag = value; }
        }

        public bool Visible
        {
            get { return iIsVisible; }
            set { iIsVisible = value; }
        }

        /// <summary>
        /// Defaults to -1 when no Lifespan attribute is present.
        /// </summary>
        protected float iLifeTimeRemaining = -1;

        public float LifeTimeRemaining
        {
            get { return iLifeTimeRemaining; }
            set { iLifeTimeRemaining = value; }
        }

        public bool Enabled = true;

        public void write(XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("EntityBaseData");

            Xml.writeAttribute("TypeName", EntityBase.getTypeName(Type), aWriter);
            Xml.writeAttribute("Label", Label, aWriter);
            Xml.writeAttribute("UserTag", UserTag, aWriter);
            Xml.writeAttribute("Enabled", Enabled, aWriter);
            Xml.writeAttribute("Visible", Visible, aWriter);
            Xml.writeAttribute("Lifespan", LifeTimeRemaining, aWriter);

            aWriter.WriteEndElement();
        }

        /// <summary>
        /// Copies every field except the GUID.
        /// </summary>
        public void set(EntityBase_Data aData)
        {
            this.iType = aData.Type;
            this.iLabel = aData.Label;
            this.iUserTag = aData.UserTag;
            this.Enabled = aData.Enabled;
            this.iIsVisible = aData.Visible;
            this.iLifeTimeRemaining = aData.LifeTimeRemaining;
        }

        /// <summary>
        /// Expects the reader on the element itself. Unknown attributes are ignored, and missing
        /// ones keep their defaults (Enabled and Visible true, lifetime -1). Malformed integers or
        /// booleans throw FormatException. The reader is left on the last attribute it visited.
        /// </summary>
        public static EntityBase_Data create(XmlTextReader aReader)
        {
            EntityBase_Data v_data = new EntityBase_Data();

            // get type out:
            for (int j = 0; j < aReader.AttributeCount; j++)
            {
                aReader.MoveToAttribute(j);

                // Upper-casing the attribute name makes the match case-insensitive, so "label" and
                // "Label" both set the label.
                string v_name = aReader.Name.ToUpperInvariant();

                if (v_name == "TYPENAME")
                {
                    v_data.iType = EntityBase.getTypeEnum(aReader.Value);
                }
                else if (v_name == "LABEL")
                {
                    v_data.iLabel = aReader.Value;
                }
                else if (v_name == "USERTAG")
                {
                    v_data.iUserTag = Int32.Parse(aReader.Value);
                }
                else if (v_name == "ENABLED")
                {
                    v_data.Enabled = Boolean.Parse(aReader.Value);
                }
                else if (v_name == "VISIBLE")
                {
                    v_data.Visible = Boolean.Parse(aReader.Value);
                }
                else if (v_name == "LIFESPAN")
                {
                    v_data.LifeTimeRemaining = Utils.SAFE_READ_FLOAT(aReader.Value);
                }
            }

            return v_data;
        }
    }
}
