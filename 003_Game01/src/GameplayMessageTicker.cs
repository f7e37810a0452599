/*
 * Scrolls queued screen-quad messages across the screen one at a time. Each message slides in from
 * the left to the centre, stays for its presentation time, then slides out to the right. The head
 * of iPendingItems is the message being shown. Completion callbacks chain scrollInComplete, then a
 * timer on the ticker's own event manager leading to presentationComplete, then scrollOutComplete,
 * which pops the head and starts the next message. A negative presentation time on the only queued
 * message keeps it shown until another message is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;

namespace Game_01
{
    public class GameplayMessageTicker : IEntityEventReportTarget
    {
        private class GameplayMessageTickerItem
        {
            public EntityScreenQuad Entity;
            public bool PlaySound;
            public int ScrollInDuration = 250;
            public int PresentationDuration = 1000;
            public int ScrollOutDuration = 250;
        }

        private bool iPresentingInfiniteMessage;
        public bool Paused;
        private List<GameplayMessageTickerItem> iPendingItems = new List<GameplayMessageTickerItem>();
        /// <summary>
        /// A private manager that holds this ticker's presentation timers and is registered in the
        /// static ManagedEventManagers list. dispose unregisters it and sets it to null.
        /// </summary>
        private EventManager iEventManager = new EventManager();
        private GameWindowPosition iTargetPos = new GameWindowPosition();

        public GameplayMessageTicker()
        {
            EventManager.ManagedEventManagers.Add(iEventManager);
        }

        public void dispose()
        {
            if (iEventManager != null)
            {
                EventManager.ManagedEventManagers.Remove(iEventManager);
                iEventManager = null;
            }
        }

        public void addMessage(EntityScreenQuad aEntity, int aScrollInDuration, int aPresentationDuration, int aScrollOutDuration, bool aPlaySound = false)
        {
            GameplayMessageTickerItem item = new GameplayMessageTickerItem();
            item.Entity = aEntity;
            item.ScrollInDuration = aScrollInDuration;
            item.PresentationDuration = aPresentationDuration;
            item.ScrollOutDuration = aScrollOutDuration;
            item.PlaySound = aPlaySound;
            iPendingItems.Add(item);
            // Only a message added to an empty queue, or one that ends an infinite message, starts
            // the sequence; any other waits for scrollOutComplete of the messages before it.
            if (iPendingItems.Count == 1 || iPresentingInfiniteMessage)
            {
                startNextMessage();
            }
        }

        private void startNextMessage()
        {
            if (iPendingItems.Count < 1)
            {
                return;
            }
            if (iPresentingInfiniteMessage)
            {
                iPresentingInfiniteMessage = false;
                presentationComplete(null, null);
                return;
            }
            // Centres the quad on x = 400 and starts it one width past the left edge, keeping its
            // Y. For example, a 200-wide quad starts at x = -200 and stops at x = 300.
            iTargetPos.X = (int)(400f - iPendingItems[0].Entity.Data.ScreenQuad.Width / 2f);
            iTargetPos.Y = iPendingItems[0].Entity.Data.ScreenQuad.Position.Y;
            iPendingItems[0].Entity.Data.ScreenQuad.Position.set(-iPendingItems[0].Entity.Data.ScreenQuad.Width, iPendingItems[0].Entity.Data.ScreenQuad.Position.Y);
            iPendingItems[0].Entity.Data.ScreenQuad.moveTo(iTargetPos.Position, iPendingItems[0].ScrollInDuration, ValueModifier.InterpolationStyleType.Sinusoidal, scrollInComplete);
            iPendingItems[0].Entity.Base_Data.Visible = true;
            if (iPendingItems[0].PlaySound)
            {
                MasterGameController.Audio.Sfx_GameplayMessage_Normal.play();
            }
        }

        public void scrollInComplete()
        {
            // Once dispose has run, no further timer is scheduled, so the chain stops here.
            if (iEventManager == null) return;

            // With nothing queued behind it, a negative duration leaves the message on screen with
            // the flag set. The next addMessage then goes through startNextMessage, which clears
            // the flag and calls presentationComplete directly to scroll the message out.
            if (iPendingItems.Count == 1 && iPendingItems[0].PresentationDuration < 0)
            {
                iPresentingInfiniteMessage = true;
                return;
            }
            iEventManager.scheduleEvent(new EventTimerExpiry(this, presentationComplete), iPendingItems[0].PresentationDuration, false);
        }

        public void presentationComplete(EntityBase aEntity, EventBase aEvent)
        {
            if (iPendingItems.Count < 1)
            {
                return;
            }
            // x = 801 places the quad's left edge past x = 800, so it travels off to the right
            // before scrollOutComplete hides it.
            iTargetPos.X = 801f;
            iTargetPos.Y = iPendingItems[0].Entity.Data.ScreenQuad.Position.Y;
            iPendingItems[0].Entity.Data.ScreenQuad.moveTo(iTargetPos.Position, iPendingItems[0].ScrollOutDuration, ValueModifier.InterpolationStyleType.Sinusoidal, scrollOutComplete);
            iPendingItems[0].Entity.Base_Data.Visible = true;
        }

        public void scrollOutComplete()
        {
            if (iPendingItems.Count < 1)
            {
                return;
            }
            // Hiding, popping and then starting the next message keeps index 0 pointing at the
            // message on screen for every callback.
            iPendingItems[0].Entity.Base_Data.Visible = false;
            iPendingItems.RemoveAt(0);
            startNextMessage();
        }

        public void clearBuffer()
        {
            // Drops every waiting message but keeps the head, which is on screen, so its pending
            // callbacks still find it at index 0.
            while (iPendingItems.Count > 1)
            {
                iPendingItems.RemoveAt(iPendingItems.Count - 1);
            }
        }

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
        }

        public override bool isEventQueuePaused()
        {
            // Reports the public Paused flag as this target's pause state to the event system.
            return Paused;
        }

    }
}
