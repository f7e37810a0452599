/*
 * An event of type RButtonPressedEvent for a given target. It carries no data of its own, so
 * handlers can tell it apart only by its Type.
 */
using TeltaNex.Entities;
using TeltaNex.Events;
using TeltaNex.Core;
using Microsoft.Xna.Framework;

namespace TeltaNex.Events
{
    /// <summary>
    /// Class declaration for a RButtonPressed event
    /// </summary>
    public class EventRButtonPressed : EventBase
    {

        #region Constructor
        public EventRButtonPressed(IEntityEventReportTarget aTarget)
            : base(EventBase.EventType.RButtonPressedEvent, aTarget)
        {
        }
        #endregion       
    }
}
