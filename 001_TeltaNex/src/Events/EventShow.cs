/*
 * Defines an event that carries only the ShowEvent type and its report target, which the
 * constructor passes to EventBase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TeltaNex.Events
{
    // =============================================
    // A semantic event reporting a show.
    // =============================================
    public class EventShow : EventBase
    {
        public EventShow(IEntityEventReportTarget aTarget)
            : base(EventType.ShowEvent, aTarget)
        {
        }
    }
}
