/*
 * Builds and reacts to the physics objects of a peg-board stage: bonus bubbles dropped from the
 * top, small bubbles spawned in place of placeholder entities, and static green pegs that replace
 * small bubbles. Each geometry made here sets EventReportTarget to this stage, so its collisions
 * come back through reportEvent, which routes every event to a handle method by entity identity,
 * UserTag or UserData type. Scoring combines the consecutive-hit counter with a multiplier chosen
 * from the hit bar, and bonus text is shown and hidden later through scheduled events. The cannon
 * and paddle take turns: showCannon lowers the paddle and arms a launch, and a mouse release
 * launches once before hideCannon raises the paddle again.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using TeltaNex.Events;
using TeltaNex.Entities;
using TeltaNex.Core;


#endregion

namespace Game_01
{
    /// <summary>
    /// This stage manages the core physics of our game.
    /// </summary>
    internal partial class Stage_Gameplay : IEntityEventReportTarget
    {         
        #region Code for creating game objects
        /// <summary>
        /// Fills a caller-supplied body with a bonus bubble: a gravity-free circle body, a child
        /// geometry tagged USERTAG_BONUSBUBBLE that reportEvent sends to handleStandardBubbleEvent,
        /// and a model under a transform beneath that geometry. aPrizeIdx indexes both prizeValues
        /// and modelpath, so it must be 0, 1 or 2; for example 1 gives 200 points. The finished
        /// body is added under iDynamicEntities here, so callers only need to place and push it.
        /// </summary>
        private void makeBonusBubble(ref EntityFarseerBody aBody, int aPrizeIdx)
        {             
            aBody.makeCircle(5.65f, 1f);
            aBody.Data.Body.IgnoreGravity = true;
            aBody.Base_Data.Visible = false;
                       
            EntityFarseerGeometry lGeom = new EntityFarseerGeometry();
            aBody.addChild(lGeom);            
            // The bubble is Cat2 and only lists Cat4 and Cat5, so it meets Cat5 small bubbles but
            // never the Cat1 green pegs made in smallBubbleToPeg, whose mask lists only Cat4 and
            // Cat5.
            lGeom.Data.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat2;
            lGeom.Data.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat4 | FarseerGames.FarseerPhysics.CollisionCategory.Cat5;
            lGeom.makeCircle(5.65f, 32);
            lGeom.EventReportTarget = this;
            lGeom.Data.Circle.LineColour = Color.Lime;
            lGeom.Base_Data.Visible = false;
            lGeom.Base_Data.UserTag = USERTAG_BONUSBUBBLE;
            // Kept in step with modelpath below: index 0 is 2000 points, 1 is 200 and 2 is 50.
            int[] prizeValues = { 2000, 200, 50 };
            lGeom.UserData = new UserData_Peg(UserData_Peg.PegColourEnum.PegColourUnknown, BONUSBUBBLE_IMPULSE, prizeValues[aPrizeIdx], false);

            EntityStaticModel lModel = new EntityStaticModel();
            string[] modelpath = { "Models/bubble_prize_5000", "Models/bubble_prize_500", "Models/bubble_prize_100" };
            lModel.setModel(modelpath[aPrizeIdx]);
                        
            Entity3DTransform lTransform = new Entity3DTransform();
            lGeom.addChild(lTransform);
            lTransform.addChild(lModel);

            iDynamicEntities.addChild(aBody);
        }

        private void dropBonusBubble()
        {
            // Next(2) returns 0 or 1, and the +1 below turns that into prize index 1 or 2, so
            // drops here are worth 200 or 50 and never index 0.
            int bubbleidx = iRandom.Next( 2 );

            // Make a bubble and throw it into the fray.
            EntityFarseerBody lBubbleBody = new EntityFarseerBody();
            makeBonusBubble(ref lBubbleBody, 1+bubbleidx);

            double rr = iRandom.NextDouble();
            // NextDouble is in [0, 1), so x spans [-40, 40); for example rr 0.25 gives -20. Every
            // drop starts at y 55.
            float x = ((float)(80d * rr)) - 40f;
            
            lBubbleBody.Transform.Position = new Vector3(x, 55, 0f );
            lBubbleBody.moveBodyToTransformMatrix(Matrix.Identity);

            // Give it a totally random velocity.
            rr = iRandom.NextDouble();

            // vx lies in [-5, 5) and vy in [5, 25); vy is negated in the impulse, so the push
            // always has a negative y, away from the y 55 start.
            float vx = (float)(10d * rr ) - 5f;

            rr = iRandom.NextDouble();
            float vy = (float)(20d * rr ) + 5f;

            lBubbleBody.Data.Body.ApplyImpulse(new Vector2(vx, -vy));
            lBubbleBody.Base_Data.LifeTimeRemaining = 10000f;
        }

        /// <summary>
        /// Replaces a placeholder with a drifting small bubble: a gravity-free body whose Cat5
        /// geometry carries the peg model, a bubble model scaled 1.45 around it and a screen quad.
        /// The body joins the placeholder's parent at the placeholder's world transform, gets a
        /// random impulse, and only then is the placeholder flagged for deletion, so the
        /// placeholder must still have a parent when this runs.
        /// </summary>
        private void makeSmallBubble(ref EntityBase aPlaceholder)
        {
            // With this cleared, later button presses in handleClickzoneEvent end the ghost ball
            // sequence but no longer restart it.
            iGhostBallAllowed = false;

            EntityFarseerBody lBubbleBody = new EntityFarseerBody();
            lBubbleBody.makeCircle(7f, 1f);
            lBubbleBody.Data.Body.IgnoreGravity = true;
            lBubbleBody.Base_Data.Visible = false;

            EntityFarseerGeometry lGeom = new EntityFarseerGeometry();
            lGeom.UserData = new UserData_Peg(UserData_Peg.PegColourEnum.PegColourUnknown, PEG_IMPULSE, BUMPER_POINTS, false);
            lBubbleBody.addChild(lGeom);
            lGeom.Data.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat5;
            // Cat5 lists all five categories, its own included, so small bubbles strike each
            // other, pegs and bonus bubbles alike.
            lGeom.Data.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat1 | FarseerGames.FarseerPhysics.CollisionCategory.Cat2 | FarseerGames.FarseerPhysics.CollisionCategory.Cat3 | FarseerGames.FarseerPhysics.CollisionCategory.Cat4 | FarseerGames.FarseerPhysics.CollisionCategory.Cat5;
            lGeom.makeCircle(7f, 33);
            lGeom.EventReportTarget = this;
            lGeom.Data.Circle.LineColour = Color.Lime;
            lGeom.Base_Data.Visible = false;
            lGeom.Base_Data.UserTag = USERTAG_BUBBLE_SMALL;

            // This is the peg model scaled up so it resembles a little tiny planet
            EntityStaticModel modelsetter = new EntityStaticModel();
            modelsetter.setModel("Models/peg_blue");
            // setPegColour finds the model by this label, so a peg built without it can't be
            // recoloured.
            modelsetter.Base_Data.Label = "PegModel";
            Entity3DTransform modeltransform = new Entity3DTransform();
            // The model is widened on X and Z by PEG_MODEL_SCALE and turned a quarter turn about
            // X, the same setup smallBubbleToPeg uses for its peg.
            modeltransform.iTransform.Scale = new Vector3(PEG_MODEL_SCALE, 1, PEG_MODEL_SCALE);
            modeltransform.iTransform.rotateOnAxis(new Vector3(1, 0, 0), MathHelper.PiOver2);
            lGeom.addChild(modeltransform);
            modeltransform.addChild(modelsetter);

            // This is the transparent bubble we wrap around that model. 
            EntityStaticModel modelsetter_transparent = new EntityStaticModel();
            modelsetter_transparent.setModel("Models/bubble");
            Entity3DTransform modeltransform_transparent = new Entity3DTransform();
            modeltransform_transparent.iTransform.Scale = new Vector3(1.45f, 1.45f, 1.45f);
            lGeom.addChild(modeltransform_transparent);
            modeltransform_transparent.addChild(modelsetter_transparent);

            EntityScreenQuad lQuad = new EntityScreenQuad();
            lQuad.Data.ScreenQuad.setTexture("Textures/MoveXY", true);
            lGeom.addChild(lQuad);

            // The body is parented first and then moved to the placeholder's world transform, so
            // it appears exactly where the placeholder stood.
            aPlaceholder.Parent.addChild(lBubbleBody);
            lBubbleBody.moveBodyToTransformMatrix(aPlaceholder.getWorldTransform());
                        
            // Give it a totally random velocity.
            double rr = iRandom.NextDouble();
            float vx = (float)(10d * rr ) - 5f;

            rr = iRandom.NextDouble();
            // Both components lie in [-5, 5), so unlike dropBonusBubble the push may point any
            // way; rr 0.5 gives 0 on that axis.
            float vy = (float)(10d * rr ) - 5f;

            lBubbleBody.Data.Body.ApplyImpulse(new Vector2(vx, vy));

            // Delete the bubble from the pool.
            aPlaceholder.flagForDelete();   
        }

        /// <summary>
        /// Places a static green peg where a bubble is: a new transform under iDynamicEntities, a
        /// static gravity-free body beneath it, and a Cat1 geometry tagged USERTAG_GREEN_PEG that
        /// reports to this stage and carries the labelled peg model. The bubble body passed in is
        /// only read for its world position; it is not removed or changed here.
        /// </summary>
        private void smallBubbleToPeg(ref EntityFarseerBody aBody)
        {
            // Pull the bubble off of the physics tree because we are going to turn it
            // into a peg.
            Entity3DTransform lTransform = new Entity3DTransform();
            // Only the translation is copied, so the bubble's rotation does not carry over to the
            // peg.
            lTransform.iTransform.Position = aBody.getWorldTransform().Translation;
            iDynamicEntities.addChild(lTransform);

            // Create a newly-minted peg.
            EntityFarseerBody lNewPegBody = new EntityFarseerBody();
            lNewPegBody.makeCircle(1.85f, 10f);
            lNewPegBody.Data.Body.IgnoreGravity = true;
            lNewPegBody.Data.Body.IsStatic = true;
            lNewPegBody.Base_Data.Visible = true;
            lTransform.addChild(lNewPegBody);

            EntityFarseerGeometry lGreenPeg = new EntityFarseerGeometry();
            lNewPegBody.addChild(lGreenPeg);
            // Worth GREEN_PEG_POINTS; reportEvent routes this geometry's tag to
            // handleGreenPegEvent.
            lGreenPeg.UserData = new UserData_Peg(UserData_Peg.PegColourEnum.PegColourGreen, PEG_IMPULSE, GREEN_PEG_POINTS, false);
            lGreenPeg.Data.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat1;
            lGreenPeg.Data.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat4 | FarseerGames.FarseerPhysics.CollisionCategory.Cat5;

            lGreenPeg.makeCircle(1.85f, 33);
            lGreenPeg.Data.Circle.LineColour = Color.Lime;
            lGreenPeg.Base_Data.Visible = true;
            lGreenPeg.Base_Data.UserTag = USERTAG_GREEN_PEG;
            lGreenPeg.EventReportTarget = this;

            EntityStaticModel modelsetter = new EntityStaticModel();
            modelsetter.setModel("Models/peg_blue");
            modelsetter.Base_Data.Label = "PegModel";
            Entity3DTransform modeltransform = new Entity3DTransform();
            modeltransform.iTransform.Scale = new Vector3(PEG_MODEL_SCALE, 1, PEG_MODEL_SCALE);
            modeltransform.iTransform.rotateOnAxis(new Vector3(1, 0, 0), MathHelper.PiOver2);
            lGreenPeg.addChild(modeltransform);
            modeltransform.addChild(modelsetter);
        }
        #endregion

        /// <summary>
        /// Shows the cannon and cursor and arms iCannonReadyForLaunch, which the next left-button
        /// release in handleClickzoneEvent consumes.
        /// </summary>
        private void showCannon()
        {
            iCannon.Base_Data.Visible = true;
            Globals.MouseInputHandler.CursorVisible = true;                        
            iCannonReadyForLaunch = true;

            // The paddle's grandparent is cast to Entity3DTransform, so the paddle must sit two
            // levels below such a transform. iPaddleHidden keeps the paddle from being lowered
            // twice.
            if ( iPaddle != null && !iPaddleHidden )
            {
                // Also hide the paddle if applicable.
                Entity3DTransform lPaddleTransform = (Entity3DTransform)iPaddle.Parent.Parent;
                Vector3 lPosition = lPaddleTransform.iTransform.Position;
                // Only Y changes, to 10 below the start height; X keeps the value last set from
                // the mouse in handleClickzoneEvent. The move runs over 1000 with inverse
                // sinusoidal easing.
                lPosition.Y = iPaddleStartY-10;
                lPaddleTransform.iTransform.moveTo(lPosition, 1000f, ValueModifier.InterpolationStyleType.InverseSinusoidal, null);
                iPaddleHidden = true;
            }
        }

        /// <summary>
        /// Disarms the launch and hides the cursor but leaves iCannon's Visible flag as it is. If
        /// the paddle was lowered by showCannon it slides back to iPaddleStartY, and the ghost ball
        /// is always switched off at the end.
        /// </summary>
        private void hideCannon()
        {            
            Globals.MouseInputHandler.CursorVisible = false;
            iCannonReadyForLaunch = false;

            if (iPaddle != null && iPaddleHidden)
            {
                // The hint appears only when iLadder_Balls is exactly 9 and a current gamer exists
                // with fewer than 8 levels unlocked; without gamer data it is skipped. It sits at
                // screen position (400, 500) with a lifetime of 5000.
                if (iLadder_Balls.Value == 9 && MasterGameController.CurrentGamerData != null && MasterGameController.CurrentGamerData.TotalLevelsUnlocked < 8)
                {
                    EntityTextItem lText = new EntityTextItem();
                    lText.Data.Text = "Use the left thumb-stick to move the blue paddle.";
                    lText.Data.FontName = "Fonts/Candara_Med";
                    lText.Data.ScreenQuad.Position.X = 400f;
                    lText.Data.ScreenQuad.Position.Y = 500f;
                    lText.Data.ScreenQuad.flagForRebuild();
                    lText.Base_Data.LifeTimeRemaining = 5000;
                    iDynamicEntities.addChild(lText);
                }          
            
                // Show the paddle if the cannon is also hidden.
                Entity3DTransform lPaddleTransform = (Entity3DTransform)iPaddle.Parent.Parent;
                Vector3 lPosition = lPaddleTransform.iTransform.Position;
                lPosition.Y = iPaddleStartY;
                lPaddleTransform.iTransform.moveTo(lPosition, 1000f, ValueModifier.InterpolationStyleType.InverseSinusoidal, null);
                iPaddleHidden = false;           
            }

            // Also turn off the ghost ball, if any.
            showGhostBall(false);
        }
       
        /// <summary>
        /// Takes the ball's geometry and flags its parent, the body, for deletion. Both flags are
        /// reset so handleDeadzoneEvent can end the turn and the next ball can teleport once again.
        /// </summary>
        private void destroyCannonBall(EntityBase aBallGeom)
        {
            aBallGeom.Parent.flagForDelete();          
            iCannonballIsAlive = false;
            iCannonballAlreadyTeleported = false;
        }

        /// <summary>
        /// Points times combo times multiplier, with a zero combo counted as 1 so a first hit still
        /// scores. For example 10 points at 3 hits and multiplier 2 gives 60; at 0 hits it gives
        /// 20.
        /// </summary>
        private int multipliedPoints(int aPoints)
        {
            int combo = iCounter_ConsecutiveHits.Value;
            if ( combo == 0 )
            {
                combo = 1;
            }
            return aPoints * combo * iCounter_Multiplier.Value;
        }

        /// <summary>
        /// Picks the multiplier slot from the hit bar: one slot per 25 points, less one, clamped to
        /// [0, MULTIPLIER_COUNT-1]. A bar of 60 gives 60/25 = 2, minus 1, slot 1; a bar of 20 gives
        /// slot 0. iMultiplierValues needs at least MULTIPLIER_COUNT entries.
        /// </summary>
        private void updateMultiplier(bool aDoSequence)
        {
            int idx = (int)( iConsecHitBar.Value / 25f );
            idx -= 1;

            if ( idx < 0 )
            {
                idx = 0;
            }
            if ( idx > MULTIPLIER_COUNT-1 )
            {
                idx = MULTIPLIER_COUNT-1;
            }

            if (iCurrentMultiplierIdx != idx)
            {
                iCurrentMultiplierIdx = idx;
                // The sequence plays only on a change to a slot above 0 while no explosion runs; a
                // drop back to slot 0 is recorded silently.
                if (aDoSequence && iCurrentMultiplierIdx > 0 && !iExplosionInProgress)
                {
                    startMultiplierChangedSequence();
                }
            }

            // Written on every call, even when the slot has not changed.
            iCounter_Multiplier.Value = iMultiplierValues[idx];
        }

        /// <summary>
        /// Queues two messages, plays the good-message sound, adds the bonus and shows the bonus
        /// text with its shadow through scheduled events.
        /// </summary>
        private void awardConsecutiveHitsBonus(int aBonusValue)
        {
            iMessageTicker.addMessage(iMessage_Excellent, MULTIBALL_INTERVAL, 1000, MULTIBALL_INTERVAL, false);
            iMessageTicker.addMessage(iMessage_ComboBonus, MULTIBALL_INTERVAL, 1000, MULTIBALL_INTERVAL, false);

            MasterGameController.Audio.Sfx_GameplayMessage_Good.play();

            // The bonus goes straight to the secondary scoreboard and is not passed through
            // multipliedPoints, so no multiplier applies.
            iCounter_SecondaryScoreBoard.Value += aBonusValue;
            string bonusmessage = Utils.numberToString(aBonusValue) + " Points";

            // Both items are hidden first, so text from an earlier bonus vanishes before the new
            // value's scheduled show.
            iBonusValue.Base_Data.Visible = false;
            iBonusValueShadow.Base_Data.Visible = false;
            iBonusValue.Data.Text = bonusmessage;
            // The text stays hidden until the show at 1750, and the hide at 3000 ends it.
            Globals.EventManager.scheduleEvent(new EventShow(iBonusValue), 1750, false);
            Globals.EventManager.scheduleEvent(new EventHide(iBonusValue), 3000, false);

            iBonusValueShadow.Data.Text = bonusmessage;
            Globals.EventManager.scheduleEvent(new EventShow(iBonusValueShadow), 1750, false);
            Globals.EventManager.scheduleEvent(new EventHide(iBonusValueShadow), 3000, false);
        }

        /// <summary>
        /// Counts live yellow pegs under iLevelObjectsPivot; a peg counts only when its UserData
        /// exists, is not dead and still has yellow as its colour. With exactly one left, a sensor
        /// tagged USERTAG_SENSOR is made once and reported to handleSensorEvent; with any other
        /// count an existing sensor is deleted. A sensor made earlier is kept as long as the count
        /// stays at one.
        /// </summary>
        private void manageFinalYellowPegSensor()
        {
            // If there is exactly one yellow peg remaining, a sensor is placed around it.

            List<EntityBase> lYellowPegs = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_YELLOW_PEG, ref lYellowPegs);
            int ypegcount = 0;
            EntityBase lYellowPeg = null;
            for ( int i = 0; i < lYellowPegs.Count; i++ )
            {
                if ( lYellowPegs[i].UserData != null && !((UserData_Peg)lYellowPegs[i].UserData).IsDead )
                {
                    if (((UserData_Peg)lYellowPegs[i].UserData).Colour == UserData_Peg.PegColourEnum.PegColourYellow)
                    {
                        ypegcount++;
                        lYellowPeg = lYellowPegs[i];
                    }
                }
            }
            if (ypegcount == 1)
            {
                if (iFinalYellowPegSensor == null)
                {
                    iFinalYellowPegSensor = new EntityFarseerGeometry();
                    // The sensor is added under the peg's parent, so it moves with the peg's body;
                    // its radius 7.4 reaches past the peg.
                    lYellowPeg.Parent.addChild(iFinalYellowPegSensor);

                    iFinalYellowPegSensor.makeCircle(7.4f, 32);
                    iFinalYellowPegSensor.Base_Data.Visible = false;
                    iFinalYellowPegSensor.Geometry.IsSensor = true;
                    iFinalYellowPegSensor.Base_Data.UserTag = USERTAG_SENSOR;
                    iFinalYellowPegSensor.EventReportTarget = this;
                }
            }
            else
            {
                // Delete the sensor if it exists.
                if ( iFinalYellowPegSensor != null )
                {
                    iFinalYellowPegSensor.flagForDelete();
                    iFinalYellowPegSensor = null;
                }
            }
        }

        /// <summary>
        /// Equality tests mean each bonus fires only on the exact hit count that reaches its
        /// threshold, not on later hits, and at most one bonus is awarded per call.
        /// </summary>
        private void checkForConsecutiveHitsBonus()
        {
            if ( iCounter_ConsecutiveHits.Value == CONSECUTIVE_HITS_FOR_BONUS_1 )
            {
                awardConsecutiveHitsBonus(BONUS_VALUE_1);
            }
            else if ( iCounter_ConsecutiveHits.Value == CONSECUTIVE_HITS_FOR_BONUS_2 )
            {
                awardConsecutiveHitsBonus(BONUS_VALUE_2);
            }
            else if (iCounter_ConsecutiveHits.Value == CONSECUTIVE_HITS_FOR_BONUS_3)
            {
                awardConsecutiveHitsBonus(BONUS_VALUE_3);
            }
            else if (iCounter_ConsecutiveHits.Value == CONSECUTIVE_HITS_FOR_BONUS_4)
            {
                awardConsecutiveHitsBonus(BONUS_VALUE_4);
            }
        }

        /// <summary>
        /// Stops the ghost ball where it is and disables it.
        /// </summary>
        private void freezeGhostBall()
        {
            Vector2 prepos = iGhostBall.Data.Body.Position;
            // The position is read before ResetDynamics and written back after it, so the ball
            // keeps its place while its motion is cleared.
            iGhostBall.Data.Body.ResetDynamics();
            iGhostBall.Data.Body.Position = prepos;
            iGhostBall.Data.Body.IgnoreGravity = true;
            iGhostBall.setEnabled(false, true);
        }

        /// <summary>
        /// From the third peg collision on, the ghost ball freezes; the count is not reset here.
        /// </summary>
        private void handleGhostBallHitPeg()
        {
            iGhostBallPegCollisionCount++;
            if ( iGhostBallPegCollisionCount >= 3 )
            {
                freezeGhostBall();
            }
        }

        /// <summary>
        /// Aims at a random point with x in [-50, 50) and y in [0, 20), then sends a fake move and
        /// release through reportEvent as the click zone. The launch therefore takes the normal
        /// input path, and it happens only if the cannon is armed.
        /// </summary>
        private void autoLaunchBall()
        {
            // Help player get rid of their final balls.
            float lX = (float)(iRandom.NextDouble()*100) - 50f;
            float lY = (float)(iRandom.NextDouble()*20);
        
            Vector3 lSim = new Vector3(lX, lY, 0);
            reportEvent(iClickzone, new EventMouseMove(lSim, this));
            reportEvent(iClickzone, new EventLButtonReleased(lSim, this));
        }

        /// <summary>
        /// Requires a descendant labelled "PegModel" and at least one child. Only the first emitter
        /// found is removed, and the model is chosen by the colour's enum value in
        /// iPegColourModels.
        /// </summary>
        private void setPegColour(EntityFarseerGeometry aEntity, UserData_Peg.PegColourEnum aColour)
        {
            // Remove the previous particle emitter if there is one.
            List<EntityBase> foundThese = new List<EntityBase>();
            aEntity.findDescendantsByUserTag(USERTAG_PEG_POP_EMITTER, ref foundThese);
            if (foundThese.Count > 0)
            {
                foundThese[0].flagForDelete();
            }

            // Change the color of the peg.
            EntityStaticModel model = (EntityStaticModel)aEntity.findDescendant("PegModel");
            model.setModel(iPegColourModels[(int)aColour]);

            // We are not using the neutral peg in this game. All others have glow features.
            if ( aColour != UserData_Peg.PegColourEnum.PegColourUnknown && iPegColourGlowParticles[(int)aColour] != null)
            {
                EntityParticleEmitter emitter = new EntityParticleEmitter(iPegColourGlowParticles[(int)aColour]);
                emitter.Base_Data.UserTag = USERTAG_PEG_POP_EMITTER;
                // The glow goes under the first child, the model transform in the peg builders
                // above; the search at the top covers all descendants, so the next call still
                // finds and removes it.
                aEntity.Children[0].addChild(emitter);
            }
        }
                        
        /// <summary>
        /// The sound rises with the number of dead pegs, capped at 35: one dead peg plays
        /// Sfx_HitPeg[0], forty play Sfx_HitPeg[34]. The array needs at least 35 entries.
        /// </summary>
        private void playNextPegCollisionSound()
        {
            // This is central to the way the game feels. It's subjective.
            int idx = iDeadPegs.Count;
            if (idx > 35)
            {
                idx = 35;
            }

            MasterGameController.Audio.Sfx_HitPeg[idx-1].play();
        }

        #region Game event handling - IEntityEventReportTarget override
        /// <summary>
        /// This method will get called alot,
        /// so try not to do too much in here if you can avoid it.
        /// </summary>
        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            // This test stands apart from the chain below, so a menu button press opens the pause
            // window and still goes on to the routing.
            if (aEntity.Base_Data.UserTag == USERTAG_MENU_BUTTON && aEvent.Type == EventBase.EventType.LButtonPressedEvent)
            {
                // I do this in here so as not to have to declare a new class of event just to dirty this one thing.
                showPauseWindow(true);
            }

            // The first matching branch wins: click zone and dead zone are matched by identity
            // before any tag, the paddle only after every tag, and UserData types last. Those last
            // casts need UserData derived from UserDataBase.
            if (aEntity == iClickzone )
            {
                // Mouse events.
                handleClickzoneEvent(aEvent);
            }
            else if ( aEntity == iDeadzone )
            {
                // Gravestone.
                handleDeadzoneEvent(aEvent);
            }
            else if (aEntity.Base_Data.UserTag == USERTAG_GREEN_PEG)
            {
                // Peg type.
                handleGreenPegEvent(aEvent);
            }
            else if (aEntity.Base_Data.UserTag == USERTAG_GREEN_BLOCK)
            {
                // Block type.
                handleGreenBlockEvent(aEvent);
            }
            else if (aEntity.Base_Data.UserTag == USERTAG_YELLOW_PEG)
            {
                // Peg type.
                handleYellowPegEvent(aEvent);
            }
            else if (aEntity.Base_Data.UserTag == USERTAG_BLACK_PEG)
            {
                // Peg type.
                handleBlackPegEvent(aEvent);
            }
            else if (aEntity.Base_Data.UserTag == USERTAG_BUBBLE_SMALL)
            {
                // Special peg type for when a bubble ball has collided with another peg.
                handleSmallBubbleEvent(aEvent);
            }
            else if (aEntity.Base_Data.UserTag == USERTAG_BONUSBUBBLE)
            {
                handleStandardBubbleEvent(aEvent);
            }
            else if (aEntity.Base_Data.UserTag == USERTAG_BUMPER || aEntity.Base_Data.UserTag == USERTAG_BIG_BUMPER)
            {
                handleBumperEvent(aEvent);
            }
            else if ( aEntity.Base_Data.UserTag == USERTAG_FREE_BALL_BUCKET )
            {
                // Bucket.
                handleFreeBallBucketEvent(aEvent);
            }
            else if ( aEntity.Base_Data.UserTag == USERTAG_SENSOR )
            {
                // Sensors.
                handleSensorEvent(aEvent);
            }
            else if ( iPaddle != null && aEntity == iPaddle )
            {
                // The one with the blue character's paddle for Pachinko mp.
                handlePaddleEvent(aEvent);
            }
            else if (aEntity.UserData != null && ((UserDataBase)aEntity.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType)
            {
                handleCannonballEvent(aEvent);
            }
            else if (aEntity.UserData != null && ((UserDataBase)aEntity.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
            {
                // Special event handling for the ghost ball sequence @ start of game.
                handleGhostballEvent(aEvent);
            }
            else if (aEntity.UserData != null && ((UserDataBase)aEntity.UserData).Type == UserDataBase.UserDataType.MagicLetterUserDataType)
            {
                // Core mechanism for the gameplay.
                handleMagicLetterEvent(aEvent);
            }
            else if(aEntity.UserData != null && ((UserDataBase)aEntity.UserData).Type == UserDataBase.UserDataType.MagicBumperUserDataType)
            {
                handleMagicBumperEvent(aEvent);
            }
        }
        #endregion

        #region IEntityEventReportTarget Members
        /// <summary>
        /// Events wait in the queue while GameplayPaused is set.
        /// </summary>
        public override bool isEventQueuePaused()
        {
            return GameplayPaused;
        }
        #endregion     
   
        #region Handling events reported by entities under iGameplayRoot
        /// <summary>
        /// Mouse moves rotate the launcher and slide the paddle, a left release launches when
        /// armed, and any button press resets the ghost ball sequence.
        /// </summary>
        private void handleClickzoneEvent(EventBase aEvent)
        {                                  
            if (aEvent.Type == EventBase.EventType.MouseMoveEvent)
            {
                // Move the launcher.
                EventMouseMove lMouseMove = (EventMouseMove)aEvent;

                // For trig to work without hassle, we need nonzero vectors.
                if ( (iLaunchOriginAnchor.WorldPosition - lMouseMove.Intersection).Length() > 1f )
                {
                    // The vector points from the mouse toward the anchor; its angle from (0, 1)
                    // becomes a rotation about -Z. The length test above prevents normalizing a
                    // zero vector.
                    Vector3 vectorToMouse = iLaunchOriginAnchor.WorldPosition - lMouseMove.Intersection;
                    vectorToMouse.Normalize();
                    Vector2 baseVector = new Vector2(0, 1);
                
                    double r = Utils.angleBetween(baseVector, new Vector2(vectorToMouse.X, vectorToMouse.Y));
                    Vector3 axisOfRotation = new Vector3(0, 0, -1);
                    iLaunchOriginAnchor.iTransform.setRotation(axisOfRotation, (float)r);
                }

                // Paddle stuff.
                if (iPaddle != null)
                {
                    Entity3DTransform lPaddleTransform = (Entity3DTransform)iPaddle.Parent.Parent;

                    float clampedx = lMouseMove.Intersection.X;
                    // The paddle's X is clamped to [-51, 51]; a mouse at 70 puts it at 51. Y and Z
                    // are kept, so only showCannon and hideCannon move it vertically.
                    if (clampedx < -51f)
                    {
                        clampedx = -51f;
                    }

                    if (clampedx > 51f)
                    {
                        clampedx = 51f;
                    }

                    lPaddleTransform.iTransform.Position = new Vector3(clampedx, lPaddleTransform.iTransform.Position.Y, lPaddleTransform.iTransform.Position.Z);
                }

                // Stored on every move, even when the mouse is too close to the anchor to turn the
                // launcher.
                iLatestClickZoneIntersectionPosition = lMouseMove.Intersection;
            }
            else if (aEvent.Type == EventBase.EventType.LButtonReleasedEvent )
            {
                // A release only launches once per show of the cannon, because hideCannon clears
                // iCannonReadyForLaunch.
                if (iCannonReadyForLaunch)
                {
                    // Launch ball in to the game.
                    launchBall(((EventLButtonReleased)aEvent).Intersection);
                    hideCannon();                                        
                }                
            }
            else if (aEvent.Type == EventBase.EventType.RButtonPressedEvent || aEvent.Type == EventBase.EventType.LButtonPressedEvent)
            {
                // Any press clears the ghost ball queue and ends the sequence; it restarts only
                // while iGhostBallAllowed is still set.
                iGhostBallEventManager.clearEventQueue();
                endGhostBallSequence(null, null );

                if (iGhostBallAllowed)
                {
                    startGhostBallSequence();
                }
            }
        }

        /// <summary>
        /// EntityB is the object that fell into the dead zone. A cannonball teleports once in
        /// teleport mode, otherwise it is destroyed; a ghost ball freezes and returns early,
        /// skipping the end-of-turn check; a multiball is counted down and its body deleted.
        /// </summary>
        private void handleDeadzoneEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;                
                if (lCollision.EntityB.UserData == null )
                {
                    return; // Ignore this case. The collision reporting will be end, but it will
                    // throw if we don't check for this.
                }

                if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.CannonballUserDataType)
                {
                    if ( iTeleportMode && !iCannonballAlreadyTeleported )
                    {
                        startTeleportSequence(lCollision.EntityB);
                    }
                    else
                    {
                        destroyCannonBall(lCollision.EntityB);
                    }
                }
                else if (((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.GhostballUserDataType)
                {
                    freezeGhostBall();
                    return;
                }
                else if ( ((UserDataBase)lCollision.EntityB.UserData).Type == UserDataBase.UserDataType.MultiballUserDataType )
                {
                    iMultiballsRemaining--;
                    lCollision.EntityB.Parent.flagForDelete();
                }

                // Runs after any UserData type other than the ghost ball; for example, when the
                // last multiball drains after the cannonball was destroyed, dead peg removal
                // starts.
                if ( iMultiballsRemaining == 0 && !iCannonballIsAlive )
                {
                    startDeadPegRemovalSequence();
                }
            }
        }
                
        /// <summary>
        /// On any collision the cannonball's body, the parent of the reporting geometry EntityA,
        /// has gravity switched on.
        /// </summary>
        private void handleCannonballEvent(EventBase aEvent)
        {
            if (aEvent.Type == EventBase.EventType.GeometryCollisionEvent)
            {                
                // Cal it in.
                EventGeometryCollision lCollision = (EventGeometryCollision)aEvent;
                EntityFarseerBody lBall = (EntityFarseerBody)lCollision.EntityA.Parent;
                lBall.Data.Body.IgnoreGravity = false;
            }
        }
        #endregion
    }
}
