/*
 * Holds a push button's state, per-state texture names, rebound time and sound names, plus the
 * screen quad that displays it. Setting State or any texture name reapplies the current state's
 * texture to the quad. write emits a PushButtonData element with attributes in a fixed order,
 * followed by the quad's own element. read consumes them by position, so both methods must keep
 * the same order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Xml;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Util;
namespace TeltaNex.Entities
{
    public class EntityPushButton_Data : Entity_Data_Base
    {
        protected int iReboundTime = 100;
        protected TexturedScreenQuad iScreenQuad = new TexturedScreenQuad();
        protected string iDisabledTexture;
        protected string iNormalTexture;
        protected string iHoverTexture;
        protected string iPressedTexture;
        protected EntityPushButton.PushButtonState iState;
        /// <summary>
        /// The four sound names are public fields that write and read do not include.
        /// </summary>
        public string LButtonPressedSound = "";
        public string LButtonReleasedSound = "";
        public string MouseHoverBeginSound = "";
        public string MouseHoverEndSound = "";

        public TexturedScreenQuad ScreenQuad
        {
            get
            {
                return iScreenQuad;
            }
        }
        public string DisabledTexture
        {
            get
            {
                return iDisabledTexture;
            }
            set
            {
                iDisabledTexture = value;
                applyCurrentTexture();
            }
        }
        public string NormalTexture
        {
            get
            {
                return iNormalTexture;
            }
            set
            {
                iNormalTexture = value;
                applyCurrentTexture();
            }
        }
        public string HoverTexture
        {
            get
            {
                return iHoverTexture;
            }
            set
            {
                iHoverTexture = value;
                applyCurrentTexture();
            }
        }
        public string PressedTexture
        {
            get
            {
                return iPressedTexture;
            }
            set
            {
                iPressedTexture = value;
                applyCurrentTexture();
            }
        }
        /// <summary>
        /// Rebounding shows the pressed texture, and a state outside the listed cases leaves the
        /// quad's texture unchanged. Changing the texture for a state that is not current still
        /// reloads the current state's texture.
        /// </summary>
        public void applyCurrentTexture()
        {

            switch (iState)
            {
                case EntityPushButton.PushButtonState.Disabled:
                    iScreenQuad.setTexture(iDisabledTexture, true);
                    break;
                case EntityPushButton.PushButtonState.Normal:
                    iScreenQuad.setTexture(iNormalTexture, true);
                    break;
                case EntityPushButton.PushButtonState.Hover:
                    iScreenQuad.setTexture(iHoverTexture, true);
                    break;
                case EntityPushButton.PushButtonState.Pressed:
                case EntityPushButton.PushButtonState.Rebounding:
                    iScreenQuad.setTexture(iPressedTexture, true);
                    break;
                default:
                    break;
            }


        }
        /// <summary>
        /// Assigning State immediately swaps the quad to that state's texture.
        /// </summary>
        public EntityPushButton.PushButtonState State
        {
            get
            {
                return iState;
            }
            set
            {
                iState = value;
                applyCurrentTexture();
            }
        }
        public int ReboundTime
        {
            get
            {
                return iReboundTime;
            }
            set
            {
                iReboundTime = value;
            }
        }
        public override void write(XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("PushButtonData");
            // Only whether the button is disabled is stored, so read restores either Disabled or
            // Normal, and a hover or pressed state comes back as Normal.
            Xml.writeAttribute("Disabled", State == EntityPushButton.PushButtonState.Disabled, aWriter);
            Xml.writeAttribute("ReboundTime", iReboundTime, aWriter);
            Xml.writeAttribute("DisabledTexture", iDisabledTexture, aWriter);
            Xml.writeAttribute("NormalTexture", iNormalTexture, aWriter);
            Xml.writeAttribute("HoverTexture", iHoverTexture, aWriter);
            Xml.writeAttribute("PressedTexture", iPressedTexture, aWriter);
            aWriter.WriteEndElement();
            ScreenQuad.write(aWriter);
        }
        /// <summary>
        /// Expects the reader on a PushButtonData element and reads attributes by position, not by
        /// name, in the order write produces. bool.Parse and int.Parse throw on values that are not
        /// true/false or an integer. After the last attribute, the reader moves to the next content
        /// node, where ScreenQuad.read expects the quad's element.
        /// </summary>
        public override void read(XmlTextReader aReader)
        {
            if (aReader.Name.ToUpperInvariant() != "PUSHBUTTONDATA")
            {
                throw (new Exception("Read error"));
            }
            aReader.MoveToFirstAttribute();
            if (bool.Parse(aReader.Value))
            {
                State = EntityPushButton.PushButtonState.Disabled;
            }
            else
            {
                State = EntityPushButton.PushButtonState.Normal;
            }
            aReader.MoveToNextAttribute();
            ReboundTime = int.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            DisabledTexture = aReader.Value;
            aReader.MoveToNextAttribute();
            NormalTexture = aReader.Value;
            aReader.MoveToNextAttribute();
            HoverTexture = aReader.Value;
            aReader.MoveToNextAttribute();
            PressedTexture = aReader.Value;
            aReader.Read();
            aReader.MoveToContent();
            ScreenQuad.read(aReader);
        }
    }
}
