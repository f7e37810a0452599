/*
 * Defines the click event, passing its event type and report target to EventBase.
 */
namespace TeltaNex.Events
{
    /// <summary>
    /// Click event.
    /// </summary>
    public class EventClick : EventBase
    {
        public EventClick(IEntityEventReportTarget aTarget)
            : base(EventType.ClickEvent, aTarget)
        {

        }
    }
}
