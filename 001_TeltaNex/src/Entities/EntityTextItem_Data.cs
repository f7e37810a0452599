/*
 * Holds the text, font, colour and screen quad of a text item and saves or loads them as XML.
 * write emits a TextItemData element with Text and FontName attributes and the colour, followed by
 * the screen quad's own data. read expects that same layout. Setting FontName loads the matching
 * SpriteFont from the content manager, so Font follows the last name set.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;

namespace TeltaNex.Entities
{
    public class EntityTextItem_Data : Entity_Data_Base
    {
        #region Private Members
                
        protected String iText = "<TEXTITEM>";
        protected String iFontName;
        private SpriteFont iFont;
        /// <summary>
        /// Centre of the viewport using integer halves; an 801 by 600 viewport gives (400, 300).
        /// The graphics device must exist when this object is built.
        /// </summary>
        protected Vector2 iPosition = new Vector2(Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width / 2, Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height / 2);
        protected Color iColour = Color.White;

        protected ScreenQuad iScreenQuad = new ScreenQuad();

        #endregion

        #region Public Functions/Properties

        //because default it 0,0
        public EntityTextItem_Data()
        {
            ScreenQuad.Position.set(new Vector2(Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width / 2, Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height / 2));
        }

        public ScreenQuad ScreenQuad
        {
            get
            {
                return (iScreenQuad);
            }
        }

        public String Text
        {
            get
            {
                return (iText);
            }
            set
            {
                iText = value;
            }
        }

        public String FontName
        {
            get
            {
                return (iFontName);
            }
            set
            {
                iFontName = value;
                iFont = Globals.CurrentContentManager.Load<SpriteFont>(iFontName);
            }
        }

        public SpriteFont Font
        {
            get
            {
                return (iFont);
            }
        }

        public Color Colour
        {
            get
            {
                return (iColour);
            }
            set
            {
                iColour = value;
            }
        }

        public override void write(XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("TextItemData");
            TeltaNex.Util.Xml.writeAttribute("Text", Text, aWriter);
            TeltaNex.Util.Xml.writeAttribute("FontName", FontName, aWriter);
            TeltaNex.Core.Utils.write(aWriter, iColour);
            aWriter.WriteEndElement();

            ScreenQuad.write(aWriter);
        }

        public override void read(XmlTextReader aReader)
        {
            if (aReader.Name.ToUpperInvariant() != ("TextItemData".ToUpperInvariant()))
            {
                throw (new Exception("Read error"));
            }
            
            // Attributes are taken by position, not by name, so Text must come first and FontName
            // second, as write puts them.
            aReader.MoveToFirstAttribute();
            Text = aReader.Value;
            aReader.MoveToNextAttribute();
            FontName = aReader.Value;
            TeltaNex.Core.Utils.read(aReader, ref iColour);

            // Moves past this element to the next content node, which read expects to be the
            // screen quad data that write puts after it.
            aReader.Read();
            aReader.MoveToContent();

            ScreenQuad.read(aReader);
        }

        #endregion
    }
}
