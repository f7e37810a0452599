/*
 * Shows the end-of-level window: loads its scene from XML, merges the finished run into the
 * level's high-score list, fills the score table, result text and level name, and routes button
 * input to a retry, main-menu or next-level exit. Control runs through a chain of callbacks: the
 * constructor starts the load, stageLoadCompleteCallback stores the loaded root and final score
 * and fetches the scores, registerNewScoreCB inserts and saves if the run qualifies,
 * registerScoreCompleteCB fetches the list again, and getLevelScoresCompleteCB looks up the text
 * entities and writes them. iStageHierarchy, iFinalScore and iScoreTablePosition are set along
 * this chain and read by later steps, so the order matters.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TeltaNex;
using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;

namespace Game_01
{
    public class Window_LevelEnd : WindowBase
    {
        // UserTags
        const int USERTAG_BUTTON_INPUT = 2103;
        /// <summary>
        /// Tags on entities in the loaded level-end XML; getLevelScoresCompleteCB takes the first
        /// entity found for each, so each must exist and have the type it is cast to.
        /// </summary>
        const int USERTAG_NEXT_LEVEL = 2104;
        const int USERTAG_NEXT_LEVEL_SHADOW = 2105;
        const int USERTAG_FINAL_SCORE = 2110;
        const int USERTAG_MESSAGE = 2120;
        const int USERTAG_YOU_SCORED = 2125;
        const int USERTAG_LEVEL_NAME = 2128;
        const int USERTAG_LEVEL_NAME_SHADOW = 2129;
        /// <summary>
        /// Cached from the loaded hierarchy in getLevelScoresCompleteCB and null until that
        /// callback has run.
        /// </summary>
        EntityPushButton iInputButton;
        EntityTextItem iFinalScoreText;
        EntityTextItem iMessage;
        EntityTextItem iYouScoredText;
        EntityTextItem iNextLevel;
        EntityTextItem iNextLevelShadow;
        EntityTextItem iLevelName;
        EntityTextItem iLevelNameShadow;
        

        // 32-bit integer
        int iScoreTablePosition = -1;

        // Object references
        EntityBase iStageHierarchy;
        /// <summary>
        /// Invoked by doMainMenu, doRetry and doNextLevel with the chosen response.
        /// </summary>
        WindowExitCallbackType iExitCallback;
        /// <summary>
        /// 1-based level number: LevelNames is indexed with iLevelNumber - 1, and the realm/level
        /// split subtracts 1 first.
        /// </summary>
        int iLevelNumber;
        /// <summary>
        /// Set in stageLoadCompleteCallback from the load's user data, not stored directly by the
        /// constructor.
        /// </summary>
        MasterGameController.LevelScore iFinalScore;

        /// <summary>
        /// Only stores the callback and level and starts the load; aFinalScore travels as the load
        /// job's user data and comes back in stageLoadCompleteCallback, so the entity fields and
        /// final score are still unset when the constructor returns.
        /// </summary>
        public Window_LevelEnd(WindowExitCallbackType aExitCallback, int aLevelIdx, MasterGameController.LevelScore aFinalScore)
        {
            iExitCallback = aExitCallback;
            iLevelNumber = aLevelIdx;

            string lHierarchy = Globals.SceneGraphPath;
            lHierarchy += "Window - Level End.xml";
            CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph, lHierarchy, new LoadJob.LoadCompleteCallbackType(stageLoadCompleteCallback), aFinalScore);
        }

        /// <summary>
        /// Runs once the hierarchy is loaded; aFirstEntity becomes the root from which every later
        /// tag search runs.
        /// </summary>
        public void stageLoadCompleteCallback(ref EntityBase aFirstEntity, object aUserData)
        {
            // Cache first node from loaded hierarchy
            iStageHierarchy = aFirstEntity;

            // The cast relies on the user data being the LevelScore handed to the loader in the
            // constructor.
            iFinalScore = (MasterGameController.LevelScore)aUserData;

            // Fetch the stored table for this level; registerNewScoreCB receives it.
            MasterGameController.getLevelScores(iLevelNumber, new MasterGameController.GetLevelScoresCallbackType(registerNewScoreCB));
        }

        /// <summary>
        /// Places the new score above the first stored score it strictly beats, so a tie ranks
        /// below the existing entry. Example: stored 500, 400, 300, 200, 100 and a new 350 gives
        /// index 2 and the list 500, 400, 350, 300, 200.
        /// </summary>
        public void registerNewScoreCB(ref List<MasterGameController.LevelScore> aScores)
        {
            for (int i = 0; i < aScores.Count; i++)
            {
                if (iFinalScore.iScore > aScores[i].iScore)
                {
                    aScores.Insert(i, iFinalScore);
                    // Dropping the last entry keeps the table at its original length.
                    aScores.RemoveAt(aScores.Count - 1);

                    iScoreTablePosition = i;

                    // Saving continues the chain through registerScoreCompleteCB; the return stops
                    // the loop so the score is inserted only once.
                    MasterGameController.saveLevelScores(iLevelNumber, ref aScores, new MasterGameController.RegisterScoreCallbackType(registerScoreCompleteCB));
                    return;
                }
            }

            // No entry beaten, or an empty list: nothing is saved, iScoreTablePosition stays -1,
            // and the chain continues directly.
            registerScoreCompleteCB();
        }

        public void registerScoreCompleteCB()
        {
            // Fetch the table again for display; getLevelScoresCompleteCB receives it.
            MasterGameController.getLevelScores(iLevelNumber, new MasterGameController.GetLevelScoresCallbackType(getLevelScoresCompleteCB));
        }

        /// <summary>
        /// Fills the five-row table and the result texts; it indexes aScores[0] to aScores[4], so
        /// the list must hold at least five entries, and each tag must match an entity or the [0]
        /// access throws.
        /// </summary>
        public void getLevelScoresCompleteCB(ref List<MasterGameController.LevelScore> aScores)
        {
            // 5 scores in the list
            for (int i = 0; i < 5; i++)
            {
                // Row i uses tag 96510 + 10 * i + column, with columns 1 to 4 for name, score,
                // date and character; for i = 2 the tags are 96531 to 96534.
                int lTag = 96510 + (i * 10) + 1;
                List<EntityBase> lNameTextItem = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(lTag, ref lNameTextItem);
                ((EntityTextItem)lNameTextItem[0]).Data.Text = aScores[i].iPlayerName;

                lTag = 96510 + (i * 10) + 2;
                List<EntityBase> lScoreTextItem = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(lTag, ref lScoreTextItem);
                ((EntityTextItem)lScoreTextItem[0]).Data.Text = Utils.numberToString(aScores[i].iScore);

                lTag = 96510 + (i * 10) + 3;
                List<EntityBase> lDateTextItem = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(lTag, ref lDateTextItem);
                ((EntityTextItem)lDateTextItem[0]).Data.Text = Utils.dateToString(aScores[i].iDateTime);

                lTag = 96510 + (i * 10) + 4;
                List<EntityBase> lCharacterTextItem = new List<EntityBase>();
                iStageHierarchy.findDescendantsByUserTag(lTag, ref lCharacterTextItem);
                ((EntityTextItem)lCharacterTextItem[0]).Data.Text = MasterGameController.sCharacterNames[aScores[i].iCharIdx];
            }


            // Fetch live references to data entities
            List<EntityBase> lList = new List<EntityBase>();
            // Cache the window's own entities; each cast relies on the tagged entity having that
            // type.
            iStageHierarchy.findDescendantsByUserTag(USERTAG_BUTTON_INPUT, ref lList);
            iInputButton = (EntityPushButton)lList[0];

            lList = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_FINAL_SCORE, ref lList);
            iFinalScoreText = (EntityTextItem)lList[0];

            lList = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_MESSAGE, ref lList);
            iMessage = (EntityTextItem)lList[0];

            lList = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_YOU_SCORED, ref lList);
            iYouScoredText = (EntityTextItem)lList[0];

            lList = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_LEVEL_NAME, ref lList);
            iLevelName = (EntityTextItem)lList[0];

            lList = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_LEVEL_NAME_SHADOW, ref lList);
            iLevelNameShadow = (EntityTextItem)lList[0];

            lList = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_NEXT_LEVEL, ref lList);
            iNextLevel = (EntityTextItem)lList[0];

            lList = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_NEXT_LEVEL_SHADOW, ref lList);
            iNextLevelShadow = (EntityTextItem)lList[0];

            // update delegate
            iInputButton.EventReportTarget = this;

            // Eight levels per realm: level 10 gives realm (9 / 8) + 1 = 2 and level (9 % 8) + 1 =
            // 2, shown as "Level 2-2".
            int lRealm = (int)(((float)iLevelNumber - 1) / 8f) + 1;
            int lLevel = ((iLevelNumber - 1) % 8) + 1;

            iLevelName.Data.Text = "Level " + lRealm.ToString() + "-" + lLevel.ToString() + " - " + MasterGameController.LevelNames[iLevelNumber - 1];
            // The shadow text always mirrors the level name.
            iLevelNameShadow.Data.Text = iLevelName.Data.Text;
            
            string lMessage = "";

            // success
            if (iFinalScore.iScore > 0)
            {
                // A score above zero counts as success; zero or less takes the failure branch
                // below.
                iYouScoredText.Data.Text = "You Scored";
                iFinalScoreText.Data.Text = Utils.numberToString(iFinalScore.iScore);
                
                bool lNextWasLocked = false;
                // A table position is recorded only when registerNewScoreCB inserted the score.
                bool lIsHighScore = (iScoreTablePosition == -1 ? false : true);

                // The message is chosen in order and later choices overwrite earlier ones: storage
                // state first, then high score, then unlock news below.
                if (CoreController.CurrentStorageDevice == null)
                {
                    lMessage = "Progress not saved - no storage device was selected.";
                }
                else
                {
                    lMessage = "You didn't make it onto the high score table this time.";
                    if (lIsHighScore)
                    {
                        lMessage = "Congratulations, you made it onto the high score table!";
                    }
                }

                bool lDisplayNextLevel = true;
                // Outside quick-play a win unlocks the next level; in quick-play nothing is
                // unlocked, and Next Level is hidden at the highest unlocked level instead.
                if (!MasterGameController.QuickPlayMode)
                {
                    if (MasterGameController.CurrentGamerData != null)
                    {
                        // check if next level is already played             
                        lNextWasLocked = MasterGameController.CurrentGamerData.isLevelLocked(iLevelNumber);

                        // The lock state is read before unlockLevel so it reflects the state
                        // before this win.
                        MasterGameController.CurrentGamerData.unlockLevel(iLevelNumber);

                        // The unlock message needs a storage device, so without one the "Progress
                        // not saved" text is kept.
                        if (lNextWasLocked && CoreController.CurrentStorageDevice != null)
                        {
                            lMessage = "Congratulations, you have unlocked the next level!";
                            // With eight levels per realm, totals of 9, 17 and 25 mean the first
                            // level of a new realm has just opened.
                            if (MasterGameController.CurrentGamerData.TotalLevelsUnlocked == 9 ||
                                MasterGameController.CurrentGamerData.TotalLevelsUnlocked == 17 ||
                                MasterGameController.CurrentGamerData.TotalLevelsUnlocked == 25)
                            {
                                lMessage = "Congratulations, you have unlocked another realm!";
                            }
                        }
                    }
                }
                else
                {
                    if (MasterGameController.CurrentGamerData != null)
                    {
                        // check if this is the highest level unlocked or not
                        int lUnlocked = MasterGameController.CurrentGamerData.TotalLevelsUnlocked;

                        // Playing the highest unlocked level in quick-play offers no next level.
                        if (iLevelNumber == lUnlocked)
                        {
                            lDisplayNextLevel = false;
                        }
                    }
                }
                // Next Level is hidden from level 32 on and, in XNA trial mode, from level 4 on,
                // whatever the branches above decided.
                if (iLevelNumber >= 32)
                {
                    lDisplayNextLevel = false;
                }
                if (Guide.IsTrialMode)
                {
                    if (iLevelNumber >= 4)
                    {
                        lDisplayNextLevel = false;
                    }
                }

                // The text, its shadow and the button are shown or hidden together.
                iNextLevel.Base_Data.Visible = lDisplayNextLevel;
                iNextLevelShadow.Base_Data.Visible = lDisplayNextLevel;
                iInputButton.Base_Data.Visible = lDisplayNextLevel;

                
            }
            // failure
            else
            {
                // A failed run is shown as "LEVEL" over "FAILED", hides the next-level controls
                // and gets a random quote as its message.
                iYouScoredText.Data.Text = "LEVEL";
                iFinalScoreText.Data.Text = "FAILED";

                iNextLevel.Base_Data.Visible = false;
                iNextLevelShadow.Base_Data.Visible = false;
                iInputButton.Base_Data.Visible = false;

                // get a random quote
                Random lRandom = new Random();
                string[] lQuotes = 
                {
                    "\"The road to success is always under construction.\"",
                    "\"Failure is inevitable. Success is elusive.\"",
                    "\"Flowers grow out of dark moments.\"",
                    "\"There is no failure except in no longer trying.\"",
                    "\"It is on our failures that we base a new and better success.\"",
                    "\"Failure is not falling down, but staying down.\""
                };
                // Next(6) returns 0 to 5, so any of the six quotes can be picked.
                int lIdx = lRandom.Next(lQuotes.Length);
                lMessage = lQuotes[lIdx];
            }

            // Written once here, so only the last message chosen is displayed.
            iMessage.Data.Text = lMessage;

            // reset current pushbutton mesh to equal this window's input button contents
            Globals.CurrentPushButtonMesh = new PushButtonMesh();
            // A new mesh whose current node is the input button replaces the global mesh.
            Globals.CurrentPushButtonMesh.CurrentNode = new PushButtonMesh.Node(iInputButton);
        }

        /// <summary>
        /// Only events from the input button are acted on: a click advances when allowed, a
        /// right-button release retries and a middle-button release returns to the main menu; every
        /// event is then passed to the base, which ignores it.
        /// </summary>
        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            if (aEntity == iInputButton)
            {
                if (aEvent.Type == EventBase.EventType.ClickEvent)
                {
                    // Repeats the visibility rules from getLevelScoresCompleteCB so a click cannot
                    // advance where the window would not offer it; the storage and unlock checks
                    // are not repeated.
                    bool lDisplayNextLevel = true;

                    if (MasterGameController.QuickPlayMode && MasterGameController.CurrentGamerData != null)
                    {
                        // check if this is the highest level unlocked or not
                        int lUnlocked = MasterGameController.CurrentGamerData.TotalLevelsUnlocked;

                        if (iLevelNumber == lUnlocked)
                        {
                            lDisplayNextLevel = false;
                        }
                    }
                    if (iLevelNumber >= 32)
                    {
                        lDisplayNextLevel = false;
                    }
                    if (Guide.IsTrialMode)
                    {
                        if (iLevelNumber >= 4)
                        {
                            lDisplayNextLevel = false;
                        }
                    }
                    // A failed run never advances, even on a click.
                    if (iFinalScore.iScore > 0)
                    {
                        if (lDisplayNextLevel)
                        {
                            doNextLevel();
                        }
                    }
                }
                else if (aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
                {
                    doRetry();
                }
                else if (aEvent.Type == EventBase.EventType.MButtonReleasedEvent)
                {
                    doMainMenu();
                }
            }

            base.reportEvent(aEntity, aEvent);
        }

        /// <summary>
        /// Each exit flags the window's hierarchy for deletion, clears the global button mesh and
        /// then calls the exit callback with its response and null user data; clearing before the
        /// call means a mesh set up inside the callback is not wiped afterwards.
        /// </summary>
        void doMainMenu()
        {
            // delete sub menu
            iStageHierarchy.flagForDelete();

            // Clear current button mesh data
            Globals.CurrentPushButtonMesh = null;

            // Call 'Main Menu' exit callback
            iExitCallback(Window_Response_Enum.Window_Response_MainMenu, null);
        }

        /// <summary>
        /// Same teardown as doMainMenu, reporting Retry.
        /// </summary>
        void doRetry()
        {
            // delete sub menu
            iStageHierarchy.flagForDelete();

            // Clear current button mesh data
            Globals.CurrentPushButtonMesh = null;

            // Call 'Retry' exit callback
            iExitCallback(Window_Response_Enum.Window_Response_Retry, null);
        }

        /// <summary>
        /// Same teardown, reporting NextLevel; reached only after the checks in reportEvent pass.
        /// </summary>
        void doNextLevel()
        {
            // delete sub menu
            iStageHierarchy.flagForDelete();

            // Clear current button mesh data
            Globals.CurrentPushButtonMesh = null;

            // Call 'Next Level' exit callback
            iExitCallback(Window_Response_Enum.Window_Response_NextLevel, null);
        }
    }
}
