/*
 * Defines an event that carries only the MButtonPressedEvent type and its report target, both
 * passed to EventBase in the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TeltaNex.Events
{
    // =============================================
    // A semantic event reporting a middle mouse button press.
    // =============================================
    public class EventMButtonPressed : EventBase
    {
        public EventMButtonPressed(IEntityEventReportTarget aTarget)
            : base(EventType.MButtonPressedEvent, aTarget)
        {
        }
    }
}
