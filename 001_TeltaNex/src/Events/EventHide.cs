/*
 * Event of type HideEvent addressed to the given report target.
 */
namespace TeltaNex.Events
{
    public class EventHide : EventBase
    {
        public EventHide(IEntityEventReportTarget aTarget) :
            base(EventType.HideEvent, aTarget)
        {
        }
    }
}
