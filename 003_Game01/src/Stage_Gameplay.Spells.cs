using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#if !XBOX
using FarseerGames.FarseerPhysics;
#else
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
#endif

using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Entities;
using TeltaNex.Core.SpecialEffects;

namespace Game_01
{
    partial class Stage_Gameplay : TeltaNex.Events.IEntityEventReportTarget
    {
        private void startCannonballZoomSequence(ref EntityCameraRig aZoomToCameraRig)
        {
            if (iCannonballZoomInProgress) return;
            if (!iAllowCannonballZoomSequence) return;
            iCannonballZoomInProgress = true;
            iZoomToCameraRig = aZoomToCameraRig;
            Globals.CurrentCameraRig.moveTo(ref aZoomToCameraRig, CANNONBALL_ZOOM_IN_DURATION, ValueModifier.InterpolationStyleType.Linear, MoveToCannonCameraRigComplete);
            Globals.iGameSpeedFactor = SLOWMO_SPEED_FACTOR;
            MasterGameController.Audio.Sfx_ApproachFinalPeg.play();
            if (Globals.BloomEffect != null)
            {
                Globals.BloomEffect.moveTo(7, CANNONBALL_ZOOM_IN_DURATION, ValueModifier.InterpolationStyleType.Linear);
            }
            GameplayFloatingTextItem.disposeAll();
        }

        private void cancelCannonballZoomSequence()
        {   
            iCannonballZoomSequenceCancelled = true;
            if (Globals.BloomEffect != null)
            {
                Globals.BloomEffect.cancelMove();
                Globals.BloomEffect.CurrentSettingsIndex = 6;
            }
            
            if (iSlowMoModifier != null)
            {
                iSlowMoModifier.cancel();
            }
            iSlowMoModifier = new ValueModifier(Globals.iGameSpeedFactor, 1.0f, CANNONBALL_CANCELLATION_DURATION, SlowMoValueUpdate);
        }

