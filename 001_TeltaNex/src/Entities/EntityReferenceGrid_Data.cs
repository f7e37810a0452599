/*
 * Saves and loads a reference grid's settings as one ReferenceGridData XML element. write emits
 * the row counts, widths and axis-line flag as attributes, then the line colour. read takes the
 * attributes by position, not by name, so the order in write and read must stay the same. read
 * finishes with the reader on the next content node.
 */
using System;

using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TeltaNex.Util;

namespace TeltaNex.Entities
{
    public class EntityReferenceGrid_Data : Entity_Data_Base
    {
        protected ReferenceGrid iRefGrid = new ReferenceGrid();
        public ReferenceGrid RefGrid
        {
            get { return iRefGrid; }
        }

        public EntityReferenceGrid_Data()
        {

        }

        public override void write(XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("ReferenceGridData");
            {
                Xml.writeAttribute("RowCountX", this.RefGrid.RowCountX, aWriter);
                Xml.writeAttribute("RowCountZ", this.RefGrid.RowCountZ, aWriter);

                Xml.writeAttribute("WidthX", this.RefGrid.WidthX, aWriter);
                Xml.writeAttribute("WidthZ", this.RefGrid.WidthZ, aWriter);

                Xml.writeAttribute("ShowAxisLines", this.RefGrid.ShowAxisLines, aWriter);
                // The colour is written after the five grid attributes, inside the element, in the
                // same place read expects it.
                Core.Utils.write(aWriter, this.RefGrid.LineColour);
            }
            aWriter.WriteEndElement();
        }

        public override void read(XmlTextReader aReader)
        {
            // The element name is compared without regard to case; any other element raises an
            // exception before any field changes.
            if (aReader.Name.ToUpperInvariant() != "REFERENCEGRIDDATA") { throw new System.Exception("Read error"); }

            // Attributes are taken by position, so reordering or adding attributes in write
            // changes which value lands in which field; Int32.Parse throws on text that is not an
            // integer.
            aReader.MoveToFirstAttribute();
            this.RefGrid.RowCountX = Int32.Parse(aReader.Value);

            aReader.MoveToNextAttribute();
            this.RefGrid.RowCountZ = Int32.Parse(aReader.Value);

            aReader.MoveToNextAttribute();
            this.RefGrid.WidthX = TeltaNex.Core.Utils.SAFE_READ_FLOAT(aReader.Value);

            aReader.MoveToNextAttribute();
            this.RefGrid.WidthZ = TeltaNex.Core.Utils.SAFE_READ_FLOAT(aReader.Value);

            aReader.MoveToNextAttribute();
            this.RefGrid.ShowAxisLines = Boolean.Parse(aReader.Value);

            Color lColour = new Color();
            // The colour is read after the five grid attributes, in the order write uses.
            Core.Utils.read(aReader, ref lColour);
            this.RefGrid.LineColour = lColour;

            // move to next element...
            aReader.Read();
            // MoveToContent skips whitespace and similar nodes, so the caller finds the reader on
            // the next element or end tag.
            aReader.MoveToContent();
        }
    }
}
