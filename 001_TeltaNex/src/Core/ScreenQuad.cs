/*
 * A screen-space rectangle that joins ScreenQuadManager when constructed and stays there until
 * dispose() is called. Its position and size are either pixels or fractions of the screen, chosen
 * by two flags. getVertices turns them into four corner vertices in viewport space, in
 * triangle-strip order. write and read move the settings to and from a ScreenQuadData element
 * whose attributes are read back in the order they are written. moveTo starts a ValueModifier
 * whose callback blends Position from its start to the target and fires the completion callback
 * once, at the end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using TeltaNex.Entities;
using TeltaNex.Util;

namespace TeltaNex.Core
{
    public class ScreenQuad : Primitive2D_Rectangle
    {
        bool iEnabled = true;

        /// <summary>
        /// One shared instance that AbsolutePosition fills in and returns, so every get hands back
        /// the same object and overwrites what the last caller saw.
        /// </summary>
        GameWindowPosition iPosition = new GameWindowPosition();
        GameWindowPosition iAbsolutePosition = new GameWindowPosition();
        /// <summary>
        /// Scratch values reused on every getVertices call rather than allocated per call.
        /// </summary>
        Vector2 iTopLeftVP = new Vector2();
        Vector2 iBottomRightVP = new Vector2();
        GameWindowPosition iTopLeft = new GameWindowPosition();
        GameWindowPosition iBottomRight = new GameWindowPosition();
        float iDepth;
        bool iScreenRelativePosition;
        bool iScreenRelativeSize;
        EntityBase iMouseActivityTarget;

        public ScreenQuad()
        {
            ScreenQuadManager.registerScreenQuad(this);
        }

        public void dispose()
        {
            ScreenQuadManager.unregisterScreenQuad(this);
        }

        public bool Enabled
        {
            get { return iEnabled; }
            set { iEnabled = value; }
        }

        public GameWindowPosition Position
        {
            get { return iPosition; }
            // Only assigning a new object flags a rebuild; changing the current object through
            // Position.set does not, which is why MoveToCallback flags the rebuild itself.
            set { iPosition = value; flagForRebuild(); }
        }
        public GameWindowPosition AbsolutePosition
        {
            get {
                // In relative mode Position holds fractions of the live viewport, e.g. X 0.5 on an
                // 800-wide viewport gives 400.
                if (iScreenRelativePosition == true)
                {
                    iAbsolutePosition.set(Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width * Position.X, Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height * Position.Y);
                }
                else
                {
                    iAbsolutePosition.set(Position.X, Position.Y);
                }
                return iAbsolutePosition; 
            }
        }
        public float Depth
        {
            get { return iDepth; }
            // Setting Depth or either relative flag does not flag a rebuild, so cached vertices
            // keep the old values until something else flags one.
            set { iDepth = value; }
        }
        public bool ScreenRelativePosition
        {
            get { return iScreenRelativePosition; }
            set { iScreenRelativePosition = value; }
        }
        public bool ScreenRelativeSize
        {
            get { return iScreenRelativeSize; }
            set { iScreenRelativeSize = value; }
        }

        public EntityBase MouseActivityTarget
        {
            get { return iMouseActivityTarget; }
            set { iMouseActivityTarget = value; }
        }

        public bool containsPoint(float x, float y)
        {
            // Uses the raw Position, Width and Height with no relative scaling, and the edges
            // count as inside: at (10,20) with size 100x50, the point (110,70) is inside.
            if ((x >= Position.X) && (x <= Position.X + Width) && ((y >= Position.Y) && (y <= Position.Y + Height)))
            {
                return true;
            }
            return false;
        }

        public void getVertices(ref Vector3[] aVerts)
        {
            // Relative position is scaled here against a fixed 800x600, not the live viewport used
            // by AbsolutePosition: X 0.25 gives 200.
            if (iScreenRelativePosition == true)
            {
                iTopLeft.X = 800 * Position.X;
                iTopLeft.Y = 600 * Position.Y;
            }
            else
            {
                iTopLeft.X = Position.X;
                iTopLeft.Y = Position.Y;
            }
            // Relative size is scaled the same way: Width 0.5 gives 400 pixels wide.
            if (iScreenRelativeSize == true)
            {
                iBottomRight.X = iTopLeft.X + 800 * Width;
                iBottomRight.Y = iTopLeft.Y + 600 * Height;
            }
            else
            {
                iBottomRight.X = iTopLeft.X + Width;
                iBottomRight.Y = iTopLeft.Y + Height;
            }
            iTopLeft.toViewportPosition(ref iTopLeftVP);
            iBottomRight.toViewportPosition(ref iBottomRightVP);
            // aVerts needs at least four elements, filled as bottom-left, top-left, bottom-right
            // and top-right, so a two-triangle strip covers the rectangle.
            aVerts[0].X = iTopLeftVP.X;
            aVerts[0].Y = iBottomRightVP.Y;
            aVerts[0].Z = iDepth;
            aVerts[1].X = iTopLeftVP.X;
            aVerts[1].Y = iTopLeftVP.Y;
            aVerts[1].Z = iDepth;
            aVerts[2].X = iBottomRightVP.X;
            aVerts[2].Y = iBottomRightVP.Y;
            aVerts[2].Z = iDepth;
            aVerts[3].X = iBottomRightVP.X;
            aVerts[3].Y = iTopLeftVP.Y;
            aVerts[3].Z = iDepth;
        }

        /// <summary>
        /// read takes these attributes by position, so adding or reordering attributes here must be
        /// matched there.
        /// </summary>
        public virtual void write(System.Xml.XmlTextWriter aWriter)
        {
            aWriter.WriteStartElement("ScreenQuadData");
            Xml.writeAttribute("PositionX", Position.X, aWriter);
            Xml.writeAttribute("PositionY", Position.Y, aWriter);
            Xml.writeAttribute("Width", Width, aWriter);
            Xml.writeAttribute("Height", Height, aWriter);
            Xml.writeAttribute("ScreenRelativePosition", iScreenRelativePosition, aWriter);
            Xml.writeAttribute("ScreenRelativeSize", iScreenRelativeSize, aWriter);
            Xml.writeAttribute("Depth", iDepth, aWriter);
            Utils.write(aWriter, LineColour);
            aWriter.WriteEndElement();
        }

        public void read(System.Xml.XmlTextReader aReader)
        {
            // The reader must already sit on the ScreenQuadData element, or an exception is
            // thrown.
            if (aReader.Name.ToUpperInvariant() != "SCREENQUADDATA")
            {
                throw new Exception("Read error");
            }
            
            Vector2 lPos = new Vector2();
            Utils.read(aReader, ref lPos);
            // Position.set changes the existing object without flagging a rebuild; the Width and
            // Height setters below do flag one.
            Position.set(lPos);
            
            aReader.MoveToNextAttribute();
            Width = Utils.SAFE_READ_FLOAT(aReader.Value);
            
            aReader.MoveToNextAttribute();
            Height = Utils.SAFE_READ_FLOAT(aReader.Value);
            
            aReader.MoveToNextAttribute();
            // bool.Parse throws on any text other than true or false, in any letter case.
            ScreenRelativePosition = bool.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            ScreenRelativeSize = bool.Parse(aReader.Value);
            aReader.MoveToNextAttribute();
            Depth = Utils.SAFE_READ_FLOAT(aReader.Value);

            Color lCol = new Color();
            Utils.read(aReader, ref lCol);
            LineColour = lCol;
            
            // Moves past this element to the next content node, ready for the caller's next read.
            aReader.Read();
            aReader.MoveToContent();
        }

        /// <summary>
        /// Calling again before the end replaces the target, the start point and the callback. The
        /// ValueModifier is not kept here; it drives MoveToCallback with values from 0 to 1 over
        /// aTransitionTime.
        /// </summary>
        public void moveTo(Vector2 aTargetPos, float aTransitionTime, ValueModifier.InterpolationStyleType aInterpolationType, MoveToCompleteCallbackType aCallback = null)
        {           
            iMoveToPos.set(aTargetPos);
            iMoveToCompleteCB = aCallback;
            iInitialTransitionPos.set(Position.X, Position.Y);
            ValueModifier valueModifier = new ValueModifier(0.0f, 1.0f, aTransitionTime, MoveToCallback);
            valueModifier.InterpolationStyle = aInterpolationType;
        }

        private void MoveToCallback(float aValue)
        {
            // A linear blend on the eased value: start (100,100), target (300,200) and aValue 0.5
            // give (200,150).
            Vector2 newPos = iInitialTransitionPos.Position + ((iMoveToPos.Position - iInitialTransitionPos.Position) * aValue);
            Position.set(newPos);
            flagForRebuild();

            if (aValue >= 1.0f)
            {
                // The callback is cleared before it is invoked, so it fires once and can start a
                // new moveTo without its new callback being wiped. Position is then snapped
                // exactly to the target.
                MoveToCompleteCallbackType lCallback = iMoveToCompleteCB;
                iMoveToCompleteCB = null;
                Position.set(iMoveToPos.X, iMoveToPos.Y);
                if (lCallback != null) lCallback();
            }
        }

        public delegate void MoveToCompleteCallbackType();

        private MoveToCompleteCallbackType iMoveToCompleteCB;
        private GameWindowPosition iMoveToPos = new GameWindowPosition();
        private GameWindowPosition iInitialTransitionPos = new GameWindowPosition();
    }
}
