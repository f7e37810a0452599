/*
 * Presents one of four story chapters, each of twelve text lines, with music and a narration
 * track, and returns when the player clicks continue. The constructor builds the chapter table and
 * starts loading the window's XML hierarchy. stageLoadCompleteCallback then finds the button and
 * the twelve text entities, switches from gameplay music to chapter music, starts narration and
 * fills the lines. doContinue undoes the audio changes, deletes the hierarchy, clears the
 * push-button mesh and reports OK.
 */
using System;
using System.Collections.Generic;
using TeltaNex.Entities;
using TeltaNex.Core;
using TeltaNex.Events;

namespace Game_01
{
    public class Window_Storyline : WindowBase
    {
        private const int USERTAG_INPUT_BUTTON = 2992;
        private const int USERTAG_TEXT_ITEM_BASE = 12950;
        /// <summary>
        /// This count is both the number of lines per chapter in iStoryText and the number of
        /// tagged text entities looked up in the window.
        /// </summary>
        private const int TEXT_ITEM_COUNT = 12;

        private EntityBase iStageHierarchy;
        private WindowExitCallbackType iExitCallback;
        private EntityPushButton iInputButton;
        private List<EntityTextItem> iTextItems;
        /// <summary>
        /// Indexed as [chapter, line]. An empty string leaves that line blank, which chapter 2 uses
        /// to space out its text.
        /// </summary>
        private string[,] iStoryText;
        private int iStoryLineIdx;

        /// <summary>
        /// aStoryLineIdx selects both the chapter row and the narration track. It must lie from 0
        /// to 3 to match the four rows built below.
        /// </summary>
        public Window_Storyline(WindowExitCallbackType aExitCallback, int aStoryLineIdx)
        {
            //0
            string[,] storyText = new string[4, TEXT_ITEM_COUNT];
            storyText[0, 0] = "Great work! You destroyed all of the golden orbs in the forest";
            storyText[0, 1] = "realm. Now let me tell you a bit more about this world...";
            storyText[0, 2] = "Many years ago my sisters and I were asked by the gods to take care of";
            storyText[0, 3] = "the earthly forests, mountains and seas. For many years we have obeyed";
            storyText[0, 4] = "their wishes without incident, but several years ago mysterious golden orbs";
            storyText[0, 5] = "began to appear around the world. Eventually there were so many of these";
            storyText[0, 6] = "orbs that we had to ask the gods for help. That's when they they gave us";
            storyText[0, 7] = "the power to create magic steel balls that could destroy the orbs, and";
            storyText[0, 8] = "granted us the ability to cast amazing magic spells.";
            storyText[0, 9] = "By clearing Amberwood Forest of these golden orbs you have proven yourself";
            storyText[0, 10] = "to be worthy of helping us destroy them in the other realms too. So let's";
            storyText[0, 11] = "move on to the Gemstone Mountain and smash some more orbs!";

            //1
            storyText[1, 0] = "I'm afraid I have some terrible news! My sisters and I are";
            storyText[1, 1] = "unable to contact the gods. It's as if they have just disappeared!";
            storyText[1, 2] = "Ever since you cleared the golden orbs from Gemstone Mountain,";
            storyText[1, 3] = "the mountain people have started resurfacing from their caves. My sisters";
            storyText[1, 4] = "are still speaking with them now, but they have spoken of a prophecy";
            storyText[1, 5] = "passed-down to them by their ancestors describing a force of ultimate";
            storyText[1, 6] = "chaos that would one-day unleash itself upon this world. We believe that it";
            storyText[1, 7] = "may be this force that is making the orbs appear throughout the realms, and";
            storyText[1, 8] = "it may even have something to do with the disappearance of the gods!";
            storyText[1, 9] = "You must continue your journey along the Chaos Coast and make your way";
            storyText[1, 10] = "towards the home of the gods - the Crystal Paradise. I believe the key to";
            storyText[1, 11] = "finding the gods lies with the destruction of the golden orbs.";

            //2
            storyText[2, 0] = "Oh no, it's much worse than we feared. The orbs of";
            storyText[2, 1] = "chaos have even reached the Crystal Paradise!";
            storyText[2, 2] = "";
            storyText[2, 3] = "";
            storyText[2, 4] = "It's now obvious what we need to do. We must destroy the remaining orbs";
            storyText[2, 5] = "and hope that by doing so the gods can return to their thrones. I sense that";
            storyText[2, 6] = "the power of the mysterious force is somehow bound to the golden orbs.";
            storyText[2, 7] = "Destroy the orbs and you may save the gods themselves!";
            storyText[2, 8] = "";
            storyText[2, 9] = "";
            storyText[2, 10] = "Good luck!";
            storyText[2, 11] = "";

            //3
            storyText[3, 0] = "At last, the Crystal Paradise is rid of the golden orbs. Now";
            storyText[3, 1] = "my sisters and I can take our place, as the new gods of this world!";
            storyText[3, 2] = "You see, fearing how powerful we had become, the gods sent the orbs to";
            storyText[3, 3] = "the earth realms to try and destroy us. And they would have been successful";
            storyText[3, 4] = "if we didn't have your help. With every golden orb you destroyed, their power";
            storyText[3, 5] = "diminished, and now they are far too weak to challenge us. This day will go";
            storyText[3, 6] = "down in history as the beginning of a new era of darkness in the earth";
            storyText[3, 7] = "realms. All mortals will bow-down and worship their new gods or be crushed";
            storyText[3, 8] = "like insects beneath our feet!";
            storyText[3, 9] = "Thank you for making all this possible. As a reward";
            storyText[3, 10] = "you can spend the next 1000 years as our court jester.";
            storyText[3, 11] = "Now start dancing...";

            // The table is stored before the load starts, so it is in place when
            // stageLoadCompleteCallback fills the text entities.
            iStoryText = storyText;
            iExitCallback = aExitCallback;
            iStoryLineIdx = aStoryLineIdx;
            string path = Globals.SceneGraphPath;
            path += "Window - Storyline.xml";
            CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph, path, stageLoadCompleteCallback, null);
        }

