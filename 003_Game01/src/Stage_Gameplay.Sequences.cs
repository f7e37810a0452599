/*
 * Runs the timed sequences of a pinball-style stage: bumper, paddle, sensor and ball-catcher
 * collision responses, the opening camera sweep and level title, the peg removal and revival
 * sequences, the free ball award, the multiplier medallion, on-screen messages and level end. Most
 * sequences are chains in which a start method sets up visuals or pauses and then schedules an
 * EventTimerExpiry on Globals.EventManager whose callback runs the next step. Peg removal and
 * revival each reschedule their own callback once per dead peg until iDeadPegs is empty, then run
 * their end step. The opening chain is startInitialCameraSequence, then endInitialCameraSequence
 * when the camera arrives, then LevelNameTimeoutCallback, which unpauses play. State is shared
 * through this partial class's fields: the score counters, iDeadPegs, iYellowPegsRemaining and the
 * pause flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;

namespace Game_01
{
    partial class Stage_Gameplay : IEntityEventReportTarget
    {
        #region Common Collision Behaviour
        /// <summary>
        /// Gives a bumper hit a squash animation, a rebound impulse, and for cannonballs and
        /// multiballs the bumper points, a popup and an optional sound. EntityA must be the bumper
        /// geometry and EntityB the ball geometry, each parented by an EntityFarseerBody, with the
        /// bumper body under an Entity3DTransform; otherwise the casts throw.
        /// </summary>
        void applyCommonBumperCollisionBehaviour(EventGeometryCollision aEvent, float aImpulse, Boolean aPlayDefaultSound)
        {
            // Common bumper fX
            EntityFarseerBody lBumper = (EntityFarseerBody)aEvent.EntityA.Parent;
            EntityFarseerBody lBody = (EntityFarseerBody)aEvent.EntityB.Parent;
            Entity3DTransform lBumperPivot = (Entity3DTransform)lBumper.Parent;
            // X and Y get a sine wave and Z a square wave, and the pivot plays them for
            // MULTIBALL_INTERVAL.
            Wave3 lBumperScaleWave = new Wave3();
            lBumperScaleWave.X = new Wave(Wave.WaveformType.SinWaveformType, 2.5, 0.075, 0.5, 1.0);
            lBumperScaleWave.Y = new Wave(Wave.WaveformType.SinWaveformType, 2.5, 0.075, 0.5, 1.0);
            lBumperScaleWave.Z = new Wave(Wave.WaveformType.SquareWaveformType, 0.5, 0.0, 0.5, 1.0);
            lBumperPivot.triggerScaleModifier(lBumperScaleWave, MULTIBALL_INTERVAL);

            // Common fX terminates here.

            // Apply force
            Matrix lWorldTransform = lBumper.getWorldTransform();
            Vector2 lForce = new Vector2();
            // The rebound points from the bumper centre to the ball. For example, a bumper at
            // (0,0) and a ball at (3,4) give (3,4), which normalizes to (0.6,0.8) and is then
            // scaled by aImpulse.
            lForce.X = lBody.Transform.Position.X - lWorldTransform.Translation.X;
            lForce.Y = lBody.Transform.Position.Y - lWorldTransform.Translation.Y;
            lForce.Normalize();
            lForce *= aImpulse;
            Vector2 lPosition = lBody.Data.Body.Position;
            // Clearing the body's motion first makes the impulse alone set the rebound speed. The
            // saved position is written back so the ball stays at the contact point.
            lBody.Data.Body.ResetDynamics();
            lBody.Data.Body.Position = lPosition;
            lBody.Data.Body.ApplyImpulse(lForce);

            // Additional points for balls
            if (((UserDataBase)(aEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                ((UserDataBase)(aEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.MultiballUserDataType)
            {
                // Big bumpers still rebound the ball and play the sound, but they add no points
                // and show no popup.
                if (aEvent.EntityA.Base_Data.UserTag != USERTAG_BIG_BUMPER)
                {
                    // The scoreboard gets multipliedPoints(BUMPER_POINTS). The popup text is built
                    // separately from BUMPER_POINTS, the hit count and the multiplier.
                    iCounter_SecondaryScoreBoard.Value += multipliedPoints(BUMPER_POINTS);
                    int lHitCount = iCounter_ConsecutiveHits.Value;
                    // A hit count of 0 shows as 1, so the first hit of a shot reads as
                    // BUMPER_POINTS x multiplier and not 0.
                    if (lHitCount == 0) lHitCount = 1;
                    String lPopupMessageStr = Utils.numberToString(BUMPER_POINTS * lHitCount) + " x " + iCounter_Multiplier.Value.ToString();
                    new GameplayFloatingTextItem(lPopupMessageStr, lBody.Transform.Position, iGroupHUD, Color.White, 1500);
                }

                if (aPlayDefaultSound) MasterGameController.Audio.Sfx_HitBumper.play();
            }
        }
        #endregion

        #region CustomsensorHandlers
        /// <summary>
        /// Handles a ball entering the ball catcher, and may award a free ball. Geometry with no
        /// UserData is ignored.
        /// </summary>
        void handleFreeBallBucketEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lEvent = aEvent as EventGeometryCollision;
                if(lEvent.EntityB.UserData == null)
                    return;
                // On level 1 the hint text appears on every qualifying catch, ghost ball included,
                // and removes itself after 8000.
                if (iCurrentLevelNumber == 1)
                {
                    EntityTextItem lMessage = new EntityTextItem();
                    lMessage.Data.Text = "If your ball lands in the ball catcher you get a free ball.";
                    lMessage.Data.FontName = "Fonts/Candara_Med";
                    lMessage.Data.ScreenQuad.Position.X = 400f;
                    lMessage.Data.ScreenQuad.Position.Y = 525f;
                    lMessage.Data.ScreenQuad.flagForRebuild();
                    lMessage.Base_Data.LifeTimeRemaining = 8000f;
                    iDynamicEntities.addChild(lMessage);
                }

                // A cannonball is destroyed, and a multiball lowers the count of live multiballs
                // and has its body flagged for deletion.
                if (((UserDataBase)(lEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.CannonballUserDataType)
                {
                    destroyCannonBall(lEvent.EntityB);
                }
                else if (((UserDataBase)(lEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    // The ghost ball is frozen, and the early return skips the free ball check
                    // below.
                    freezeGhostBall();
                    return;
                }
                else if (((UserDataBase)(lEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    iMultiballsRemaining--;
                    lEvent.EntityB.Parent.flagForDelete();
                }
                // A free ball is awarded only once no multiballs remain and the cannonball is
                // gone. A catch while other balls are still in play does not trigger the sequence.
                if(iMultiballsRemaining == 0 && 
                   iCannonballIsAlive == false)
                   startFreeBallSequence();
            }
        }

        void handleSensorEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lEvent = aEvent as EventGeometryCollision;
                if(lEvent.EntityB.UserData == null)
                    return;
                if (((UserDataBase)(lEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)(lEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    // Only balls that carry a descendant named "Rig" start the zoom; balls without
                    // one pass through the sensor with no effect.
                    EntityCameraRig lEntityCameraRig = (EntityCameraRig)lEvent.EntityB.findDescendant("Rig");

                    if (lEntityCameraRig != null)
                    {
                        startCannonballZoomSequence(ref lEntityCameraRig);
                    }
                }
            }
        }

        /// <summary>
        /// Bounces cannonballs and multiballs off the paddle along the first contact's normal.
        /// </summary>
        void handlePaddleEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lEvent = aEvent as EventGeometryCollision;
                if(lEvent.EntityB.UserData == null)
                    return;
                if (((UserDataBase)(lEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)(lEvent.EntityB.UserData)).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    EntityFarseerBody lBody = (EntityFarseerBody)lEvent.EntityB.Parent;
                    Vector2 lPaddleNormal = lEvent.ContactList[0].Normal;

                    // The impulse is applied only when the contact normal's Y is positive; other
                    // contacts are left to the physics response. The normal is scaled by
                    // PADDLE_IMPULSE, and as in the bumper case the motion is reset but the
                    // position kept.
                    if (lPaddleNormal.Y > 0)
                    {
                        lPaddleNormal = lPaddleNormal * PADDLE_IMPULSE;
                        Vector2 lPosition = lBody.Data.Body.Position;
                        lBody.Data.Body.ResetDynamics();
                        lBody.Data.Body.Position = lPosition;
                        lBody.Data.Body.ApplyImpulse(lPaddleNormal);
                        MasterGameController.Audio.Sfx_HitPaddle.play();
                    }
                }
            }
        }
        #endregion

        #region Initial Camera Sequence Methods
        /// <summary>
        /// Starts the level intro. Common objects and physics are paused until
        /// LevelNameTimeoutCallback unpauses them, and the camera glides to the default rig over
        /// 1299 with sinusoidal easing, then calls endInitialCameraSequence.
        /// </summary>
        void startInitialCameraSequence()
        {
            CommonObjectsPaused = true;
            Globals.PhysicsSimulatorPaused = true;
            Globals.CurrentCameraRig.moveTo(ref Globals.CurrentSceneGraph.iDefaultCameraRig, 1299f, ValueModifier.InterpolationStyleType.Sinusoidal, endInitialCameraSequence);

			iLevelObjectsPivot.RotationAxis = new Vector3(0,0,1);
			// Gives two full turns (720) over MULTIBALL_INTERVAL + 1000 milliseconds, converted to
			// seconds. For example, a 2000 interval gives 720 / 3 = 240 per second. The float cast
			// keeps fractional seconds.
			iLevelObjectsPivot.RotationSpeed = 720f / ((float)(MULTIBALL_INTERVAL + 1000) / 1000);

			iLevelNameTicker.addMessage(iMessage_Realm_Name, MULTIBALL_INTERVAL + 500, 2000, 1000 + MULTIBALL_INTERVAL + 500, true);

            MasterGameController.Audio.Sfx_ZoomCameraA.play();
        }

        /// <summary>
        /// Runs when the camera arrives: it stops and resets the level spin, adopts the default rig
        /// and shows the level title. It then schedules LevelNameTimeoutCallback after
        /// LEVEL_NAME_SHOW_DURATION.
        /// </summary>
        public void endInitialCameraSequence()
        {
            MasterGameController.Audio.Sfx_ZoomCameraB.play();
            iLevelObjectsPivot.RotationSpeed = 0;
            iLevelObjectsPivot.iTransform.setRotation(new Vector3(0,0,1), 0f);
              Globals.CurrentCameraRig = Globals.CurrentSceneGraph.iDefaultCameraRig;
            // Level name
            string lLevelName = MasterGameController.LevelNames[iCurrentLevelNumber - 1];
            EntityTextItem lLevelNameShadow = new EntityTextItem();
            lLevelNameShadow.Data.FontName = "Fonts/AvQest_Large";
            lLevelNameShadow.Data.Text = lLevelName;
            lLevelNameShadow.Data.Colour = Color.Black;
            // The black shadow sits at (398,352), 2 pixels left of and below the white text at
            // (400,350), which gives a drop shadow.
            lLevelNameShadow.Data.ScreenQuad.Position.X = 398f;
            lLevelNameShadow.Data.ScreenQuad.Position.Y = 352f;
            lLevelNameShadow.Data.ScreenQuad.flagForRebuild();
            iDynamicEntities.addChild(lLevelNameShadow);

            EntityTextItem lLevelNameText = new EntityTextItem();
            lLevelNameText.Data.FontName = "Fonts/AvQest_Large";
            lLevelNameText.Data.Text = lLevelNameShadow.Data.Text;
            lLevelNameText.Data.ScreenQuad.Position.X = 400f;
            lLevelNameText.Data.ScreenQuad.Position.Y = 350f;
            lLevelNameText.Data.ScreenQuad.flagForRebuild();
            lLevelNameShadow.addChild(lLevelNameText);

            // Only the shadow, the entity added to iDynamicEntities, gets the 4000 lifetime; the
            // text is its child.
            lLevelNameShadow.Base_Data.LifeTimeRemaining = 4000.0f;

            // The bonus music is stopped and its volume reset to 1, so later bonus playback starts
            // at full volume. Gameplay music then resumes.
            MasterGameController.Audio.Music_BonusMode.stop();
            MasterGameController.Audio.Music_BonusMode.setVolume(1f);
            MasterGameController.Audio.Music_Gameplay_01.resume();

            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(LevelNameTimeoutCallback)), LEVEL_NAME_SHOW_DURATION, false);
        }

        /// <summary>
        /// Ends the intro. It unpauses, shows the cannon, colours every yellow-tagged peg yellow,
        /// enables the ghost ball and turns small-bubble placeholders into bubbles. It then opens
        /// at most one window or starts autoplay.
        /// </summary>
        public void LevelNameTimeoutCallback(EntityBase aEntity, EventBase aEvent)
        {

            // Unpause
            iAllowPauseWindow = true;
            CommonObjectsPaused = false;
            Globals.PhysicsSimulatorPaused = false;

            showCannon();

            List<EntityBase> lPegList = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_YELLOW_PEG, ref lPegList);
            for (int i = 0; i < lPegList.Count; ++i)
            {
                setPegColour(lPegList[i] as EntityFarseerGeometry, UserData_Peg.PegColourEnum.PegColourYellow);
            }

            iGhostBallAllowed = true;
            List<EntityBase> lBubbleListSmall = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_PLACEHOLDER_BUBBLE_SMALL, ref lBubbleListSmall);
            for (int i = 0; i < lBubbleListSmall.Count; ++i)
            {
                EntityBase lEntity = lBubbleListSmall[i];
                makeSmallBubble(ref lEntity);
            }
            
            // A gamer with only one level unlocked always gets the pause window here, before the
            // storyline and autoplay checks.
            if ((MasterGameController.CurrentGamerData != null) && (MasterGameController.CurrentGamerData.TotalLevelsUnlocked == 1))
            {
                showPauseWindow(false);
                return;
            }

            // Present pause window during storyline sequence
            if ((iCurrentLevelNumber == 9) && !MasterGameController.QuickPlayMode)
            {
                showStorylineWindow(0, new WindowBase.WindowExitCallbackType(Window_LevelPaused_Exit_Callback));
                return;
            }
            else if ((iCurrentLevelNumber == 17) && !MasterGameController.QuickPlayMode)
            {
                showStorylineWindow(1, new WindowBase.WindowExitCallbackType(Window_LevelPaused_Exit_Callback));
                return;
            }
            else if ((iCurrentLevelNumber == 25) && !MasterGameController.QuickPlayMode)
            {
                showStorylineWindow(2, new WindowBase.WindowExitCallbackType(Window_LevelPaused_Exit_Callback));
                return;
            }
            else if (iAutoPlay == true)
            {
                autoLaunchBall();
            }
        }
        #endregion        

        #region Dead Peg Removal Sequence Methods
        /// <summary>
        /// Starts the timed chain that scores and removes the dead pegs, one peg every
        /// DEAD_PEG_REMOVAL_RATE.
        /// </summary>
        void startDeadPegRemovalSequence()
        {
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(PegRemovalSequenceCallback)), DEAD_PEG_REMOVAL_RATE, false);
        }

        /// <summary>
        /// Handles the oldest dead peg, at index 0: its points move from the secondary to the main
        /// scoreboard, particles burst on its parent and the peg is flagged for deletion. The
        /// callback then reschedules itself, or ends the sequence once the list is empty.
        /// </summary>
        public void PegRemovalSequenceCallback(EntityBase aEntity, EventBase aEvent)
        {
            if (iDeadPegs.Count > 0)
            {
                // The hit count falls with each removed peg, so it reaches the level left by the
                // pegs still queued.
                iCounter_ConsecutiveHits.decrement();

                // A dead peg's first child carries the UserData_Peg that holds its awarded points.
                int lPoints = ((UserData_Peg)iDeadPegs[0].Children[0].UserData).AwardedPoints;

                iCounter_SecondaryScoreBoard.Value -= lPoints;
                iCounter_ScoreBoard.Value += lPoints;
                
                // Explode peg
                EntityParticleEmitter lExploderOrb;
                if (iOrbExplosionData != null)
                {
                    lExploderOrb = new EntityParticleEmitter(iOrbExplosionData);
                    iDeadPegs[0].Parent.addChild(lExploderOrb);
                    lExploderOrb.Base_Data.LifeTimeRemaining = 1000f;
                }

                EntityParticleEmitter lShardEmitter;
                if (iOrbShardData_Red != null)
                {
                    lShardEmitter = new EntityParticleEmitter(iOrbShardData_Red);
                    iDeadPegs[0].Parent.addChild(lShardEmitter);
                    lShardEmitter.Base_Data.LifeTimeRemaining = 1000f;
                }
                iDeadPegs[0].flagForDelete();
                int soundScaleFactor = 7;
                // The sound index rises with the pegs still queued and is clamped to 1..35. For
                // example, 3 queued pegs give 3 + 7 = 10, which plays Sfx_HitPeg[9].
                int lPegSoundNo = iDeadPegs.Count + soundScaleFactor;
                if (lPegSoundNo < 1)
                    lPegSoundNo = 1;
                if (lPegSoundNo > 35)
                    lPegSoundNo = 35;
                //Delay between each peg removal is always 120ms. If we added much more soundbites, it would be like a continuous sound, what we want to avoid.
                
                MasterGameController.Audio.Sfx_HitPeg[lPegSoundNo - 1].play();
                iDeadPegs.RemoveAt(0);
                Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(PegRemovalSequenceCallback)), DEAD_PEG_REMOVAL_RATE, false);
            }
            else
            {
                endDeadPegRemovalSequence();
            }
        }

		/// <summary>
		/// Adds what is left on the secondary scoreboard, such as bumper points, to the main score
		/// and zeroes it with the hit count. It then either ends the level or readies the next
		/// shot.
		/// </summary>
		private void endDeadPegRemovalSequence()
		{
            // Consolidate scores
            iCounter_ScoreBoard.Value += iCounter_SecondaryScoreBoard.Value;
            iCounter_SecondaryScoreBoard.Value = 0;
            iCounter_ConsecutiveHits.Value = 0;
            // The level ends when the ball ladder is empty or no yellow pegs remain, with
            // levelOverCallback running 2000 later.
            if ((iLadder_Balls.Value == 0) || (iYellowPegsRemaining == 0))
            {
                Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(levelOverCallback)), 2000, false);

                // If end of storyline, show message
                if ((iYellowPegsRemaining <= 0) && (iCurrentLevelNumber == 32) && !MasterGameController.QuickPlayMode)
                {
                    MasterGameController.Audio.Music_BonusMode.stop();
                    showStorylineWindow(3, new WindowBase.WindowExitCallbackType(Window_LevelPaused_Exit_Callback));
                }
            }
            else
            {
                // Each remaining-orb message is shown once per stage, guarded by its flag.
                // startGameMessageSequence drops it if another message is still on screen.
                if (iYellowPegsRemaining == 2)
                {
                    if (!iShown2RemainingOrbsMessage)
                    {
                        iShown2RemainingOrbsMessage = true;
                        startGameMessageSequence("Two Orbs Remaining", 2500);
                    }
                }
                else if (iYellowPegsRemaining == 1)
                {
                    if (!iShown1RemainingOrbMessage)
                    {
                        iShown1RemainingOrbMessage = true;
                        startGameMessageSequence("One Orb Remaining", 2500);
                    }
                }
                showCannon();

                if (iAutoPlay == true)
                {
                    autoLaunchBall();
                }
            }
		}
		#endregion

		#region Level Over Methods
        /// <summary>
        /// Finishes a level: it stops bonus bubbles, pauses gameplay and clears popups. It then
        /// builds a provisional score, and either opens the level-end window or, in autoplay,
        /// starts the next level.
        /// </summary>
        void levelOverCallback(EntityBase aEntity, EventBase aEvent)
        {
            // Send to stats window
            stopBonusBubbleDropSequence();
            GameplayPaused = true;
            iAllowPauseWindow = false;

            int lFinalScore = iCounter_ScoreBoard.Value;
            // A level that still has yellow pegs scores 0.
            if (iYellowPegsRemaining > 0)
                lFinalScore = 0;

            // Clear points
            GameplayFloatingTextItem.disposeAll();

            MasterGameController.Audio.Music_Gameplay_01.pause();

            string lCurrentSignedInGamerTag = "Unknown Player";
            lCurrentSignedInGamerTag = CoreController.getSignedInGamerTag();
            MasterGameController.LevelScore lProvisionalScore = new MasterGameController.LevelScore(lCurrentSignedInGamerTag, lFinalScore, iCharacterIdx, System.DateTime.Now);

            if (iAutoPlay)
            {
                // Autoplay wraps from level 32 back to level 2, not level 1.
                if (iCurrentLevelNumber == 32)
                    startLevel(2, false);
                else
                    startLevel(iCurrentLevelNumber + 1, false);
            }
            else
            {
                new Window_LevelEnd(new WindowBase.WindowExitCallbackType(Window_LevelEnd_Exit_Callback), iCurrentLevelNumber, lProvisionalScore);
            }
		}
		#endregion

		#region Dead Peg Revival Sequence Methods
		/// <summary>
		/// Starts reverting dead pegs: it plays the sound, queues the spell message and pauses
		/// motion. The first revival comes after DEAD_PEG_REVIVAL_INITIAL_PAUSE.
		/// </summary>
		void startDeadPegRevivalSequence()
		{
			MasterGameController.Audio.Sfx_HitBlackPeg.play();
			iMessageTicker.addMessage(iMessage_ReversionSpell, MULTIBALL_INTERVAL, 1000, MULTIBALL_INTERVAL, false);
            MasterGameController.Audio.Sfx_GameplayMessage_Bad.play();
			pauseMotion();
            
			Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(PegRevivalSequenceCallback)), DEAD_PEG_REVIVAL_INITIAL_PAUSE, false);
		}

        public void reversionSpellMsgShown()
        {
        }

        /// <summary>
        /// Revives the most recent dead peg, at the end of the list, so pegs come back in reverse
        /// order of being hit. The callback reschedules itself every DEAD_PEG_REVIVAL_RATE until
        /// the list is empty.
        /// </summary>
        public void PegRevivalSequenceCallback(EntityBase aEntity, EventBase aEvent)
        {
            if (iDeadPegs.Count > 0)
            {
                int lIdx = iDeadPegs.Count - 1;

                EntityStaticModel lPegModel = (EntityStaticModel)iDeadPegs[lIdx].findDescendant("PegModel");
                // Without a "PegModel" descendant the peg is not restored, but the hit counters
                // still drop and the peg still leaves the list.
                if (lPegModel != null)
                {
                    // The peg's points come off the secondary scoreboard, and it is marked alive
                    // with PEG_IMPULSE restored.
                    iCounter_SecondaryScoreBoard.Value -= ((UserData_Peg)iDeadPegs[lIdx].Children[0].UserData).AwardedPoints;
                    ((UserData_Peg)iDeadPegs[lIdx].Children[0].UserData).IsDead = false;
                    ((UserData_Peg)iDeadPegs[lIdx].Children[0].UserData).Impulse = PEG_IMPULSE;

                    if (((UserData_Peg)iDeadPegs[lIdx].Children[0].UserData).Colour == UserData_Peg.PegColourEnum.PegColourGreen)
                    {
                        setPegColour(iDeadPegs[lIdx].Children[0] as EntityFarseerGeometry, UserData_Peg.PegColourEnum.PegColourGreen);
                    }
                    else if (((UserData_Peg)iDeadPegs[lIdx].Children[0].UserData).Colour == UserData_Peg.PegColourEnum.PegColourYellow)
                    {
                        setPegColour(iDeadPegs[lIdx].Children[0] as EntityFarseerGeometry, UserData_Peg.PegColourEnum.PegColourYellow);
                        // A revived yellow peg is counted again toward the orbs needed to clear
                        // the level.
                        iYellowPegsRemaining += 1;
                    }
                }

                iCounter_ConsecutiveHits.decrement();
                iConsecHitBar.decrement();
                // The multiplier is recomputed from the hit count that was just lowered.
                updateMultiplier(true);

                iDeadPegs.RemoveAt(lIdx);

                MasterGameController.Audio.Sfx_RevivePeg.play();
                
                Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(PegRevivalSequenceCallback)), DEAD_PEG_REVIVAL_RATE, false);
            }
            else
            {
                endDeadPegRevivalSequence();
            }
        }

        /// <summary>
        /// Resumes motion once every dead peg is revived, then updates the final yellow peg sensor
        /// for the new count.
        /// </summary>
        private void endDeadPegRevivalSequence()
        {
            unpauseMotion();
            manageFinalYellowPegSensor();
        }
        #endregion

        #region Free Ball Methods
        /// <summary>
        /// Awards a ball to both the ladder and the counter. Its particle pair is lit only when the
        /// container has at least two children, and the two messages are queued.
        /// </summary>
        void startFreeBallSequence()
        {
			iLadder_Balls.increment();
			iCounter_Balls.increment();
			if (iFreeBallParticles.Children.Count > 1)
			{
				iFreeBallParticles.Children[0].Base_Data.Enabled = true;
				iFreeBallParticles.Children[1].Base_Data.Enabled = true;
				iFreeBallParticles.Children[0].Base_Data.Visible = true;
				iFreeBallParticles.Children[1].Base_Data.Visible = true;
				((EntityParticleEmitter)iFreeBallParticles.Children[0]).flagForRebuild();
				((EntityParticleEmitter)iFreeBallParticles.Children[1]).flagForRebuild();
			}
            iMessageTicker.addMessage(iMessage_ReincarnationSpell, MULTIBALL_INTERVAL, 1000, MULTIBALL_INTERVAL, false);
            iMessageTicker.addMessage(iMessage_FreeBall, MULTIBALL_INTERVAL, 1000, MULTIBALL_INTERVAL, false);
            MasterGameController.Audio.Sfx_GameplayMessage_Good.play();
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(endFreeBallSequence)), FREE_BALL_PRESENTATION_DURATION, false);
        }

        /// <summary>
        /// After FREE_BALL_PRESENTATION_DURATION the free ball sequence hands over to dead peg
        /// removal, which scores the shot.
        /// </summary>
        public void endFreeBallSequence(EntityBase aEntity, EventBase aEvent)
        {
            startDeadPegRemovalSequence();
        }
        #endregion

        #region Multiplier Medallion Methods
        /// <summary>
        /// Pauses motion and spins the medallion at 720 about Y from a zero rotation.
        /// ExemptFromAllPause lets it keep spinning while everything else is paused.
        /// </summary>
        void startMultiplierChangedSequence()
        {
			pauseMotion();
            GameplayFloatingTextItem.disposeAll();
            iMedallion.ExemptFromAllPause = true;
            iMedallion.iTransform.setRotation(new Vector3(0, 1, 0), 0f);
            iMedallion.RotationAxis = new Vector3(0, 1, 0);
			iMedallion.RotationSpeed = 720f;
            iMedallion.Children[0].Base_Data.Visible = true;
            MasterGameController.Audio.Sfx_UpdateMultiplier.play();
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(medallionSpinComplete)), MEDALLION_SPIN_DURATION, false);
        }

        /// <summary>
        /// Stops the spin at zero rotation and shows the large multiplier text and the icon at
        /// iCurrentMultiplierIdx. Everything stays up for MULTIPLIER_PRESENTATION_DURATION.
        /// </summary>
        void medallionSpinComplete(EntityBase aEntity, EventBase aEvent)
        {
            iMedallion.iTransform.setRotation(new Vector3(0, 1, 0), 0f);
            iMedallion.RotationSpeed = 0;
            GameplayFloatingTextItem.disposeAll();
            iMultiplierLargeText.Base_Data.Visible = true;
            iMultiplierIconsLarge[iCurrentMultiplierIdx].Base_Data.Visible = true;
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(endMultiplierChangedSequence)), MULTIPLIER_PRESENTATION_DURATION, false);
        }

        void endMultiplierChangedSequence(EntityBase aEntity, EventBase aEvent)
        {
            // This hides the icon at the current iCurrentMultiplierIdx. The index must stay the
            // same as in medallionSpinComplete for the shown icon to be the one hidden.
            iMedallion.Children[0].Base_Data.Visible = false;
            iMultiplierLargeText.Base_Data.Visible = false;
            iMultiplierIconsLarge[iCurrentMultiplierIdx].Base_Data.Visible = false;
            unpauseMotion();
        }
        #endregion

        #region Game Message Methods
        /// <summary>
        /// A visible shadow means a message is already showing. The new message is then dropped,
        /// not queued, and the visible flag stays set until endGameMessageSequence clears it.
        /// </summary>
        void startGameMessageSequence(string aMessage, int aDuration)
        {
            if (iGameMessageShadow.Base_Data.Visible)
                return;

            iGameMessageShadow.Data.Text = aMessage;
            iGameMessageShadow.Base_Data.Visible = true;

            iGameMessage.Data.Text = aMessage;
            iGameMessage.Base_Data.Visible = true;

            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(endGameMessageSequence)), aDuration, false);
        }

        /// <summary>
        /// Hides both text items and clears their text, which frees the slot for the next
        /// startGameMessageSequence.
        /// </summary>
        public void endGameMessageSequence(EntityBase aEntity, EventBase aEvent)
        {
            iGameMessageShadow.Base_Data.Visible = false;
            iGameMessageShadow.Data.Text = "";

            iGameMessage.Base_Data.Visible = false;
            iGameMessage.Data.Text = "";
        }
        #endregion
	}
}
