/*
 * Runs a selection window for four characters laid out two by two. The constructor asks
 * CoreController to load the window's scene hierarchy from XML. stageLoadCompleteCallback then
 * looks up each needed entity by user tag, links the four buttons into a PushButtonMesh, sets the
 * lock icons and selects the first character. After that, reportEvent reacts to the character
 * buttons: a press selects, a click accepts an unlocked selection, and a right-button release
 * backs out. Both exits delete the hierarchy, clear the global button mesh and report through the
 * exit callback, which receives the chosen index only on accept.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Entities;

namespace Game_01
{
    //================================================================

    public class Window_CharacterSelect : WindowBase
    {
        private const int USERTAG_BUTTON_ACCEPT = 7301;
        private const int USERTAG_BUTTON_BACK = 7302;
        /// <summary>
        /// Character buttons use consecutive tags from this base, so tag 7340 + i is character i;
        /// e.g. 7342 is Sapphire.
        /// </summary>
        private const int USERTAG_BUTTON_CHAR_BASE = 7340;
        private const int CHAR_COUNT = 4;
        private const int USERTAG_BUTTON_OUTLINE = 7350;

        /// <summary>
        /// Each label has a shadow twin. doSelectCharacter writes the shadow first and copies its
        /// text into the main item, so both always match.
        /// </summary>
        private const int USERTAG_CHAR_NAME_SHADOW = 7402;
        private const int USERTAG_CHAR_NAME = 7401;
        private const int USERTAG_SPELL_NAME_SHADOW = 7404;
        private const int USERTAG_SPELL_NAME = 7403;
        private const int USERTAG_INFOTEXT_1_SHADOW = 7406;
        private const int USERTAG_INFOTEXT_1 = 7405;
        private const int USERTAG_INFOTEXT_2_SHADOW = 7408;
        private const int USERTAG_INFOTEXT_2 = 7407;
        private const int USERTAG_INFOTEXT_3_SHADOW = 7410;
        private const int USERTAG_INFOTEXT_3 = 7409;
        private const int USERTAG_INFOTEXT_4_SHADOW = 7412;
        private const int USERTAG_INFOTEXT_4 = 7411;

        /// <summary>
        /// Lock icons use 7480 + i for character i + 1, so the first character has no lock icon.
        /// </summary>
        private const int USERTAG_LOCK_ICON_BASE = 7480;

        //================================================================

        private EntityPushButton[] iCharButtons = new EntityPushButton[CHAR_COUNT];
        private EntityScreenQuad iButtonOutline;

        private EntityTextItem iCharNameShadow;
        private EntityTextItem iCharName;
        private EntityTextItem iSpellNameShadow;
        private EntityTextItem iSpellName;
        private EntityTextItem iInfoText1Shadow;
        private EntityTextItem iInfoText1;
        private EntityTextItem iInfoText2Shadow;
        private EntityTextItem iInfoText2;
        private EntityTextItem iInfoText3Shadow;
        private EntityTextItem iInfoText3;
        private EntityTextItem iInfoText4Shadow;
        private EntityTextItem iInfoText4;
        /// <summary>
        /// These tables are indexed by character index in button order: 0 Emerald, 1 Ruby, 2
        /// Sapphire, 3 Amber.
        /// </summary>
        private string[] iCharNames = new string[CHAR_COUNT] { "Emerald", "Ruby", "Sapphire", "Amber" };
        private string[] iSpellNames = new string[CHAR_COUNT] { "MULTI-BALL", "EXPLOSION", "TELEPORT", "MAGIC BUMPERS" };
        /// <summary>
        /// One row per character and one column per info line, matching the four info text items.
        /// </summary>
        private string[,] iInfoText = new string[,] {
            { "Launches multiple balls",
              "in quick succession to",
              "collect a large amount",
              "of orbs." },
            { "Uses elemental magic",
              "to create a devastating",
              "explosion that consumes",
              "nearby orbs." },
            { "Uses psychic energy to",
              "teleport cannonballs back",
              "to a safe place when",
              "they fall from the level." },
            { "Summons-forth an array",
              "of mystical bumpers",
              "that will help stop",
              "your ball from falling." }
        };

        /// <summary>
        /// Only the first three lines are shown; doSelectCharacter writes the remaining level count
        /// as the fourth.
        /// </summary>
        private string[] iInfoTextNotAvailable = new string[4] {
            "* LOCKED *",
            "To unlock this character",
            "you must complete",
            "more levels."
        };

        /// <summary>
        /// Root of the loaded window hierarchy; it is null until the load callback runs and is
        /// flagged for deletion on exit.
        /// </summary>
        private EntityBase iStageHierarchy = null;
        private WindowExitCallbackType iExitCallback = null;
        /// <summary>
        /// Index of the character last selected, by a press or by the initial selection; accept
        /// reports this value.
        /// </summary>
        private int iSelectedCharacterIdx = 0;

        //================================================================

        public Window_CharacterSelect(WindowExitCallbackType aExitCallback)
        {
            iExitCallback = aExitCallback;

            string lHierarchyPath = Globals.SceneGraphPath + "Window - Character Select.xml";
            // The entity fields stay null until stageLoadCompleteCallback runs with the loaded
            // hierarchy's first entity.
            CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph, lHierarchyPath, stageLoadCompleteCallback, null);
        }

        public void stageLoadCompleteCallback(ref EntityBase aFirstEntity, object aUserData)
        {
            iStageHierarchy = aFirstEntity;
            List<EntityBase> lButtonEntities = new List<EntityBase>();

            for (int i = 0; i < CHAR_COUNT; i++)
            {
                lButtonEntities = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_BUTTON_CHAR_BASE + i, ref lButtonEntities);
                // Each lookup in this callback takes the first match and casts it, so each tag
                // must exist in the XML with the expected entity type, or the list index or the
                // cast throws.
                iCharButtons[i] = (EntityPushButton)lButtonEntities[0];
                // Routing button events to this window is what lets reportEvent see presses and
                // clicks.
                iCharButtons[i].EventReportTarget = this;
            }

            // A new global mesh replaces any current one; doBack and doAccept set it back to null
            // when the window closes.
            Globals.CurrentPushButtonMesh = new PushButtonMesh();
            List<PushButtonMesh.Node> lMeshNodes = new List<PushButtonMesh.Node>();
            for (int i = 0; i < CHAR_COUNT; i++)
            {
                lMeshNodes.Add(new PushButtonMesh.Node(iCharButtons[i]));
            }
            // Starting on Emerald matches the doSelectCharacter(0) call at the end of this
            // callback.
            Globals.CurrentPushButtonMesh.CurrentNode = lMeshNodes[0];
            //Emerald:
            lMeshNodes[0].Neighbour_Right = lMeshNodes[1];
            // The links form a two-by-two grid with Emerald and Ruby on top and Sapphire and Amber
            // below. Grid edges, such as left of Emerald, are left unassigned, and there is no
            // wraparound.
            lMeshNodes[0].Neighbour_Below = lMeshNodes[2];
            //Ruby:
            lMeshNodes[1].Neighbour_Left = lMeshNodes[0];
            lMeshNodes[1].Neighbour_Below = lMeshNodes[3];
            //Sapphire:
            lMeshNodes[2].Neighbour_Right = lMeshNodes[3];
            lMeshNodes[2].Neighbour_Above = lMeshNodes[0];
            //Amber:
            lMeshNodes[3].Neighbour_Left = lMeshNodes[2];
            lMeshNodes[3].Neighbour_Above = lMeshNodes[1];

            List<EntityBase> lButtonOutline = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_BUTTON_OUTLINE, ref lButtonOutline);
            iButtonOutline = (EntityScreenQuad)lButtonOutline[0];

            List<EntityBase> lCharNameShadow = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_CHAR_NAME_SHADOW, ref lCharNameShadow);
            iCharNameShadow = (EntityTextItem)lCharNameShadow[0];

            List<EntityBase> lCharName = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_CHAR_NAME, ref lCharName);
            iCharName = (EntityTextItem)lCharName[0];

            List<EntityBase> lSpellNameShadow = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_SPELL_NAME_SHADOW, ref lSpellNameShadow);
            iSpellNameShadow = (EntityTextItem)lSpellNameShadow[0];

            List<EntityBase> lSpellName = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_SPELL_NAME, ref lSpellName);
            iSpellName = (EntityTextItem)lSpellName[0];

            List<EntityBase> lInfoText1Shadow = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_1_SHADOW, ref lInfoText1Shadow);
            iInfoText1Shadow = (EntityTextItem)lInfoText1Shadow[0];
            List<EntityBase> lInfoText1 = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_1, ref lInfoText1);
            iInfoText1 = (EntityTextItem)lInfoText1[0];

            List<EntityBase> lInfoText2Shadow = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_2_SHADOW, ref lInfoText2Shadow);
            iInfoText2Shadow = (EntityTextItem)lInfoText2Shadow[0];
            List<EntityBase> lInfoText2 = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_2, ref lInfoText2);
            iInfoText2 = (EntityTextItem)lInfoText2[0];

            List<EntityBase> lInfoText3Shadow = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_3_SHADOW, ref lInfoText3Shadow);
            iInfoText3Shadow = (EntityTextItem)lInfoText3Shadow[0];
            List<EntityBase> lInfoText3 = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_3, ref lInfoText3);
            iInfoText3 = (EntityTextItem)lInfoText3[0];

            List<EntityBase> lInfoText4Shadow = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_4_SHADOW, ref lInfoText4Shadow);
            iInfoText4Shadow = (EntityTextItem)lInfoText4Shadow[0];
            List<EntityBase> lInfoText4 = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_INFOTEXT_4, ref lInfoText4);
            iInfoText4 = (EntityTextItem)lInfoText4[0];

            // Runs for characters 1 to 3, since icon tag 7480 + i belongs to character i + 1. An
            // icon is hidden when there is no gamer data or no levels remain, and shown otherwise.
            for (int i = 0; i < (CHAR_COUNT - 1); i++)
            {
                List<EntityBase> lLockIcon = new List<EntityBase>(); iStageHierarchy.findDescendantsByUserTag(USERTAG_LOCK_ICON_BASE + i, ref lLockIcon);
                if (MasterGameController.CurrentGamerData == null ||
                    MasterGameController.CurrentGamerData.levelsToCompleteToUnlockCharacter(i + 1) <= 0)
                {
                    lLockIcon[0].Base_Data.Visible = false;   
                }
                else
                {
                    lLockIcon[0].Base_Data.Visible = true;   
                }
            }

            // Fills the outline and all text for Emerald, so the window opens with a complete
            // selection.
            doSelectCharacter(0);
        }

        //================================================================

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            // Only the four character buttons are handled here; each event, handled or not, is
            // also passed on to the base window.
            if (aEntity.Base_Data.UserTag >= USERTAG_BUTTON_CHAR_BASE &&
                aEntity.Base_Data.UserTag < USERTAG_BUTTON_CHAR_BASE + CHAR_COUNT)
            {
                if (aEvent.Type == EventBase.EventType.LButtonPressedEvent)
                {
                    // Tag minus base gives the index, e.g. tag 7343 selects Amber (3).
                    doSelectCharacter(aEntity.Base_Data.UserTag - USERTAG_BUTTON_CHAR_BASE);
                }
                else if (aEvent.Type == EventBase.EventType.ClickEvent)
                {
                    // Accept uses the index stored by the latest press rather than the clicked
                    // tag, and proceeds only when no levels remain. With no gamer data the count
                    // stays 0, so every character is accepted.
                    int lLvlsToUnlockChar = 0;
                    if (MasterGameController.CurrentGamerData != null)
                        lLvlsToUnlockChar = MasterGameController.CurrentGamerData.levelsToCompleteToUnlockCharacter(iSelectedCharacterIdx);
                    if (lLvlsToUnlockChar == 0)
                    {
                        doAccept();
                    }
                }
                else if (aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
                {
                    // A right-button release on any character button closes the window as a
                    // cancel.
                    doBack();
                }
            }

            base.reportEvent(aEntity, aEvent);
        }

        private void doBack()
        {
            // Cancel path: flags the hierarchy for deletion and clears the global mesh, whose
            // nodes refer to this window's buttons, before reporting cancel with no data.
            iStageHierarchy.flagForDelete();
            Globals.CurrentPushButtonMesh = null;
            iExitCallback(WindowBase.Window_Response_Enum.Window_Response_Cancel, null);
        }

        private void doAccept()
        {
            iStageHierarchy.flagForDelete();
            Globals.CurrentPushButtonMesh = null;
            // The callback receives the selected character index as its data, e.g. 2 for Sapphire.
            iExitCallback(WindowBase.Window_Response_Enum.Window_Response_OK, iSelectedCharacterIdx);
        }

        private void doSelectCharacter(int aCharIdx)
        {
            iSelectedCharacterIdx = aCharIdx;

            // The outline frames the chosen button from 5 pixels left of and 6 above the button's
            // position, and is flagged for rebuild after the move.
            iButtonOutline.Data.ScreenQuad.Position.set(new Microsoft.Xna.Framework.Vector2(iCharButtons[aCharIdx].Data.ScreenQuad.Position.X - 5,
                                                                                           iCharButtons[aCharIdx].Data.ScreenQuad.Position.Y - 6));
            iButtonOutline.Data.ScreenQuad.flagForRebuild();

            iCharNameShadow.Data.Text = iCharNames[aCharIdx];
            iCharName.Data.Text = iCharNameShadow.Data.Text;

            // With no gamer data the count stays 0, and full details are shown for every
            // character.
            int lLvlsToUnlockChar = 0;
            if (MasterGameController.CurrentGamerData != null)
                lLvlsToUnlockChar = MasterGameController.CurrentGamerData.levelsToCompleteToUnlockCharacter(aCharIdx);
            if (lLvlsToUnlockChar == 0)
            {
                iSpellNameShadow.Data.Text = iSpellNames[aCharIdx];
                iInfoText1Shadow.Data.Text = iInfoText[aCharIdx, 0];
                iInfoText2Shadow.Data.Text = iInfoText[aCharIdx, 1];
                iInfoText3Shadow.Data.Text = iInfoText[aCharIdx, 2];
                iInfoText4Shadow.Data.Text = iInfoText[aCharIdx, 3];
            }
            else
            {
                // Locked characters show a question mark as the spell and the locked lines. E.g. 3
                // remaining levels makes the fourth line "3 more levels.", while 1 gives the
                // singular "one more level.".
                iSpellNameShadow.Data.Text = "?";
                iInfoText1Shadow.Data.Text = iInfoTextNotAvailable[0];
                iInfoText2Shadow.Data.Text = iInfoTextNotAvailable[1];
                iInfoText3Shadow.Data.Text = iInfoTextNotAvailable[2];

                if (lLvlsToUnlockChar == 1)
                {
                    iInfoText4Shadow.Data.Text = "one more level.";
                }
                else
                {
                    iInfoText4Shadow.Data.Text = lLvlsToUnlockChar.ToString() + " more levels.";
                }
            }
            // Copying from the shadows here covers both branches above in one place.
            iSpellName.Data.Text = iSpellNameShadow.Data.Text;
            iInfoText1.Data.Text = iInfoText1Shadow.Data.Text;
            iInfoText2.Data.Text = iInfoText2Shadow.Data.Text;
            iInfoText3.Data.Text = iInfoText3Shadow.Data.Text;
            iInfoText4.Data.Text = iInfoText4Shadow.Data.Text;
        }
    }
}
