/*
 * Static-model settings (model name, clickable flag, depth-buffer flag), written to a
 * StaticModelData element and read back by attribute position in that same order.
 */
using System;
using System.Xml;
using TeltaNex.Core;
using TeltaNex.Util;

namespace TeltaNex.Entities
{
    public class EntityStaticModel_Data : Entity_Data_Base
    {
        protected string iModelName;

        public string ModelName
        {
            get { return iModelName; }
            set { iModelName = value; }
        }

        public bool Clickable = false;
        public bool RenderToDepthBuffer = true;

        public override void write(XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("StaticModelData");
            Xml.writeAttribute("ModelName", ModelName, aWriter);
            Xml.writeAttribute("Clickable", Clickable, aWriter);
            Xml.writeAttribute("RenderToDepthBuffer", RenderToDepthBuffer, aWriter);
            aWriter.WriteEndElement();
        }

        public override void read(XmlTextReader aReader)
        {
            if(aReader.Name.ToUpperInvariant() != "STATICMODELDATA")
            {
                throw new Exception("Read error");
            }

            aReader.MoveToFirstAttribute();

            ModelName = aReader.Value;
            aReader.MoveToNextAttribute();
            Clickable = Boolean.Parse(aReader.Value);

            // The third attribute is optional; when only two are present, RenderToDepthBuffer
            // keeps its current value, which defaults to true.
            if (aReader.AttributeCount > 2)
            {
                aReader.MoveToNextAttribute();
                RenderToDepthBuffer = Boolean.Parse(aReader.Value);

            }


            aReader.Read();
            aReader.MoveToContent();
        }
    }
}
