/*
 * Drives the game's jobs end to end on the one Game1 that the shared harness owns, so each test
 * begins where the one before it, in ordinal name order, stopped: S07 leaves the levels menu open
 * for S08, and S16 leaves the level end window up for S17. The private helpers turn intentions
 * into pad input and frame steps, and read game state by reflection into the content loader and
 * the gameplay stage. dropBall skips aiming by placing the live cannonball above a piece, after
 * which the game's own physics and handlers decide what happens. writeProgress rewrites the save
 * file and drops the cached gamer data, so the next menu reads it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex;
using TeltaNex.Core;
using TeltaNex.Core.SpecialEffects;
using TeltaNex.Entities;
using Xunit;
using static Game_01.Tests.GameHarness;

namespace Game_01.Tests
{
    /// <summary>
    /// The program's jobs through the running program, one test per job, in the game's own flow
    /// (the tests run in name order on one shared Game1).
    /// </summary>
    [Collection("Game")]
    [TestCaseOrderer("Game_01.Tests.ByNameOrderer", "Tests")]
    public class JobTests
    {
        /// <summary>
        /// User tag of the golden orbs that must all be hit to end a level; S02b requires every
        /// level scene file to hold at least one.
        /// </summary>
        const int YELLOW_PEG = 1002;
        /// <summary>
        /// The one harness that xUnit's "Game" collection fixture shares, so the game, its scene
        /// and its save folder carry over from test to test.
        /// </summary>
        GameHarness H;

        /// <summary>
        /// xUnit builds a new JobTests for each test, so fields here do not survive between tests;
        /// only the harness does.
        /// </summary>
        public JobTests(GameHarness aHarness)
        {
            H = aHarness;
        }

        /// <summary>
        /// Looked up by name on every call, so it returns whatever object the game holds in that
        /// field at that moment.
        /// </summary>
        object loader()
        {
            return field(H.iGame, "iContentLoader");
        }

        /// <summary>
        /// Two reflective hops, game to controller to gameplay stage, repeated on each call rather
        /// than cached.
        /// </summary>
        object stage()
        {
            return field(field(H.iGame, "iMGC"), "iStageGameplay");
        }

        /// <summary>
        /// The cast unboxes value-type fields, so T must match the field's declared type exactly
        /// (bool, int, Vector3); a mismatch throws InvalidCastException and a wrong name throws
        /// MissingFieldException from field.
        /// </summary>
        T stageField<T>(string aName)
        {
            return (T)field(stage(), aName);
        }

        /// <summary>Pushes the D-pad down until the button tagged aTag has the focus, then presses A.</summary>
        void choose(int aTag)
        {
            // focused reports 0 while no push button mesh or focused node exists, so this waits
            // until the menu has built its focus ring.
            H.until(() => focused() != 0, 300, "a focus ring");
            // Menus wrap around (S05 goes up from 401 to 405 and down from 405 to 401), so up to
            // eight DOWN presses reach any button in a ring of up to nine.
            for (int i = 0; i < 8 && focused() != aTag; i++)
            {
                H.press(DOWN);
            }
            // Fails here, before pressing A, if the wanted button was never reached.
            Assert.Equal(aTag, focused());
            H.press(A);
        }

        /// <summary>
        /// The cast to UserData_Peg means every entity carrying aTag must have peg user data, or
        /// this throws.
        /// </summary>
        List<EntityBase> livePegs(int aTag)
        {
            List<EntityBase> lPegs = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(aTag, ref lPegs);
            // Hit pegs stay in the scene graph, flagged dead, until the shot's tally clears them
            // (S15), so counting by tag alone would include them.
            return lPegs.Where(p => !((UserData_Peg)p.UserData).IsDead).ToList();
        }

        /// <summary>
        /// Proportional steering with gain 0.07: an error of 5 world units asks for 0.35, sent as
        /// 0.24 + 0.35 * 0.76 = 0.506; an error of 20 clamps to 1 and is sent as full tilt.
        /// </summary>
        static float stickFor(float aError)
        {
            // Cursor speed is 10 px per update at full tilt (about 1.5 world units); MonoGame
            // rescales the stick past its 0.24 dead zone, so the wanted output is mapped back.
            float lOut = Math.Clamp(aError * 0.07f, -1f, 1f);
            // Zero stays zero so the stick rests in the dead zone; anything else is pushed past
            // 0.24 so even a tiny correction moves the cursor.
            return lOut == 0 ? 0 : Math.Sign(lOut) * (0.24f + Math.Abs(lOut) * 0.76f);
        }

        /// <summary>Steers the cursor with the stick until the click-zone point is on aTarget, then fires with A.</summary>
        void shootAt(Vector3 aTarget)
        {
            // Undrawn frames keep one update per frame, so each stick setting is applied for a
            // single update before the error is measured again.
            H.iQuiet = true;
            // The predicate runs before each frame, so it both measures the error and sets the
            // stick for the frame about to be stepped.
            H.until(() =>
            {
                // Where the aiming ray meets the click zone, read from the stage each frame in
                // world units.
                Vector3 lAt = stageField<Vector3>("iLatestClickZoneIntersectionPosition");
                Vector2 lError = new Vector2(aTarget.X - lAt.X, aTarget.Y - lAt.Y);
                // 0.3 world units is about a fifth of one full-tilt update's travel (1.5), so the
                // proportional gain settles inside it instead of overshooting back and forth.
                bool lOnTarget = lError.Length() < 0.3f;
                // The stick is centred once on target so the cursor holds still through the A
                // press; positive Y error pushes the stick up, which the harness flips to SDL's
                // downward axis.
                H.stick(lOnTarget ? 0 : stickFor(lError.X), lOnTarget ? 0 : stickFor(lError.Y));
                return lOnTarget;
            }, 400, "the cursor on " + aTarget);
            // Cleared before press, which sets and clears iQuiet itself and then steps ten drawn
            // frames.
            H.iQuiet = false;
            H.press(A);
        }

        /// <summary>
        /// The peg's first child must be its 3D transform; the cast throws if the scene places
        /// anything else first.
        /// </summary>
        static Vector3 position(EntityBase aPeg)
        {
            return ((Entity3DTransform)aPeg.Children[0]).WorldPosition;
        }

        /// <summary>
        /// aGeom must be a Farseer geometry whose parent is its body; the result is the body
        /// position in physics coordinates, where positive Y is up (gravity is (0, -110)).
        /// </summary>
        static Vector2 at(EntityBase aGeom)
        {
            return ((EntityFarseerBody)aGeom.Parent).Data.Body.Position;
        }

        /// <summary>
        /// Scans every Farseer geometry and keeps those whose user data has aType; the type pattern
        /// also skips geometries with null or non-UserDataBase user data.
        /// </summary>
        static List<EntityFarseerBody> balls(UserDataBase.UserDataType aType)
        {
            List<EntityBase> lGeoms = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByType(EntityBase.EntityTypeEnum.FarseerGeometry, ref lGeoms);
            // Bodies already flagged for delete are left out, so a ball caught or drained this
            // frame stops counting before it leaves the graph.
            return lGeoms.Where(g => g.UserData is UserDataBase u && u.Type == aType && !g.Parent.FlaggedForDelete).Select(g => (EntityFarseerBody)g.Parent).ToList();
        }

        /// <summary>
        /// Null means no live cannonball; launch, S15a and S27 use that as the signal for a launch
        /// or a catch.
        /// </summary>
        static EntityFarseerBody ball()
        {
            return balls(UserDataBase.UserDataType.CannonballUserDataType).FirstOrDefault();
        }

        /// <summary>
        /// Unlike livePegs this keeps dead pegs and any entity type with the tag, e.g. bubbles,
        /// blocks and the paddle.
        /// </summary>
        static List<EntityBase> tagged(int aTag)
        {
            List<EntityBase> lFound = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(aTag, ref lFound);
            return lFound;
        }

        /// <summary>Fires at wherever the cursor is, as soon as the cannon is ready.</summary>
        void launch()
        {
            // 900 frames leaves room for a whole shot tally when the previous ball is still
            // finishing.
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 900, "the cannon");
            H.iQuiet = true;
            // One quiet frame first absorbs any catch-up from the last drawn frame, so A is held
            // for a single update or two, as press does.
            H.frames(1);
            H.button(A, true);
            H.frames(1);
            H.button(A, false);
            // The ball appears on release (S15a), so it is expected within five frames; there is
            // no ten-frame pause afterwards as press has, so the test can act on the ball at once.
            H.until(() => ball() != null, 5, "a cannonball");
            H.iQuiet = false;
        }

        /// <summary>
        /// Moves the live cannonball to rest at aOffset from the piece aPiece and lets it fall, as
        /// the game's own bounce and teleport code moves bodies; physics and handlers do the rest.
        /// </summary>
        void dropBall(EntityBase aPiece, float aDx, float aDy)
        {
            // Runs on the game thread between frames, so the body is never moved while the physics
            // step is running.
            H.onGame(() =>
            {
                // Needs a live cannonball; with none, ball returns null and this throws, so
                // callers launch first.
                EntityFarseerBody lBall = ball();
                // Clears velocity so the ball starts the drop at rest and only gravity and
                // contacts move it.
                lBall.Data.Body.ResetDynamics();
                // Offsets are in physics units from the piece's body; positive aDy puts the ball
                // above it, so (0.5, 3.5) over an orb falls onto it slightly off centre and
                // glances off.
                lBall.Data.Body.Position = at(aPiece) + new Vector2(aDx, aDy);
                // Gravity is switched on in case the ball was held without it, so it always falls
                // from the new spot.
                lBall.Data.Body.IgnoreGravity = false;
            });
        }

        void drain()
        {
            // Four units above the deadzone geometry, so the ball falls into it and ends the shot.
            dropBall(label("Deadzone Geom"), 0, 4);
        }

        /// <summary>Hits every golden orb with one ball, drains it, and waits for the level end window.</summary>
        void clearLevel()
        {
            launch();
            // The list of live orbs is taken once, before any hit; orbs are then hit one after
            // another by the same ball.
            foreach (EntityBase lOrb in livePegs(YELLOW_PEG))
            {
                // Half a unit off centre keeps the ball from resting on the orb and lets it fall
                // away after each hit.
                dropBall(lOrb, 0.5f, 3.5f);
                // Waits for this orb's dead flag before moving the ball to the next one, so every
                // orb registers its hit.
                H.until(() => ((UserData_Peg)lOrb.UserData).IsDead, 600, "the orb hit");
            }
            drain();
            // Up to 1800 frames for the tally and the end-of-level sequences before the window
            // opens.
            H.until(() => label("Window - Level End") != null, 1800, "the level end window");
            // Lets the window's texts and focus settle before the caller presses or reads
            // anything.
            H.frames(10);
        }

        /// <summary>Adventure: clears the level, takes Next Level and the trial advert, and starts the next level.</summary>
        void clearAndPlayNext()
        {
            clearLevel();
            // A takes the level end window's default choice; per the summary, Next Level, which in
            // the trial opens the advert first.
            H.press(A);
            H.until(() => label("Advert Menu Objects") != null, 600, "the trial advert");
            H.frames(5);
            // B closes the advert; character select for the next level follows.
            H.press(B);
            startLevel(false);
        }

        /// <summary>Character select (Emerald), the level start window, then the intro up to the cannon.</summary>
        string startLevel(bool aFirstPlayCard)
        {
            H.until(() => label("Window - Character Select") != null, 600, "character select");
            // Confirms the default character before A, so the level is always started as Emerald.
            Assert.Equal("Emerald", text(7401));
            H.press(A);
            H.until(() => label("Window - Level Start") != null, 300, "the level start window");
            // Read before A because the level start window closes when A is pressed (S10).
            string lTitle = text(96400);
            H.press(A);
            // Only a first play of a level shows this pause card; passing true where it does not
            // appear makes the wait time out.
            if (aFirstPlayCard)
            {
                H.until(() => label("Window - Level Paused") != null, 600, "the first-play card");
                H.press(A);
            }
            // The intro ends when the cannon is ready for a launch, so callers can fire at once.
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 600, "the cannon after the intro");
            return lTitle;
        }

        /// <summary>
        /// Writes the progress file: the count of unlocked levels in each of the four realms. The
        /// game reads it once per run and keeps it (MasterGameController.getGamerData), so the
        /// kept copy is dropped too and the next menu reads the file, as a new run would.
        /// </summary>
        void writeProgress(params int[] aRealmLevels)
        {
            // The save folder the game uses under the harness's storage root.
            string lFolder = Path.Combine(H.iSaveRoot, "Orbyx_ MOOC");
            Directory.CreateDirectory(lFolder);
            // One line per realm, e.g. writeProgress(8, 1, 0, 0) writes "8", "1", "0", "0", which
            // playAs then checks as 9 unlocked levels.
            File.WriteAllLines(Path.Combine(lFolder, "Unknown Player.dat"), aRealmLevels.Select(n => n.ToString()));
            // Sets the private static cache to null on the game thread, so the next read goes back
            // to the file.
            H.onGame(() => typeof(MasterGameController).GetField("sCurrentGamerData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null));
        }

        /// <summary>
        /// From the main menu, with aUnlocked levels read from the progress file: Quick Play level
        /// 1-1, or for aAdventure Adventure (its furthest level, 1-4 in the trial); then the character
        /// that the pad moves aMoves reach on character select, the level start window and the intro
        /// up to the cannon.
        /// </summary>
        void playAs(bool aAdventure, int aUnlocked, int aCharIdx, params int[] aMoves)
        {
            if (aAdventure)
            {
                // Adventure, which opens character select directly once levels beyond the first
                // are unlocked (S32).
                choose(401);
            }
            else
            {
                // Quick Play: A on the realms menu and again on the levels menu takes their
                // default focus, realm one and level 1-1.
                choose(402);
                H.until(() => label("Realms Menu Objects") != null, 300, "the realms menu");
                // Ten frames let the menu's focus ring settle, as S07 and S08 do, before A is
                // pressed.
                H.frames(10);
                H.press(A);
                H.until(() => label("Levels Menu Objects") != null, 300, "the levels menu");
                H.frames(10);
                H.press(A);
            }
            H.until(() => label("Window - Character Select") != null, 600, "character select");
            // Checks that the file from writeProgress was read: the test cases pass the sum of its
            // lines, e.g. 2, 9 or 17.
            Assert.Equal(aUnlocked, MasterGameController.CurrentGamerData.TotalLevelsUnlocked);
            // Each move is a full press, e.g. RIGHT for index 1 or RIGHT then DOWN for index 3.
            foreach (int lMove in aMoves)
            {
                H.press(lMove);
            }
            // Character buttons carry the tags 7340 plus the character index, so this checks the
            // moves landed on the wanted one.
            Assert.Equal(7340 + aCharIdx, focused());
            H.press(A);
            H.until(() => label("Window - Level Start") != null, 300, "the level start window");
            H.press(A);
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 600, "the cannon after the intro");
            // The entity tagged 45600 plus the same index must be visible in the level, tying the
            // gameplay to the chosen character.
            Assert.True(tag(45600 + aCharIdx).Base_Data.Visible);
        }

        /// <summary>Drops the live ball onto the five letters in turn; the fifth starts the spell.</summary>
        void collectLetters()
        {
            // The five letters carry the tags 8890 to 8894 and are collected in that order.
            for (int lTag = 8890; lTag < 8895; lTag++)
            {
                dropBall(tag(lTag), 0, 4);
                // until runs to the end inside this iteration, so the lambda's capture of the
                // shared loop variable always reads this letter's tag.
                H.until(() => tag(lTag) == null, 60, "letter " + lTag);
            }
            // The fifth letter starts the spell, which pauses the physics simulator; callers then
            // wait for it to resume.
            Assert.True(Globals.PhysicsSimulatorPaused);
        }

        /// <summary>Casts the character's spell once more, as the fifth letter does.</summary>
        void castAgain()
        {
            // Invokes the stage's private spell start by reflection, on the game thread so it
            // falls between frames like game code.
            H.onGame(() => stage().GetType().GetMethod("startMagicSpellSequence", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(stage(), null));
        }

        void leaveForTheMainMenu()
        {
            // START opens the pause window; press steps enough frames for it to be in place before
            // the check.
            H.press(START);
            Assert.NotNull(label("Window - Level Paused"));
            // Y on the pause window leaves for the main menu (S31), unlike A, which resumes, and
            // B, which restarts.
            H.press(Y);
            H.until(() => label("Main Menu Objects") != null, 600, "the main menu");
        }

        [Fact]
        public void S01_J01_StartUpOpensA1280x720WindowWithPhysicsAndSceneGraph()
        {
            // One frame runs Initialize and LoadContent, which create the device, viewport
            // settings, physics and sound bank checked here.
            H.frames(1);
            Assert.Equal(1280, H.iGame.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(720, H.iGame.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.Equal(Color.Black, Globals.CurrentViewportSettings.BackColour);
            // Gravity points down the physics Y axis, which is why dropBall's positive offsets lie
            // above a piece.
            Assert.Equal(new Vector2(0, -110), Globals.PhysicsSimulator.Gravity);
            Assert.NotNull(Globals.SoundBank);
            Assert.True(H.iGame.IsActive);
        }

        [Fact]
        public void S02_J02_LoadingBarFillsThenFadesOut()
        {
            // Sixty frames in, loading is under way but not done, which the range check relies on.
            H.frames(60);
            int lTotal = (int)field(loader(), "iTotalItemCount");
            int lLoaded = (int)field(loader(), "iLoadedItemCount");
            EntityScreenQuad lBar = (EntityScreenQuad)field(loader(), "iProgressBar");
            // The loader's fixed item count; adding or removing content changes it.
            Assert.Equal(277, lTotal);
            Assert.InRange(lLoaded, 1, lTotal - 1);
            // The bar is 250 pixels wide when full and grows with the loaded fraction, truncated:
            // 100 of 277 items gives 250 * 100 / 277 = 90.25, shown as 90.
            Assert.Equal((int)(250f * lLoaded / lTotal), (int)lBar.Data.ScreenQuad.Width);
            // The fade begins only when every item has loaded, as the next check confirms.
            H.until(() => (bool)field(loader(), "iFadingScreenOut"), 900, "all items loaded");
            Assert.Equal(lTotal, (int)field(loader(), "iLoadedItemCount"));
            Assert.True(((EntityScreenQuad)field(loader(), "iProgressBar2")).Base_Data.Visible);
            H.until(() => textItem(t => t == "SELECT SCREEN SIZE") != null, 300, "the screen-size panel after the fade");
            // After the fade the loading bar's group has been taken out of the root scene graph.
            Assert.DoesNotContain(lBar.Parent, Globals.CurrentSceneGraph.Children);
        }

        [Fact]
        public void S02b_EveryShippedSceneFileLoadsThroughTheEngine()
        {
            // Every shipped scene file is counted, so a new or removed file fails here first.
            string[] lFiles = Directory.GetFiles(Globals.SceneGraphPath, "*.xml");
            Assert.Equal(32, lFiles.Length);
            // Loading builds engine entities and physics geometry, so it runs on the game thread.
            H.onGame(() =>
            {
                foreach (string lFile in lFiles)
                {
                    // A fresh root, not attached to the game's scene graph, so the running game is
                    // left as it was.
                    EntityGroup lRoot = new EntityGroup();
                    EntityBase lFirst = EntityBase.loadHierarchyFromFile(lRoot, lFile);
                    Assert.True(lFirst != null, lFile);
                    List<EntityBase> lFound = new List<EntityBase>();
                    lRoot.findDescendantsByType(EntityBase.EntityTypeEnum.FarseerGeometry, ref lFound);
                    // Every physics piece must have built its geometry on load.
                    Assert.All(lFound, g => Assert.NotNull(((EntityFarseerGeometry)g).Geometry));
                    // Level files must also hold a deadzone, which drain relies on, and at least
                    // one golden orb.
                    if (Path.GetFileName(lFile).StartsWith("Level - "))
                    {
                        Assert.NotNull(lRoot.findDescendant("Deadzone Geom"));
                        lFound.Clear();
                        lRoot.findDescendantsByUserTag(YELLOW_PEG, ref lFound);
                        Assert.NotEmpty(lFound);
                    }
                    // Deleting each root before the next file is loaded releases what it
                    // registered, as the harness does with the game's graph on Dispose.
                    lRoot.flagForDelete();
                    lRoot.deleteFlaggedChildren();
                }
            });
        }

        [Fact]
        public void S02c_ParticlesLiveForTheirDurationThenGo()
        {
            H.onGame(() =>
            {
                // One second, no randomness, room for two.
                EntityParticleEmitter_Data lSettings = new EntityParticleEmitter_Data();
                // Room for two, so one of the three particles added below is refused.
                lSettings.MaxParticles = 2;
                ParticleSystem lSystem = new ParticleSystem();
                lSystem.Initialize(lSettings);
                // Kept to put the frame time back after the test changes it, since later frames
                // read it too.
                float lElapsed = Globals.ModifiedElapsedGameTimeMS;
                // Each Update advances particles by 600 ms, so two updates pass the one-second
                // lifetime.
                Globals.ModifiedElapsedGameTimeMS = 600;
                for (int i = 0; i < 3; i++)
                {
                    lSystem.AddParticle(Vector3.Zero, Vector3.Zero);
                }
                // At 600 ms both particles are still alive.
                lSystem.Update();
                Assert.Equal(2, (int)field(lSystem, "iParticleCount"));
                // At 1200 ms both have passed one second and are removed.
                lSystem.Update();
                Assert.Equal(0, (int)field(lSystem, "iParticleCount"));
                lSystem.AddParticle(Vector3.Zero, Vector3.Zero);
                // Initialize again resets the count, dropping the particle just added.
                lSystem.Initialize(lSettings);
                Assert.Equal(0, (int)field(lSystem, "iParticleCount"));
                Globals.ModifiedElapsedGameTimeMS = lElapsed;
            });
        }

        [Fact]
        public void S03_J03_ScreenSizeArrowMovesAndStartConfirms()
        {
            EntityScreenQuad lArrow = (EntityScreenQuad)field(loader(), "iScreenTypeArrow");
            Assert.NotNull(textItem(t => t == "Press START to continue..."));
            // RIGHT puts the arrow at x 510 and LEFT brings it back to 260, the widescreen choice
            // that START then confirms.
            H.press(RIGHT);
            Assert.Equal(510f, lArrow.Data.ScreenQuad.Position.X);
            H.press(LEFT);
            Assert.Equal(260f, lArrow.Data.ScreenQuad.Position.X);
            H.press(START);
            Assert.True((bool)field(loader(), "iLoadComplete"));
            // The pad that pressed START becomes the current player, the harness's virtual pad
            // being PlayerIndex.One.
            Assert.Equal(PlayerIndex.One, CoreController.CurrentPlayerIndex);
            Assert.Equal(ViewportSettings.TelevisionType.TelevisionTypeWidescreen, Globals.CurrentViewportSettings.CurrentTelevisionType);
            Assert.Null(textItem(t => t == "SELECT SCREEN SIZE"));
        }

        [Fact]
        public void S04_J04_CompanyLogosThenMainMenu()
        {
            H.until(() => label("Company Logos") != null, 120, "the company logos");
            // Sixty frames into the logos the main menu must not yet be shown.
            H.frames(60);
            Assert.Null(label("Main Menu Objects"));
            // The logos leave and the main menu arrives within 600 frames.
            H.until(() => label("Main Menu Objects") != null, 600, "the main menu after about 5 s");
            Assert.Null(label("Company Logos"));
        }

        [Fact]
        public void S05_J05_MainMenuGreetsAndRingsFocusOverFiveTrialButtons()
        {
            // The greeting fills once the profile has loaded, which can lag behind the menu
            // itself.
            H.until(() => !string.IsNullOrEmpty(text(460)), 300, "the greeting");
            Assert.Equal("Loaded profile: Unknown Player", text(460));
            Assert.True(Guide.IsTrialMode);
            // Button 405 exists only in this trial layout of five buttons.
            Assert.NotNull(tag(405));
            Assert.Equal(401, focused());
            H.press(DOWN);
            Assert.Equal(402, focused());
            // From 402, UP goes to 401 and then wraps to 405 at the bottom.
            H.press(UP);
            H.press(UP);
            Assert.Equal(405, focused());
            // DOWN from the last button wraps to the first.
            H.press(DOWN);
            Assert.Equal(401, focused());
        }

        [Fact]
        public void S05b_J03_StandardSizeKeepsTheMainMenuInsideItsWindow()
        {
            // The master game controller, whose private applyTelevisionType sizes the viewport for
            // the chosen television type.
            object lMGC = field(H.iGame, "iMGC");
            Vector3[] lCorners = new Vector3[4];
            Vector2 lRightEdge = new Vector2();
            // Sets the type, then applies it by reflection; called only inside onGame so both
            // happen on the game thread.
            void apply(ViewportSettings.TelevisionType aType)
            {
                Globals.CurrentViewportSettings.CurrentTelevisionType = aType;
                lMGC.GetType().GetMethod("applyTelevisionType", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lMGC, null);
            }
            H.onGame(() =>
            {
                // Standard size gives an 800 wide viewport, and the 4:3 layout is measured against
                // it below.
                apply(ViewportSettings.TelevisionType.TelevisionTypeStandard);
                Assert.Equal(800, H.iGame.GraphicsDevice.Viewport.Width);
                ((EntityPushButton)tag(405)).Data.ScreenQuad.getVertices(ref lCorners);
                // A 5:4 viewport is narrower than the 4:3 layout, so its width sets the scale.
                H.iGame.GraphicsDevice.Viewport = new Viewport(0, 0, 750, 600);
                // Tells the layout helper that the viewport changed, so the conversion below uses
                // the 750 by 600 size.
                GameWindowPosition.notifyScreenResize();
                // The layout's right edge, x 800 on the 4:3 layout, scales by the width: 800 * 750
                // / 800 = 750.
                new GameWindowPosition(800, 300).toViewportPosition(ref lRightEdge);
                // Restores widescreen so later tests run at 1280 as S01 set up.
                apply(ViewportSettings.TelevisionType.TelevisionTypeWidescreen);
                Assert.Equal(1280, H.iGame.GraphicsDevice.Viewport.Width);
            });
            // Each corner of the fifth menu button must lie within the 800 by 600 standard
            // viewport.
            Assert.All(lCorners, c => Assert.True(c.X >= 0 && c.X <= 800 && c.Y >= 0 && c.Y <= 600, c.ToString()));
            Assert.Equal(750, lRightEdge.X);
        }

        [Fact]
        public void S06_J10_CreditsOpenAndBButtonGoesBack()
        {
            // 403 is the third button of the main menu ring, reached by two DOWN presses from 401.
            choose(403);
            H.until(() => label("Credits Menu Objects") != null, 300, "the credits");
            Assert.NotNull(textItem(t => t == "Thanks for playing"));
            Assert.Null(label("Main Menu Objects"));
            // B leaves the credits for the main menu.
            H.press(B);
            H.until(() => label("Main Menu Objects") != null, 300, "the main menu again");
            Assert.Null(label("Credits Menu Objects"));
        }

        [Fact]
        public void S07_J07_QuickPlayShowsRealmsWithLocks()
        {
            choose(402);
            H.until(() => label("Realms Menu Objects") != null, 300, "the realms menu");
            H.frames(10);
            // A fresh profile has one level unlocked in the first realm.
            Assert.Equal("Realm levels unlocked : 1 of 8", text(561));
            Assert.Equal("AMBERWOOD FOREST IS A MAGICAL YET HAZARDOUS DOMAIN.", text(563));
            // Three lock icons are shown for the realms not yet open.
            Assert.True(tag(33437).Base_Data.Visible && tag(33438).Base_Data.Visible && tag(33439).Base_Data.Visible);
            // RIGHT moves to the second realm, whose text then names what must be completed first.
            H.press(RIGHT);
            Assert.Equal(502, focused());
            Assert.StartsWith("LOCKED : You must complete", text(561));
            H.press(LEFT);
            Assert.Equal(501, focused());
            // Leaves the levels menu open for S08.
            H.press(A);
            H.until(() => label("Levels Menu Objects") != null, 300, "the levels menu");
        }

        [Fact]
        public void S08_J08_LevelsMenuNamesLevelsAndStartsLevelOne()
        {
            H.frames(10);
            // The levels menu opens on level 1-1; the entity tagged 2792 is hidden there and shown
            // for 1-2.
            Assert.Equal("Level 1-1 - Basic Training", text(2790));
            Assert.False(tag(2792).Base_Data.Visible);
            H.press(RIGHT);
            Assert.StartsWith("Level 1-2 - ", text(2790));
            Assert.True(tag(2792).Base_Data.Visible);
            H.press(LEFT);
            // LEFT returns to 1-1 before A starts it.
            H.press(A);
            H.until(() => label("Window - Character Select") != null, 600, "character select");
            Assert.True(MasterGameController.QuickPlayMode);
            // The scene for level 1-1 carries the label "Level 008"; S25 and later tests name 1-2
            // "Level 024", 1-3 "Level 018" and 1-4 "Level 001".
            Assert.NotNull(label("Level 008"));
        }

        [Fact]
        public void S09_J11_CharacterSelectShowsSpellsAndRefusesLockedOnes()
        {
            Assert.Equal("Emerald", text(7401));
            Assert.Equal("MULTI-BALL", text(7403));
            // RIGHT focuses the second character; A on it is refused, and character select stays
            // open.
            H.press(RIGHT);
            H.press(A);
            Assert.Equal("Ruby", text(7401));
            Assert.Equal("?", text(7403));
            // The entity tagged 7480 is shown while a character that cannot be chosen is focused.
            Assert.True(tag(7480).Base_Data.Visible);
            Assert.NotNull(label("Window - Character Select"));
            // Back to the first character, whose A is accepted.
            H.press(LEFT);
            H.press(A);
            H.until(() => label("Window - Level Start") != null, 300, "the level start window");
            Assert.Null(label("Window - Character Select"));
        }

        [Fact]
        public void S10_J12_LevelStartShowsTitleAndDefaultTopFive()
        {
            // The score table fills after the window opens, so the last row is awaited before the
            // rest are read.
            H.until(() => text(96551) == "The Apprentice", 120, "the score table");
            Assert.Equal("Level 1-1 - Basic Training", text(96400));
            // Rows are tagged 96511 to 96551 in steps of ten, names on those tags, scores and
            // dates on the next two.
            Assert.Equal(new[] { "The Sorceror", "The Conjurer", "The Warlock", "The Mage", "The Apprentice" }, new[] { 96511, 96521, 96531, 96541, 96551 }.Select(text));
            Assert.Equal("1,000,000", text(96512));
            Assert.Equal("1 March 2009", text(96513));
            // A closes the level start window and begins the intro.
            H.press(A);
            Assert.Null(label("Window - Level Start"));
        }

        [Fact]
        public void S11_J13_IntroEndsWithCannonReadyAndFirstPlayCard()
        {
            // Read before any shot, as the starting value that later tests count down from.
            Assert.Equal("10", text(4011));
            Assert.Equal(3, livePegs(YELLOW_PEG).Count);
            // The first play of the level shows a pause card once the intro ends.
            H.until(() => label("Window - Level Paused") != null, 600, "the first-play pause card after the intro");
            Assert.True(stageField<bool>("iCannonReadyForLaunch"));
            // The entity tagged 77778 is hidden on the first-play card and shown on the START
            // pause window (S12).
            Assert.False(tag(77778).Base_Data.Visible);
            // A closes the card and gameplay resumes.
            H.press(A);
            Assert.Null(label("Window - Level Paused"));
            Assert.False(stageField<bool>("iGameplayPaused"));
        }

        [Fact]
        public void S12_J27_StartPausesWithRestartAndAResumes()
        {
            // START during play opens the pause window and sets the stage's paused flag.
            H.press(START);
            Assert.NotNull(label("Window - Level Paused"));
            Assert.True(stageField<bool>("iGameplayPaused"));
            Assert.True(tag(77778).Base_Data.Visible);
            // A on the pause window resumes play.
            H.press(A);
            Assert.Null(label("Window - Level Paused"));
            Assert.False(stageField<bool>("iGameplayPaused"));
        }

        [Fact]
        public void S12b_J18_BlackOrbRevivesTheShotsHitPegs()
        {
            // The level's first shot, so no earlier bounce has taken the black orb.
            launch();
            // Any live green peg; these carry the tag 1001.
            EntityBase lPeg = livePegs(1001).First();
            dropBall(lPeg, 0.5f, 3.5f);
            H.until(() => ((UserData_Peg)lPeg.UserData).IsDead, 120, "a green peg hit");
            // A green peg puts 100 points pending in the text tagged 4014.
            Assert.Equal("100", text(4014));
            // The black orb, tag 1004; it is deleted once it is hit.
            EntityBase lBlack = tag(1004);
            dropBall(lBlack, 0.5f, 3.5f);
            H.until(() => tag(1004) == null, 120, "the black orb deleted");
            Assert.NotNull(textItem(t => t == "100 Points Lost"));
            Assert.NotNull(textItem(t => t == "Hitting a black orb reverts all red orbs to their original color!"));
            // Straight after the black orb the hit peg is still dead; it revives during the
            // sequence that follows.
            Assert.True(((UserData_Peg)lPeg.UserData).IsDead);
            H.until(() => !((UserData_Peg)lPeg.UserData).IsDead, 300, "the peg revived");
            // Reverting the hit pegs also takes back their pending points.
            Assert.Equal("0", text(4014));
            // The sequence pauses physics; the ball is drained only once motion resumes.
            H.until(() => !Globals.PhysicsSimulatorPaused, 120, "motion resumed");
            drain();
            // The cannon re-arms after the tally, so S13 can aim at once.
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 900, "the cannon re-armed");
        }

        [Fact]
        public void S13_J14_AimAndLaunchUsesABall()
        {
            // The orb under the cannon, a little off centre so the ball glances off instead of
            // coming to rest on top of it.
            EntityBase lPeg = livePegs(YELLOW_PEG).OrderBy(p => Math.Abs(position(p).X)).First();
            // Aim at the orb plus half a unit in X, so the shot still touches the orb.
            shootAt(position(lPeg) + new Vector3(0.5f, 0, 0));
            // Ten at the start, one used by S12b's launch and one by this shot.
            Assert.Equal("8", text(4011));
            Assert.False(stageField<bool>("iCannonReadyForLaunch"));
            Assert.True(stageField<bool>("iCannonballIsAlive"));

            // A ball that stands still for an update adds a trail segment with no width, not NaN.
            VertexPositionColorTexture[] lVerts = null;
            H.onGame(() =>
            {
                // A fresh trail, separate from the game's, fed the positions directly.
                Ribbon lTrail = new Ribbon(1.7f, 25, 1, "Textures/ribbon_01");
                // The second and third points are equal, so the last segment has zero length.
                foreach (float y in new[] { 0f, 5f, 5f })
                {
                    lTrail.update(new Vector2(0, y));
                }
                // rebuild is private and makes the vertex array read below.
                typeof(Ribbon).GetMethod("rebuild", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lTrail, null);
                lVerts = (VertexPositionColorTexture[])field(lTrail, "iVerts");
            });
            // Three points give six vertices.
            Assert.Equal(6, lVerts.Length);
            Assert.All(lVerts, v => Assert.False(float.IsNaN(v.Position.X), v.Position.ToString()));
        }

        [Fact]
        public void S14_J17_HittingAYellowOrbScoresPendingPoints()
        {
            // S13's ball is still in play, so this waits for it to hit one of the three orbs.
            H.until(() => livePegs(YELLOW_PEG).Count < 3, 300, "a yellow orb hit");
            // The stage's count of orbs left matches the live orbs in the scene.
            Assert.Equal(livePegs(YELLOW_PEG).Count, stageField<int>("iYellowPegsRemaining"));
            // Pending points come with thousands separators, so they are parsed allowing commas.
            Assert.True(int.Parse(text(4014), System.Globalization.NumberStyles.AllowThousands) >= 1000);
            // Nothing is banked yet; the points stay pending until the shot's tally.
            Assert.Equal("0", text(4013));
        }

        [Fact]
        public void S15_J25_ShotTallyBanksPointsAndClearsHitPegs()
        {
            // The tally ends when the cannon re-arms.
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 900, "the cannon re-armed after the tally");
            // The tally moves the pending points into the banked score and resets pending to zero.
            Assert.Equal("0", text(4014));
            Assert.True(int.Parse(text(4013), System.Globalization.NumberStyles.AllowThousands) >= 1000);
            List<EntityBase> lPegs = new List<EntityBase>();
            // Green pegs, golden orbs and the black orb, gathered with the same list.
            foreach (int lTag in new[] { 1001, YELLOW_PEG, 1004 })
            {
                Globals.CurrentSceneGraph.findDescendantsByUserTag(lTag, ref lPegs);
            }
            // The tally removed every peg that was hit, so none left in the scene is dead.
            Assert.DoesNotContain(lPegs, p => ((UserData_Peg)p.UserData).IsDead);
            // S13's shot took at least one orb and not all three.
            Assert.InRange(stageField<int>("iYellowPegsRemaining"), 1, 2);
        }

        [Fact]
        public void S15a_J15_HoldingAStartsTheGhostBallBeforeTheReleaseLaunches()
        {
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 900, "the cannon");
            // The ghost ball body the stage keeps for previewing the shot.
            EntityFarseerBody lGhost = stageField<EntityFarseerBody>("iGhostBall");
            H.iQuiet = true;
            // An undrawn frame first, so holding A for three frames is about three updates.
            H.frames(1);
            H.button(A, true);
            H.frames(3);
            Assert.True(lGhost.Base_Data.Enabled);
            // While A is held the ghost ball flies, fast and below Y 100, but no cannonball exists
            // yet and the cannon stays ready.
            Assert.True(lGhost.Data.Body.LinearVelocity.Length() > 10);
            Assert.True(lGhost.Data.Body.Position.Y < 100);
            Assert.True(stageField<bool>("iCannonReadyForLaunch"));
            Assert.Null(ball());
            H.button(A, false);
            // The real cannonball is fired on release, within five frames.
            H.until(() => ball() != null, 5, "the launch on release");
            H.iQuiet = false;
            // Seven: one more ball used since S13's eight.
            Assert.Equal("7", text(4011));
            Assert.False(lGhost.Base_Data.Enabled);
        }

        [Fact]
        public void S15c_J21_MagicLettersLightTheHudAndCastMultiBall()
        {
            launch();
            // Earlier shots may have taken a letter or two on their way down.
            int[] lLeft = Enumerable.Range(8890, 5).Where(t => tag(t) != null).ToArray();
            Assert.NotEmpty(lLeft);
            // The stage's count matches the letters already taken.
            Assert.Equal(5 - lLeft.Length, stageField<int>("iMagicLetterHitCount"));
            foreach (int lTag in lLeft)
            {
                EntityBase lLetter = tag(lTag);
                // Each letter's HUD light carries the letter's tag minus ten and is off until that
                // letter is taken.
                Assert.False(tag(lTag - 10).Base_Data.Visible);
                // Placed exactly on the letter, with no offset, so it is taken in the next frames.
                dropBall(lLetter, 0, 0);
                H.until(() => tag(lTag) == null, 60, "letter " + lTag);
                Assert.True(tag(lTag - 10).Base_Data.Visible);
            }
            // The last letter starts the spell and pauses physics.
            Assert.True(Globals.PhysicsSimulatorPaused);
            // A second cast while the first one's balls are coming is taken by that run.
            castAgain();
            H.until(() => balls(UserDataBase.UserDataType.MultiballUserDataType).Count > 0, 600, "an extra ball");
            // The extra balls total five, even with the second cast.
            H.until(() => stageField<int>("iMultiballsLaunched") == 5, 120, "five extra balls");
            H.until(() => !Globals.PhysicsSimulatorPaused, 300, "motion after both casts");
            Assert.False(tag(8880).Base_Data.Visible);
            // Six after this test's own launch; the extra balls do not count down.
            Assert.Equal("6", text(4011));
        }

        [Fact]
        public void S16_J26_ClearingEveryYellowOrbEndsTheLevel()
        {
            // A low table for level 1, so this run's score ranks and J30 sees the file rewritten.
            string lFolder = Path.Combine(H.iSaveRoot, "Orbyx_ MOOC");
            Directory.CreateDirectory(lFolder);
            // Five equal entries of six lines each, 30 lines in all, with a score of 1 so any run
            // ranks.
            File.WriteAllText(Path.Combine(lFolder, "ScoreTable_001.dat"), string.Concat(Enumerable.Repeat("Nobody\n1\n0\n1\n3\n2009\n", 5)));
            // At most nine shots, one for each ball left after S15c's launch; the loop stops once
            // no golden orb is live.
            for (int i = 0; i < 9 && livePegs(YELLOW_PEG).Count > 0; i++)
            {
                // Either the cannon re-arms or the last orb fell with the previous ball; both end
                // the wait.
                H.until(() => stageField<bool>("iCannonReadyForLaunch") || livePegs(YELLOW_PEG).Count == 0, 900, "the cannon");
                if (livePegs(YELLOW_PEG).Count > 0)
                {
                    // The first live orb, aimed half a unit to the side as in S13.
                    shootAt(position(livePegs(YELLOW_PEG)[0]) + new Vector3(0.5f, 0, 0));
                }
            }
            Assert.Equal(0, stageField<int>("iYellowPegsRemaining"));
            // The entity tagged 1007 is shown once the last orb is gone, also checked in S23.
            Assert.True(tag(1007).Base_Data.Visible);
            H.until(() => label("Window - Level End") != null, 1800, "the level end window");
            // At least one ball remains when the level ends.
            Assert.NotEqual("0", text(4011));
        }

        [Fact]
        public void S17_J29_LevelEndWindowReportsTheScore()
        {
            // Ten frames for the window's texts to fill before reading them.
            H.frames(10);
            Assert.Equal("Level 1-1 - Basic Training", text(2128));
            Assert.Equal("You Scored", text(2125));
            // The window shows the banked score exactly as the HUD's text tagged 4013 shows it.
            Assert.Equal(text(4013), text(2110));
            Assert.Equal("Congratulations, you made it onto the high score table!", text(2120));
            // The entity tagged 2104, shown when a level unlocks the next one (S24), stays hidden
            // in Quick Play.
            Assert.False(tag(2104).Base_Data.Visible);
        }

        [Fact]
        public void S18_J30_NewHighScoreIsSavedToTheScoreTable()
        {
            // The table written in S16, rewritten when the score ranked.
            string[] lLines = File.ReadAllLines(Path.Combine(H.iSaveRoot, "Orbyx_ MOOC", "ScoreTable_001.dat"));
            // Still five entries of six lines; the new entry pushed the last one out.
            Assert.Equal(30, lLines.Length);
            Assert.Equal("Unknown Player", lLines[0]);
            // The file holds the score without thousands separators.
            Assert.Equal(text(2110).Replace(",", ""), lLines[1]);
            // Index 6 begins the second entry, one of the low entries written in S16, now below
            // the new score.
            Assert.Equal("Nobody", lLines[6]);
        }

        [Fact]
        public void S19_J09_TrialQuickPlayMainMenuOpensTheAdvert()
        {
            // Y on the level end window leaves Quick Play; in the trial the advert opens first.
            H.press(Y);
            H.until(() => label("Advert Menu Objects") != null, 600, "the advert");
            H.frames(5);
            // The advert is part of the trial flow, so trial mode must still be on.
            Assert.Equal("UNLOCKING THE FULL GAME WILL REMOVE ALL DEMO RESTRICTIONS", text(63971));
            Assert.True(Guide.IsTrialMode);
            Assert.Null(label("Main Menu Objects"));
            // B closes the advert and returns to the main menu.
            H.press(B);
            H.until(() => label("Main Menu Objects") != null, 600, "the main menu after the advert");
        }

        [Fact]
        public void S21_J06_AdventureGreetsThenStartsLevelOneInAdventureMode()
        {
            choose(401);
            H.until(() => label("Adventure Menu Objects") != null, 300, "the adventure menu");
            // The first Adventure visit shows a greeting menu; after a level is unlocked Adventure
            // skips it (S32).
            Assert.Equal("Greetings Unknown Player.", text(22260));
            H.press(A);
            H.until(() => label("Window - Character Select") != null, 600, "character select");
            // Adventure sets Quick Play mode off while opening the same level 1-1 scene.
            Assert.False(MasterGameController.QuickPlayMode);
            Assert.NotNull(label("Level 008"));
            // The first-play card shows again for this Adventure start.
            startLevel(true);
            Assert.Equal("10", text(4011));
        }

        [Fact]
        public void S22_J23_TheFinalOrbsSensorZoomsInSlowMotion()
        {
            launch();
            // Three live orbs at the start of the level, taken in list order.
            List<EntityBase> lOrbs = livePegs(YELLOW_PEG);
            for (int i = 0; i < 2; i++)
            {
                // No sensor exists while more than one orb is live.
                Assert.Null(stageField<EntityFarseerGeometry>("iFinalYellowPegSensor"));
                dropBall(lOrbs[i], 0.5f, 3.5f);
                H.until(() => ((UserData_Peg)lOrbs[i].UserData).IsDead, 120, "orb " + i);
            }
            // After the second orb the stage adds a sensor for the last orb at that orb's
            // position.
            EntityFarseerGeometry lSensor = stageField<EntityFarseerGeometry>("iFinalYellowPegSensor");
            Assert.Equal(at(lOrbs[2]), at(lSensor));
            Assert.Equal(1f, Globals.iGameSpeedFactor);
            // From 7.5 above, higher than the 3.5 of other drops, so the ball falls into the
            // sensor before reaching the orb.
            dropBall(lOrbs[2], 0.5f, 7.5f);
            H.until(() => stageField<bool>("iCannonballZoomInProgress"), 30, "the zoom");
            // The zoom slows the game speed factor from 1 to 0.065.
            Assert.Equal(0.065f, Globals.iGameSpeedFactor);
        }

        [Fact]
        public void S23_J24_ClearingTheLastOrbStartsCosmicTranceBubbles()
        {
            // Single throws unless exactly one orb is still live after S22.
            EntityBase lOrb = livePegs(YELLOW_PEG).Single();
            // At the slowed speed the hit takes longer, hence up to 600 frames.
            H.until(() => ((UserData_Peg)lOrb.UserData).IsDead, 600, "the last orb hit");
            Assert.Equal(0, stageField<int>("iYellowPegsRemaining"));
            H.frames(2);
            // Clearing the last orb removes the black orb too.
            Assert.Null(tag(1004));
            Assert.True(tag(1007).Base_Data.Visible);
            // Entities tagged 1008 start dropping; at least three of them are awaited.
            H.until(() => tagged(1008).Count >= 3, 300, "bonus bubbles dropping");
            // At least one bubble is still high up, above Y 40, when counted.
            Assert.Contains(tagged(1008), b => at(b).Y > 40);
            // The ball is drained so the level can end for S24.
            drain();
        }

        [Fact]
        public void S24_J31_ClearingAdventureLevelOneUnlocksLevelTwo()
        {
            // Up to 1800 frames for the bonus sequence and tally.
            H.until(() => label("Window - Level End") != null, 1800, "the level end window");
            H.frames(10);
            Assert.Equal("Congratulations, you have unlocked the next level!", text(2120));
            // The entity tagged 2104 shows when the next level is unlocked.
            Assert.True(tag(2104).Base_Data.Visible);
            // The progress file now reads 2 for the first realm and 0 for the others.
            Assert.Equal(new[] { "2", "0", "0", "0" }, File.ReadAllLines(Path.Combine(H.iSaveRoot, "Orbyx_ MOOC", "Unknown Player.dat")));
            Assert.Equal(2, MasterGameController.CurrentGamerData.TotalLevelsUnlocked);
        }

        [Fact]
        public void S25_T7_NextLevelInTrialShowsTheAdvertThenLevel1_2()
        {
            // A takes Next Level, which in the trial opens the advert first.
            H.press(A);
            H.until(() => label("Advert Menu Objects") != null, 600, "the trial advert");
            H.frames(5);
            H.press(B);
            H.until(() => label("Window - Character Select") != null, 600, "character select for level 2");
            Assert.NotNull(label("Level 024"));
            Assert.False(MasterGameController.QuickPlayMode);
            // startLevel returns the title of the level started, here 1-2.
            Assert.StartsWith("Level 1-2 - ", startLevel(false));
        }

        [Fact]
        public void S26_J19_BumperPushesTheBallAwayAndScores()
        {
            launch();
            // The bumper, tag 1003, dropped on from 4.5 above, slightly off centre.
            dropBall(tag(1003), 0.3f, 4.5f);
            H.until(() => text(4014) != "0", 60, "the bumper hit");
            Assert.Equal("10", text(4014));
            // The bumper throws the ball up faster than gravity alone would.
            Assert.True(ball().Data.Body.LinearVelocity.Y > 100);
            // A popup shows the points and their multiplier.
            Assert.NotNull(textItem(t => t == "10 x 1"));
        }

        [Fact]
        public void S27_J20_BucketCatchesTheBallForAFreeBall()
        {
            // Nine after this level's first launch in S26.
            Assert.Equal("9", text(4011));
            // Dropped from 2.6 above the bucket, tag 1020, so it lands inside.
            dropBall(tag(1020), 0, 2.6f);
            H.until(() => ball() == null, 60, "the bucket catch");
            Assert.False(stageField<bool>("iCannonballIsAlive"));
            // A caught ball is given back, returning the count to 10.
            Assert.Equal("10", text(4011));
            // A message added while another one presents waits its turn.
            ScreenQuad lFirst = stageField<EntityScreenQuad>("iMessage_ReincarnationSpell").Data.ScreenQuad;
            // The first message is presenting when centred on the 800 wide layout: a 300 wide
            // message sits at 400 - 150 = 250.
            H.until(() => lFirst.Position.X == (int)(400 - lFirst.Width / 2), 120, "the first message presenting");
            // Adds a second message while the first is still presenting.
            H.onGame(() => stageField<GameplayMessageTicker>("iMessageTicker").addMessage(stageField<EntityScreenQuad>("iMessage_Excellent"), 250, 1000, 250));
            // The first message keeps its place; the new one waits its turn.
            Assert.Equal((int)(400 - lFirst.Width / 2), lFirst.Position.X);
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 600, "the tally after the free ball");
            // Only the bumper's 10 points were banked by this shot.
            Assert.Equal("10", text(4013));
        }

        [Fact]
        public void S28_J27_PauseBRestartsTheLevelFromCharacterSelect()
        {
            // A ball is in play when paused, to check the restart discards it.
            launch();
            H.press(START);
            Assert.True(tag(77778).Base_Data.Visible);
            // B on the pause window restarts the level through character select.
            H.press(B);
            H.until(() => label("Window - Character Select") != null, 600, "character select again");
            Assert.NotNull(label("Level 024"));
            // A chooses the default character; the restart skips the level start window and goes
            // to the intro.
            H.press(A);
            H.until(() => stageField<bool>("iCannonReadyForLaunch"), 600, "the cannon after the intro");
            Assert.Null(label("Window - Level Start"));
            // The restart gives back all ten balls and clears the banked score.
            Assert.Equal("10", text(4011));
            Assert.Equal("0", text(4013));
        }

        [Fact]
        public void S29_J17_GreenBlocksBounceWithoutScoring()
        {
            // Clears 1-2 and starts 1-3, whose scene carries the label "Level 018".
            clearAndPlayNext();
            Assert.NotNull(label("Level 018"));
            launch();
            EntityBase lBlock = tag(1701);
            // Dropped on the block, tag 1701, slightly off centre.
            dropBall(lBlock, 0.3f, 2.3f);
            H.until(() => ball().Data.Body.LinearVelocity.Y > 100, 60, "the block bounce");
            Assert.Equal("0", text(4014));
            Assert.False(((UserData_Peg)lBlock.UserData).IsDead);
            // A block is never marked dead and stays in the scene after the bounce.
            Assert.NotNull(tag(1701));
        }

        [Fact]
        public void S29b_J17_SmallBubbleTurnsIntoAGreenPegAndTheLevelStays()
        {
            EntityBase lBubble = tag(4570);
            Assert.NotNull(lBubble);
            // Green pegs before the hit, so the one the bubble becomes can be told apart.
            List<EntityBase> lGreen = tagged(1001);
            int lOrbs = tagged(YELLOW_PEG).Count;
            // S29's ball may have drained in the frames since, so a new one is launched only if
            // needed.
            if (ball() == null)
            {
                launch();
            }
            // Dropped from 8 above so the bubble is hit from above.
            dropBall(lBubble, 0, 8);
            Vector2 lLast = at(lBubble);
            // Tracks the bubble each frame until it leaves the scene, keeping its last position.
            H.until(() =>
            {
                if (tag(4570) == null)
                {
                    return true;
                }
                lLast = at(lBubble);
                return false;
            }, 60, "the bubble hit");
            // Two frames for the new green peg to be added.
            H.frames(2);
            EntityBase lNewPeg = tagged(1001).Except(lGreen).Single();
            // The new peg appears within one unit of where the bubble was last.
            Assert.InRange(Vector2.Distance(lLast, at(lNewPeg)), 0, 1f);
            Assert.Equal(lOrbs, tagged(YELLOW_PEG).Count);
            // The three blocks are still present.
            Assert.Equal(3, tagged(1701).Count);
            // The level goes on: its deadzone and the ball are still there.
            Assert.NotNull(label("Deadzone Geom"));
            Assert.NotNull(ball());
        }

        [Fact]
        public void S30_J16_PaddleFollowsTheStickAndBouncesTheBall()
        {
            // Drains S29b's ball so the level can be cleared.
            drain();
            // Clears 1-3 and starts 1-4, whose scene carries the label "Level 001".
            clearAndPlayNext();
            Assert.NotNull(label("Level 001"));
            EntityBase lPaddle = tag(22940);
            // The paddle geometry's grandparent is the transform the stick moves.
            Entity3DTransform lPivot = (Entity3DTransform)lPaddle.Parent.Parent;
            launch();
            Assert.NotNull(textItem(t => t == "Use the left thumb-stick to move the blue paddle."));
            // The paddle rises at the start of a shot; its rest height is the stage's start Y.
            H.until(() => Math.Abs(lPivot.iTransform.Position.Y - stageField<float>("iPaddleStartY")) < 0.01f, 120, "the paddle up");
            float lX = lPivot.iTransform.Position.X;
            // Pushes toward the centre so the paddle has room: at x = 12 the stick goes left, -1.
            float lWay = lX > 0 ? -1 : 1;
            H.stick(lWay, 0);
            H.frames(10);
            H.stick(0, 0);
            // Ten frames at full tilt move the paddle more than five units in the pushed
            // direction.
            Assert.True((lPivot.iTransform.Position.X - lX) * lWay > 5, "the paddle follows the stick from " + lX);
            // Dropped on the paddle from 2.3 above, slightly off centre.
            dropBall(lPaddle, 0.3f, 2.3f);
            H.until(() => ball().Data.Body.LinearVelocity.Y > 100, 60, "the paddle bounce");
        }

        [Fact]
        public void S31_J27_PauseYLeavesForTheMainMenu()
        {
            // Leaves from 1-4 with a ball still in play.
            leaveForTheMainMenu();
            // Leaving for the main menu skips the advert here.
            Assert.Null(label("Advert Menu Objects"));
            Assert.Null(label("Level 001"));
        }

        [Fact]
        public void S32_J06_AdventureNowJumpsStraightToTheHighestUnlockedLevel()
        {
            choose(401);
            H.until(() => label("Window - Character Select") != null, 600, "character select");
            Assert.Null(label("Adventure Menu Objects"));
            // Adventure opens the furthest unlocked level: S24, S29 and S30 cleared 1-1, 1-2 and
            // 1-3, so 1-4.
            Assert.NotNull(label("Level 001"));
            Assert.StartsWith("Level 1-4 - ", startLevel(false));
        }

        [Fact]
        public void S33_T8_TrialHidesNextLevelFromLevelFourOn()
        {
            // Clears 1-4, the last level in the trial.
            clearLevel();
            Assert.Equal("You Scored", text(2125));
            // The entity tagged 2104 stays hidden from 1-4 on.
            Assert.False(tag(2104).Base_Data.Visible);
            // A does nothing here; the window stays.
            H.press(A);
            Assert.NotNull(label("Window - Level End"));
            // Y leaves for the main menu.
            H.press(Y);
            H.until(() => label("Main Menu Objects") != null, 600, "the main menu");
        }

        [Fact]
        public void S35_J21_RubysExplosionCountsTheGreenPegsNearTheBallAsHit()
        {
            // Two levels in the first realm unlock the second character.
            writeProgress(2, 0, 0, 0);
            // Quick Play level 1-1, second character (Ruby) chosen with one RIGHT.
            playAs(false, 2, 1, RIGHT);
            Assert.NotNull(label("Level 008"));
            launch();
            collectLetters();
            // The ball's position when the spell started, which is where the explosion is placed.
            Vector3 lSpellAt = stageField<Vector3>("iMagicSpellStartCannonballPos");
            Vector2 lAt = new Vector2(lSpellAt.X, lSpellAt.Y);
            Assert.True((ball().Data.Body.Position - lAt).Length() < 1);
            // Green pegs within 40 units of the spell point are the ones the explosion counts as
            // hit.
            List<EntityBase> lNear = livePegs(1001).Where(p => (at(p) - lAt).Length() < 40).ToList();
            Assert.NotEmpty(lNear);
            // At least one green peg lies beyond the radius, so the test tells near from far.
            Assert.Contains(livePegs(1001), p => (at(p) - lAt).Length() >= 40);
            // The count shown before the explosion, to compare after.
            int lHits = int.Parse(text(4010));
            H.until(() => stageField<bool>("iExplosionInProgress"), 300, "the explosion");
            // The particles sit under a transform, which is placed at the spell point.
            Entity3DTransform lExplosion = (Entity3DTransform)stageField<Entity3DTransform>("iMagicExplosionParticles").Parent;
            Assert.Equal(lAt, new Vector2(lExplosion.iTransform.Position.X, lExplosion.iTransform.Position.Y));
            H.until(() => !stageField<bool>("iExplosionInProgress"), 300, "the explosion's end");
            Assert.All(lNear, p => Assert.True(((UserData_Peg)p.UserData).IsDead));
            // Each peg counted as hit is shown with the red peg model.
            Assert.All(lNear, p => Assert.Equal("Models/Peg_Red", ((EntityStaticModel)p.findDescendant("PegModel")).Data.ModelName));
            Assert.Equal(lHits + lNear.Count, int.Parse(text(4010)));
            // The hit bar's value moves by the same count.
            Assert.Equal(lHits + lNear.Count, stageField<GameplayConsecHitBar>("iConsecHitBar").Value);
            Assert.False(Globals.PhysicsSimulatorPaused);
            leaveForTheMainMenu();
        }

        [Fact]
        public void S36_J21_SapphiresTeleportSendsTheBallBackToTheTopOnce()
        {
            // Nine unlocked levels, enough for the third character.
            writeProgress(8, 1, 0, 0);
            // Third character (Sapphire) chosen with one DOWN.
            playAs(false, 9, 2, DOWN);
            Assert.NotNull(label("Level 008"));
            launch();
            collectLetters();
            // After the spell the stage switches on teleport mode.
            H.until(() => !Globals.PhysicsSimulatorPaused, 300, "the spell's end");
            Assert.True(stageField<bool>("iTeleportMode"));
            EntityFarseerBody lBall = ball();
            drain();
            // Draining the ball starts the teleport.
            H.until(() => stageField<bool>("iTeleporting"), 60, "the teleport");
            // The same ball is moved back to the top, not replaced.
            Assert.Same(lBall, ball());
            Assert.Equal(new Vector2(-13, 44), lBall.Data.Body.Position);
            Assert.True(Globals.PhysicsSimulatorPaused);
            Assert.NotNull(stageField<Entity3DTransform>("iTeleportSwirl"));
            Assert.True(stageField<EntityScreenQuad>("iMessage_TeleportSpell").Base_Data.Visible);
            // Frozen there until the sequence ends, 2.9 s later.
            H.until(() =>
            {
                bool lTeleporting = stageField<bool>("iTeleporting");
                // While the teleport is running the ball stays at the top spot every frame.
                Assert.True(!lTeleporting || lBall.Data.Body.Position == new Vector2(-13, 44));
                return !lTeleporting;
            }, 300, "the teleport's end");
            Assert.Null(stageField<Entity3DTransform>("iTeleportSwirl"));
            Assert.False(Globals.PhysicsSimulatorPaused);
            // After the teleport the ball falls from the top again.
            H.until(() => lBall.Data.Body.Position.Y < 40, 60, "the ball falling again");
            drain();
            // The second drain removes it; the teleport happens only once per ball.
            H.until(() => ball() == null, 60, "the ball gone on its second fall");
            Assert.False(stageField<bool>("iTeleporting"));
            // The next cannonball is sent back once too.
            launch();
            drain();
            H.until(() => stageField<bool>("iTeleporting"), 60, "the next ball's teleport");
            Assert.Equal(new Vector2(-13, 44), ball().Data.Body.Position);
            H.until(() => !stageField<bool>("iTeleporting"), 300, "the teleport's end");
            leaveForTheMainMenu();
        }

        [Fact]
        public void S37_J21_AmbersMagicBumpersTakeThePaddleRiseBounceTheBallOnceAndSink()
        {
            // Seventeen unlocked levels, enough for the fourth character.
            writeProgress(8, 8, 1, 0);
            // Adventure opens at 1-4, scene "Level 001" in the trial; fourth character (Amber)
            // reached with RIGHT then DOWN.
            playAs(true, 17, 3, RIGHT, DOWN);
            Assert.NotNull(label("Level 001"));
            // Level 1-4 has a paddle; the spell removes it below.
            Assert.NotNull(tag(22940));
            launch();
            collectLetters();
            // The spell removes the paddle from the scene and the stage.
            H.until(() => tag(22940) == null, 300, "the paddle gone");
            Assert.Null(stageField<EntityFarseerGeometry>("iPaddle"));
            // Thirteen magic bumpers are added, found by their user data type.
            H.until(() => balls(UserDataBase.UserDataType.MagicBumperUserDataType).Count == 13, 300, "13 magic bumpers");
            List<EntityFarseerBody> lBumpers = balls(UserDataBase.UserDataType.MagicBumperUserDataType);
            // Spaced ten units apart from -60 to 60.
            Assert.Equal(Enumerable.Range(0, 13).Select(i => -60f + i * 10), lBumpers.Select(b => b.Data.Body.Position.X).OrderBy(x => x));
            // Cast again, the bumpers stay as they are and motion still resumes.
            castAgain();
            // Risen when motion resumes; the ball is taken to one before it falls onto another.
            H.until(() => !Globals.PhysicsSimulatorPaused, 300, "the spell's end");
            // Once motion resumes all of them have risen to Y -53.
            Assert.All(lBumpers, b => Assert.Equal(-53f, b.Data.Body.Position.Y, 0.01f));
            // Nothing stands above the one at x = -50, so the ball flies clear after the bounce.
            EntityFarseerBody lBumper = lBumpers.Single(b => b.Data.Body.Position.X == -50);
            Entity3DTransform lPivot = (Entity3DTransform)lBumper.Parent;
            Assert.Equal("0", text(4014));
            // Dropped from 7 above the bumper's geometry.
            dropBall(lBumper.Children[0], 0, 7);
            H.until(() => text(4014) != "0", 60, "the bumper hit");
            Assert.Equal("10", text(4014));
            Assert.True(ball().Data.Body.LinearVelocity.Y > 100);
            // The bumper that was hit leaves the list, which skips bodies flagged for delete.
            Assert.Equal(12, balls(UserDataBase.UserDataType.MagicBumperUserDataType).Count);
            H.until(() => lPivot.FlaggedForDelete, 300, "the bumper sunk");
            // It sinks to Y -65 before it is flagged for delete.
            Assert.Equal(-65f, lPivot.iTransform.Position.Y, 0.1f);
            leaveForTheMainMenu();
        }

        [Fact]
        public void S40_J33_QuitShowsTheAdvertThenExits()
        {
            // Quit, the fourth button.
            choose(404);
            H.until(() => label("Advert Menu Objects") != null, 300, "the advert before quitting");
            // The advert opens before exiting.
            Assert.False(H.iExiting);
            H.press(B);
            // B closes the advert and the game exits.
            H.until(() => H.iExiting, 300, "Game.Exit");
            Assert.Null(label("Main Menu Objects"));
        }
    }
}
