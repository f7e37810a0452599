/*
 * A clickable button that owns a screen quad and moves between states as mouse events arrive.
 * reportEvent maps press, release and hover events to Pressed, Hover and Normal, playing optional
 * sounds. A release calls doClick, which enters Rebounding and schedules a timer expiry aimed back
 * at this button after ReboundTime. While Rebounding, only that timer is acted on: it sends a
 * click event to the base, then picks Hover or Normal from the current mouse position.
 * flagStateUpdate queues a state that is applied on the next update.
 */
using System;
using TeltaNex.Core;
using Microsoft.Xna.Framework;
using TeltaNex.Entities;
using TeltaNex.Events;

namespace TeltaNex.Entities
{
    /// <summary>
    /// A mouse callback button type object
    /// </summary>
    public class EntityPushButton : EntityBase
    {
        public enum PushButtonState
        {
            Unknown = 0,
            Disabled = 1,
            Normal = 2,
            Hover = 3,
            Pressed = 4,
            Rebounding = 5
        }

        /// <summary>
        /// Unknown means no queued state.
        /// </summary>
        PushButtonState iFlaggedStateUpdate = PushButtonState.Unknown;

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public EntityPushButton()
            : base(EntityBase.EntityTypeEnum.PushButton)
        {
            iEntityData = new EntityPushButton_Data();
            Data.ScreenQuad.MouseActivityTarget = this;
            // Default position and texture names for each state.
            Data.ScreenQuad.Position.set(50, 50);
            Data.DisabledTexture = "Textures/btnDisabled";
            Data.NormalTexture = "Textures/btnNormal";
            Data.HoverTexture = "Textures/btnHover";
            Data.PressedTexture = "Textures/btnPressed";
            Data.State = PushButtonState.Normal;
            
        }
        #endregion


        #region Methods
        /// <summary>
        /// Clean-up
        /// </summary>
        public override void Dispose()
        {
            // The quad is released before the base cleanup.
            Data.ScreenQuad.dispose();
            base.Dispose();
        }

        /// <summary>
        /// Access this entity's Data
        /// </summary>
        public EntityPushButton_Data Data
        {
            get
            {
                // The cast relies on the constructor having stored an EntityPushButton_Data; any
                // other type here throws InvalidCastException.
                return (EntityPushButton_Data)iEntityData;
            }
        }

        /// <summary>
        /// Update this entity
        /// </summary>
        /// <param name="aWorldMatrix">WorldMatrix</param>
        public override void update(ref Matrix aWorldMatrix)
        {
            // Applies a state queued by flagStateUpdate, then clears the queue.
            if (iFlaggedStateUpdate != PushButtonState.Unknown)
            {
                Data.State = iFlaggedStateUpdate;
                iFlaggedStateUpdate = PushButtonState.Unknown;
            }
            base.update(ref aWorldMatrix);
        }

        /// <summary>
        /// Render this entity
        /// </summary>
        /// <param name="aWorldMatrix">World transformation matrix</param>
        public override void render(ref Matrix aWorldMatrix)
        {
            // Drawn only when render options enable this entity type and it is visible. The
            // identity matrix means the incoming world matrix does not move the quad.
            if (Globals.CurrentRenderOptions.iRenderEntityType[(int)Base_Data.Type] == true && Base_Data.Visible == true)
            {
                Data.ScreenQuad.render(Matrix.Identity);                
            }
            
            base.render(ref aWorldMatrix);
        }

        public void flagStateUpdate(PushButtonState aNewState)
        {
            iFlaggedStateUpdate = aNewState;
        }

        public void doClick()
        {
            Data.State = PushButtonState.Rebounding;
            // The expiry event comes back to this button's reportEvent after ReboundTime.
            EventManager.scheduleEvent(new EventTimerExpiry(this), Data.ReboundTime, true);
        }

        /// <summary>
        /// Report an event to this entity
        /// </summary>
        /// <param name="aEntity">Entity oringinating the report</param>
        /// <param name="aEvent">Event being reported</param>
        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            if (Base_Data.Enabled)
            {

                // Returns before the base call at the end, so a Disabled button does not forward
                // events. A button whose Base_Data is disabled still forwards them.
                if (Data.State == PushButtonState.Disabled)
                {
                    return;
                }

                if (Data.State == PushButtonState.Rebounding)
                {
                    if (aEvent.Type == EventBase.EventType.TimerExpiryEvent)
                    {
                        //Force a click
                        base.reportEvent(this, new EventClick(null));
                        
                        // The rebound ends in Hover if the cursor is still over the quad,
                        // otherwise in Normal.
                        bool lContainsCur = Data.ScreenQuad.containsPoint(Globals.CurrentMouseState.X, Globals.CurrentMouseState.Y);
                        if (lContainsCur)
                        {
                            Data.State = PushButtonState.Hover;
                            
                        }
                        else
                        {
                            Data.State = PushButtonState.Normal;
                        }
                    }
                }
                else
                {
                    switch (aEvent.Type)
                    {
                        case EventBase.EventType.LButtonPressedEvent:
                            Data.State = PushButtonState.Pressed;
                            
                            // Both null checks mean a missing audio controller or clip just plays
                            // nothing.
                            if (Globals.CurrentGameAudioController != null)
                            {
                                if (Globals.CurrentGameAudioController.Sfx_Button_LButtonPressed != null)
                                {
                                    Globals.CurrentGameAudioController.Sfx_Button_LButtonPressed.Play();
                                }
                            }
                            break;

                        case EventBase.EventType.LButtonReleasedEvent:
                            // A release starts the rebound instead of setting a state directly;
                            // the click itself is raised when the timer expires.
                            doClick();
                            if (Globals.CurrentGameAudioController != null)
                            {
                                if (Globals.CurrentGameAudioController.Sfx_Button_LButtonReleased != null)
                                {
                                    Globals.CurrentGameAudioController.Sfx_Button_LButtonReleased.Play();
                                }
                            }
                            break;

                        case EventBase.EventType.MouseHoverBeginEvent:
                            Data.State = PushButtonState.Hover;
                            if (Globals.CurrentGameAudioController != null)
                            {
                                if (Globals.CurrentGameAudioController.Sfx_Button_MouseHoverBegin != null)
                                {
                                    Globals.CurrentGameAudioController.Sfx_Button_MouseHoverBegin.Play();
                                }
                            }
                            break;

                        case EventBase.EventType.MouseHoverEndEvent:
                            Data.State = PushButtonState.Normal;
                            if (Globals.CurrentGameAudioController != null)
                            {
                                if (Globals.CurrentGameAudioController.Sfx_Button_MouseHoverEnd != null)
                                {
                                    Globals.CurrentGameAudioController.Sfx_Button_MouseHoverEnd.Play();
                                }
                            }
                            break;

                    }
                }
            }
            
            // Forwarded with this button as the source, whatever aEntity was.
            base.reportEvent(this, aEvent);
        }
        #endregion
    }

}
