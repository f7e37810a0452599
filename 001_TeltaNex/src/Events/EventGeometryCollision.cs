using FarseerGames.FarseerPhysics.Collisions;
using TeltaNex.Entities;

namespace TeltaNex.Events
{
    /// <summary>
    /// Raised by an EntityFarseerGeometry from inside the physics step when its geom touches
    /// another. EntityA is the reporting geometry, EntityB the other one; ContactList holds the
    /// contacts, whose first Normal gives the bounce direction.
    /// </summary>
    public class EventGeometryCollision : EventBase
    {
        private EntityFarseerGeometry iEntityA;
        private EntityFarseerGeometry iEntityB;
        private ContactList iContactList;

        public EventGeometryCollision(IEntityEventReportTarget aTarget) :
            base(EventType.GeometryCollisionEvent, aTarget)
        {
        }

        public EntityFarseerGeometry EntityA
        {
            get { return iEntityA; }
            set { iEntityA = value; }
        }

        public EntityFarseerGeometry EntityB
        {
            get { return iEntityB; }
            set { iEntityB = value; }
        }

        public ContactList ContactList
        {
            get { return iContactList; }
            set { iContactList = value; }
        }
    }
}
