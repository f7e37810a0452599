/*
 * Describes an event by its type. trigger delivers it either to an optional callback or to a
 * report target.
 */
using System;

using TeltaNex.Entities;

namespace TeltaNex.Events
{
    public class EventBase
    {
        public enum EventType
        {
            UnknownEvent,
            MouseHoverBeginEvent,
            MouseHoverEndEvent,
            MouseMoveEvent,
            LButtonPressedEvent,
            LButtonReleasedEvent,
            MButtonPressedEvent,
            MButtonReleasedEvent,
            RButtonPressedEvent,
            RButtonReleasedEvent,
            TimerExpiryEvent,
            GeometryCollisionEvent,
            HideEvent,
            ShowEvent,
            DeleteEvent,
            ClickEvent
        }
        public EventType Type;
        public IEntityEventReportTarget Target;
        public delegate void EventCallbackType(EntityBase aEntity, EventBase aEvent);
        public EventCallbackType Callback;
        /// <summary>
        /// Without a callback, trigger falls through to Target.
        /// </summary>
        public EventBase(EventType aType, IEntityEventReportTarget aTarget)
        {
            Type = aType;
            Target = aTarget;
            Callback = null;
        }
        public EventBase(EventType aType, IEntityEventReportTarget aTarget, EventCallbackType aCallback)
        {
            Type = aType;
            Target = aTarget;
            Callback = aCallback;
        }
        /// <summary>
        /// Callback takes precedence: when it is set, Target is never notified even if present, and
        /// with neither set the call does nothing. Both paths pass null as the entity argument.
        /// </summary>
        public void trigger()
        {
            if (Callback != null)
            {
                Callback(null, this);
            }
            else if (Target != null)
            {
                Target.reportEvent(null, this);
            }
        }
    }
}
