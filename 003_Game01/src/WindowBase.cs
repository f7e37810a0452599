/*
 * Common base for game windows: defines the responses a window can exit with and the exit callback
 * signature, and acts as an event target that ignores every event and never pauses the queue.
 */
using Microsoft.Xna.Framework;
using TeltaNex;
using TeltaNex.Events;
using TeltaNex.Entities;

namespace Game_01
{
    public class WindowBase : IEntityEventReportTarget
    {
        public enum Window_Response_Enum
        {
            Window_Response_OK,
            Window_Response_Cancel,
            Window_Response_MainMenu,
            Window_Response_Retry,
            Window_Response_NextLevel
        };

        public delegate void WindowExitCallbackType(WindowBase.Window_Response_Enum aResponse, object aUserData);

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
        }

        public override bool isEventQueuePaused()
        {
            return false;
        }
    }
}
