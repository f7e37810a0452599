/*
 * Shows the pre-level window. It loads the window's scene hierarchy from XML, then fills in the
 * level title, the realm name image and a five-row score table. Setup runs in two callbacks in
 * order: stageLoadCompleteCallback, then getLevelScoresCompleteCB. The input button is wired to
 * this window and made the push-button mesh's current node only in the second callback. A click
 * starts the level and a right-button release goes back. Both paths delete the hierarchy, clear
 * the mesh and report OK or Cancel through the exit callback.
 */
using System;
using System.Collections.Generic;
using TeltaNex.Entities;
using TeltaNex.Core;
using TeltaNex.Events;

namespace Game_01
{
    public class Window_LevelStart : WindowBase
    {
        private const int USERTAG_INPUT_BUTTON = 2002;
        private const int USERTAG_TEXT_LEVELNAME = 96400;
        private const int USERTAG_TEXT_LEVELNAME_SHADOW = 96401;
        private const int USERTAG_REALM_NAME = 96387;

        private int iLevelNumber = -1;
        private EntityBase iStageHierarchy;
        private WindowExitCallbackType iExitCallback;
        private EntityPushButton iInputButton;
        private EntityTextItem iLevelName;
        private EntityTextItem iLevelNameShadow;
        private EntityScreenQuad iRealmName;

        public Window_LevelStart(WindowExitCallbackType aExitCallback, int aLevelNumber)
        {
            iExitCallback = aExitCallback;
            iLevelNumber = aLevelNumber;
            string path = Globals.SceneGraphPath;
            path += "Window - Level Start.xml";
            // The loaded hierarchy arrives in stageLoadCompleteCallback, so none of the entity
            // fields are set before then.
            CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph, path, stageLoadCompleteCallback, null);
        }

        public void stageLoadCompleteCallback(ref EntityBase aFirstEntity, object aUserData)
        {
            iStageHierarchy = aFirstEntity;
            List<EntityBase> lInputButtons = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_INPUT_BUTTON, ref lInputButtons);
            // Each lookup takes the first match, so the XML must contain an entity for every tag
            // used here.
            iInputButton = (EntityPushButton)lInputButtons[0];
            List<EntityBase> lRealmNames = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_REALM_NAME, ref lRealmNames);
            iRealmName = (EntityScreenQuad)lRealmNames[0];
            List<EntityBase> lLevelNames = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_TEXT_LEVELNAME, ref lLevelNames);
            iLevelName = (EntityTextItem)lLevelNames[0];
            List<EntityBase> lLevelNameShadows = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_TEXT_LEVELNAME_SHADOW, ref lLevelNameShadows);
            iLevelNameShadow = (EntityTextItem)lLevelNameShadows[0];

            // Levels come eight to a realm. Level 11 gives realm (10 / 8) + 1 = 2 and level (10 %
            // 8) + 1 = 3. Its title is Level 2-3 followed by LevelNames[10].
            int realm = ((iLevelNumber - 1) / 8) + 1;
            int level = ((iLevelNumber - 1) % 8) + 1;
            iLevelName.Data.Text = "Level " + realm + "-" + level + " - " + MasterGameController.LevelNames[iLevelNumber - 1];
            iLevelNameShadow.Data.Text = iLevelName.Data.Text;
            string[] realmNames = { "Textures/levelname_01_medium", "Textures/levelname_03_medium", "Textures/levelname_04_medium", "Textures/levelname_05_medium" };
            // Four textures cover realms 1 to 4, which means level numbers 1 to 32.
            iRealmName.Data.ScreenQuad.setTexture(realmNames[realm - 1], true);
            // Centres the realm image on x = 400, using the width of the texture just set.
            iRealmName.Data.ScreenQuad.Position.X = 400f - iRealmName.Data.ScreenQuad.Width / 2f;
            iRealmName.Data.ScreenQuad.flagForRebuild();

            // The score table is filled only when this request calls back, so the window can show
            // before the scores do.
            MasterGameController.getLevelScores(iLevelNumber, getLevelScoresCompleteCB);
        }

        public void getLevelScoresCompleteCB(ref List<MasterGameController.LevelScore> aScores)
        {
            for (int i = 0; i < 5; i++)
            {
                // Row i uses tags 96510 + 10i + 1 to + 4 for the player name, score, date and
                // character name. Row 2, for example, reads tags 96531 to 96534. The loop needs at
                // least five score entries.
                int tagEntry = 96510 + (i * 10) + 1;
                List<EntityBase> e = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(tagEntry, ref e);
                ((EntityTextItem)e[0]).Data.Text = aScores[i].iPlayerName;

                tagEntry = 96510 + (i * 10) + 2;
                e = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(tagEntry, ref e);
                ((EntityTextItem)e[0]).Data.Text = Utils.numberToString(aScores[i].iScore);

                tagEntry = 96510 + (i * 10) + 3;
                e = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(tagEntry, ref e);
                ((EntityTextItem)e[0]).Data.Text = Utils.dateToString(aScores[i].iDateTime);

                tagEntry = 96510 + (i * 10) + 4;
                e = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(tagEntry, ref e);
                ((EntityTextItem)e[0]).Data.Text = MasterGameController.sCharacterNames[aScores[i].iCharIdx];
            }

            // Until this point the button does not report to this window. Start and back therefore
            // become possible only after the score table is filled.
            iInputButton.EventReportTarget = this;
            Globals.CurrentPushButtonMesh = new PushButtonMesh();
            Globals.CurrentPushButtonMesh.CurrentNode = new PushButtonMesh.Node(iInputButton);
        }

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            if (aEntity == iInputButton)
            {
                if (aEvent.Type == EventBase.EventType.ClickEvent)
                {
                    doStart();
                }
                else if (aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
                {
                    doBack();
                }
            }
            // The base window also receives every event, including the ones handled above.
            base.reportEvent(aEntity, aEvent);
        }

        #region OK/Back Helpers

        private void doBack()
        {
            // Both exits delete the whole loaded hierarchy and clear the mesh before notifying the
            // caller. The two exits differ only in reporting Cancel or OK.
            iStageHierarchy.flagForDelete();
            Globals.CurrentPushButtonMesh = null;
            iExitCallback(Window_Response_Enum.Window_Response_Cancel, null);
        }

        private void doStart()
        {
            iStageHierarchy.flagForDelete();
            Globals.CurrentPushButtonMesh = null;
            iExitCallback(Window_Response_Enum.Window_Response_OK, null);
        }

        #endregion

    }
}
