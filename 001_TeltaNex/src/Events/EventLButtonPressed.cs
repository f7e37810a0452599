/*
 * An event of type LButtonPressedEvent for a given target. EntityPushButton reacts to this type by
 * entering its Pressed state and playing a sound.
 */
using TeltaNex.Entities;
using TeltaNex.Events;
using TeltaNex.Core;

namespace TeltaNex.Events
{
    /// <summary>
    /// Class declaration for a LButtonPressed event
    /// </summary>
    public class EventLButtonPressed : EventBase
    {

        #region Constructor
        public EventLButtonPressed(IEntityEventReportTarget aTarget)
            : base(EventBase.EventType.LButtonPressedEvent, aTarget)
        {
        }
        #endregion       
    }
}
