using TeltaNex.Entities;
using TeltaNex.Events;
using TeltaNex.Core;

namespace TeltaNex.Events
{
    /// <summary>
    /// Class declaration for a Mouse Hover End event
    /// </summary>
    public class EventMouseHoverEnd : EventBase
    {

        #region Constructor
        /// <summary>
        /// Raised when the mouse stops hovering over the target; a push button returns to Normal on
        /// it.
        /// </summary>
        public EventMouseHoverEnd(IEntityEventReportTarget aTarget)
            : base(EventBase.EventType.MouseHoverEndEvent, aTarget)
        {
        }
        #endregion       
    }
}
