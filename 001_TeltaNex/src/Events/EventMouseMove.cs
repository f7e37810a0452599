using Microsoft.Xna.Framework;
using TeltaNex.Entities;

namespace TeltaNex.Events
{
    /// <summary>
    /// Event reporting mouse movement over a target, with the intersection point.
    /// </summary>
    public class EventMouseMove : EventBase
    {
        /// <summary>
        /// World-space point where the mouse ray hit the target.
        /// </summary>
        private Vector3 iIntersection = new Vector3();

        public EventMouseMove(Vector3 aIntersection, IEntityEventReportTarget aTarget) :
            base(EventBase.EventType.MouseMoveEvent, aTarget)
        {
            iIntersection = aIntersection;
        }

        public Vector3 Intersection { get { return iIntersection; } }
    }
}
