/*
 * Middle-button release event that also carries a world-space intersection point.
 */
using TeltaNex;
using Microsoft.Xna.Framework;

namespace TeltaNex.Events
{
    public class EventMButtonReleased : EventBase
    {
        private Vector3 iIntersection = new Vector3();
        public Vector3 Intersection
        {
            get { return iIntersection; }
        }
        /// <summary>
        /// Without a point the intersection is Vector3.Zero. The property can't change it after
        /// construction, and its getter returns a copy because Vector3 is a struct.
        /// </summary>
        public EventMButtonReleased(IEntityEventReportTarget aTarget)
            : base(EventBase.EventType.MButtonReleasedEvent, aTarget)
        {
            iIntersection = Vector3.Zero;
        }
        public EventMButtonReleased(Vector3 aIntersection, IEntityEventReportTarget aTarget)
            : base(EventBase.EventType.MButtonReleasedEvent, aTarget)
        {
            iIntersection = aIntersection;
        }
    }
}
