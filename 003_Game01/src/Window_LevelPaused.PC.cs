using Microsoft.Xna.Framework;
using TeltaNex;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Entities;
using System.Collections.Generic;

namespace Game_01
{
    /// <summary>
    /// Pause screen whose entities come from a scene file loaded asynchronously, so the hierarchy
    /// and button fields stay null until stageLoadCompleteCallback runs.
    /// </summary>
    public class Window_LevelPaused : WindowBase
    {
        #region Window User Tags
        private const int USERTAG_INPUT_BUTTON = 2002;
        private const int USERTAG_TEXT_LEVELNAME = 2005;
        private const int USERTAG_TEXT_LEVELNAME_SHADOW = 2006;
        private const int USERTAG_RESTART_TEXT = 77776;
        private const int USERTAG_RESTART_TEXT_SHADOW = 77777;
        private const int USERTAG_RESTART_ICON = 77778;
        #endregion

        #region Structures and Variables
        private EntityBase iStageHierarchy;
        private WindowBase.WindowExitCallbackType iExitCallback;
        private EntityPushButton iInputButton; //!< The pushbutton that receives the player's input
        private bool iAllowRestart = true;
        #endregion

        public Window_LevelPaused(WindowBase.WindowExitCallbackType aExitCallback, bool aAllowRestart)
        {
            iExitCallback = aExitCallback;

            iAllowRestart = aAllowRestart;

            // Create the entity hierarchy for the paused window.
            string lAssetFile = Globals.SceneGraphPath;
            // The file name is appended to the scene graph folder, so SceneGraphPath must end with
            // a path separator.
            lAssetFile += "Window - Level Paused.xml";

            // Add this hierarchy to the current scene graph and call us on completion
            CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph, lAssetFile, stageLoadCompleteCallback, null);
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Callback function for the hierarchy load.
        /// Stores the Entity Hierarchy.
        /// Stores the pushbuttons.
        /// </summary>
        /// <param name="aFirstEntity"></param>
        /// <param name="aUserData"></param>
        //--------------------------------------------------------------------------------
        public void stageLoadCompleteCallback(ref EntityBase aFirstEntity, object aUserData)
        {
            // This is the first entity of the loaded scene file; doBack flags it for deletion to
            // remove the whole paused window.
            iStageHierarchy = aFirstEntity;

            // Get the pushbutton for the paused screen
            List<EntityBase> foundEntity = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_INPUT_BUTTON, ref foundEntity);
            // Each tag lookup takes element 0 without a count check, so the loaded scene file must
            // hold at least one entity with this tag or the indexer throws.
            iInputButton = (EntityPushButton)foundEntity[0];

            {
                List<EntityBase> lEntities = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(USERTAG_RESTART_TEXT, ref lEntities);
                // The restart text, its shadow and its icon all follow iAllowRestart, so the red
                // action is never shown on screen while it is ignored.
                lEntities[0].Base_Data.Visible = iAllowRestart;

                List<EntityBase> lEntities_shadow = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(USERTAG_RESTART_TEXT_SHADOW, ref lEntities_shadow);
                lEntities_shadow[0].Base_Data.Visible = iAllowRestart;


                List<EntityBase> lEntities_Restart = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(USERTAG_RESTART_ICON, ref lEntities_Restart);
                lEntities_Restart[0].Base_Data.Visible = iAllowRestart;
            }

            // Events from the button go to reportEvent here, which is how the green, red and blue
            // actions reach doBack.
            iInputButton.EventReportTarget = this;
            // create the pushbutton mesh
            Globals.CurrentPushButtonMesh = new PushButtonMesh();
            // Set the current push button so that we know just where the hell we are
            Globals.CurrentPushButtonMesh.CurrentNode = new PushButtonMesh.Node(iInputButton);
        }
        //------------------------------------------------------------
        /// <summary>
        /// Report Event
        /// We have received an event in response to a pushbutton activation, so deal with it
        /// </summary>
        /// <param name="aEntity"></param>
        /// <param name="aEvent"></param>
        //------------------------------------------------------------
        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            // Events from any other entity skip the response handling but are still passed on to
            // the base class below.
            if (aEntity == iInputButton)
            {
                if (aEvent.Type == EventBase.EventType.ClickEvent)
                {
                    doBack(Window_Response_Enum.Window_Response_OK);
                }
                else if (aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
                {
                    // When restart is not allowed the red action does nothing and the window stays
                    // open.
                    if (iAllowRestart)
                    {
                        doBack(Window_Response_Enum.Window_Response_Retry);
                    }
                }
                else if (aEvent.Type == EventBase.EventType.MButtonReleasedEvent)
                {
                    doBack(Window_Response_Enum.Window_Response_MainMenu);
                }
            }
            // Pass the event to the base
            base.reportEvent(aEntity, aEvent);
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Do Back
        /// We are ready to quit back to the previous screen.
        /// Remove our hierarchy and report the given response
        /// </summary>
        //-------------------------------------------------------------------
        private void doBack(Window_Response_Enum aResponse)
        {
            // The hierarchy is flagged for deletion and the shared push button mesh is cleared
            // before the callback, so whatever screen the callback opens does not find this
            // window's button still in place.
            iStageHierarchy.flagForDelete();

            // Remove the pushbutton mesh too
            Globals.CurrentPushButtonMesh = null;

            // Set the response and exit us
            iExitCallback(aResponse, null);
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Do Start
        /// We are ready to quit back to the previous screen.
        /// Remove our hierarchy and report an OK response
        /// </summary>
        //-------------------------------------------------------------------
        private void doStart()
        {
            // Does the same as doBack with an OK response.
            iStageHierarchy.flagForDelete();

            // Remove the pushbutton mesh too
            Globals.CurrentPushButtonMesh = null;

            // Exit us
            iExitCallback(Window_Response_Enum.Window_Response_OK, null);
        }
    }
}
