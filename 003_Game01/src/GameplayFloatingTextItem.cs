/*
 * Shows a short-lived label that rises from a 3D point projected to the screen. The label is drawn
 * twice: a black shadow one pixel left and down, and the coloured text. Both entities report to
 * this object, and a timer with the same lifetime is scheduled. Any event reaching reportEvent
 * calls dispose, which flags both entities for deletion and drops the item from a static list, so
 * disposeAll can clear every live label at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Entities;
using TeltaNex.Core;
using TeltaNex.Events;

namespace Game_01
{
    public class GameplayFloatingTextItem : IEntityEventReportTarget
    {
        private static int sSeed = 0;
        private static Random sRandom = new Random();
        /// <summary>
        /// Holds each live item until dispose removes it. disposeAll relies on that removal to end
        /// its loop.
        /// </summary>
        private static List<GameplayFloatingTextItem> sItems = new List<GameplayFloatingTextItem>();

        private EntityTextItem iTextShadow;
        private EntityTextItem iText;

        public GameplayFloatingTextItem(string aText, Vector3 aPosition, EntityBase aParentEntity, Color aColour, int aLifeTime)
        {
            // Next(50) yields 0 to 49, so the text rises between 25 and 74 pixels over its
            // lifetime.
            int floatDistance = 25 + sRandom.Next(50);
            Vector2 targetDist = new Vector2(0, -floatDistance);

            // Maps the world position to viewport pixels using the current camera's projection and
            // view matrices, with an identity world matrix.
            Vector3 screenPos = Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Project(aPosition, Globals.CurrentCameraRig.Camera.ProjectionMatrix, Globals.CurrentCameraRig.Camera.ViewMatrix, Matrix.Identity);

            iTextShadow = EntityFactory.create<EntityTextItem>();
            iTextShadow.Data.FontName = "Fonts/Candara";
            iTextShadow.Data.Text = aText;
            iTextShadow.Data.ScreenQuad.Position.fromViewportPosition(new Vector2(screenPos.X - 1, screenPos.Y + 1)); // offset by 1 for shadow
            // The shadow and the text get the same start offset and duration, so they move in step
            // and the shadow stays one pixel off.
            iTextShadow.Data.ScreenQuad.moveTo(iTextShadow.Data.ScreenQuad.Position.Position + targetDist, aLifeTime, ValueModifier.InterpolationStyleType.Linear, null);
            iTextShadow.Data.Colour = Color.Black;
            iTextShadow.EventReportTarget = this;
            aParentEntity.addChild(iTextShadow);

            iText = EntityFactory.create<EntityTextItem>();
            iText.Data.FontName = "Fonts/Candara";
            iText.Data.Text = aText;
            iText.Data.ScreenQuad.Position.fromViewportPosition(new Vector2(screenPos.X, screenPos.Y));
            iText.Data.ScreenQuad.moveTo(iText.Data.ScreenQuad.Position.Position + targetDist, aLifeTime, ValueModifier.InterpolationStyleType.Linear, null);
            iText.Data.Colour = aColour;
            iText.EventReportTarget = this;
            aParentEntity.addChild(iText);

            sItems.Add(this);

            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, null), aLifeTime, false);
        }

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            // The lifetime timer or any event reported by either text entity ends the item.
            dispose();
        }

        public override bool isEventQueuePaused()
        {
            return false;
        }

        #region Dispose

        public void dispose()
        {
            // The null checks make a later call, such as the timer expiring after disposeAll, only
            // clear nothing and make a Remove that finds no entry.
            if (iTextShadow != null)
            {
                iTextShadow.flagForDelete();
                iTextShadow = null;
            }
            if (iText != null)
            {
                iText.flagForDelete();
                iText = null;
            }
            sItems.Remove(this);
        }

        public static void disposeAll()
        {
            while (sItems.Count > 0)
            {
                sItems[0].dispose();
            }
        }

        #endregion

    }
}
