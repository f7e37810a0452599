/*
 * Receives events reported by entities and tells whether its event queue is paused.
 */
using TeltaNex.Entities;

namespace TeltaNex.Events
{
    public abstract class IEntityEventReportTarget
    {
        public abstract void reportEvent(EntityBase aEntity, EventBase aEvent);
        public abstract bool isEventQueuePaused();
    }
}
