using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;
using FarseerGames.FarseerPhysics.Collisions;
using static TeltaNex.Core.ValueModifier;

namespace Game_01
{
    partial class Stage_Gameplay : IEntityEventReportTarget
    {
        private void handleGhostballEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;
                EntityFarseerBody aBody = (EntityFarseerBody)aCollision.EntityA.Parent;
                aBody.Data.Body.IgnoreGravity = false;
            }
        }


        private void handleMagicLetterEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                // Only the cannonball and multiball collect letters; ghost balls and other bodies
                // pass through without effect.
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType || ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    EntityFarseerGeometry aGeometry = aCollision.EntityA;
                    Entity3DTransform aLetterPivot = (Entity3DTransform)aCollision.EntityA.Children[0];

                    // Get the location & scale of the letter pivot
                    Vector3 aStartLocation;
                    Vector3 aFlyToTarget;
                    Matrix aMatrix;

                    aMatrix = aLetterPivot.getWorldTransform();
                    aStartLocation = aMatrix.Translation;

                    // Now reparent the letter to the dynamic entity pool
                    iDynamicEntities.addChild(aLetterPivot);


                    // Now move the letter rapidly toward the camera
                    aLetterPivot.iTransform.Position = aStartLocation;
                    // This axis makes the letter tumble while it flies.
                    aLetterPivot.RotationAxis = new Vector3(1.5f, 1f, 2f);
                    aFlyToTarget = Globals.CurrentCameraRig.Camera.WorldTransform.Position;
                    // The target sits 10 units along Z from the camera so the letter flies toward
                    // the viewer without landing exactly on the camera position.
                    aFlyToTarget.Z += 10;
                    aLetterPivot.iTransform.moveTo(aFlyToTarget, 1500f, InterpolationStyleType.InverseSinusoidal, null);
                    // The lifetime is a little longer than the 1500 ms flight so the letter
                    // finishes its move before it is removed.
                    aLetterPivot.Base_Data.LifeTimeRemaining = 1600;

                    // Handle the physics object for the incoming ball
                    EntityFarseerBody aBody;
                    aBody = (EntityFarseerBody)aCollision.EntityB.Parent;
                    // The ball's position is saved before the spell can start so the spell
                    // sequence knows where the cannonball was when the last letter was hit.
                    iMagicSpellStartCannonballPos = aBody.getWorldTransform().Translation;

                    // Handle the local game logic
                    if (iMagicLetterHitCount < 4)
                    {
                        MasterGameController.Audio.Sfx_HitMagicLetters[iMagicLetterHitCount].play();
                    }
                    else if (iMagicLetterHitCount == 4)
                    {
                        startMagicSpellSequence();
                    }

                    // If we're on the first level, let the player know what happened
                    if (iCurrentLevelNumber == 1 && iMagicLetterHitCount == 0)
                    {
                        EntityTextItem aTextItem = new EntityTextItem();
                        aTextItem.Data.Text = "Collect all five MAGIC letters to activate your magic spell.";
                        aTextItem.Data.FontName = "Fonts/Candara_Med";
                        aTextItem.Data.ScreenQuad.Position.X = 400;
                        aTextItem.Data.ScreenQuad.Position.Y = 525;
                        aTextItem.Data.ScreenQuad.flagForRebuild();
                        aTextItem.Base_Data.LifeTimeRemaining = 8000;
                        iDynamicEntities.addChild(aTextItem);
                    }

                    // And make it visible
                    System.Collections.Generic.List<EntityBase> aLetterList;
                    aLetterList = new System.Collections.Generic.List<EntityBase>();
                    // The matching HUD letter is tagged 10 below the collectible letter's tag;
                    // this expects at least one such entity to exist, or ElementAt(0) throws.
                    Globals.CurrentSceneGraph.findDescendantsByUserTag(aGeometry.Base_Data.UserTag - 10, ref aLetterList);
                    aLetterList.ElementAt(0).Base_Data.Visible = true;

                    // Delete the letter
                    ((EntityFarseerGeometry)aCollision.EntityA).Parent.flagForDelete();

                    // Increment the letter counter
                    iMagicLetterHitCount++;
                    
                }
            }
        }

        private void handleMagicBumperEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                if (aCollision.EntityB.UserData == null)
                    return;

                // Small bubbles carry user data but must not trigger bumpers, so they are filtered
                // out here before any bounce is applied.
                if (aCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                applyCommonBumperCollisionBehaviour(aCollision, MAGIC_BUMPER_IMPULSE, false);

                if (aCollision.EntityB.UserData != null)
                {
                    if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                    {
                        MasterGameController.Audio.Sfx_HitMagicBumper.play();

                        // A ball hit removes the bumper's collision body at once so it cannot be
                        // hit again while its pivot sinks out of view.
                        aCollision.EntityA.Parent.flagForDelete();

                        Entity3DTransform a3DPivot = (Entity3DTransform)aCollision.EntityA.Parent.Parent;
                        Vector3 aBubblePosition = a3DPivot.iTransform.Position;
                        // The pivot drops to a fixed Y of -65 over one second, and its lifetime
                        // matches that one second so it is removed when the move ends.
                        aBubblePosition.Y = -65;
                        a3DPivot.iTransform.moveTo(aBubblePosition, 1000, InterpolationStyleType.Sinusoidal, null);
                        a3DPivot.Base_Data.LifeTimeRemaining = 1000;
                    }
                }
            }
        }

        private void applyCommonPegCollisionBehaviour(EventGeometryCollision aEvent)
        {
            EntityFarseerBody aPeg = (EntityFarseerBody)aEvent.EntityA.Parent;
            EntityFarseerBody aBall = (EntityFarseerBody)aEvent.EntityB.Parent;

            Matrix aMatrix = aPeg.getWorldTransform();
            Vector2 aVector = new Vector2();
            aVector.X = aBall.Transform.Position.X - aMatrix.Translation.X;
            aVector.Y = aBall.Transform.Position.Y - aMatrix.Translation.Y;
            // The push points from the peg's centre out through the ball, so the ball is sent
            // straight away from the peg. If the two centres coincide this vector has no direction
            // and normalizing it yields NaN.
            aVector.Normalize();
            // A dead peg has its impulse set to zero, so any ball that reaches this point on a
            // dead peg loses all its velocity and only falls under gravity afterwards.
            aVector *= ((UserData_Peg)aEvent.EntityA.UserData).Impulse;

            Vector2 aBallPosition = aBall.Data.Body.Position;
            // Clearing the dynamics discards the incoming velocity so the bounce always leaves at
            // the peg's own impulse strength, whatever speed the ball arrived with. The position
            // is read first and written back after the reset so the ball stays where it was.
            aBall.Data.Body.ResetDynamics();
            aBall.Data.Body.Position = aBallPosition;
            aBall.Data.Body.ApplyImpulse(aVector);

            // If a cannonball or multiball hit the peg, calculate the points score
            if (((UserDataBase)aEvent.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                ((UserDataBase)aEvent.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
            {
                UserData_Peg aUserDataPeg = (UserData_Peg)aEvent.EntityA.UserData;
                // The awarded amount is stored on the peg so that a later black peg hit can add up
                // exactly what this peg earned and report it as lost.
                aUserDataPeg.AwardedPoints = multipliedPoints(aUserDataPeg.Points);

                iCounter_SecondaryScoreBoard.Value += aUserDataPeg.AwardedPoints;

                // If the player is supposed to receive points, make a floater for it
                if (aUserDataPeg.AwardedPoints > 0)
                {
                    // The floater shows the base points times the current consecutive hit count,
                    // then the multiplier, for example 10 points at 3 hits with a multiplier of 2
                    // reads "30 x 2".
                    String aString = Utils.numberToString(aUserDataPeg.Points * iCounter_ConsecutiveHits.Value) + " x " + iCounter_Multiplier.Value.ToString();
                    GameplayFloatingTextItem aFloatBacon = new GameplayFloatingTextItem(aString, aBall.Transform.Position, iGroupHUD, Color.White, 1500);
                }
            }
        }

        
        private void processGreenPegHit(EntityFarseerGeometry tPeg)
        {
            // Set the peg's values
            ((UserData_Peg)tPeg.UserData).IsDead = true;
            ((UserData_Peg)tPeg.UserData).Impulse = 0;
            // Dead pegs are kept in a list so a black peg hit can total the points they awarded
            // and revive them.
            iDeadPegs.Add(tPeg.Parent);

            // Change the model to 'poppable state'
            EntityStaticModel aStaticModel = (EntityStaticModel)tPeg.findDescendant("PegModel");
            aStaticModel.setModel("Models/Peg_Red");

            // Add a little pop glow emitter to the peg
            if (iOrbGlowData_Red != null)
            {
                EntityParticleEmitter aEmitter = new EntityParticleEmitter(iOrbGlowData_Red);
                aEmitter.Base_Data.UserTag = USERTAG_PEG_POP_EMITTER;
                tPeg.Children[0].addChild(aEmitter);
            }
        }

        private void handleGreenPegEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                if (aCollision.EntityB.UserData == null)
                    return;

                if (aCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                // A peg that is already dead is ignored, so a ball resting against it cannot score
                // the same peg twice.
                if (((UserData_Peg)aCollision.EntityA.UserData).IsDead)
                    return;

                // If the projectile is a ball, then update the score and hit counters
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    iCounter_ConsecutiveHits.increment();
                    iConsecHitBar.increment();

                    // The counters and multiplier are updated before the bounce so the points
                    // awarded in the common behaviour already use the raised multiplier.
                    updateMultiplier(true);

                    checkForConsecutiveHitsBonus();
                }

                // Apply stuff that works for both ghost & monster balls
                applyCommonPegCollisionBehaviour(aCollision);

                // If the ball type is a ghost ball, handle it!
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    handleGhostBallHitPeg();
                    return;
                }

                // Continue with the monster ball checks
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    processGreenPegHit(aCollision.EntityA);

                    playNextPegCollisionSound();
                }
            }
        }

        private void handleYellowPegEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                if (aCollision.EntityB.UserData == null)
                    return;

                if (aCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                // Dead yellow pegs are skipped so the remaining count is lowered only once for
                // each peg.
                if (((UserData_Peg)aCollision.EntityA.UserData).IsDead)
                    return;

                // If the projectile is a ball, then update the score and hit counters
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    iCounter_ConsecutiveHits.increment();
                    iConsecHitBar.increment();

                    updateMultiplier(true);

                    checkForConsecutiveHitsBonus();
                }

                // Apply stuff that works for both ghost & monster balls
                applyCommonPegCollisionBehaviour(aCollision);

                // If the ball type is a ghost ball, handle it!
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    handleGhostBallHitPeg();
                    return;
                }

                // Continue with the monster ball checks
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    // Set the peg's values
                    ((UserData_Peg)aCollision.EntityA.UserData).IsDead = true;
                    ((UserData_Peg)aCollision.EntityA.UserData).Impulse = 0;
                    iDeadPegs.Add(aCollision.EntityA.Parent);

                    // Launch an orb explosion!
                    if (iOrbExplosionData != null)
                    {
                        EntityParticleEmitter aEmitter = new EntityParticleEmitter(iOrbExplosionData);
                        aCollision.EntityA.Children[0].addChild(aEmitter);
                        aEmitter.Base_Data.LifeTimeRemaining = 1000;
                    }

                    if (iOrbShardData_Yellow != null)
                    {
                        EntityParticleEmitter aEmitter = new EntityParticleEmitter(iOrbShardData_Yellow);
                        aCollision.EntityA.Children[0].addChild(aEmitter);
                        aEmitter.Base_Data.LifeTimeRemaining = 1000;
                    }

                    // Change the color of the peg
                    setPegColour(aCollision.EntityA, UserData_Peg.PegColourEnum.PegColourRed);

                    // Play the pop sound!
                    int aSfxPopIndex = iDeadPegs.Count;
                    // The pop sound rises with the number of pegs cleared this shot: the first
                    // dead peg gives 1 + 3 = 4, so the array is read at index 3, and the 32nd or
                    // later dead peg is capped at 35, reading index 34, which keeps the lookup
                    // inside a 35-entry sound array.
                    aSfxPopIndex += 3;
                    // The cap keeps a long streak of pops from running past the last pitch, so
                    // every later pop replays the highest sound.
                    if (aSfxPopIndex > 35)
                        aSfxPopIndex = 35;
                    MasterGameController.Audio.Sfx_HitYellowPeg[aSfxPopIndex - 1].play();

                    // Update the level remaining yellows & check sensor state
                    iYellowPegsRemaining--;
                    // The sensor check runs after the count is lowered so it sees the new number
                    // of yellow pegs left.
                    manageFinalYellowPegSensor();
                    
                    // If no yellow pegs remain, start the bonus mode
                    if (iYellowPegsRemaining == 0)
                    {
                        // Cancel the zoom sequence executed when the shot was made
                        cancelCannonballZoomSequence();

                        // Remove the black pegs from the level
                        List<EntityBase> result = new List<EntityBase>();
                        // The black pegs are deleted as bonus mode begins, so no black peg can
                        // revive pegs while it runs.
                        iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_BLACK_PEG, ref result);
                        for (int i = 0; i < result.Count; i++)
                            result.ElementAt(i).flagForDelete();

                        // Add an explosion to the scene
                        aCollision.EntityB.addChild(iBigExplosionParticles);
                        iBigExplosionParticles.Children[0].Base_Data.Enabled = true;
                        iBigExplosionParticles.Children[1].Base_Data.Enabled = true;
                        iBigExplosionParticles.Children[2].Base_Data.Enabled = true;
                        ((EntityParticleEmitter)iBigExplosionParticles.Children[0]).flagForRebuild();
                        ((EntityParticleEmitter)iBigExplosionParticles.Children[1]).flagForRebuild();
                        ((EntityParticleEmitter)iBigExplosionParticles.Children[2]).flagForRebuild();

                        // Delete the magic bumpers
                        if (iMagicBumpers != null)
                        {
                            iMagicBumpers.flagForDelete();
                            // The field is cleared so later code that checks it for null knows the
                            // magic bumpers are gone.
                            iMagicBumpers = null;
                        }

                        // And reset any bumper that needed special behaviour
                        showBigBumpers(false);

                        // Reveal the crazy mode entities
                        iCrazyModeGroup.setVisible(true, true);

                        // Stop the normal soundtrack
                        MasterGameController.Audio.Music_Gameplay_01.pause();

                        // Open the tunes!
                        MasterGameController.Audio.Music_BonusMode.play();

                        startBonusBubbleDropSequence();
                    }
                }
            }
        }

        private void handleBlackPegEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                if (aCollision.EntityB.UserData == null)
                    return;

                if (aCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                // Apply stuff that works for both ghost & monster balls
                applyCommonPegCollisionBehaviour(aCollision);

                // If the ball type is a ghost ball, handle it!
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    handleGhostBallHitPeg();
                    return;
                }

                // Continue with the monster ball checks
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    int aPointsLost = 0;
                    // Each dead peg's user data is read from its first child, the geometry that
                    // was hit, to total the points those pegs had awarded.
                    for (int i = 0; i < iDeadPegs.Count; i++)
                    {
                        aPointsLost += ((UserData_Peg)iDeadPegs[i].Children[0].UserData).AwardedPoints;
                    }
                    // The lost points floater appears only when the dead pegs had awarded
                    // something.
                    if (aPointsLost > 0)
                    {
                        // Get the location of the ball that got deleted
                        EntityFarseerBody aBody = (EntityFarseerBody)aCollision.EntityB.Parent;

                        // Make a floater for it
                        GameplayFloatingTextItem aFloatBacon = new GameplayFloatingTextItem(
                            Utils.numberToString(aPointsLost) + " Points Lost",
                            aBody.Transform.Position,
                            iGroupHUD,
                            new Color(255, 105, 245),
                            3000);
                    }

                    // On the first level, explain what the black orb does
                    if (iCurrentLevelNumber == 1)
                    {
                        EntityTextItem aTextItem = new EntityTextItem();
                        aTextItem.Data.Text = "Hitting a black orb reverts all red orbs to their original color!";
                        aTextItem.Data.FontName = "Fonts/Candara_Med";
                        aTextItem.Data.ScreenQuad.Position.X = 400;
                        aTextItem.Data.ScreenQuad.Position.Y = 225;
                        aTextItem.Data.ScreenQuad.flagForRebuild();
                        aTextItem.Base_Data.LifeTimeRemaining = 8000;
                        iDynamicEntities.addChild(aTextItem);
                    }

                    // Delete the peg
                    ((EntityFarseerGeometry)aCollision.EntityA).Parent.flagForDelete();

                    // Launch the peg revival sequence
                    startDeadPegRevivalSequence();
                }
            }
        }

        private void handleSmallBubbleEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                // Check for world collisions, don't trigger anything if we didn't hit the edge or ball colliders
                if (aCollision.EntityB.UserData != null)
                {
                    // Only the cannonball or multiball turns a small bubble into a peg; world
                    // edges carry no user data and are skipped.
                    if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                    {
                        EntityFarseerBody aBubble = (EntityFarseerBody)aCollision.EntityA.Parent;
                        // The bubble is passed by reference to be converted into a peg before its
                        // body and transform are removed.
                        smallBubbleToPeg(ref aBubble);

                        // Delete the body & transform
                        ((EntityBase)aBubble).Parent.flagForDelete();
                    }
                }
            }
        }

        private void applyCommonBubbleBehaviour(EventBase aEvent)
        {
            EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

            // Check for world collisions, don't trigger anything if we didn't hit the cannonball or ball
            if (aCollision.EntityB.UserData != null)
            {
                if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    // Gather references to the bodies
                    EntityFarseerBody BubbleBody = (EntityFarseerBody)aCollision.EntityA.Parent;
                    EntityFarseerBody BallBody = (EntityFarseerBody)aCollision.EntityB.Parent;

                    // Determine the vector for impulse to send the ball away
                    Matrix aMatrix = BubbleBody.getWorldTransform();
                    Vector2 aVector = new Vector2();
                    aVector.X = BallBody.Transform.Position.X - aMatrix.Translation.X;
                    aVector.Y = BallBody.Transform.Position.Y - aMatrix.Translation.Y;
                    aVector.Normalize();
                    aVector *= ((UserData_Peg)aCollision.EntityA.UserData).Impulse;

                    // Apply the impulse
                    Vector2 aBallPosition = BallBody.Data.Body.Position;
                    BallBody.Data.Body.ResetDynamics();
                    BallBody.Data.Body.Position = aBallPosition;
                    BallBody.Data.Body.ApplyImpulse(aVector);

                    // Add to the score
                    UserData_Peg aUserDataPeg = (UserData_Peg)aCollision.EntityA.UserData;
                    // Bubble points use only the multiplier and ignore the consecutive hit count
                    // that peg scoring includes.
                    int aPointsWon = aUserDataPeg.Points * iCounter_Multiplier.Value;
                    iCounter_SecondaryScoreBoard.Value += aPointsWon;

                    // And show some floaty bonus pointers!
                    String aString = Utils.numberToString(aUserDataPeg.Points) + " x " + iCounter_Multiplier.Value.ToString();
                    GameplayFloatingTextItem aFloatBacon = new GameplayFloatingTextItem(aString, BallBody.Transform.Position, iGroupHUD, Color.White, 1500);

                    // Bubble Popping Oybroochaw!
                    if (iBonusBubblePopData != null)
                    {
                        EntityParticleEmitter aEmitter = new EntityParticleEmitter(iBonusBubblePopData);
                        aCollision.EntityA.Parent.addChild(aEmitter);
                    }

                    // Sfx!
                    MasterGameController.Audio.Sfx_PopBubble.play();
                }
            }   
        }

        private void handleStandardBubbleEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                // Check for world collisions, don't trigger anything if we didn't hit the cannonball or ball
                if (aCollision.EntityB.UserData != null)
                {
                    if (((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)aCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                    {
                        iCounter_ConsecutiveHits.increment();
                        iConsecHitBar.increment();

                        updateMultiplier(true);

                        checkForConsecutiveHitsBonus();

                        // Apply blow back
                        applyCommonBubbleBehaviour(aEvent);

                        // This sensor is responsible for removing the entire bubble from the game world
                        aCollision.EntityA.flagForDelete();
                        aCollision.EntityA.Parent.Base_Data.LifeTimeRemaining = 3000;
                    }
                }
            }
        }

        private void applyCommonBlockCollisionBehaviour(EventGeometryCollision aEvent)
        {
            EntityFarseerBody aBubble = (EntityFarseerBody)aEvent.EntityA.Parent;
            EntityFarseerBody aBall = (EntityFarseerBody)aEvent.EntityB.Parent;

            // The bounce follows the first contact's normal; this expects the event to carry at
            // least one contact.
            Contact aContact = aEvent.ContactList[0];
            Vector2 aNormal = aContact.Normal;
            aNormal.Normalize();

            Vector2 aVector = new Vector2();
            aVector = (aNormal * BLOCK_IMPULSE);

            Vector2 aBallPosition = aBall.Data.Body.Position;
            aBall.Data.Body.ResetDynamics();
            aBall.Data.Body.Position = aBallPosition;
            // A zero contact normal normalizes to NaN, and applying a NaN impulse would corrupt
            // the ball's body, so the impulse is skipped and the ball is simply left stopped at
            // its position.
            if (!float.IsNaN(aVector.X) && !float.IsNaN(aVector.Y))
                aBall.Data.Body.ApplyImpulse(aVector);
        }
        private void handleGreenBlockEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                // Ignore collisions with entities that carry no user data
                if (aCollision.EntityB.UserData == null)
                    return;

                // Stop the current frame from processing this block more than once
                if (Globals.CurrentFrameUID == iLastGreenBlockCollisionFrame && aCollision.EntityA == iLastGreenBlockCollided)
                    return;
                iLastGreenBlockCollisionFrame = (long)Globals.CurrentFrameUID;
                iLastGreenBlockCollided = aCollision.EntityA;

                // If this block is already dead, don't interact with the event
                if (((UserData_Peg)aCollision.EntityA.UserData).IsDead)
                    return;

                // Update the ball physics for bounce
                applyCommonBlockCollisionBehaviour(aCollision);
            }
        }

        private void handleBumperEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision aCollision = (EventGeometryCollision)aEvent;

                if (aCollision.EntityB.UserData == null)
                    return;

                // Small bubbles are excluded so they are never bounced by bumpers.
                if (aCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                float aImpulse = ((UserData_Bumper)aCollision.EntityA.UserData).Impulse;

                applyCommonBumperCollisionBehaviour(aCollision, aImpulse, true);
            }
        }

    }
}
