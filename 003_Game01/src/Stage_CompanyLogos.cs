/*
 * Runs a timed logo screen: the constructor loads the stage hierarchy from XML, starts menu music
 * and fades in, and the load callback stores the hierarchy and schedules a timer. That timer's
 * event starts a fade-out, whose completion flags the hierarchy for deletion and hands control
 * back through the exit callback.
 */
using System;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Entities;


namespace Game_01
{
    class Stage_CompanyLogos : TeltaNex.Events.IEntityEventReportTarget
    {
        /// <summary>
        /// With a zero fade-in, the timer delay is 0 + 5000 = 5000, so the presentation time alone
        /// sets it.
        /// </summary>
        const int FADE_IN_DURATION = 0;
        const int PRESENTATION_DURATION = 5000;
        const int FADE_OUT_DURATION = 500;



        /// <summary>
        /// Set only when loading completes, which is also when the timer is scheduled, so it is
        /// stored before the fade-out needs it.
        /// </summary>
        EntityBase iStageHierarchy;
        MasterGameController.StageExitCallbackType iStageExitCallback;

        public Stage_CompanyLogos(MasterGameController.StageExitCallbackType aStageExitCallback)
        {
            iStageExitCallback = aStageExitCallback;

            String strPath = Globals.SceneGraphPath;
            strPath += "Stage - Company Logos.xml";
            CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph, strPath, stageLoadCompleteCallback, null);
            MasterGameController.Audio.Music_Menus.play();
            CoreController.startFadeScreenSequence(CoreController.FadeScreenDirection.FadeScreenDirectionIn, FADE_IN_DURATION);

        }

        public void stageLoadCompleteCallback(ref EntityBase aFirstEntity, object aUserData)
        {
            iStageHierarchy = aFirstEntity;
            Globals.EventManager.scheduleEvent(new EventBase(EventBase.EventType.TimerExpiryEvent, this),
                FADE_IN_DURATION + PRESENTATION_DURATION, false);
        }

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {

            switch (aEvent.Type)
            {

                case EventBase.EventType.TimerExpiryEvent:
                    CoreController.startFadeScreenSequence(CoreController.FadeScreenDirection.FadeScreenDirectionOut, FADE_OUT_DURATION,
                        fadeOutCompleteCallback);
                    break;
            }

        }

        private void fadeOutCompleteCallback()
        {

            iStageHierarchy.flagForDelete();
            // Null is passed as the exit argument.
            iStageExitCallback(null);
            
        }

        public override bool isEventQueuePaused()
        {
            return false;
        }

    }
}