        public void stageLoadCompleteCallback(ref EntityBase aFirstEntity, object aUserData)
        {
            iStageHierarchy = aFirstEntity;
            List<EntityBase> lInputButtons = new List<EntityBase>();
            iStageHierarchy.findDescendantsByUserTag(USERTAG_INPUT_BUTTON, ref lInputButtons);
            iInputButton = (EntityPushButton)lInputButtons[0];

            iTextItems = new List<EntityTextItem>();
            for (int i = 0; i < TEXT_ITEM_COUNT; i++)
            {
                List<EntityBase> lLineItems = new List<EntityBase>();
                // Tags run consecutively from 12950, one per line, up to 12961. Each tag must
                // exist in the XML because the first match is taken.
                iStageHierarchy.findDescendantsByUserTag(USERTAG_TEXT_ITEM_BASE + i, ref lLineItems);
                iTextItems.Add((EntityTextItem)lLineItems[0]);
            }


            // Gameplay music is paused rather than stopped so that doContinue can resume it.
            // Chapters 0 to 2 play the intro music and chapter 3 plays the anthem.
            MasterGameController.Audio.Music_Gameplay_01.pause();
            if (iStoryLineIdx < 3)
            {
                MasterGameController.Audio.Music_Intro.play(); 
            }
            else
            {
                MasterGameController.Audio.Music_Anthem.play();
            }
            // The narration track is chosen by the same index as the text chapter, so doContinue
            // stops that same track.
            MasterGameController.Audio.Voc_Story[iStoryLineIdx].play();

            // The button reports to this window only after the hierarchy is loaded, so continue
            // cannot fire before the text and audio are set up.
            iInputButton.EventReportTarget = this;
            for (int i = 0; i < TEXT_ITEM_COUNT; i++)
            {
                // Line i of the chosen chapter goes to the entity tagged 12950 + i.
                iTextItems[i].Data.Text = iStoryText[iStoryLineIdx, i];
            }
            // A new push-button mesh is created with the continue button as its current node.
            // doContinue sets Globals.CurrentPushButtonMesh back to null.
            Globals.CurrentPushButtonMesh = new PushButtonMesh();
            Globals.CurrentPushButtonMesh.CurrentNode = new PushButtonMesh.Node(iInputButton);
        }

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            // Only a click on the continue button is handled, so this window has no back action.
            if (aEntity == iInputButton)
            {
                if (aEvent.Type == EventBase.EventType.ClickEvent)
                {
                    doContinue();
                }
            }
            base.reportEvent(aEntity, aEvent);
        }

        #region OK/Back Helpers

        private void doContinue()
        {
            // Both music tracks are stopped because either one may be playing, depending on the
            // chapter.
            MasterGameController.Audio.Music_Intro.stop();
            MasterGameController.Audio.Music_Anthem.stop();
            MasterGameController.Audio.Voc_Story[iStoryLineIdx].stop();
            // Resuming gameplay music matches the pause in stageLoadCompleteCallback.
            MasterGameController.Audio.Music_Gameplay_01.resume();
            // The hierarchy is deleted and the mesh cleared before the callback runs, so the
            // caller never sees this window's button still current.
            iStageHierarchy.flagForDelete();
            Globals.CurrentPushButtonMesh = null;
            iExitCallback(Window_Response_Enum.Window_Response_OK, null);
        }

        #endregion

    }
}
