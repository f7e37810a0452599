using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using TeltaNex.Events;

namespace TeltaNex.Core
{
    /// <summary>
    /// Keeps every live ScreenQuad and, once a frame, turns the cursor (Globals.CurrentMouseState,
    /// fed by the pad) into hover and button events for the quads that have a MouseActivityTarget.
    /// </summary>
    public static class ScreenQuadManager
    {
        #region Fields
        static List<ScreenQuad> sQuads = new List<ScreenQuad>();
        /// <summary>Quads the cursor was over at the last update.</summary>
        static HashSet<ScreenQuad> sHoveredQuads = new HashSet<ScreenQuad>();
        /// <summary>Copy of the quad list taken each update, so handlers may add or remove quads.</summary>
        static List<ScreenQuad> sUpdateList = new List<ScreenQuad>();
        #endregion

        #region Methods
        public static void registerScreenQuad(ScreenQuad aQuad)
        {
            if (aQuad != null && !sQuads.Contains(aQuad))
                sQuads.Add(aQuad);
        }

        public static void unregisterScreenQuad(ScreenQuad aQuad)
        {
            sQuads.Remove(aQuad);
            sHoveredQuads.Remove(aQuad);
        }

        /// <summary>
        /// Flags every quad for rebuild, after the back buffer size has changed.
        /// </summary>
        public static void rebuildAll()
        {
            for (int i = 0; i < sQuads.Count; i++)
                sQuads[i].flagForRebuild();
        }

        /// <summary>
        /// Hit-tests the cursor against each enabled quad with a target and reports hover begin/end
        /// since the last update, and left, right and middle button pressed and released between
        /// Globals.PreviousMouseState and CurrentMouseState while over the quad (as
        /// EntityStaticModel.update does for models).
        /// </summary>
        public static void update()
        {
            SimpleMouseState lMouse = Globals.CurrentMouseState;
            SimpleMouseState lPrevious = Globals.PreviousMouseState;

            bool lPrevLeft = lPrevious.LeftButton == ButtonState.Pressed;
            bool lCurLeft = lMouse.LeftButton == ButtonState.Pressed;
            bool lPrevRight = lPrevious.RightButton == ButtonState.Pressed;
            bool lCurRight = lMouse.RightButton == ButtonState.Pressed;
            bool lPrevMiddle = lPrevious.MiddleButton == ButtonState.Pressed;
            bool lCurMiddle = lMouse.MiddleButton == ButtonState.Pressed;

            sUpdateList.Clear();
            sUpdateList.AddRange(sQuads);

            for (int i = 0; i < sUpdateList.Count; i++)
            {
                ScreenQuad lQuad = sUpdateList[i];
                // A handler earlier in this loop may have disposed this quad.
                if (!sQuads.Contains(lQuad))
                    continue;

                IEntityEventReportTarget lTarget = lQuad.MouseActivityTarget;
                bool lActive = lQuad.Enabled && lTarget != null && !lTarget.isEventQueuePaused();
                bool lHover = lActive && lQuad.containsPoint(lMouse.X, lMouse.Y);
                bool lPrevHover = sHoveredQuads.Contains(lQuad);

                if (lHover)
                    sHoveredQuads.Add(lQuad);
                else
                    sHoveredQuads.Remove(lQuad);

                if (lTarget == null)
                    continue;

                if (lHover && !lPrevHover)
                {
                    new EventMouseHoverBegin(lTarget).trigger();
                }
                else if (!lHover && lPrevHover)
                {
                    // Also sent when the quad stops being active while hovered, so the target
                    // leaves its hover state.
                    new EventMouseHoverEnd(lTarget).trigger();
                }

                if (!lHover)
                    continue;

                if (lCurLeft && !lPrevLeft)
                    new EventLButtonPressed(lTarget).trigger();
                else if (!lCurLeft && lPrevLeft)
                    new EventLButtonReleased(lTarget).trigger();

                if (lCurRight && !lPrevRight)
                    new EventRButtonPressed(lTarget).trigger();
                else if (!lCurRight && lPrevRight)
                    new EventRButtonReleased(lTarget).trigger();

                if (lCurMiddle && !lPrevMiddle)
                    new EventMButtonPressed(lTarget).trigger();
                else if (!lCurMiddle && lPrevMiddle)
                    new EventMButtonReleased(lTarget).trigger();
            }
        }
        #endregion
    }
}
