/*
 * Defines the timer expiry event, passing its event type and report target to EventBase.
 */
namespace TeltaNex.Events
{
    /// <summary>
    /// Timer expiry event.
    /// </summary>
    public class EventTimerExpiry : EventBase
    {
        public EventTimerExpiry(IEntityEventReportTarget aTarget)
            : base(EventType.TimerExpiryEvent, aTarget)
        {

        }
        /// <summary>
        /// This overload also hands EventBase a callback of type EventCallbackType.
        /// </summary>
        public EventTimerExpiry(IEntityEventReportTarget aTarget, EventCallbackType aCallback)
            : base(EventType.TimerExpiryEvent, aTarget, aCallback)
        {
        }
    }
}
