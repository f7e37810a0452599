/*
 * Collision handlers for the gameplay stage react to physics contacts between balls and level
 * objects such as pegs, bubbles, bumpers, blocks and magic letters. Each handler acts only on
 * geometry collision events and treats EntityA as the object that owns the handler and EntityB as
 * the body that touched it. Handlers check EntityB's user data type to decide what happens:
 * cannonballs and multiballs score and change peg state, ghost balls mostly just bounce, and
 * entities with no user data are ignored. Peg handlers share iDeadPegs and the hit, multiplier and
 * score counters, so a black peg can later total the points earned from the pegs listed there. The
 * yellow peg handler counts down iYellowPegsRemaining and starts bonus mode when that count
 * reaches zero.
 */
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
        /// <summary>
        /// Any collision the ghost ball's geometry reports turns gravity back on for its body, so
        /// the ball starts falling once it touches something.
        /// </summary>
        private void handleGhostballEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                // The cast relies on the event type just checked, so this handler can be
                // registered for other event kinds without failing.
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;
                EntityFarseerBody lBody = (EntityFarseerBody)lCollision.EntityA.Parent;
                lBody.Data.Body.IgnoreGravity = false;
            }
        }


        /// <summary>
        /// Turns a magic letter hit by a cannonball or multiball into a fly-away effect, reveals
        /// its matching display letter and advances iMagicLetterHitCount; other balls pass through
        /// with no effect.
        /// </summary>
        private void handleMagicLetterEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                // Only cannonballs and multiballs collect letters, so ghost balls and other user
                // data types leave the letter in place.
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType || ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    EntityFarseerGeometry lGeometry = lCollision.EntityA;
                    // The letter's visual pivot is taken to be the geometry's first child, and
                    // that pivot is what animates away while the geometry's parent is deleted
                    // below.
                    Entity3DTransform lLetterPivot = (Entity3DTransform)lCollision.EntityA.Children[0];

                    // Get the location & scale of the letter pivot
                    Vector3 lStartLocation;
                    Vector3 lFlyToTarget;
                    Matrix lMatrix;

                    // The world transform is read before reparenting because the pivot's local
                    // position would mean something else under the new parent; writing the world
                    // translation back keeps the letter where it was drawn.
                    lMatrix = lLetterPivot.getWorldTransform();
                    lStartLocation = lMatrix.Translation;

                    // Now reparent the letter to the dynamic entity pool
                    iDynamicEntities.addChild(lLetterPivot);


                    // Now move the letter rapidly toward the camera
                    lLetterPivot.iTransform.Position = lStartLocation;
                    // The rotation axis makes the letter spin as it moves toward the camera.
                    lLetterPivot.RotationAxis = new Vector3(1.5f, 1f, 2f);
                    lFlyToTarget = Globals.CurrentCameraRig.Camera.WorldTransform.Position;
                    // The target is the camera's position pushed 10 along Z, so the letter heads
                    // at the viewer rather than to the exact camera point.
                    lFlyToTarget.Z += 10;
                    lLetterPivot.iTransform.moveTo(lFlyToTarget, 1500f, InterpolationStyleType.InverseSinusoidal, null);
                    // The lifetime of 1600 is set just above the 1500 passed as the move duration.
                    lLetterPivot.Base_Data.LifeTimeRemaining = 1600;

                    // Handle the physics object for the incoming ball
                    EntityFarseerBody lBody;
                    lBody = (EntityFarseerBody)lCollision.EntityB.Parent;
                    // The ball's position is stored on every hit before startMagicSpellSequence
                    // can run below, so on the fifth hit the field already holds this ball's
                    // position.
                    iMagicSpellStartCannonballPos = lBody.getWorldTransform().Translation;

                    // Handle the local game logic
                    if (iMagicLetterHitCount < 4)
                    {
                        // The first four hits (count 0 to 3) each play their own sound from
                        // Sfx_HitMagicLetters; the fifth hit, when the count is 4, plays none of
                        // these and starts the spell instead. A sixth or later hit does neither.
                        MasterGameController.Audio.Sfx_HitMagicLetters[iMagicLetterHitCount].play();
                    }
                    else if (iMagicLetterHitCount == 4)
                    {
                        startMagicSpellSequence();
                    }

                    // If we're on the first level, let the player know what happened
                    if (iCurrentLevelNumber == 1 && iMagicLetterHitCount == 0)
                    {
                        // The tip appears only on level 1 and only for the first letter collected,
                        // because the check runs before the counter is incremented.
                        EntityTextItem lTextItem = new EntityTextItem();
                        lTextItem.Data.Text = "Collect all five MAGIC letters to activate your magic spell.";
                        lTextItem.Data.FontName = "Fonts/Candara_Med";
                        lTextItem.Data.ScreenQuad.Position.X = 400;
                        lTextItem.Data.ScreenQuad.Position.Y = 525;
                        lTextItem.Data.ScreenQuad.flagForRebuild();
                        lTextItem.Base_Data.LifeTimeRemaining = 8000;
                        iDynamicEntities.addChild(lTextItem);
                    }

                    // And make it visible
                    System.Collections.Generic.List<EntityBase> lLetterList;
                    lLetterList = new System.Collections.Generic.List<EntityBase>();
                    // The display letter to reveal carries the geometry's user tag minus 10; for
                    // example, geometry tagged 15 reveals the entity tagged 5. Only the first
                    // match is made visible.
                    Globals.CurrentSceneGraph.findDescendantsByUserTag(lGeometry.Base_Data.UserTag - 10, ref lLetterList);
                    lLetterList.ElementAt(0).Base_Data.Visible = true;

                    // Delete the letter
                    lCollision.EntityA.Parent.flagForDelete();

                    // Increment the letter counter
                    iMagicLetterHitCount++;
                    
                }
            }
        }

        /// <summary>
        /// Magic bumpers push the ball like ordinary bumpers, using the fixed MAGIC_BUMPER_IMPULSE;
        /// a cannonball or multiball hit also makes the bumper sink out of view and be removed.
        /// </summary>
        private void handleMagicBumperEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                // Walls and other objects without user data are skipped, and so are small bubbles,
                // so falling bubbles do not trigger bumpers.
                if (lCollision.EntityB.UserData == null)
                    return;

                if (lCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                applyCommonBumperCollisionBehaviour(lCollision, MAGIC_BUMPER_IMPULSE, false);

                if (lCollision.EntityB.UserData != null)
                {
                    if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                    {
                        MasterGameController.Audio.Sfx_HitMagicBumper.play();

                        // The bumper's body is deleted at once so it cannot collide again, while
                        // its grandparent pivot stays alive long enough to animate.
                        lCollision.EntityA.Parent.flagForDelete();

                        Entity3DTransform l3DPivot = (Entity3DTransform)lCollision.EntityA.Parent.Parent;
                        Vector3 lBubblePosition = l3DPivot.iTransform.Position;
                        // The pivot keeps its X and Z and slides to Y = -65 over 1000. The
                        // lifetime, also 1000, is the same number as the move duration.
                        lBubblePosition.Y = -65;
                        l3DPivot.iTransform.moveTo(lBubblePosition, 1000, InterpolationStyleType.Sinusoidal, null);
                        l3DPivot.Base_Data.LifeTimeRemaining = 1000;
                    }
                }
            }
        }

        /// <summary>
        /// Bounces the ball straight away from the peg's centre and, for scoring balls, records and
        /// adds the peg's points. Callers have already rejected null user data on EntityB.
        /// </summary>
        private void applyCommonPegCollisionBehaviour(EventGeometryCollision aEvent)
        {
            EntityFarseerBody lPeg = (EntityFarseerBody)aEvent.EntityA.Parent;
            EntityFarseerBody lBall = (EntityFarseerBody)aEvent.EntityB.Parent;

            // The push direction runs from the peg's world position to the ball's position. For
            // example, a peg at (0,0) and a ball at (3,4) give (0.6,0.8) after normalising, which
            // an Impulse of 10 scales to (6,8).
            Matrix lMatrix = lPeg.getWorldTransform();
            Vector2 lVector = new Vector2();
            lVector.X = lBall.Transform.Position.X - lMatrix.Translation.X;
            lVector.Y = lBall.Transform.Position.Y - lMatrix.Translation.Y;
            lVector.Normalize();
            lVector *= ((UserData_Peg)aEvent.EntityA.UserData).Impulse;

            // ResetDynamics clears the ball's current motion so the impulse alone sets its new
            // velocity. Saving the position first and writing it back keeps the ball exactly where
            // the contact happened.
            Vector2 lBallPosition = lBall.Data.Body.Position;
            lBall.Data.Body.ResetDynamics();
            lBall.Data.Body.Position = lBallPosition;
            lBall.Data.Body.ApplyImpulse(lVector);

            // If a cannonball or multiball hit the peg, calculate the points score
            if (((UserDataBase)aEvent.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                ((UserDataBase)aEvent.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
            {
                UserData_Peg lUserDataPeg = (UserData_Peg)aEvent.EntityA.UserData;
                // AwardedPoints is stored on the peg rather than kept locally because
                // handleBlackPegEvent later totals it across iDeadPegs to report the points lost.
                lUserDataPeg.AwardedPoints = multipliedPoints(lUserDataPeg.Points);

                iCounter_SecondaryScoreBoard.Value += lUserDataPeg.AwardedPoints;

                // If the player is supposed to receive points, make a floater for it
                if (lUserDataPeg.AwardedPoints > 0)
                {
                    // Callers increment the consecutive-hit counter before calling this, so the
                    // floater shows the peg's base points times that updated count, followed by
                    // the multiplier. For example, 10 points on the third hit with a multiplier of
                    // 2 reads "30 x 2".
                    String lString = Utils.numberToString(lUserDataPeg.Points * iCounter_ConsecutiveHits.Value) + " x " + iCounter_Multiplier.Value.ToString();
                    new GameplayFloatingTextItem(lString, lBall.Transform.Position, iGroupHUD, Color.White, 1500);
                }
            }
        }

        
        /// <summary>
        /// Marks a green peg as dead and poppable: it stops pushing balls, joins iDeadPegs, shows
        /// the red model and gets a glow.
        /// </summary>
        private void processGreenPegHit(EntityFarseerGeometry aPeg)
        {
            // Set the peg's values
            ((UserData_Peg)aPeg.UserData).IsDead = true;
            ((UserData_Peg)aPeg.UserData).Impulse = 0;
            // The peg's parent body is the entry stored, and handleBlackPegEvent reads that body's
            // first child as the peg geometry, so that child order must hold.
            iDeadPegs.Add(aPeg.Parent);

            // Change the model to 'poppable state'
            EntityStaticModel lStaticModel = (EntityStaticModel)aPeg.findDescendant("PegModel");
            // Only the model is swapped to the red asset; the peg keeps its green handler, which
            // now returns early because the peg is dead.
            lStaticModel.setModel("Models/Peg_Red");

            // Add a little pop glow emitter to the peg
            if (iOrbGlowData_Red != null)
            {
                EntityParticleEmitter lEmitter = new EntityParticleEmitter(iOrbGlowData_Red);
                // The emitter is tagged with USERTAG_PEG_POP_EMITTER so it can be found later by
                // its user tag.
                lEmitter.Base_Data.UserTag = USERTAG_PEG_POP_EMITTER;
                aPeg.Children[0].addChild(lEmitter);
            }
        }

        /// <summary>
        /// Handles a green peg being struck. Scoring balls advance the combo and turn the peg dead,
        /// ghost balls only bounce off, and dead pegs, small bubbles and data-less entities are
        /// ignored.
        /// </summary>
        private void handleGreenPegEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                if (lCollision.EntityB.UserData == null)
                    return;

                if (lCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                // A peg that is already dead gives neither a bounce nor points, so a ball can pass
                // over red pegs.
                if (((UserData_Peg)lCollision.EntityA.UserData).IsDead)
                    return;

                // If the projectile is a ball, then update the score and hit counters
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    // The counters are updated before applyCommonPegCollisionBehaviour runs, so
                    // its floating text already uses the new consecutive-hit count.
                    iCounter_ConsecutiveHits.increment();
                    iConsecHitBar.increment();

                    updateMultiplier(true);

                    checkForConsecutiveHitsBonus();
                }

                // Apply stuff that works for both ghost & monster balls
                applyCommonPegCollisionBehaviour(lCollision);

                // If the ball type is a ghost ball, handle it!
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    // Ghost balls stop here after the bounce and never reach processGreenPegHit,
                    // so green pegs stay alive under them.
                    handleGhostBallHitPeg();
                    return;
                }

                // Continue with the monster ball checks
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    processGreenPegHit(lCollision.EntityA);

                    playNextPegCollisionSound();
                }
            }
        }

        /// <summary>
        /// Handles a yellow peg being struck. The combo and bounce steps match the green peg, but a
        /// scoring ball also pops the peg with particles and a rising sound, and the last yellow
        /// peg starts bonus mode.
        /// </summary>
        private void handleYellowPegEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                if (lCollision.EntityB.UserData == null)
                    return;

                if (lCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                // Dead yellow pegs return early, so each yellow peg decrements
                // iYellowPegsRemaining at most once.
                if (((UserData_Peg)lCollision.EntityA.UserData).IsDead)
                    return;

                // If the projectile is a ball, then update the score and hit counters
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    iCounter_ConsecutiveHits.increment();
                    iConsecHitBar.increment();

                    updateMultiplier(true);

                    checkForConsecutiveHitsBonus();
                }

                // Apply stuff that works for both ghost & monster balls
                applyCommonPegCollisionBehaviour(lCollision);

                // If the ball type is a ghost ball, handle it!
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    handleGhostBallHitPeg();
                    return;
                }

                // Continue with the monster ball checks
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    // Set the peg's values
                    ((UserData_Peg)lCollision.EntityA.UserData).IsDead = true;
                    ((UserData_Peg)lCollision.EntityA.UserData).Impulse = 0;
                    // The peg is added before the pop sound index is computed, so the count used
                    // below already includes this peg.
                    iDeadPegs.Add(lCollision.EntityA.Parent);

                    // Launch an orb explosion!
                    if (iOrbExplosionData != null)
                    {
                        // Both emitters are attached to the peg's first child and given a lifetime
                        // of 1000. Each is created only when its particle data has been loaded.
                        EntityParticleEmitter lEmitter = new EntityParticleEmitter(iOrbExplosionData);
                        lCollision.EntityA.Children[0].addChild(lEmitter);
                        lEmitter.Base_Data.LifeTimeRemaining = 1000;
                    }

                    if (iOrbShardData_Yellow != null)
                    {
                        EntityParticleEmitter lEmitter = new EntityParticleEmitter(iOrbShardData_Yellow);
                        lCollision.EntityA.Children[0].addChild(lEmitter);
                        lEmitter.Base_Data.LifeTimeRemaining = 1000;
                    }

                    // Change the color of the peg
                    setPegColour(lCollision.EntityA, UserData_Peg.PegColourEnum.PegColourRed);

                    // Play the pop sound!
                    int lSfxPopIndex = iDeadPegs.Count;
                    // The pop sound rises with the number of dead pegs: the first dead peg gives 1
                    // + 3 = 4 and plays index 3. From 32 dead pegs on, the value is capped at 35
                    // and every pop plays index 34. iDeadPegs also holds green pegs that were
                    // popped, so those raise the pitch step too.
                    lSfxPopIndex += 3;
                    if (lSfxPopIndex > 35)
                        lSfxPopIndex = 35;
                    MasterGameController.Audio.Sfx_HitYellowPeg[lSfxPopIndex - 1].play();

                    // Update the level remaining yellows & check sensor state
                    iYellowPegsRemaining--;
                    // The final yellow peg sensor is managed after the decrement, so it sees the
                    // new remaining count.
                    manageFinalYellowPegSensor();
                    
                    // If no yellow pegs remain, start the bonus mode
                    if (iYellowPegsRemaining == 0)
                    {
                        // Cancel the zoom sequence executed when the shot was made
                        cancelCannonballZoomSequence();

                        // Remove the black pegs from the level
                        List<EntityBase> result = new List<EntityBase>();
                        // The black pegs are looked up under iLevelObjectsPivot by their user tag,
                        // and every match is flagged for deletion, so no black peg can reset
                        // progress during bonus mode.
                        iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_BLACK_PEG, ref result);
                        for (int i = 0; i < result.Count; i++)
                            result.ElementAt(i).flagForDelete();

                        // Add an explosion to the scene
                        lCollision.EntityB.addChild(iBigExplosionParticles);
                        iBigExplosionParticles.Children[0].Base_Data.Enabled = true;
                        iBigExplosionParticles.Children[1].Base_Data.Enabled = true;
                        iBigExplosionParticles.Children[2].Base_Data.Enabled = true;
                        ((EntityParticleEmitter)iBigExplosionParticles.Children[0]).flagForRebuild();
                        ((EntityParticleEmitter)iBigExplosionParticles.Children[1]).flagForRebuild();
                        ((EntityParticleEmitter)iBigExplosionParticles.Children[2]).flagForRebuild();

                        // Delete the magic bumpers
                        if (iMagicBumpers != null)
                        {
                            // The field is set to null after flagging so a second pass, or other
                            // code checking it, does not try to delete the bumpers again.
                            iMagicBumpers.flagForDelete();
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

                        // The steps run in a fixed order: effects and level changes first, then
                        // the music switch, and finally the bubble drop sequence.
                        startBonusBubbleDropSequence();
                    }
                }
            }
        }

        /// <summary>
        /// Handles a black peg being struck. Any ball with user data bounces off, and a scoring
        /// ball shows the points held by dead pegs as lost, removes this black peg and starts
        /// reviving the dead pegs.
        /// </summary>
        private void handleBlackPegEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                if (lCollision.EntityB.UserData == null)
                    return;

                // There is no IsDead check here because a scoring hit deletes the black peg
                // outright.
                if (lCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                // Apply stuff that works for both ghost & monster balls
                applyCommonPegCollisionBehaviour(lCollision);

                // If the ball type is a ghost ball, handle it!
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    handleGhostBallHitPeg();
                    return;
                }

                // Continue with the monster ball checks
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    // The sum uses the AwardedPoints stored by applyCommonPegCollisionBehaviour on
                    // each dead peg's first child. For example, two dead pegs that awarded 20 and
                    // 40 show "60 Points Lost", and no floater appears when the sum is 0.
                    int lPointsLost = 0;
                    for (int i = 0; i < iDeadPegs.Count; i++)
                    {
                        lPointsLost += ((UserData_Peg)iDeadPegs[i].Children[0].UserData).AwardedPoints;
                    }
                    if (lPointsLost > 0)
                    {
                        // Get the location of the ball that got deleted
                        EntityFarseerBody lBody = (EntityFarseerBody)lCollision.EntityB.Parent;

                        // Make a floater for it
                        new GameplayFloatingTextItem(
                            Utils.numberToString(lPointsLost) + " Points Lost",
                            lBody.Transform.Position,
                            iGroupHUD,
                            new Color(255, 105, 245),
                            3000);
                    }

                    // On the first level, explain what the black orb does
                    if (iCurrentLevelNumber == 1)
                    {
                        // Unlike the magic letter tip, this one appears on every black peg hit on
                        // level 1, not just the first.
                        EntityTextItem lTextItem = new EntityTextItem();
                        lTextItem.Data.Text = "Hitting a black orb reverts all red orbs to their original color!";
                        lTextItem.Data.FontName = "Fonts/Candara_Med";
                        lTextItem.Data.ScreenQuad.Position.X = 400;
                        lTextItem.Data.ScreenQuad.Position.Y = 225;
                        lTextItem.Data.ScreenQuad.flagForRebuild();
                        lTextItem.Base_Data.LifeTimeRemaining = 8000;
                        iDynamicEntities.addChild(lTextItem);
                    }

                    // Delete the peg
                    lCollision.EntityA.Parent.flagForDelete();

                    // Launch the peg revival sequence
                    startDeadPegRevivalSequence();
                }
            }
        }

        /// <summary>
        /// A cannonball or multiball touching a small bubble turns it into a peg through
        /// smallBubbleToPeg, then removes the bubble. Other contacts, including ghost balls, leave
        /// it alone.
        /// </summary>
        private void handleSmallBubbleEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                // Check for world collisions, don't trigger anything if we didn't hit the edge or ball colliders
                if (lCollision.EntityB.UserData != null)
                {
                    if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                    {
                        EntityFarseerBody lBubble = (EntityFarseerBody)lCollision.EntityA.Parent;
                        // The bubble body is passed by ref, so smallBubbleToPeg can replace the
                        // reference. The deletion below uses whatever lBubble holds when that call
                        // returns.
                        smallBubbleToPeg(ref lBubble);

                        // Delete the body & transform
                        lBubble.Parent.flagForDelete();
                    }
                }
            }
        }

        /// <summary>
        /// Shared bubble response: pushes a scoring ball away from the bubble's centre as the peg
        /// bounce does, adds points and plays the pop effect and sound. It assumes EntityA's user
        /// data is a UserData_Peg.
        /// </summary>
        private void applyCommonBubbleBehaviour(EventBase aEvent)
        {
            EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

            // Check for world collisions, don't trigger anything if we didn't hit the cannonball or ball
            if (lCollision.EntityB.UserData != null)
            {
                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                    ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                {
                    // Gather references to the bodies
                    EntityFarseerBody lBubbleBody = (EntityFarseerBody)lCollision.EntityA.Parent;
                    EntityFarseerBody lBallBody = (EntityFarseerBody)lCollision.EntityB.Parent;

                    // Determine the vector for impulse to send the ball away
                    Matrix lMatrix = lBubbleBody.getWorldTransform();
                    Vector2 lVector = new Vector2();
                    lVector.X = lBallBody.Transform.Position.X - lMatrix.Translation.X;
                    lVector.Y = lBallBody.Transform.Position.Y - lMatrix.Translation.Y;
                    lVector.Normalize();
                    lVector *= ((UserData_Peg)lCollision.EntityA.UserData).Impulse;

                    // Apply the impulse
                    Vector2 lBallPosition = lBallBody.Data.Body.Position;
                    lBallBody.Data.Body.ResetDynamics();
                    lBallBody.Data.Body.Position = lBallPosition;
                    lBallBody.Data.Body.ApplyImpulse(lVector);

                    // Add to the score
                    UserData_Peg lUserDataPeg = (UserData_Peg)lCollision.EntityA.UserData;
                    // Unlike pegs, bubble points skip multipliedPoints and are simply the base
                    // points times the multiplier. For example, 50 points at a multiplier of 3
                    // adds 150, and the floater reads "50 x 3".
                    int lPointsWon = lUserDataPeg.Points * iCounter_Multiplier.Value;
                    iCounter_SecondaryScoreBoard.Value += lPointsWon;

                    // And show some floaty bonus pointers!
                    String lString = Utils.numberToString(lUserDataPeg.Points) + " x " + iCounter_Multiplier.Value.ToString();
                    new GameplayFloatingTextItem(lString, lBallBody.Transform.Position, iGroupHUD, Color.White, 1500);

                    // Bubble Popping Oybroochaw!
                    if (iBonusBubblePopData != null)
                    {
                        EntityParticleEmitter lEmitter = new EntityParticleEmitter(iBonusBubblePopData);
                        // The pop emitter is attached to the bubble's body, so it lasts as long as
                        // that body's lifetime allows.
                        lCollision.EntityA.Parent.addChild(lEmitter);
                    }

                    // Sfx!
                    MasterGameController.Audio.Sfx_PopBubble.play();
                }
            }   
        }

        /// <summary>
        /// Handles the standard bubble sensor. A scoring ball advances the combo, gets blown back
        /// and scores through applyCommonBubbleBehaviour, and then the bubble is removed.
        /// </summary>
        private void handleStandardBubbleEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                // Check for world collisions, don't trigger anything if we didn't hit the cannonball or ball
                if (lCollision.EntityB.UserData != null)
                {
                    if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType ||
                        ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType)
                    {
                        // The combo counters are raised before applyCommonBubbleBehaviour, so the
                        // multiplier it reads already reflects this hit.
                        iCounter_ConsecutiveHits.increment();
                        iConsecHitBar.increment();

                        updateMultiplier(true);

                        checkForConsecutiveHitsBonus();

                        // Apply blow back
                        applyCommonBubbleBehaviour(aEvent);

                        // This sensor is responsible for removing the entire bubble from the game world
                        lCollision.EntityA.flagForDelete();
                        // Deleting only the sensor geometry stops any further collisions at once,
                        // while the body lives for 3000 more so the pop emitter attached to it can
                        // play out.
                        lCollision.EntityA.Parent.Base_Data.LifeTimeRemaining = 3000;
                    }
                }
            }
        }

        /// <summary>
        /// Bounces the ball off a block along the first contact's normal with the fixed
        /// BLOCK_IMPULSE. Unlike pegs and bubbles, it uses the contact normal, not the direction
        /// from the centre. It requires the event to carry at least one contact.
        /// </summary>
        private void applyCommonBlockCollisionBehaviour(EventGeometryCollision aEvent)
        {
            EntityFarseerBody lBubble = (EntityFarseerBody)aEvent.EntityA.Parent;
            EntityFarseerBody lBall = (EntityFarseerBody)aEvent.EntityB.Parent;

            Contact lContact = aEvent.ContactList[0];
            Vector2 lNormal = lContact.Normal;
            lNormal.Normalize();

            Vector2 lVector = new Vector2();
            lVector = (lNormal * BLOCK_IMPULSE);

            // The ball's motion is reset whether or not an impulse follows.
            Vector2 lBallPosition = lBall.Data.Body.Position;
            lBall.Data.Body.ResetDynamics();
            lBall.Data.Body.Position = lBallPosition;
            // A zero-length normal becomes NaN when normalised; in that case no impulse is
            // applied, and the ball is left where it is with its motion cleared.
            if (!float.IsNaN(lVector.X) && !float.IsNaN(lVector.Y))
                lBall.Data.Body.ApplyImpulse(lVector);
        }
        /// <summary>
        /// Handles a green block being touched: it gives at most one bounce per frame for the same
        /// block, and none once the block is marked dead.
        /// </summary>
        private void handleGreenBlockEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                // Ignore collisions with entities that carry no user data
                if (lCollision.EntityB.UserData == null)
                    return;

                // Stop the current frame from processing this block more than once
                if (Globals.CurrentFrameUID == iLastGreenBlockCollisionFrame && lCollision.EntityA == iLastGreenBlockCollided)
                    return;
                // The frame and block are recorded before the IsDead check, so a dead block also
                // takes part in the guard. Only the most recent block is remembered, so two
                // different blocks hit in one frame are each processed.
                iLastGreenBlockCollisionFrame = Globals.CurrentFrameUID;
                iLastGreenBlockCollided = lCollision.EntityA;

                // If this block is already dead, don't interact with the event
                if (((UserData_Peg)lCollision.EntityA.UserData).IsDead)
                    return;

                // Update the ball physics for bounce
                applyCommonBlockCollisionBehaviour(lCollision);
            }
        }

        /// <summary>
        /// Ordinary bumpers read their impulse from their own UserData_Bumper, whereas magic
        /// bumpers use a constant. They also pass true rather than false as the last argument to
        /// applyCommonBumperCollisionBehaviour.
        /// </summary>
        private void handleBumperEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;

                if (lCollision.EntityB.UserData == null)
                    return;

                // Small bubbles are filtered out here, as on pegs and magic bumpers, so falling
                // bubbles do not trigger bumpers.
                if (lCollision.EntityB.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
                    return;

                float lImpulse = ((UserData_Bumper)lCollision.EntityA.UserData).Impulse;

                applyCommonBumperCollisionBehaviour(lCollision, lImpulse, true);
            }
        }

    }
}
