/*
 * Abstract contract for entity data that writes itself to, and reads itself from, XML.
 */
using System.Xml;

using TeltaNex.Util;

namespace TeltaNex.Entities
{
    public abstract class Entity_Data_Base
    {
        public abstract void write(XmlTextWriter aWriter);

        public abstract void read(XmlTextReader aReader);
    }
}