        private void MoveToCannonCameraRigComplete()
        {
            Globals.CurrentCameraRig = iZoomToCameraRig;
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, zoomOnCannonballTimeout), CANNONBALL_ZOOM_DURATION, false);
        }

        private void zoomOnCannonballTimeout(EntityBase aEntity, EventBase aEvent)
        {
            Vector3 backPos = Globals.CurrentCameraRig.Camera.WorldTransform.Position;
            Vector3 defaultCameraPos = Globals.CurrentSceneGraph.iDefaultCameraRig.Camera.WorldTransform.Position;
            Globals.CurrentCameraRig = Globals.CurrentSceneGraph.iDefaultCameraRig;
            Globals.CurrentCameraRig.Camera.WorldTransform.Position = backPos;

            Globals.CurrentCameraRig.moveTo(
                defaultCameraPos,
                CANNONBALL_ZOOM_OUT_DURATION, ValueModifier.InterpolationStyleType.Linear, endCannonballZoomSequence
            );

            if (!iCannonballZoomSequenceCancelled)
            {

                if (Globals.BloomEffect != null)
                {
                    Globals.BloomEffect.moveTo(6, CANNONBALL_ZOOM_OUT_DURATION, ValueModifier.InterpolationStyleType.Linear);
                }

                iSlowMoModifier = new ValueModifier(Globals.iGameSpeedFactor, 1.0f, CANNONBALL_ZOOM_OUT_DURATION, SlowMoValueUpdate);
            }

        }

        private void SlowMoValueUpdate(float aNewValue)
        {
            Globals.iGameSpeedFactor = aNewValue;
        }

        private void endCannonballZoomSequence()
        {
            iCannonballZoomInProgress = false;
            iCannonballZoomSequenceCancelled = false;
        }

        private void startGhostBallSequence()
        {

            if (!iCannonReadyForLaunch) return;
            if (!iGhostBallReadyToLaunch) return;
            
            relaunchGhostBall(iLatestClickZoneIntersectionPosition);
            iGhostBallReadyToLaunch = false;
            iGhostBallEventManager.scheduleEvent(
                new EventTimerExpiry(
                    this, endGhostBallSequence
                ), GHOST_BALL_LIFESPAN, false
            );
        }

        public void endGhostBallSequence(EntityBase aEntity, EventBase aEvent)
        {
            iGhostBallReadyToLaunch = true;
            showGhostBall(false);
        }

        private void startMagicSpellSequence()
        {
            pauseMotion();
            GameplayFloatingTextItem.disposeAll();
            iMessageTicker.addMessage(iMessage_MagicSpell, MULTIBALL_INTERVAL, 1000, MULTIBALL_INTERVAL);
            MasterGameController.Audio.Sfx_MagicSpell.play();
            if (Globals.BloomEffect != null)
            {
                Globals.BloomEffect.moveTo(9, MAGIC_SPELL_IN_DURATION, ValueModifier.InterpolationStyleType.Linear);
            }
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, endMagicSpellIn), MAGIC_SPELL_IN_DURATION, false);
        }

        public void endMagicSpellIn(EntityBase aEntity, EventBase aEvent)
        {
            if (Globals.BloomEffect != null)
            {
                Globals.BloomEffect.moveTo(6, MAGIC_SPELL_OUT_DURATION, ValueModifier.InterpolationStyleType.Linear);
            }
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, endMagicSpellSequence), MAGIC_SPELL_OUT_DURATION, false);
        }

        public void endMagicSpellSequence(EntityBase aEntity, EventBase aEvent)
        {
            for (int i = 8880; i < 8885; i++)
            {
                List<EntityBase> lLetterPictures = new List<EntityBase>();
                Globals.CurrentSceneGraph.findDescendantsByUserTag(i, ref lLetterPictures);
                lLetterPictures[0].Base_Data.Visible = false;
            }

            switch (iCharacterIdx)
            {
                case 0:  // multiball
                    startMultiBallSpellSequence();
                    break;

                case 1: // explosion
                    startExplosionSpellSequence();
                    break;

                case 2: // teleport
                    iTeleportMode = true;
                    unpauseMotion();
                    break;

                case 3: // magic bumpers
                    startMagicBumpersSpellSequence();
                    break;
            }
        }

        private void startMultiBallSpellSequence()
        {
            unpauseMotion();
            if (iMultiballInProgress) return;
            if (iMultiballsRemaining > 0) return; // if there are already balls in play, this one is picked up by the currently active session
            iMultiballInProgress = true;
            iMultiballsLaunched = 0;
            iMultiballsRemaining = MULTIBALL_COUNT;
            multiBallTimeout(null, null);
        }

        public void multiBallTimeout(EntityBase aEntity, EventBase aEvent)
        {
            if (!iMultiballInProgress) return;
            
            double lAngle = 0.3 * Math.PI + iMultiballsLaunched * (0.35 * Math.PI);

            float lX = (float)(-20 * Math.Sin(lAngle));
            float lY = (float)(20 * Math.Cos(lAngle));
            lY += 30;
            Vector3 targetPt = new Vector3(lX, lY, 0);
            EventMouseMove move = new EventMouseMove(targetPt,  this);
            reportEvent(iClickzone, move);

            launchMultiball(targetPt);
            iMultiballsLaunched++;
            if (iMultiballsLaunched == MULTIBALL_COUNT)
            {
                endMultiBallSpellSequence();
            }
            else
            {
                Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, multiBallTimeout), MULTIBALL_INTERVAL, false);
            }
        }

        public void endMultiBallSpellSequence()
        {
            iMultiballInProgress = false;
        }

        private void startExplosionSpellSequence()
        {
            if (iExplosionInProgress)
            {
                unpauseMotion();
                return;
            }
            iExplosionInProgress = true;

            Entity3DTransform pivot = new Entity3DTransform();
            pivot.ExemptFromAllPause = true;
            pivot.iTransform.Position = iMagicSpellStartCannonballPos;
            pivot.RotationSpeed = 480.0f;
            pivot.Base_Data.LifeTimeRemaining = 5000.0f;
            pivot.addChild(iMagicExplosionParticles);
            iDynamicEntities.addChild(pivot);

            iMagicExplosionParticles.Children[0].Base_Data.Enabled = true;
            iMagicExplosionParticles.Children[1].Base_Data.Enabled = true;
            iMagicExplosionParticles.Children[2].Base_Data.Enabled = true;

            ((EntityParticleEmitter)(iMagicExplosionParticles.Children[0])).flagForRebuild();
            ((EntityParticleEmitter)(iMagicExplosionParticles.Children[1])).flagForRebuild();
            ((EntityParticleEmitter)(iMagicExplosionParticles.Children[2])).flagForRebuild();

            MasterGameController.Audio.Sfx_Magic_Explosion.play();

            Globals.EventManager.scheduleEvent(
                new EventTimerExpiry(this, endExplosionSpellSequence), EXPLOSION_MAGIC_SPELL_DURATION, false
            );
        }

        public void endExplosionSpellSequence(EntityBase aEntity, EventBase aEvent)
        {
            List<EntityBase> greenPegs = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_GREEN_PEG, ref greenPegs);

            for (int i = 0; i < greenPegs.Count; i++)
            {
                if (!((UserData_Peg)greenPegs[i].UserData).IsDead)
                {
                    Vector3 gPos = greenPegs[i].Parent.Parent.getWorldTransform().Translation;
                    Vector3 distVect = gPos - iMagicSpellStartCannonballPos;

                    if (distVect.Length() < 40)
                    {
                        EntityFarseerGeometry lPeg = (EntityFarseerGeometry)greenPegs[i];
                        
                        iCounter_ConsecutiveHits.increment();
                        iConsecHitBar.increment();

                        updateMultiplier(true);

                        processGreenPegHit(lPeg);
                    }
                }
            }

            unpauseMotion();
            iExplosionInProgress = false;
        }

        private void startDroppingBubbles()
        {
            if (iDroppingBonusBubbles) return;
            iDroppingBonusBubbles = true;
            EntityFarseerBody body = new EntityFarseerBody();
            makeBonusBubble(ref body, 0);
            body.Transform.Position = new Vector3(-20, -50, 0);
            body.moveBodyToTransformMatrix(Matrix.Identity);
            
            EntityFarseerBody body2 = new EntityFarseerBody();
            makeBonusBubble(ref body2, 0);
            body2.Transform.Position = new Vector3(20, -50, 0);
            body2.moveBodyToTransformMatrix(Matrix.Identity);

            dropBonusBubble();
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, dropNextBonusBubble), BONUSBUBBLEDROP_INTERVAL, false);
        }
        private void startBonusBubbleDropSequence()
        {
            iMessageTicker.addMessage(iMessage_CosmicTrance, MULTIBALL_INTERVAL, 2000, MULTIBALL_INTERVAL, true);
            startDroppingBubbles();
            unpauseMotion();
        }

        public void dropNextBonusBubble(EntityBase aEntity, EventBase aEvent)
        {
            if (!iDroppingBonusBubbles) return;
            dropBonusBubble();
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, dropNextBonusBubble), BONUSBUBBLEDROP_INTERVAL, false);
        }

        private void stopBonusBubbleDropSequence()
        {
            iDroppingBonusBubbles = false;
        }

        private void startTeleportSequence(EntityBase aBallGeom)
        {
            if (iTeleporting) return;
            iTeleporting = true;
            iCannonballAlreadyTeleported = true;
            iMessageTicker.addMessage(iMessage_TeleportSpell, MULTIBALL_INTERVAL, 1000, MULTIBALL_INTERVAL);

            iTeleportSwirl = new Entity3DTransform();
            iTeleportSwirl.iTransform.Position = new Vector3(-13, 44, -2);
            iTeleportSwirl.RotationSpeed = -250.0f;

            Wave3 wave = new Wave3();
            wave.X = new Wave(Wave.WaveformType.SinWaveformType, 0.5, 3.0, 0, 0);
            wave.Y = new Wave(Wave.WaveformType.SinWaveformType, 0.5, 3.0, 0, 0);
            wave.Z = new Wave(Wave.WaveformType.TriangleWaveformType, 0.5, 2.0, 0, -1);
            iTeleportSwirl.triggerScaleModifier(wave, TELEPORT_DURATION);

            EntityStaticModel model = new EntityStaticModel();
            model.setModel("Models/teleport_swirl");
            iTeleportSwirl.addChild(model);
            iDynamicEntities.addChild(iTeleportSwirl);

            EntityFarseerBody body = (EntityFarseerBody)aBallGeom.Parent;
            body.Data.Body.Position = new Vector2(-13, 44);
            pauseMotion();
            

            iTeleportSwirl.ExemptFromAllPause = true;
            MasterGameController.Audio.Sfx_Teleport.play();
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, stopTeleportSequence), 2900, false);
        }

        private void stopTeleportSequence(EntityBase aEntity, EventBase aEvent)
        {
            if (!iTeleporting) return;
            iTeleportSwirl.flagForDelete();
            iTeleportSwirl = null;
            unpauseMotion();
            iTeleporting = false;
        }

        private void startMagicBumpersSpellSequence()
        {
            if (iMagicBumpersActivated)
            {
                unpauseMotion();
                return;
            }
            iMagicBumpersActivated = true;

            hideBigBumpers();

            // disable free ball bonus if present
            List<EntityBase> freeBallTriggerList = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_FREE_BALL_BUCKET, ref freeBallTriggerList);
            if (freeBallTriggerList.Count > 0)
            {
                freeBallTriggerList[0].Parent.Parent.flagForDelete();
            }

            // remove paddle if present (to prevent pinball x-physics glitches)
            if (iPaddle != null)
            {
                iPaddle.Parent.Parent.flagForDelete();
                iPaddle = null;
            }

            iMagicBumpers = new EntityGroup();

            for (int i = 0; i < 13; i++)
            {
                Entity3DTransform lBumperPivot = new Entity3DTransform();
                lBumperPivot.iTransform.Position = new Vector3(-60 + i * 10, -65, 0);
                lBumperPivot.iTransform.moveTo(new Vector3(-60 + i * 10, -53, 0), MAGIC_BUMPER_SLIDE_DURATION,
                    ValueModifier.InterpolationStyleType.Sinusoidal);
                
                EntityFarseerBody lBody = new EntityFarseerBody();
                lBody.makeCircle(5, 10);
                lBody.Data.Body.IgnoreGravity = true;
                lBody.Data.Body.IsStatic = true;
                lBody.Base_Data.Visible = false;
                
                EntityFarseerGeometry lGeom = new EntityFarseerGeometry();
                lGeom.UserData = new UserDataBase(UserDataBase.UserDataType.MagicBumperUserDataType);
                lBody.addChild(lGeom);
                lGeom.Data.CollisionCategories = CollisionCategory.Cat2;
                lGeom.Data.CollidesWith = CollisionCategory.Cat4 | CollisionCategory.Cat5;
                lGeom.makeCircle(5, 32);
                lGeom.EventReportTarget = this;
                lGeom.Base_Data.Visible = false;

                EntityStaticModel lModel = new EntityStaticModel();
                lModel.setModel("Models/magic_bumper");
                
                lBumperPivot.addChild(lBody);
                lBumperPivot.addChild(lModel);
                
                iMagicBumpers.addChild(lBumperPivot);
            }
            
            iDynamicEntities.addChild(iMagicBumpers);

            MasterGameController.Audio.Sfx_PresentMagicBumpers.play();
            Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, stopMagicBumpersSpellSequence), MAGIC_BUMPER_SLIDE_DURATION, false);
        }

        private void stopMagicBumpersSpellSequence(EntityBase aEntity, EventBase aEvent)
        {
            unpauseMotion();
        }


    }
}
