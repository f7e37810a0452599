/*
 * Left-button-release event that can carry a 3D intersection point.
 */
using Microsoft.Xna.Framework;

namespace TeltaNex.Events
{
    public class EventLButtonReleased : EventBase
    {
        private Vector3 iIntersection = new Vector3();

        public EventLButtonReleased(IEntityEventReportTarget aTarget) :
            base(EventType.LButtonReleasedEvent, aTarget)
        {
            // Without an intersection point the event reports Vector3.Zero, so callers cannot tell
            // that case apart from a real hit at the origin.
            iIntersection = Vector3.Zero;
        }

        public EventLButtonReleased(Vector3 aIntersection, IEntityEventReportTarget aTarget) :
            base(EventType.LButtonReleasedEvent, aTarget)
        {
            iIntersection = aIntersection;
        }

        public Vector3 Intersection
        {
            get { return iIntersection; }
        }
    }
}
