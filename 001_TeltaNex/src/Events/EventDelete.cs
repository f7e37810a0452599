using TeltaNex.Entities;
using TeltaNex.Events;
using TeltaNex.Core;

namespace TeltaNex.Events
{
    /// <summary>
    /// Class declaration for a Delete event
    /// </summary>
    public class EventDelete : EventBase
    {

        #region Constructor
        /// <summary>
        /// Raised to ask the target entity to delete itself.
        /// </summary>
        public EventDelete(IEntityEventReportTarget aTarget)
            : base(EventBase.EventType.DeleteEvent, aTarget)
        {
        }
        #endregion       
    }
}
