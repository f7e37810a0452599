/*
 * Event of type MouseHoverBeginEvent aimed at the given report target.
 */
namespace TeltaNex.Events
{
    public class EventMouseHoverBegin : EventBase
    {
        public EventMouseHoverBegin(IEntityEventReportTarget aTarget)
            : base(EventType.MouseHoverBeginEvent, aTarget)
        {
        }

    }
}
