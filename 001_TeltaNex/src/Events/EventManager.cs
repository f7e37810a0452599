/*
 * Holds events that fire after a delay. scheduleEvent fires an event at once when the delay is
 * zero or less and otherwise queues it. update counts each queued event down by the elapsed time
 * and fires it when its time runs out.
 */
using System.Collections.Generic;
using TeltaNex.Core;

namespace TeltaNex.Events
{
    public class EventManager
    {
        private class ScheduledEvent
        {
            public EventBase m_Event;
            public float m_Lifespan;
            public bool m_IgnoreGlobalSpeedMultiplier;

            public ScheduledEvent(EventBase aEvent, float aLifespan, bool aIgnoreGlobalSpeedMultiplier)
            {
                m_Event = aEvent;
                m_Lifespan = aLifespan;
                m_IgnoreGlobalSpeedMultiplier = aIgnoreGlobalSpeedMultiplier;
            }
        }

        #region Private Members

        static public List<EventManager> ManagedEventManagers = new List<EventManager>();

        public IEntityEventReportTarget EventReportTarget;

        private List<ScheduledEvent> iEventQueue = new List<ScheduledEvent>();

        private bool iEventQueueCleared = false;

        #endregion

        #region Public Functions/Properties

        public void scheduleEvent(EventBase aEvent, float aDelay, bool aIgnoreGlobalSpeedMultiplier = false)
        {
            if (aDelay <= 0.0)
            {
                aEvent.trigger();
                return;
            }
            iEventQueue.Add(new ScheduledEvent(aEvent, aDelay, aIgnoreGlobalSpeedMultiplier));
        }

        public void clearEventQueue()
        {
            iEventQueue.Clear();
            iEventQueueCleared = true;
        }

        public void update(float aElapsedTime)
        {
            iEventQueueCleared = false;
            for (int i = 0; i < iEventQueue.Count; i++)
            {
                // Events whose target has paused its queue keep their remaining time unchanged.
                if (iEventQueue[i].m_Event.Target.isEventQueuePaused() == true)
                {
                    continue;
                }

                if (iEventQueue[i].m_IgnoreGlobalSpeedMultiplier)
                {
                    // Elapsed time is divided by the game speed factor here; with a factor of 2,
                    // an elapsed 0.1 takes 0.05 off.
                    iEventQueue[i].m_Lifespan -= (aElapsedTime / Globals.iGameSpeedFactor);
                }
                else
                {
                    iEventQueue[i].m_Lifespan -= aElapsedTime;
                }
                if (iEventQueue[i].m_Lifespan <= 0.0f)
                {
                    // A triggered event may call clearEventQueue, which empties the list; the flag
                    // check then stops the pass before RemoveAt touches an index that no longer
                    // exists.
                    iEventQueue[i].m_Event.trigger();

                    //YUCK!!!, but what are you going to do.
                    if (iEventQueueCleared == true)
                    {
                        return;
                    }

                    // Steps back so the event shifted into slot i is not skipped; events queued
                    // during trigger are appended and can be counted down in this same pass.
                    iEventQueue.RemoveAt(i);
                    i--;
                }
            }
        }

        #endregion

    }
}
