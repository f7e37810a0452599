/*
 * Defines an event of type RButtonReleasedEvent that also carries a 3D intersection point. One
 * constructor sets the point to Vector3.Zero; the other stores the point it is given. Both pass
 * the type and target to EventBase, and the point cannot change after construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TeltaNex.Events
{
    // =============================================
    // A semantic event reporting a right mouse button release.
    // =============================================
    public class EventRButtonReleased : EventBase
    {
        private Vector3 iIntersection = new Vector3();

        public EventRButtonReleased(IEntityEventReportTarget aTarget)
            : base(EventType.RButtonReleasedEvent, aTarget)
        {
            // With no point given, a receiver reads the origin.
            iIntersection = Vector3.Zero;
        }

        public EventRButtonReleased(Vector3 aIntersection, IEntityEventReportTarget aTarget)
            : base(EventType.RButtonReleasedEvent, aTarget)
        {
            iIntersection = aIntersection;
        }

        public Vector3 Intersection
        {
            get { return iIntersection; }
        }
    }
}
