/*
 * Draws a loaded BasicModel and, when its data marks it clickable, turns mouse activity over the
 * mesh into events. Each update picks the model against the mouse using the world matrix it
 * receives. It then compares the current and previous global mouse states to find button edges and
 * triggers hover, move, press and release events targeting this entity. Render sets blend, depth
 * and sampler state, draws the model if its entity type is enabled and it is visible, then hands
 * off to children. The model resource is named in the settings read from XML and is loaded as soon
 * as they are read.
 */
using System;
using TeltaNex.Core;
using TeltaNex.Events;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Entities
{
    public class EntityStaticModel : EntityBase
    {
        /// <summary>
        /// Static switch shared by all static models; when it is false, no instance draws itself,
        /// though base.render still draws children.
        /// </summary>
        public static bool    RenderInstances = true;
        private BasicModel        iModel;
        private bool              iMouseHoverPrevFrame;
        /// <summary>
        /// Reused every frame; it is reset before picking and passed to the events that carry a hit
        /// point.
        /// </summary>
        private Vector3           iTempIntersection = new Vector3();

        public EntityStaticModel() : 
         base(EntityBase.EntityTypeEnum.StaticModel) 
        {
            iEntityData = new EntityStaticModel_Data();
        }

        public EntityStaticModel_Data Data { get { return (EntityStaticModel_Data)iEntityData; } }

        public override void readSettings(XmlTextReader aReader)
        {
            if (aReader.Name.ToUpperInvariant() != "SETTINGS")
                throw (new Exception("Read error"));
            aReader.Read(); aReader.MoveToContent(); //move off settings tag

            Data.read(aReader);
            // Loads the model right after Data is read, so the model name from the file takes
            // effect.
            this.setModel(Data.ModelName);

            aReader.Read(); aReader.MoveToContent(); //move off settings tag
        }

        /// <summary>
        /// Screen-space picking against this model's mesh; always reports no hit.
        /// </summary>
        public bool mousePick(int aScreenX, int aScreenY)
        {
            return false;
        }

        public override void update(ref Matrix aWorldMatrix)
        {
            if (Base_Data.Enabled && Data.Clickable)
            {
                iTempIntersection = Vector3.Zero;
                bool currentMouseHover = Utils.mousePick(iModel.Model, aWorldMatrix, ref iTempIntersection);

                bool lPrevLeft = Globals.PreviousMouseState.LeftButton == ButtonState.Pressed;
                bool lCurLeft  = Globals.CurrentMouseState.LeftButton == ButtonState.Pressed;
                bool lPrevRight = Globals.PreviousMouseState.RightButton == ButtonState.Pressed;
                bool lCurRight = Globals.CurrentMouseState.RightButton == ButtonState.Pressed;
                bool lPrevMiddle = Globals.PreviousMouseState.MiddleButton == ButtonState.Pressed;
                bool lCurMiddle = Globals.CurrentMouseState.MiddleButton == ButtonState.Pressed;

                // Begin and end fire only on transitions; a hover that continues across frames
                // sends neither.
                if (currentMouseHover && !iMouseHoverPrevFrame)
                {
                    EventMouseHoverBegin e = new EventMouseHoverBegin(this);
                    e.trigger();
                }
                else if (!currentMouseHover && iMouseHoverPrevFrame)
                {
                    EventMouseHoverEnd e = new EventMouseHoverEnd(this);
                    e.trigger();
                }

                // Fires every frame the cursor is over the mesh, even if it has not moved.
                if(currentMouseHover)
                {
                    EventMouseMove e = new EventMouseMove(iTempIntersection, this);
                    e.trigger();
                }
                 
                // Presses and releases count only while the cursor is over the mesh, so releasing
                // after dragging off the model sends no release event; press events carry no hit
                // point, while release events do.
                if (lCurLeft && !lPrevLeft && currentMouseHover == true)
                { //Pressed
                    EventLButtonPressed e = new EventLButtonPressed(this);
                    e.trigger();
                }
                else if (!lCurLeft && lPrevLeft && currentMouseHover == true)
                { //Released
                    EventLButtonReleased e = new EventLButtonReleased(iTempIntersection, this);
                    e.trigger();
                }

                if (lCurRight && !lPrevRight && currentMouseHover == true)
                { //Pressed
                    EventRButtonPressed e = new EventRButtonPressed(this);
                    e.trigger();
                }
                else if (!lCurRight && lPrevRight && currentMouseHover == true)
                { //Released
                    EventRButtonReleased e = new EventRButtonReleased(iTempIntersection, this);
                    e.trigger();
                }

                if (lCurMiddle && !lPrevMiddle && currentMouseHover == true)
                { //Pressed
                    EventMButtonPressed e = new EventMButtonPressed(this);
                    e.trigger();
                }
                else if (!lCurMiddle && lPrevMiddle && currentMouseHover == true)
                { //Released
                    EventMButtonReleased e = new EventMButtonReleased(iTempIntersection, this);
                    e.trigger();
                }

                // Recorded only while enabled and clickable; that is the only branch that compares
                // against it.
                iMouseHoverPrevFrame = currentMouseHover;
            }
            base.update(ref aWorldMatrix);
        }
        public override void render(ref Matrix aWorldMatrix)
        {
            if (RenderInstances)
            {
                Globals.CurrentRenderOptions.iDevice.BlendState = BlendState.NonPremultiplied;
                // Depth testing and writing are switched by RenderToDepthBuffer for this draw.
                Globals.CurrentRenderOptions.iDevice.DepthStencilState = Data.RenderToDepthBuffer ? DepthStencilState.Default : DepthStencilState.None;
                Globals.CurrentGraphicsDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

                // The per-type flag lets render options hide every static model at once without
                // changing each entity's Visible.
                if ((Globals.CurrentRenderOptions.iRenderEntityType[(int)Base_Data.Type]) && (Base_Data.Visible))
                {
                    iModel.render(ref aWorldMatrix);
                }

                // Resets the depth state to default so later draws are not left without depth
                // testing.
                Globals.CurrentRenderOptions.iDevice.DepthStencilState = DepthStencilState.Default;
            }
            base.render(ref aWorldMatrix);
        }

        /// <summary>
        /// Builds a new BasicModel on each call and stores the name in Data, so a later save writes
        /// the current model.
        /// </summary>
        public void setModel(string aResourceName)
        {
            iModel = new BasicModel(Globals.CurrentContentManager, aResourceName);
            Data.ModelName = aResourceName;
        }
    }
}
