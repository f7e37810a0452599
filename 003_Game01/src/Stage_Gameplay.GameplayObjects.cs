/*
 * Sets up and runs the objects a player interacts with in a gameplay level: pegs, blocks, bumpers,
 * magic letters, the paddle, the free ball bucket, the ghost ball and cannonballs.
 * initialiseGameplayObjects finds level objects in the scene graph by user tag. It makes this
 * stage their event report target, attaches per-object user data, loads particle hierarchies and
 * resets the counters. The other methods change the level while it is played. They raise or hide
 * big bumpers, shuffle peg positions, drive one reusable ghost ball and spawn cannonballs under
 * iDynamicEntities. constructGhostBall must run before showGhostBall, relaunchGhostBall or
 * launchBall, because each of them dereferences iGhostBall.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;

namespace Game_01
{
    internal partial class Stage_Gameplay : TeltaNex.Events.IEntityEventReportTarget
    {
        /// <summary>
        /// Needs iLevelObjectsPivot, iDefaultBallLaunchAnchor and the three particle groups to be
        /// non-null. The particle groups' Children are read before any of them is loaded.
        /// </summary>
        private void initialiseGameplayObjects()
        {
            //
            //  Deadzone geom
            iDeadzone = (EntityFarseerGeometry)iLevelObjectsPivot.findDescendant(LABEL_DEADZONE_GEOM);
            iDeadzone.EventReportTarget = this;
            //
            //
            //  Ball launch anchor modifications
            iCustomBallLaunchAnchor = null;
            List<EntityBase> lBallLaunchAnchorsFound = new List<EntityBase>();
            // Searches the whole current scene graph rather than iLevelObjectsPivot. When several
            // anchors carry the tag, only the first one found is used.
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_CUSTOM_BALL_LAUNCH_ANCHOR, ref lBallLaunchAnchorsFound);
            if (lBallLaunchAnchorsFound.Count > 0)
            {
                //  Move the children of the initial anchor (it has the cannon and black hole)
                //  into the bearing of the custom anchor
                while (iDefaultBallLaunchAnchor.Children.Count > 0)
                {
                    // The loop only ends if addChild detaches the child from its old parent, so
                    // that Children.Count on the default anchor drops each pass.
                    lBallLaunchAnchorsFound[0].addChild(iDefaultBallLaunchAnchor.Children[0]);
                }
                // iCustomBallLaunchAnchor stays null when the level has no tagged anchor. That
                // null is how the rest of the stage can tell that no custom anchor was found.
                iCustomBallLaunchAnchor = (Entity3DTransform)lBallLaunchAnchorsFound[0];
            }
            //
            //
            //  Add peg data onto normal pegs
            List<EntityBase> lGreenPegsFound = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_GREEN_PEG, ref lGreenPegsFound);
            // The one counter i is shared by all the tag loops below, and each loop resets it to
            // zero.
            int i = 0;
            for (i = 0; i < lGreenPegsFound.Count; i++)
            {
                lGreenPegsFound[i].EventReportTarget = this;
                // Green pegs get PEG_IMPULSE and GREEN_PEG_POINTS; the fourth argument starts
                // false for every peg and block built here.
                lGreenPegsFound[i].UserData = new UserData_Peg(UserData_Peg.PegColourEnum.PegColourGreen, PEG_IMPULSE, GREEN_PEG_POINTS, false);
            }

            List<EntityBase> lYellowPegsFound = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_YELLOW_PEG, ref lYellowPegsFound);
            for (i = 0; i < lYellowPegsFound.Count; i++)
            {
                lYellowPegsFound[i].EventReportTarget = this;
                lYellowPegsFound[i].UserData = new UserData_Peg(UserData_Peg.PegColourEnum.PegColourYellow, PEG_IMPULSE, YELLOW_PEG_POINTS, false);
            }
            // Only yellow pegs are counted as remaining, so this value starts equal to the number
            // of tagged yellow pegs.
            iYellowPegsRemaining = lYellowPegsFound.Count;

            List<EntityBase> lBlackPegsFound = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_BLACK_PEG, ref lBlackPegsFound);
            for (i = 0; i < lBlackPegsFound.Count; i++)
            {
                lBlackPegsFound[i].EventReportTarget = this;
                // Black pegs share the peg impulse but score 0 points.
                lBlackPegsFound[i].UserData = new UserData_Peg(UserData_Peg.PegColourEnum.PegColourBlack, PEG_IMPULSE, 0, false);
            }

            //
            //  Handle the magic letters too
            for (int j = USERTAG_MAGIC_LETTER_M; j <= USERTAG_MAGIC_LETTER_C; j++)
            {
                // The loop covers every integer tag from USERTAG_MAGIC_LETTER_M to
                // USERTAG_MAGIC_LETTER_C inclusive, so those tags must be consecutive. Only the
                // first match per tag is wired up.
                List<EntityBase> lLetterFound = new List<EntityBase>();
                iLevelObjectsPivot.findDescendantsByUserTag(j, ref lLetterFound);
                if (lLetterFound.Count > 0)
                {
                    lLetterFound[0].EventReportTarget = this;
                    // The letter geometry is then made a Farseer sensor, so it reports contact
                    // without physically deflecting the ball.
                    lLetterFound[0].UserData = new UserData_MagicLetter();
                    ((EntityFarseerGeometry)lLetterFound[0]).Geometry.IsSensor = true;
                }


                //  Hide the letter picture initially
                List<EntityBase> lLetterPicture = new List<EntityBase>();
                // Each letter's picture carries the letter's tag minus 10. It is searched in the
                // whole scene graph, not only under the level pivot.
                Globals.CurrentSceneGraph.findDescendantsByUserTag(j - 10, ref lLetterPicture);
                // A picture must exist for every tag in the range, even where the letter itself is
                // absent, because index 0 is read without a count check.
                lLetterPicture[0].Base_Data.Visible = false;
            }

            //  Add any green blocks onto the normal pegs
            List<EntityBase> lBlocksFound = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_GREEN_BLOCK, ref lBlocksFound);
            for (i = 0; i < lBlocksFound.Count; i++)
            {
                lBlocksFound[i].EventReportTarget = this;
                // Green blocks reuse the green colour and points but push with BLOCK_IMPULSE
                // instead of PEG_IMPULSE.
                lBlocksFound[i].UserData = new UserData_Peg(UserData_Peg.PegColourEnum.PegColourGreen, BLOCK_IMPULSE, GREEN_PEG_POINTS, false);
            }


            //
            //  Handle the player entities
            //  The paddle
            iPaddle = null;
            List<EntityBase> lPaddleGeoms = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_PADDLE, ref lPaddleGeoms);
            if (lPaddleGeoms.Count > 0)
            {
                iPaddle = (EntityFarseerGeometry)lPaddleGeoms[0];
                iPaddle.EventReportTarget = this;
                iPaddleHidden = false;
                // The paddle's transform sits two levels above its geometry; its starting height
                // is read from that grandparent.
                iPaddleStartY = ((Entity3DTransform)iPaddle.Parent.Parent).iTransform.Position.Y;
            }
            //
            //
            // Bumpers
            List<EntityBase> lBumpers = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_BUMPER, ref lBumpers);
            for (i = 0; i < lBumpers.Count; i++)
            {
                lBumpers[i].EventReportTarget = this;
                lBumpers[i].UserData = new UserData_Bumper(BUMPER_IMPULSE, BUMPER_POINTS);
            }
            //
            //
            //  Free ball bucket
            //
            List<EntityBase> lFreeBallBucketGeom = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_FREE_BALL_BUCKET, ref lFreeBallBucketGeom);
            if (lFreeBallBucketGeom.Count > 0)
            {
                lFreeBallBucketGeom[0].EventReportTarget = this;
                iFreeBallBucket = (EntityFarseerGeometry)lFreeBallBucketGeom[0];
                // The bucket is put in Cat1 and collides with Cat4 and Cat5. Cannonball, ghost
                // ball and multiball geometries are Cat4 and collide with Cat1, so all three can
                // hit it.
                iFreeBallBucket.Data.CollisionGroup = 0;
                iFreeBallBucket.Data.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat1;
                iFreeBallBucket.Data.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat4 | FarseerGames.FarseerPhysics.CollisionCategory.Cat5;
                // The changed collision data is applied by rebuilding the geometry.
                iFreeBallBucket.forceRebuild();
            }
            if (iFreeBallBucket != null)
            {
                // Particles are attached only when this level's search found a bucket; the loaded
                // group becomes a child of the bucket.
                String lFreeBallParticlesPath = Globals.SceneGraphPath;
                lFreeBallParticlesPath += @"Particle Emitter - Freeball.xml";
                iFreeBallParticles = (EntityGroup)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, lFreeBallParticlesPath);
                iFreeBallBucket.addChild(iFreeBallParticles);
                // The freeball hierarchy starts with its first two children disabled.
                iFreeBallParticles.Children[0].Base_Data.Enabled = false;
                iFreeBallParticles.Children[1].Base_Data.Enabled = false;
            }

            // Loading happens only while the group is empty, so a later initialisation keeps the
            // hierarchy already loaded. The field is replaced by the loaded group itself.
            if (iBigExplosionParticles.Children.Count == 0)
            {
                String lBigExplosionParticlesPath = Globals.SceneGraphPath;
                lBigExplosionParticlesPath += @"Particles - Big Explosion.xml";
                iBigExplosionParticles = (EntityGroup)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, lBigExplosionParticlesPath);
                iBigExplosionParticles.Children[0].Base_Data.Enabled = false;
                iBigExplosionParticles.Children[1].Base_Data.Enabled = false;
                iBigExplosionParticles.Children[2].Base_Data.Enabled = false;
            }

            // Same load-once rule as the big explosion, but this hierarchy's root is cast to
            // Entity3DTransform rather than EntityGroup.
            if (iMagicExplosionParticles.Children.Count == 0)
            {
                String lMagicExplosionParticlesPath = Globals.SceneGraphPath;
                lMagicExplosionParticlesPath += @"Particles - Magic Explosion.xml";
                iMagicExplosionParticles = (Entity3DTransform)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, lMagicExplosionParticlesPath);
                iMagicExplosionParticles.Children[0].Base_Data.Enabled = false;
                iMagicExplosionParticles.Children[1].Base_Data.Enabled = false;
                iMagicExplosionParticles.Children[2].Base_Data.Enabled = false;
            }

            //
            //
            //  Handle the character picture
            for (int j = 0; j < 4; j++)
            {
                List<EntityBase> lCharacterPictures = new List<EntityBase>();
                // Pictures are tagged USERTAG_CHAR_PICS_BASE + 0 to + 3. Each tag needs a match,
                // since index 0 is read unchecked. Only the picture whose index equals
                // iCharacterIdx stays visible.
                Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_CHAR_PICS_BASE + j, ref lCharacterPictures);

                if (j == iCharacterIdx)
                {
                    lCharacterPictures[0].Base_Data.Visible = true;
                }
                else
                {
                    lCharacterPictures[0].Base_Data.Visible = false;
                }
            }
            //
            //
            //  Handle the realm name
            int lRealmIdx = (int)((iCurrentLevelNumber - 1) / 8.0f);
            // Each block of 8 levels maps to one realm texture. For level 12, (12 - 1) / 8.0 =
            // 1.375 truncates to 1, giving levelname_03_large. Levels 1 to 32 map to indices 0 to
            // 3; level 33 would give index 4, past the array.
            string[] lTextures =
            {
                "Textures/levelname_01_large",
                "Textures/levelname_03_large",
                "Textures/levelname_04_large",
                "Textures/levelname_05_large"
            };

            iMessage_Realm_Name.Data.ScreenQuad.setTexture(lTextures[lRealmIdx], true);
            // Centres the quad about x = 400; a quad 300 wide is placed at X = 250.
            iMessage_Realm_Name.Data.ScreenQuad.Position.X = 400 - (iMessage_Realm_Name.Data.ScreenQuad.Width / 2);
            iMessage_Realm_Name.Data.ScreenQuad.flagForRebuild();
            //
            //
            //  Reset any counters
            iLadder_Balls.Value = 10;
            iCounter_Balls.Value = iLadder_Balls.Value;
            iConsecHitBar.Value = 0;

            iCounter_SecondaryScoreBoard.Value = 0;
            iCounter_ScoreBoard.Value = 0;

            iMagicLetterHitCount = 0;

            iShown2RemainingOrbsMessage = false;
            iShown1RemainingOrbMessage = false;

            iShownMagicBall = false;

            // Other per-level flags are cleared above, then the multiplier is refreshed and the
            // cannon hidden.
            updateMultiplier(true);
            hideCannon();
        }

        /// <summary>
        /// Drops every big bumper's grandparent transform to Y = -100 at once, keeping its X and Z.
        /// The search covers the whole scene graph.
        /// </summary>
        private void hideBigBumpers()
        {
            List<EntityBase> lBigBumpersFound = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_BIG_BUMPER, ref lBigBumpersFound);
            for (int i = 0; i < lBigBumpersFound.Count; i++)
            {
                ((Entity3DTransform)(lBigBumpersFound[i].Parent.Parent)).iTransform.Position = new Vector3(((Entity3DTransform)(lBigBumpersFound[i].Parent.Parent)).iTransform.Position.X, -100.0f, ((Entity3DTransform)(lBigBumpersFound[i].Parent.Parent)).iTransform.Position.Z);
            }
        }

        /// <summary>
        /// First removes the object under the free ball bucket tag and the paddle, by flagging
        /// their grandparents for deletion. It then animates the big bumpers up to Y = -68 over 500
        /// with sinusoidal interpolation. Nulling iPaddle keeps later code from using the deleted
        /// paddle.
        /// </summary>
        private void showBigBumpers(bool aTwoOnly)
        {
            List<EntityBase> lTall_Tube_Geom = new List<EntityBase>();
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_FREE_BALL_BUCKET, ref lTall_Tube_Geom);
            if (lTall_Tube_Geom.Count > 0)
            {
                lTall_Tube_Geom[0].Parent.Parent.flagForDelete();
            }

            if (iPaddle != null)
            {
                iPaddle.Parent.Parent.flagForDelete();
                iPaddle = null;
            }

            List<EntityBase> lBigBumpersFound = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_BIG_BUMPER, ref lBigBumpersFound);

            //  Pick which bumper to skip when only two should show
            int lSkipIdx = 0;
            if (aTwoOnly == true)
            {
                // The current millisecond modulo 3 picks index 0, 1 or 2 to leave down. At
                // millisecond 457, 457 % 3 = 1, so the second bumper found stays hidden. With
                // fewer bumpers than the skip index, all of them rise.
                lSkipIdx = DateTime.Now.Millisecond % 3;
            }

            for (int i = 0; i < lBigBumpersFound.Count; i++)
            {
                // When aTwoOnly is false, the skip index is ignored and every bumper is raised.
                if (aTwoOnly == false || i != lSkipIdx)
                {
                    ((Entity3DTransform)(lBigBumpersFound[i].Parent.Parent)).iTransform.moveTo(new Vector3(((Entity3DTransform)(lBigBumpersFound[i].Parent.Parent)).iTransform.Position.X, -68.0f, ((Entity3DTransform)(lBigBumpersFound[i].Parent.Parent)).iTransform.Position.Z), 500, ValueModifier.InterpolationStyleType.Sinusoidal, null);
                }
            }
        }

        /// <summary>
        /// Randomly permutes the positions of all green, yellow and black pegs among themselves.
        /// Blocks, bumpers and letters are left where they are.
        /// </summary>
        private void shufflePegs()
        {
            //  Find all the coloured pegs
            List<EntityBase> lPegsFound = new List<EntityBase>();
            // The three searches share one list, so the code relies on each search appending to
            // it.
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_GREEN_PEG, ref lPegsFound);
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_YELLOW_PEG, ref lPegsFound);
            iLevelObjectsPivot.findDescendantsByUserTag(USERTAG_BLACK_PEG, ref lPegsFound);

            //  Nothing to do if there is less than two coloured pegs on the stage
            int lPegCount = lPegsFound.Count;
            // With zero or one peg there is nothing to swap.
            if (lPegCount < 2)
            {
                return;
            }

            //  Gather the positions of the pegs in the level
            List<Vector3> lPegPositions = new List<Vector3>();
            for (int i = 0; i < lPegCount; i++)
            {
                //  Get the peg transform
                Entity3DTransform lPegTransformRef = (Entity3DTransform)lPegsFound[i].Parent.Parent;
                // The positions are copied before any peg moves, so later moves cannot change the
                // pool.
                Vector3 lNewPosition = new Vector3(lPegTransformRef.iTransform.Position.X, lPegTransformRef.iTransform.Position.Y, lPegTransformRef.iTransform.Position.Z);
                lPegPositions.Add(lNewPosition);
            }

            for (int i = 0; i < lPegCount; i++)
            {
                //  Get the peg transform
                Entity3DTransform lPegTransformRef = (Entity3DTransform)lPegsFound[i].Parent.Parent;

                //  Randomly set the current position to a position of another peg
                int lRandomIdx = iRandom.Next(lPegPositions.Count);
                lPegTransformRef.iTransform.Position = lPegPositions[lRandomIdx];
                lPegPositions.RemoveAt(lRandomIdx);
            }
        }

        /// <summary>
        /// Hiding disables the ghost ball and parks it at Y = 9999. Its physics body is then moved
        /// to match the parked transform, keeping it out of the play area. Showing only re-enables
        /// it where it is.
        /// </summary>
        private void showGhostBall(bool aShow)
        {
            if (aShow == false)
            {
                iGhostBall.setEnabled(false, true);
                iGhostBall.Transform.Position = new Vector3(0, 9999.0f, 0);
                iGhostBall.moveBodyToTransformMatrix(iGhostBall.getWorldTransform());
            }
            else
            {
                iGhostBall.setEnabled(true, true);
            }
            if (iGhostRibbon != null)
            {
                // The ghost trail's visibility follows the ghost ball whenever a ribbon exists.
                iGhostRibbon.Base_Data.Visible = aShow;
            }
        }

        /// <summary>
        /// Builds the ghost ball once, with the same radius, collision categories and hidden debug
        /// circle as a real cannonball. Its Ghostball user data lets collision reports tell it
        /// apart.
        /// </summary>
        private void constructGhostBall()
        {
            iGhostBall = new EntityFarseerBody();
            iGhostBall.makeCircle(CANNONBALL_RADIUS, 1.1f);
            iGhostBall.Data.Body.IgnoreGravity = true;
            iGhostBall.Base_Data.Visible = false;

            EntityFarseerGeometry lGhostBallGeom = new EntityFarseerGeometry();
            lGhostBallGeom.UserData = new UserDataBase(UserDataBase.UserDataType.GhostballUserDataType);
            iGhostBall.addChild(lGhostBallGeom);
            lGhostBallGeom.Data.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat4;
            lGhostBallGeom.Data.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat1 | FarseerGames.FarseerPhysics.CollisionCategory.Cat2 | FarseerGames.FarseerPhysics.CollisionCategory.Cat5;
            lGhostBallGeom.makeCircle(CANNONBALL_RADIUS, 32);
            lGhostBallGeom.EventReportTarget = this;
            lGhostBallGeom.Data.Circle.LineColour = Color.Lime;
            lGhostBallGeom.Base_Data.Visible = false;

            // This scaled transform is where relaunchGhostBall hangs each new ribbon.
            iGhostTransform = new Entity3DTransform();
            iGhostTransform.iTransform.Scale = new Vector3(0.23f, 0.23f, 1.0f);
            lGhostBallGeom.addChild(iGhostTransform);
            iDynamicEntities.addChild(iGhostBall);
            // The ghost ball is added to the dynamic entities and then parked, so it starts hidden
            // and disabled.
            showGhostBall(false);
        }

        private void relaunchGhostBall(Vector3 aTargetPos)
        {
            showGhostBall(true);

            // Clears any leftover motion from the previous flight before repositioning at the
            // launch origin.
            iGhostBall.Data.Body.ResetDynamics();
            iGhostBall.Transform.Position = iLaunchOrigin.WorldPosition;
            iGhostBall.moveBodyToTransformMatrix(Matrix.Identity);
            iGhostBall.Data.Body.IgnoreGravity = true;

            //  Launch the ball in the direction of the target
            Vector3 lDirection = aTargetPos - iLaunchOriginAnchor.WorldPosition;
            lDirection.Normalize();
            lDirection = lDirection * 70.0f;
            // Only X and Y feed the 2D Farseer body. A unit direction of (0.6, 0.8) becomes an
            // impulse of (42, 56).
            iGhostBall.Data.Body.ApplyImpulse(new Vector2(lDirection.X, lDirection.Y));

            // Gives the ghost a lifetime of 30 * 1000 = 30000.
            iGhostBall.Base_Data.LifeTimeRemaining = 30 * 1000.0f;

            if (iGhostRibbon != null)
            {
                // The previous trail is deleted and a fresh ribbon added, so each flight draws a
                // new trail.
                iGhostRibbon.flagForDelete();
            }
            iGhostRibbon = new EntityRibbon(0.35f, 100, "Textures/ribbon_02");
            iGhostTransform.addChild(iGhostRibbon);

            // Clears the ready flag and the peg-hit count for the new flight.
            iGhostBallReadyToLaunch = false;
            iGhostBallPegCollisionCount = 0;
        }

        /// <summary>
        /// Spawns a real cannonball at the launch origin and gives it the same 70-unit impulse as
        /// the ghost. Its geometry is tagged as a cannonball for collision reports. It then
        /// decrements both the ladder and the ball counter, marks a cannonball as alive, plays the
        /// launch sound and hides the ghost ball.
        /// </summary>
        private void launchBall(Vector3 aTargetPos)
        {
            //
            //  Create the rigid body
            EntityFarseerBody lCannonball = new EntityFarseerBody();
            lCannonball.makeCircle(CANNONBALL_RADIUS, 1.1f);
            lCannonball.Transform.Position = iLaunchOrigin.WorldPosition;
            lCannonball.moveBodyToTransformMatrix(Matrix.Identity);
            // Gravity starts off for the new cannonball, as it does for the ghost ball.
            lCannonball.Data.Body.IgnoreGravity = true;
            lCannonball.Base_Data.Visible = false;

            EntityFarseerGeometry lCannonballGeom = new EntityFarseerGeometry();
            lCannonballGeom.UserData = new UserDataBase(UserDataBase.UserDataType.CannonballUserDataType);
            lCannonball.addChild(lCannonballGeom);
            lCannonballGeom.Data.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat4;
            lCannonballGeom.Data.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat1 | FarseerGames.FarseerPhysics.CollisionCategory.Cat2 | FarseerGames.FarseerPhysics.CollisionCategory.Cat5;
            lCannonballGeom.makeCircle(CANNONBALL_RADIUS, 32);
            lCannonballGeom.EventReportTarget = this;
            lCannonballGeom.Data.Circle.LineColour = Color.Lime;
            lCannonballGeom.Base_Data.Visible = false;



            //  Create the visual model and hang it onto the rigid body
            EntityStaticModel lCannonballVisual = new EntityStaticModel();
            // The visible model hangs under a scaled transform on the geometry, so it moves with
            // the physics body.
            lCannonballVisual.setModel("Models/cannon_ball");
            Entity3DTransform lCannonballTransform = new Entity3DTransform();
            lCannonballTransform.iTransform.Scale = new Microsoft.Xna.Framework.Vector3(0.23f, 0.23f, 1.0f);
            lCannonballGeom.addChild(lCannonballTransform);
            lCannonballTransform.addChild(lCannonballVisual);

            // The small flame trail is attached only when its emitter data has been loaded.
            if (iSmallFlameData != null)
            {
                EntityParticleEmitter lSmallFlameEmitter = new EntityParticleEmitter(iSmallFlameData);
                lCannonballTransform.addChild(lSmallFlameEmitter);
            }

            EntityCameraRig lCannonball_Rig = new EntityCameraRig();
            lCannonball_Rig.Base_Data.Label = "Rig";
            // A camera rig labelled "Rig" sits 50 units along Z from the ball's model and travels
            // with it.
            lCannonball_Rig.Camera.LocalTransform.Position = new Vector3(0.0f, 0.0f, 50.0f);
            lCannonballVisual.addChild(lCannonball_Rig);


            //  Launch the ball in the direction of the target
            Vector3 lDirection = aTargetPos - iLaunchOriginAnchor.WorldPosition;
            lDirection.Normalize();
            lDirection = lDirection * 70.0f;
            lCannonball.Data.Body.ApplyImpulse(new Vector2(lDirection.X, lDirection.Y));
            iDynamicEntities.addChild(lCannonball);

            // Both the ladder and the on-screen counter drop by one per launch, keeping them equal
            // as set during initialisation.
            iLadder_Balls.decrement();

            iCounter_Balls.decrement();

            iCannonballIsAlive = true;

            MasterGameController.Audio.Sfx_LaunchBall.play();

            showGhostBall(false);
        }

        /// <summary>
        /// Launches an extra ball with gravity on from the start. It does not change ball counts,
        /// the alive flag or the ghost ball. The fixed start point (0, 49, 0) is pushed 10.5 units
        /// toward the target. For a target at the origin, the alignment (0, -49) normalises to (0,
        /// -1), giving a launch position of (0, 38.5, 0).
        /// </summary>
        private void launchMultiball(Vector3 aTargetPos)
        {
            Vector3 lLaunchPos = new Vector3(0.0f, 49.0f, 0.0f);
            Vector3 lAlignment = aTargetPos - lLaunchPos;
            lAlignment.Normalize();
            lAlignment = lAlignment * 10.5f;
            lLaunchPos = lLaunchPos + lAlignment;

            //
            //  Create the rigid body
            EntityFarseerBody lCannonball = new EntityFarseerBody();
            lCannonball.makeCircle(CANNONBALL_RADIUS, 1.1f);
            lCannonball.Transform.Position = lLaunchPos;
            lCannonball.moveBodyToTransformMatrix(Matrix.Identity);
            lCannonball.Data.Body.IgnoreGravity = false;
            lCannonball.Base_Data.Visible = false;

            EntityFarseerGeometry lCannonballGeom = new EntityFarseerGeometry();
            // Multiball user data separates these balls from the main cannonball in collision
            // reports.
            lCannonballGeom.UserData = new UserDataBase(UserDataBase.UserDataType.MultiballUserDataType);
            lCannonball.addChild(lCannonballGeom);
            lCannonballGeom.Data.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat4;
            lCannonballGeom.Data.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat1 | FarseerGames.FarseerPhysics.CollisionCategory.Cat2 | FarseerGames.FarseerPhysics.CollisionCategory.Cat5;
            lCannonballGeom.makeCircle(CANNONBALL_RADIUS, 32);
            lCannonballGeom.EventReportTarget = this;
            lCannonballGeom.Data.Circle.LineColour = Color.Lime;
            lCannonballGeom.Base_Data.Visible = false;



            //  Create the visual model and hang it onto the rigid body
            EntityStaticModel lCannonballVisual = new EntityStaticModel();
            lCannonballVisual.setModel("Models/cannon_ball");
            Entity3DTransform lCannonballTransform = new Entity3DTransform();
            lCannonballTransform.iTransform.Scale = new Microsoft.Xna.Framework.Vector3(0.23f, 0.23f, 1.0f);
            lCannonballGeom.addChild(lCannonballTransform);
            lCannonballTransform.addChild(lCannonballVisual);
            // Multiballs carry a ribbon trail instead of the flame emitter.
            lCannonballTransform.addChild(new EntityRibbon(1.7f, 25, "Textures/ribbon_01"));

            EntityCameraRig lCannonball_Rig = new EntityCameraRig();
            lCannonball_Rig.Base_Data.Label = "Rig";
            lCannonball_Rig.Camera.LocalTransform.Position = new Vector3(0.0f, 0.0f, 50.0f);
            lCannonballVisual.addChild(lCannonball_Rig);


            //  Launch the ball in the direction of the target
            Vector3 lDirection = aTargetPos - lLaunchPos;
            lDirection.Normalize();
            lDirection = lDirection * 70.0f;
            lCannonball.Data.Body.ApplyImpulse(new Vector2(lDirection.X, lDirection.Y));
            iDynamicEntities.addChild(lCannonball);

            MasterGameController.Audio.Sfx_LaunchBall.play();
        }
    };
}
