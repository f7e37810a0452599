/*
 * Entity data that holds one TexturedScreenQuad and saves and loads it by passing the XML write
 * and read calls straight to the quad.
 */
using TeltaNex.Core;
using System.Xml;


namespace TeltaNex.Entities
{
    public class EntityScreenQuad_Data : Entity_Data_Base
    {
        protected TexturedScreenQuad iScreenQuad = new TexturedScreenQuad();
        public TexturedScreenQuad ScreenQuad
        {
            get { return iScreenQuad; }
        }
        public override void write(XmlTextWriter aWriter)
        {
            ScreenQuad.write(aWriter);
        }
        public override void read(XmlTextReader aReader)
        {
            ScreenQuad.read(aReader);
        }
    }
}
