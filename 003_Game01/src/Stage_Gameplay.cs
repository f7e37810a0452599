/*
 * Loads the shared gameplay scene and then one level at a time, and routes the player through the
 * character select, level start, pause, level end and storyline windows. The constructor starts an
 * asynchronous load of the common objects. Its callback resets them and calls startLevel, which
 * loads the level file under a rotated pivot. The level callback builds the dynamic group and
 * camera, pauses gameplay and opens the windows; only the level start OK resumes play. Restart,
 * retry, next level and exit all return to startLevel or doExit, which share the event queues, the
 * pause flags and the motion pause counter.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;

using Microsoft.Xna.Framework.GamerServices;


namespace Game_01
{
	internal partial class Stage_Gameplay : IEntityEventReportTarget
	{
#region Definitions

		/// <summary>
		/// Scene-graph labels. Unlike the user tags below, these are strings.
		/// </summary>
		private const string LABEL_CANNON                          = "Ball Launcher";
		private const string LABEL_LAUNCH_ORIGIN_ANCHOR            = "Launch Origin Anchor";
		private const string LABEL_LAUNCH_ORIGIN                   = "Launch Origin";
		private const string LABEL_CLICK_ZONE                      = "Click Zone";
		private const string LABEL_DEADZONE_GEOM                   = "Deadzone Geom";

		/// <summary>
		/// Integer user tags that pick out entities in the loaded scene graph. Base tags are offset
		/// by an index, as the character pictures are found with USERTAG_CHAR_PICS_BASE + index.
		/// </summary>
		private const int    USERTAG_GREEN_PEG                     = 1001;
		private const int    USERTAG_YELLOW_PEG                    = 1002;
		private const int    USERTAG_BUMPER                        = 1003;
		private const int    USERTAG_BLACK_PEG                     = 1004;
		private const int    USERTAG_BIG_BUMPER                    = 1006;
		private const int    USERTAG_CRAZYMODE_GROUP               = 1007;
		private const int    USERTAG_BONUSBUBBLE                   = 1008;
		private const int    USERTAG_GREEN_BLOCK                   = 1701;
		private const int    USERTAG_PADDLE                        = 22940;
		private const int    USERTAG_CONSEC_HIT_BAR                = 62587;

		private const int    USERTAG_LEVELNAME                     = 56715;

		private const int    USERTAG_MENU_BUTTON                   = 4001;
		private const int    USERTAG_EXCELLENT                     = 4002;
		private const int    USERTAG_REVERSION_SPELL               = 4003;
		private const int    USERTAG_FREE_BALL                     = 4004;
		private const int    USERTAG_REINCARNATION_SPELL           = 4005;
		private const int    USERTAG_COMBO_BONUS                   = 4006;
		private const int    USERTAG_TELEPORT_SPELL                = 4007;
		private const int    USERTAG_CONSEC_HIT_COUNTER            = 4010;
		private const int    USERTAG_BALL_COUNTER                  = 4011;
		private const int    USERTAG_MULTIPLIER                    = 4012;
		private const int    USERTAG_SCORE_BOARD                   = 4013;
		private const int    USERTAG_SECONDARY_SCORE_BOARD         = 4014; 
		private const int    USERTAG_LEVEL_NAME                    = 4015;
		private const int    USERTAG_MAGIC_SPELL                   = 4016;
		private const int    USERTAG_BONUS_VALUE                   = 4030;
		private const int    USERTAG_BONUS_VALUE_SHADOW            = 4031;
		private const int    USERTAG_COSMIC_TRANCE                 = 4817;
		private const int    USERTAG_MEDALLION                     = 5070;
		private const int    USERTAG_GAME_MESSAGE                  = 5300;
		private const int    USERTAG_GAME_MESSAGE_SHADOW           = 5301;
		private const int    USERTAG_REALMNAME_LARGE               = 1100;
		private const int    USERTAG_FREE_BALL_BUCKET              = 1020;
		private const int    USERTAG_GROUP_HUD                     = 8000;
		                                                           
		private const int    USERTAG_MULTIPLIER_ICON_BASE          = 9060;
		private const int    USERTAG_MULTIPLIER_LARGE_ICON_BASE    = 9100;
		private const int    USERTAG_MULTIPLIER_LARGE_TEXT         = 9110;
		private const int    USERTAG_SENSOR                        = 10200;
		private const int    USERTAG_PEG_POP_EMITTER               = 10300;
		private const int    USERTAG_DEFAULT_BALL_LAUNCH_ANCHOR    = 6671;
		private const int    USERTAG_CUSTOM_BALL_LAUNCH_ANCHOR     = 6670;
		private const int    USERTAG_MULTIPLIER_COLOUR_BAR         = 1090;

		/// <summary>
		/// The four character pictures use this value plus 0 to 3, so tags 45600 to 45603 must each
		/// match at least one entity in the scene.
		/// </summary>
		private const int    USERTAG_CHAR_PICS_BASE                = 45600;

		private const int    USERTAG_PLACEHOLDER_BUBBLE_SMALL      = 4560;
		private const int    USERTAG_PLACEHOLDER_BUBBLE_MEDIUM     = 4561;
		private const int    USERTAG_PLACEHOLDER_BUBBLE_LARGE      = 4562;

		private const int    USERTAG_BUBBLE_SMALL                  = 4570;
		private const int    USERTAG_BUBBLE_MEDIUM                 = 4571;
		private const int    USERTAG_BUBBLE_LARGE                  = 4572;
		
		private const int    USERTAG_MAGIC_LETTER_M                = 8890;
		private const int    USERTAG_MAGIC_LETTER_A                = 8891;
		private const int    USERTAG_MAGIC_LETTER_G                = 8892;
		private const int    USERTAG_MAGIC_LETTER_I                = 8893;
		private const int    USERTAG_MAGIC_LETTER_C                = 8894;
		
		private const float  PEG_MODEL_SCALE                       = 0.37f;

		private const float  INITIAL_CAMERA_SEQUENCE_DURATION      = 1.3f;

		private const int    LEVEL_NAME_SHOW_DURATION              = 2000;

		private const int    DEAD_PEG_REMOVAL_RATE                 = 120;
		private const int    DEAD_PEG_REVIVAL_INITIAL_PAUSE        = 2000;
		private const int    DEAD_PEG_REVIVAL_RATE                 = 120;

		private const int    FREE_BALL_PRESENTATION_DURATION       = 2750;

		private const int    MEDALLION_SPIN_DURATION               = 500;
		private const float  MEDALLION_SPIN_COUNT                  = 1.0f;

		private const int    MULTIPLIER_PRESENTATION_DURATION      = 1000;

		private const int    CANNONBALL_ZOOM_IN_DURATION           = 600;
		private const int    CANNONBALL_ZOOM_DURATION              = 150;
		private const int    CANNONBALL_ZOOM_OUT_DURATION          = 600;
		private const int    CANNONBALL_CANCELLATION_DURATION      = 3000;
		private const float  SLOWMO_SPEED_FACTOR                   = 0.065f;

		private const int    GHOST_BALL_LIFESPAN                   = 2000;
		private const int    MAGIC_SPELL_IN_DURATION               = 1000;
		private const int    MAGIC_SPELL_OUT_DURATION              = 1000;
		private const int    MULTIBALL_COUNT                       = 5;
		private const int    MULTIBALL_INTERVAL                    = 250;
		private const int    EXPLOSION_MAGIC_SPELL_DURATION        = 3000;

		private const int    BONUSBUBBLEDROP_INTERVAL              = 1000;

		private const int    TELEPORT_DURATION                     = 3000;
		private const int    MAGIC_BUMPER_SLIDE_DURATION           = 2000;
#endregion
#region Construction

		/// <summary>
		/// The start level number is passed as user data to the common-object load, so no level is
		/// started until that callback runs.
		/// </summary>
		public Stage_Gameplay(MasterGameController.StageExitCallbackType aStageExitCallback,
		                      int                                        aStartLevelNumber)
		{
			iStageExitCallback = aStageExitCallback;

			// Gameplay starts fully faded, and pausing stays blocked until a window callback
			// allows it again.
			CoreController.FadeFactor = 0.0f;

			iAllowPauseWindow = false;

			MasterGameController.Audio.Music_Menus.stop();

			// A separate event manager for ghost ball events. It is added to the shared
			// ManagedEventManagers list here and must be removed again in doExit.
			iGhostBallEventManager = new EventManager();
			EventManager.ManagedEventManagers.Add(iGhostBallEventManager);

			string lPath = Globals.SceneGraphPath + "Common Gameplay Objects.xml";

			CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph,
			                                     lPath,
			                                     commonGameplayObjectsLoadCompleteCB,
			                                     aStartLevelNumber);
		}

		/// <summary>
		/// Runs once the common objects have loaded. The shared objects must be initialised before
		/// startLevel, because prepareCommonObjectsForNewLevel dereferences fields such as
		/// iLevelName and iCounter_Balls without null checks.
		/// </summary>
		public void commonGameplayObjectsLoadCompleteCB(ref EntityBase aFirstEntity, object aUserData)
		{
			iCommonObjects = aFirstEntity;

			initialiseCommonGameObjects();

			CoreController.ForceGameWindowBorders = true;

			// Unboxes the int that the constructor passed as user data. A different type here
			// would throw InvalidCastException.
			int lStartLevelNo = (int)aUserData;

			// In trial mode any start level above 4 is clamped. For example, level 9 becomes 4,
			// while level 3 is left as it is.
			if (Guide.IsTrialMode &&
			    (lStartLevelNo > 4))     // For the trial reduce to a minimum
			{
			   lStartLevelNo = 4;
			}

			startLevel(lStartLevelNo, true);
		}

		/// <summary>
		/// Resets the shared HUD, counters and flags so that a new or retried level starts clean.
		/// It runs before the old level pivot is deleted and before the new level file is loaded.
		/// </summary>
		private void prepareCommonObjectsForNewLevel(int aLevelNumber)
		{
			GameplayFloatingTextItem.disposeAll();

			// Sets the presence of every signed-in gamer to the level being played.
			foreach (SignedInGamer lSignedInGamer in Gamer.SignedInGamers)
			{
				lSignedInGamer.Presence.PresenceMode  = GamerPresenceMode.CustomizingPlayer;
				lSignedInGamer.Presence.PresenceValue = aLevelNumber;
			}

			iTeleportMode                       = false;
			iCannonballAlreadyTeleported      = false;

			if (iGameMessageShadow != null)
			{
				iGameMessageShadow.Base_Data.Visible = false;
			}

			if (iGameMessage != null)
			{
				iGameMessage.Base_Data.Visible = false;
			}

			iMagicBumpersActivated = false;

			stopBonusBubbleDropSequence();

			hideBigBumpers();

			if (iCrazyModeGroup != null)
			{
				iCrazyModeGroup.setVisible(false, true);
			}

			// Clears any pause nesting left from the previous level. Without this, pauseMotion
			// would skip setting the global pause flags if the counter stayed above zero.
			iMotionPausedRefCounter = 0;

			// Levels are grouped eight to a world. Level 10 gives (int)(9 / 8.0) + 1 = 2 and 9 % 8
			// + 1 = 2, so it reads "LEVEL 2-2". Level 8 gives 0 + 1 = 1 and 7 + 1 = 8, so it reads
			// "LEVEL 1-8".
			iLevelName.Data.Text              = "LEVEL " +
			                                     ((int)((aLevelNumber - 1) / 8.0f) + 1).ToString() +
			                                     "-" +
			                                     (((aLevelNumber - 1) % 8) + 1).ToString();

			iLevelNameTicker.clearBuffer();
			iMessageTicker.clearBuffer();

			if (iConsecHitBar != null)
			{
				iConsecHitBar.Value               = 0;
			}

			if (iCounter_ConsecutiveHits != null)
			{
				iCounter_ConsecutiveHits.Value = 0;
			}

			if (iLadder_Balls != null)
			{
				iLadder_Balls.Value = 0;
			}
			// Unlike the null-checked counters above, this counter and the medallion, large text,
			// icons and scoreboards below must already exist.
			iCounter_Balls.Value = 0;

			updateMultiplier(false);

			iDeadPegs.Clear();

			if (TeltaNex.Core.Globals.BloomEffect != null)
			{
				TeltaNex.Core.Globals.BloomEffect.CurrentSettingsIndex = 6;
			}
				 
		   iMultiballsRemaining = 0;

			// Only the medallion's first child is hidden, so the medallion needs at least one
			// child.
			iMedallion.Children[0].Base_Data.Visible = false;

			iMultiplierLargeText.Base_Data.Visible = false;
			
			// The loop uses MULTIPLIER_COUNT, so iMultiplierIconsLarge must hold at least four
			// entries or indexing throws.
			for (int lLetterIdx = 0; lLetterIdx < MULTIPLIER_COUNT; lLetterIdx++)
			{
				iMultiplierIconsLarge[lLetterIdx].Base_Data.Visible = false;
			}

			iCounter_SecondaryScoreBoard.Value = 0;
			iCounter_ScoreBoard.Value = 0;

			if (iBonusValue != null)
			{
				iBonusValue.Base_Data.Visible = false;
			}

			if (iBonusValueShadow != null)
			{
				iBonusValueShadow.Base_Data.Visible = false;
			}
			
			// Moves every child of a custom launch anchor back to the default anchor. The loop
			// always takes index 0, so it ends only if addChild detaches each child from its
			// previous parent. Clearing the reference afterwards stops the next level from
			// repeating the move.
			if (iCustomBallLaunchAnchor != null)
			{
				// Transplant all children to the default ball launch anchor
				while (iCustomBallLaunchAnchor.Children.Count > 0)
				{
				   iDefaultBallLaunchAnchor.addChild(iCustomBallLaunchAnchor.Children[0]);
				}

				iCustomBallLaunchAnchor = null;
			}
		}

		/// <summary>
		/// The old level pivot is flagged for deletion before the replacement is made. The camera
		/// rig and dynamic entities sit under the pivot, so they go with it.
		/// </summary>
		private void startLevel(int aLevelNumber, bool aShowLevelStartWindow)
		{
			prepareCommonObjectsForNewLevel(aLevelNumber);

			if (iLevelObjectsPivot != null)
			{
				iLevelObjectsPivot.flagForDelete();
				iLevelObjectsPivot = null;
			}

			// The pivot turns the level by pi about Z, which maps (x, y) to (-x, -y). For example,
			// a point at (3, 2, 0) ends up at (-3, -2, 0).
			iLevelObjectsPivot = new Entity3DTransform();
			// reflect the entire level for gravity reasons
			iLevelObjectsPivot.iTransform.setRotation(new Vector3(0, 0, 1), (float)Math.PI);

			iCurrentLevelNumber = aLevelNumber;

			string lPath = TeltaNex.Core.Globals.SceneGraphPath;

			// The level file comes from the level number map, not from the raw number. Level N
			// uses map entry N - 1, padded to three digits, so a map value of 7 loads "Level -
			// 007.xml". iCurrentLevelNumber must therefore be at least 1.
			lPath = lPath + "Level - " + MasterGameController.sLevelNumberMap[iCurrentLevelNumber - 1].ToString("000") + ".xml";

			CoreController.loadHierarchyFromFile(iLevelObjectsPivot,
			                                     lPath,
			                                     levelObjectsLoadCompleteCallback,
			                                     aShowLevelStartWindow);
		}

		/// <summary>
		/// Runs after the level file has loaded. It attaches the pivot to the scene, builds the
		/// dynamic entity group and camera, then pauses gameplay until the windows finish.
		/// </summary>
		public void levelObjectsLoadCompleteCallback(ref EntityBase aFirstEntity, object aUserData)
		{
			iLevelObjects = aFirstEntity;

			iShowLevelStartWindow = (bool)aUserData;

			Globals.CurrentSceneGraph.addChild(iLevelObjectsPivot);

			// Runtime entities go in their own group under the pivot, so they are deleted with the
			// level.
			iDynamicEntities = new EntityGroup();
			iLevelObjectsPivot.addChild(iDynamicEntities);

			// The default rig is selected first and then replaced by a fresh initial rig that
			// lives under the dynamic entities.
			Globals.CurrentCameraRig = Globals.CurrentSceneGraph.iDefaultCameraRig;

			iInitialCameraRig = new EntityCameraRig();
			iDynamicEntities.addChild(iInitialCameraRig);
			Globals.CurrentCameraRig = iInitialCameraRig;

			constructGhostBall();

			if (Globals.BloomEffect != null)
			{
				Globals.BloomEffect.CurrentSettingsIndex = 6;
			}

			hideBigBumpers();

			if (iCrazyModeGroup != null)
			{
				iCrazyModeGroup.setVisible(false, true);
			}

			// Gameplay stays paused while the character select and level start windows are open.
			// Window_LevelStart_Exit_Callback OK is the only place in this path that unpauses it.
			GameplayPaused = true;

			// Hides the first picture found for each of the four characters. If a tag matches
			// nothing, lCharPics[0] throws ArgumentOutOfRangeException.
			for (int lCharIdx = 0; lCharIdx < 4; lCharIdx++)
			{
				List<EntityBase> lCharPics = new List<EntityBase>();
				Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_CHAR_PICS_BASE + lCharIdx, ref lCharPics);
				lCharPics[0].Base_Data.Visible = false;
			}

			// Auto play skips the window and picks character 0 as if OK had been pressed.
			if (iAutoPlay)
			{
				Window_CharacterSelect_Exit_Callback(WindowBase.Window_Response_Enum.Window_Response_OK, 0);
				return;
			}

			new Window_CharacterSelect(Window_CharacterSelect_Exit_Callback);
		}

		// pegblast
		public void Window_CharacterSelect_Exit_Callback(WindowBase.Window_Response_Enum aResponse, object aUserData)
		{
			// Cancel leaves the stage without an advert. OK takes the selected character index
			// from the user data, so it must be a boxed int.
			if (aResponse == WindowBase.Window_Response_Enum.Window_Response_Cancel)
			{
				doExit(false);
			}
			else if (aResponse == WindowBase.Window_Response_Enum.Window_Response_OK)
			{
				iCharacterIdx = (int)aUserData;

				// On a retry the level start window is skipped and OK is simulated directly with
				// null user data.
				if (iShowLevelStartWindow)
				   new Window_LevelStart(Window_LevelStart_Exit_Callback,
				                         iCurrentLevelNumber);
				else
				{
					Window_LevelStart_Exit_Callback(WindowBase.Window_Response_Enum.Window_Response_OK, null);
				}
			}
		}

		// pegblast
		public void Window_LevelStart_Exit_Callback(WindowBase.Window_Response_Enum aResponse, object aUserData)
		{
			// Cancelling the level start window goes back to character selection. OK resumes play,
			// then sets up the gameplay objects and starts the camera sequence.
			if (aResponse == WindowBase.Window_Response_Enum.Window_Response_Cancel)
			{
				new Window_CharacterSelect(Window_CharacterSelect_Exit_Callback);
			}
			else if (aResponse == WindowBase.Window_Response_Enum.Window_Response_OK)
			{
				GameplayPaused = false;
				initialiseGameplayObjects();
				startInitialCameraSequence();
			}
		}

		public void Window_LevelEnd_Exit_Callback(WindowBase.Window_Response_Enum aResponse, object aUserData)
		{
			// Returning to the main menu shows an advert only when quick play and trial mode are
			// both on.
			if (aResponse == WindowBase.Window_Response_Enum.Window_Response_MainMenu)
			{
				if (MasterGameController.QuickPlayMode &&
				    Guide.IsTrialMode)
				{
					doExit(true);			// Show advert
				}
				else
				{
					doExit(false);			// Don't show advert
				}
			}
			else if (aResponse == WindowBase.Window_Response_Enum.Window_Response_Retry)
			{
				startLevel(iCurrentLevelNumber, false);
			}
			else if (aResponse == WindowBase.Window_Response_Enum.Window_Response_NextLevel)
			{
				// In trial mode the next level is never loaded; the stage exits and the advert is
				// shown instead.
				if (Guide.IsTrialMode)
				{
					doExit(true);			// Show advert
				}
				else
				{
					startLevel(iCurrentLevelNumber + 1, true);
				}
			}
		}

		/// <summary>
		/// Replays the current level without the level start window. Both event queues are cleared
		/// first, so events queued for the old level don't fire into the new one.
		/// </summary>
		private void doRestart()
		{
			GameplayPaused = false;

			MasterGameController.Audio.Music_Gameplay_01.stop();
			MasterGameController.Audio.Music_BonusMode.stop();

			Globals.EventManager.clearEventQueue();
			iGhostBallEventManager.clearEventQueue();

			startLevel(iCurrentLevelNumber, false);
		}

		/// <summary>
		/// Ends the stage. It stops music, clears the queues, takes the ghost ball manager out of
		/// the shared list and flags every loaded hierarchy for deletion. The exit callback runs
		/// last, after the tickers are disposed.
		/// </summary>
		private void doExit(bool aShowAdvert)
		{
			GameplayPaused = false;

			MasterGameController.Audio.Music_Gameplay_01.stop();
			MasterGameController.Audio.Music_BonusMode.stop();

			Globals.EventManager.clearEventQueue();
			iGhostBallEventManager.clearEventQueue();

			// After this the ghost ball manager is null, so doRestart or anything else using it
			// must not run after doExit.
			EventManager.ManagedEventManagers.Remove(iGhostBallEventManager);
			iGhostBallEventManager = null;

			// All four of these must be set, so doExit assumes both the common objects and a level
			// have loaded.
			iLevelObjects.flagForDelete();
			iCommonObjects.flagForDelete();
			iDynamicEntities.flagForDelete();
			iLevelObjectsPivot.flagForDelete();

			iLevelNameTicker.dispose();

			iMessageTicker.dispose();

			// The flag tells the exit callback whether to show an advert.
			iStageExitCallback(aShowAdvert);
		}

		/// <summary>
		/// Closes the pause window. It always unpauses gameplay and allows pausing again, then acts
		/// on the response.
		/// </summary>
		public void Window_LevelPaused_Exit_Callback(WindowBase.Window_Response_Enum aResponse, object aUserData)
		{
			GameplayPaused = false;

			// Hides the first two free ball particle children, but only when there are at least
			// two of them.
			if (iFreeBallParticles != null &&
			    iFreeBallParticles.Children.Count > 1)
			{
				iFreeBallParticles.Children[0].Base_Data.Visible = false;
				iFreeBallParticles.Children[1].Base_Data.Visible = false;
			}


			// Re-enabled here because showPauseWindow cleared the flag, so only one pause window
			// can be open at a time.
			iAllowPauseWindow = true;

			switch (aResponse)
			{
				case WindowBase.Window_Response_Enum.Window_Response_OK:
					// The cursor comes back only if the cannon was waiting for a shot.
					if (iCannonReadyForLaunch)
						Globals.MouseInputHandler.CursorVisible = true;
					break;
				case WindowBase.Window_Response_Enum.Window_Response_Retry:
					doRestart();
					break;
				case WindowBase.Window_Response_Enum.Window_Response_MainMenu:
					doExit(false);
					break;
				default:
					break;
			}
		}

		private void showStorylineWindow(int                                        aStorylineIdx,
			                              WindowBase.WindowExitCallbackType aCallback)
		{
			// Storyline windows pause play and block the pause window, and they hide the cursor.
			// The given callback is responsible for undoing this.
			GameplayPaused             = true;
			iAllowPauseWindow = false;

			Globals.MouseInputHandler.CursorVisible = false;

			new Window_Storyline(aCallback, aStorylineIdx);
		}

		private void showPauseWindow(bool aAllowRestart)
		{
			// The flag stops a second pause window from opening while one is open or before play
			// has begun.
			if (iAllowPauseWindow == true)
			{
				GameplayPaused = true;
				iAllowPauseWindow = false;

				Globals.MouseInputHandler.CursorVisible = false;

				new Window_LevelPaused(Window_LevelPaused_Exit_Callback, aAllowRestart);
			}
		}
		
	  
		public void requestGameplayPause()
		{
		   // Pause requests are ignored during auto play. Otherwise the pause window allows
		   // restart.
		   if (iAutoPlay)
		      return;

		   showPauseWindow(true);
		}
#endregion
#region Fields

		private bool                     iCommonObjectsPaused;

		private EntityBase               iCommonObjects;
		private EntityBase               iLevelObjects;
		private Entity3DTransform        iLevelObjectsPivot;
		private EntityCameraRig          iInitialCameraRig;

		private GameplayMessageTicker    iLevelNameTicker = new GameplayMessageTicker();
		private GameplayMessageTicker    iMessageTicker = new GameplayMessageTicker();

		private EntityScreenQuad         iMessage_Realm_Name;

		/// <summary>
		/// Stays at -1 until startLevel runs.
		/// </summary>
		private int                      iCurrentLevelNumber = -1;

		private MasterGameController.StageExitCallbackType
		                                 iStageExitCallback;

		private bool                     iPaddleHidden = false;
		private float                    iPaddleStartY = 0.0f;

		/// <summary>
		/// False until the first pause window closes, so pausing is not possible during level
		/// setup.
		/// </summary>
		private bool                     iAllowPauseWindow = false;

	   private bool                     iShowLevelStartWindow = true;

		private EventManager             iGhostBallEventManager;

	   private bool                     iAutoPlay = false;
#endregion
#region Gameplay objects

		private EntityStaticModel        iCannon;
		private Entity3DTransform        iDefaultBallLaunchAnchor;
		private Entity3DTransform        iCustomBallLaunchAnchor;
		private Entity3DTransform        iLaunchOriginAnchor;
		private Entity3DTransform        iLaunchOrigin;
		private EntityStaticModel        iClickzone;

		private EntityFarseerGeometry    iDeadzone;

		private EntityScreenQuad         iMessage_Excellent;
		private EntityScreenQuad         iMessage_ReversionSpell;
		private EntityScreenQuad         iMessage_MagicSpell;
		private EntityScreenQuad         iMessage_CosmicTrance;
		private EntityScreenQuad         iMessage_FreeBall;
		private EntityScreenQuad         iMessage_ReincarnationSpell;
		private EntityScreenQuad         iMessage_TeleportSpell;
		private EntityScreenQuad         iMessage_ComboBonus;

		private EntityFarseerGeometry    iFreeBallBucket;

		private EntityGroup              iGroupHUD;
		private Entity3DTransform        iMedallion;
		private EntityScreenQuad         iMultiplierLargeText;

		private EntityTextItem           iGameMessage;
		private EntityTextItem           iGameMessageShadow;

		private EntityTextItem           iBonusValue;
		private EntityTextItem           iBonusValueShadow;

		private EntityGroup              iCrazyModeGroup;

		private EntityFarseerGeometry    iPaddle;

		private GameplayConsecHitBar     iConsecHitBar;

		private EntityTextItem           iLevelName;

		private EntityGroup              iDynamicEntities;

		private List<EntityScreenQuad>   iMultiplierIcons =
		                                 new List<EntityScreenQuad>();
		private List<EntityScreenQuad>   iMultiplierIconsLarge =
		                                 new List<EntityScreenQuad>();

		private EntityCameraRig          iZoomToCameraRig;

		private GameplayCounterText      iCounter_ConsecutiveHits;

		private GameplayCounterScreenQuads
		                                 iLadder_Balls;
		private EntityScreenQuad         iColourBar;

		private GameplayCounterText      iCounter_ScoreBoard;
      private GameplayCounterText      iCounter_SecondaryScoreBoard;
		private GameplayCounterText      iCounter_Multiplier;
		private GameplayCounterText      iCounter_Balls;

		private int                      iCurrentMultiplierIdx;

		private int                      iYellowPegsRemaining;
		private EntityFarseerGeometry    iFinalYellowPegSensor;
      private bool                     iShown2RemainingOrbsMessage;
      private bool                     iShown1RemainingOrbMessage;
		private long                     iLastGreenBlockCollisionFrame;
		private EntityFarseerGeometry    iLastGreenBlockCollided;

		private EntityFarseerBody        iGhostBall;
		private Entity3DTransform        iGhostTransform;
		/// <summary>
		/// Cleared at the start of each level.
		/// </summary>
		private List<EntityBase>         iDeadPegs                     = new List<EntityBase>();
		private Vector3                  iLatestClickZoneIntersectionPosition
		                                                               = new Vector3(0.0f, 0.0f, 0.0f);

		private EntityRibbon             iGhostRibbon;

	   private int                      iGhostBallPegCollisionCount;
		private bool                     iGhostBallReadyToLaunch       = true;
		private bool                     iGhostBallAllowed             = true;

		/// <summary>
		/// Starts true but is reset to false for every level in prepareCommonObjectsForNewLevel.
		/// </summary>
		private bool                     iTeleportMode                 = true;

#endregion


		/// <summary>
		/// Consecutive-hit thresholds that pair by number with BONUS_VALUE_1 to BONUS_VALUE_4. For
		/// example, the first threshold is 15 hits and its value is 50000.
		/// </summary>
		private int                     CONSECUTIVE_HITS_FOR_BONUS_1 = 15;
		private int                     CONSECUTIVE_HITS_FOR_BONUS_2 = 30;
		private int                     CONSECUTIVE_HITS_FOR_BONUS_3 = 40;
		private int                     CONSECUTIVE_HITS_FOR_BONUS_4 = 50;

		private int                     BONUS_VALUE_1                = 50000;
		private int                     BONUS_VALUE_2                = 100000;
		private int                     BONUS_VALUE_3                = 200000;
		private int                     BONUS_VALUE_4                = 500000;


		private int                     GREEN_PEG_POINTS             = 100;
		private int                     YELLOW_PEG_POINTS            = 1000;
		private int                     BLUE_PEG_POINTS              = 100;
		private int                     BUMPER_POINTS                = 10;

		private int                     PEG_IMPULSE                  = 100;
		private int                     BLOCK_IMPULSE                = 135;
		private int                     BUMPER_IMPULSE               = 175;
		private int                     PADDLE_IMPULSE               = 175;
		private int                     BONUSBUBBLE_IMPULSE          = 100;

		/// <summary>
		/// Holds four values, which matches MULTIPLIER_COUNT. Loops over the multiplier icons use
		/// the count, so the two must stay in step.
		/// </summary>
		private int[]                   iMultiplierValues            = { 1, 5, 10, 25 };
		private int                     MULTIPLIER_COUNT             = 4;

		private Random                  iRandom                      = new Random();

		private string[]                iPegColourModels             = { 
		                                                                 "Models/Peg_Blue",
		                                                                 "Models/Peg_Yellow",
		                                                                 "Models/Peg_Black",
		                                                                 "Models/Peg_Blue2",
		                                                                 "Models/Peg_Orange"
		                                                               };

		// effects
		private EntityGroup             iFreeBallParticles           = new EntityGroup();
		private EntityGroup             iBigExplosionParticles       = new EntityGroup();
		private Entity3DTransform       iMagicExplosionParticles     = new Entity3DTransform();

		private List<EntityParticleEmitter_Data> iPegColourGlowParticles
		                                                             = new List<EntityParticleEmitter_Data>();

		private EntityParticleEmitter_Data
		                                iSmallFlameData;
#region Bonus Bubble stuff


		private bool                    iShownMagicBall;

		private EntityGroup             iMagicBumpers;
		private int                     iMultiballsRemaining;

		private float                   CANNONBALL_RADIUS             = 1.0f;
		private int                     MAGIC_BUMPER_IMPULSE          = 175;


		private bool                    iCannonballIsAlive;
#endregion



		private int                     iMagicLetterHitCount;
		private int                     iCharacterIdx;
		private string[]                iCharNames =  { "Emerald",  "Ruby",  "Sapphire",  "Amber" };

#region teleportation spell

		private bool                    iCannonballAlreadyTeleported;

		private EntityParticleEmitter_Data
		                                iBonusBubblePopData;

#endregion

		private EntityParticleEmitter_Data
		                                iOrbExplosionData;

		private EntityParticleEmitter_Data
		                                iOrbShardData_Yellow;

		private EntityParticleEmitter_Data
		                                iOrbShardData_Red;

		private EntityParticleEmitter_Data
		                                iOrbShardData_Blue;

		private EntityParticleEmitter_Data
		                                iOrbGlowData_Green;

		private EntityParticleEmitter_Data
		                                iOrbGlowData_Yellow;

		private EntityParticleEmitter_Data
		                                iOrbGlowData_Black;

		private EntityParticleEmitter_Data
		                                iOrbGlowData_Blue;

		private EntityParticleEmitter_Data
		                                iOrbGlowData_Red;

		private bool                    iCannonballZoomInProgress;

#region Cosmic trance / slowmo75 spell

		private ValueModifier           iSlowMoModifier;

		private bool                    iCannonballZoomSequenceCancelled;
#endregion

#region multi_ball spell

		private bool                    iMultiballInProgress;

		private int                     iMultiballsLaunched;

		private bool                    iExplosionInProgress;


		private Vector3                 iMagicSpellStartCannonballPos = new Vector3();

#endregion

		private bool                    iDroppingBonusBubbles;
		
		private bool                    iTeleporting;
		private Entity3DTransform       iTeleportSwirl;
		
		private bool                    iMagicBumpersActivated;

		private bool                    iAllowCannonballZoomSequence = true;

	   /// <summary>
	   /// Counts nested pauseMotion calls. It is reset to 0 for each new level.
	   /// </summary>
	   private int                     iMotionPausedRefCounter = 0;
	   private bool                    iGameplayPaused = false;

		private bool                    iCannonReadyForLaunch = false;

		/// <summary>
		/// Setting this enables or disables the whole common object hierarchy. iCommonObjects is
		/// dereferenced, so it can only be set after the common objects have loaded.
		/// </summary>
		public bool CommonObjectsPaused
		{
			get { return iCommonObjectsPaused; }
			set 
			{
				iCommonObjects.setEnabled(!value, true);
				iCommonObjectsPaused = value;
			}
		}

		/// <summary>
		/// Nestable motion pause. Only the call that takes the counter from 0 to 1 sets the
		/// physics, spline walker and transform pause flags; later calls only increment the count.
		/// </summary>
		public void pauseMotion()
		{
		   if (iMotionPausedRefCounter == 0)
			{
				Globals.PhysicsSimulatorPaused = true;
				EntitySplineWalker.AllPaused   = true;
				Entity3DTransform.AllPaused    = true;
			}

			iMotionPausedRefCounter ++;
		}
	}


}
