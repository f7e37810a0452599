/*
 * Helpers that write a named value to an XmlTextWriter. String, bool, int and float become an
 * attribute on the currently open element. Vector2, Vector3 and Quaternion become a child element
 * of that name with X, Y, Z and W attributes. Because a child element closes its parent's start
 * tag, any attribute calls for that parent must come before the first element-writing call.
 */
using System.Xml;
using Microsoft.Xna.Framework;

namespace TeltaNex.Util
{
    public class Xml
    {

        public static void writeAttribute(string aAttributeName, string aValue, XmlTextWriter aWriter)
        {

            aWriter.WriteStartAttribute(aAttributeName);
            // WriteString escapes characters such as < and & in the value.
            aWriter.WriteString(aValue);
            aWriter.WriteEndAttribute();

        }

        public static void writeAttribute(string aAttributeName, bool aValue, XmlTextWriter aWriter)
        {

            aWriter.WriteStartAttribute(aAttributeName);
            // WriteValue uses invariant XML formats, so bool is written as true or false.
            aWriter.WriteValue(aValue);
            aWriter.WriteEndAttribute();

        }

        public static void writeAttribute(string aAttributeName, int aValue, XmlTextWriter aWriter)
        {

            aWriter.WriteStartAttribute(aAttributeName);
            aWriter.WriteValue(aValue);
            aWriter.WriteEndAttribute();

        }

        public static void writeAttribute(string aAttributeName, float aValue, XmlTextWriter aWriter)
        {

            aWriter.WriteStartAttribute(aAttributeName);
            // Float values are formatted without the current culture, so a decimal point is always
            // a dot.
            aWriter.WriteValue(aValue);
            aWriter.WriteEndAttribute();

        }

        public static void writeAttribute(string aAttributeName, Vector2 aValue, XmlTextWriter aWriter)
        {

            // Unlike the scalar overloads, this opens a child element named after aAttributeName.
            aWriter.WriteStartElement(aAttributeName);

            aWriter.WriteStartAttribute("X");
            aWriter.WriteValue(aValue.X);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("Y");
            aWriter.WriteValue(aValue.Y);
            aWriter.WriteEndAttribute();

            aWriter.WriteEndElement();
            
        }

        public static void writeAttribute(string aAttributeName, Vector3 aValue, XmlTextWriter aWriter)
        {

            aWriter.WriteStartElement(aAttributeName);

            aWriter.WriteStartAttribute("X");
            aWriter.WriteValue(aValue.X);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("Y");
            aWriter.WriteValue(aValue.Y);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("Z");
            aWriter.WriteValue(aValue.Z);
            aWriter.WriteEndAttribute();

            aWriter.WriteEndElement();

        }

        public static void writeAttribute(string aAttributeName, Quaternion aValue, XmlTextWriter aWriter)
        {

            // Components are written in the order X, Y, Z, W.
            aWriter.WriteStartElement(aAttributeName);

            aWriter.WriteStartAttribute("X");
            aWriter.WriteValue(aValue.X);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("Y");
            aWriter.WriteValue(aValue.Y);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("Z");
            aWriter.WriteValue(aValue.Z);
            aWriter.WriteEndAttribute();

            aWriter.WriteStartAttribute("W");
            aWriter.WriteValue(aValue.W);
            aWriter.WriteEndAttribute();

            aWriter.WriteEndElement();

        }
       
    }
}
