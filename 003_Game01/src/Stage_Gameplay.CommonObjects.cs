/*
 * Handles two jobs for the gameplay stage: pausing and resuming play, and linking the stage's
 * fields to objects in the loaded scene. unpauseMotion lowers a counter it shares with
 * pauseMotion, and resumes physics, spline walkers and 3D transforms only when that counter
 * reaches zero. The GameplayPaused setter passes one pause flag to the level objects, the motion
 * counter, value modifiers and both tickers. initialiseCommonGameObjects reads every object it
 * needs from Globals.CurrentSceneGraph by label or user tag, so it needs a loaded scene graph, and
 * most lookups take the first match without checking. It also builds particle templates from files
 * and then resets the hit counter, hit bar and multiplier display.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;
using TeltaNex.Entities;
using TeltaNex.Events;

namespace Game_01
{
    partial class Stage_Gameplay : IEntityEventReportTarget
    {
        /// <summary>
        /// Releases one hold on motion. For example, with the counter at 2, the first call leaves
        /// it at 1 and everything stays paused; the second call brings it to 0 and clears the three
        /// global pause flags.
        /// </summary>
        public void
        unpauseMotion()
        {
            iMotionPausedRefCounter--;
            // Keeps the counter at zero or above, so an unpause with no matching pause leaves it
            // at 0 instead of going negative.
            if (iMotionPausedRefCounter < 0) { iMotionPausedRefCounter = 0; }
            // This check also passes when the counter was already zero, so extra unpause calls
            // just clear the global flags again.
            if (iMotionPausedRefCounter == 0)
            {
                Globals.PhysicsSimulatorPaused = false;
                EntitySplineWalker.AllPaused = false;
                Entity3DTransform.AllPaused = false;
            }
        }

        /// <summary>
        /// The getter only returns the stored flag. The setter sends the new state to every
        /// gameplay subsystem each time it is assigned, even when the value has not changed.
        /// </summary>
        private bool
        GameplayPaused
        {
            get
            {
                return iGameplayPaused;
            }
            set
            {
                // Common objects get the new state first, before the level pivot and the motion
                // counter.
                CommonObjectsPaused = value;

                // The level objects' enabled state is the inverse of the pause flag: pausing
                // disables them and unpausing enables them.
                iLevelObjectsPivot.setEnabled(!value, true);
                // Pausing goes through the shared motion counter, so unpausing here resumes motion
                // only if no other hold is still counted.
                if (value)
                    pauseMotion();
                else
                    unpauseMotion();

                // Value modifiers, the stored flag and both tickers take the same value directly,
                // with no counting, so the last assignment wins.
                Globals.ValueModifierManager.Paused = value;
                iGameplayPaused = value;
                iLevelNameTicker.Paused = value;
                iMessageTicker.Paused = value;
            }
        }

        /// <summary>
        /// Must run after the scene graph has loaded. A required label or tag that is missing, or
        /// an object of the wrong type, throws here: a null from findDescendant fails on first use,
        /// and an empty tag list fails on indexing.
        /// </summary>
        void
        initialiseCommonGameObjects()
        {
            // If the cannon label is not found, the cast gives null and the next line throws a
            // NullReferenceException.
            iCannon = (EntityStaticModel)Globals.CurrentSceneGraph.findDescendant(LABEL_CANNON);
            iCannon.Base_Data.Visible = true;
            iLaunchOriginAnchor = (Entity3DTransform)Globals.CurrentSceneGraph.findDescendant(LABEL_LAUNCH_ORIGIN_ANCHOR);
            iLaunchOrigin = (Entity3DTransform)Globals.CurrentSceneGraph.findDescendant(LABEL_LAUNCH_ORIGIN);
            iClickzone = (EntityStaticModel)Globals.CurrentSceneGraph.findDescendant(LABEL_CLICK_ZONE);
            // Routes the click zone's events to this stage, which implements
            // IEntityEventReportTarget.
            iClickzone.EventReportTarget = this;

            //Find the default ball launch anchor using by user tag (there should be only one found)
            List<EntityBase> launchanchor_list = new List<EntityBase>();
            // The list is filled by ref, and index 0 takes the first match. If no entity carries
            // the tag, the indexing throws ArgumentOutOfRangeException.
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_DEFAULT_BALL_LAUNCH_ANCHOR, ref launchanchor_list);
            iDefaultBallLaunchAnchor = (Entity3DTransform)launchanchor_list[0];

            List<EntityBase> messageicon_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_EXCELLENT, ref messageicon_list);
            // Each message icon lookup below follows the same rule: the tag must exist and its
            // first entity must be an EntityScreenQuad, or the cast throws.
            iMessage_Excellent = (EntityScreenQuad)messageicon_list[0];

            List<EntityBase> messageicon_reversionspell_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REVERSION_SPELL, ref messageicon_reversionspell_list);
            iMessage_ReversionSpell = (EntityScreenQuad)messageicon_reversionspell_list[0];

            List<EntityBase> messageicon_levelname_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMNAME_LARGE, ref messageicon_levelname_list);
            iMessage_Realm_Name = (EntityScreenQuad)messageicon_levelname_list[0];

            List<EntityBase> messageicon_magicspell_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAGIC_SPELL, ref messageicon_magicspell_list);
            iMessage_MagicSpell = (EntityScreenQuad)messageicon_magicspell_list[0];

            List<EntityBase> messageicon_cosmictrance_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_COSMIC_TRANCE, ref messageicon_cosmictrance_list);
            iMessage_CosmicTrance = (EntityScreenQuad)messageicon_cosmictrance_list[0];

            List<EntityBase> messageicon_freeball_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_FREE_BALL, ref messageicon_freeball_list);
            iMessage_FreeBall = (EntityScreenQuad)messageicon_freeball_list[0];

            List<EntityBase> messageicon_reincarnationspell_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REINCARNATION_SPELL, ref messageicon_reincarnationspell_list);
            iMessage_ReincarnationSpell = (EntityScreenQuad)messageicon_reincarnationspell_list[0];

            List<EntityBase> messageicon_teleportspell_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_TELEPORT_SPELL, ref messageicon_teleportspell_list);
            iMessage_TeleportSpell = (EntityScreenQuad)messageicon_teleportspell_list[0];

            List<EntityBase> messageicon_combobonus_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_COMBO_BONUS, ref messageicon_combobonus_list);
            iMessage_ComboBonus = (EntityScreenQuad)messageicon_combobonus_list[0];

            List<EntityBase> consechitcounter_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_CONSEC_HIT_COUNTER, ref consechitcounter_list);
            // The counters wrap the tagged text items in GameplayCounterText, and their numbers
            // are set through the wrapper's Value.
            iCounter_ConsecutiveHits = new GameplayCounterText((EntityTextItem)consechitcounter_list[0]);

            List<EntityBase> scoreboard_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_SCORE_BOARD, ref scoreboard_list);
            iCounter_ScoreBoard = new GameplayCounterText((EntityTextItem)scoreboard_list[0]);

            List<EntityBase> secondaryscoreboard_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_SECONDARY_SCORE_BOARD, ref secondaryscoreboard_list);
            iCounter_SecondaryScoreBoard = new GameplayCounterText((EntityTextItem)secondaryscoreboard_list[0]);

            List<EntityBase> multiplier_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MULTIPLIER, ref multiplier_list);
            iCounter_Multiplier = new GameplayCounterText((EntityTextItem)multiplier_list[0]);
            // The multiplier counter gets the prefix "x"; the other counters keep their default
            // prefix.
            iCounter_Multiplier.Prefix = "x";

            List<EntityBase> ballcounter_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_BALL_COUNTER, ref ballcounter_list);
            iCounter_Balls = new GameplayCounterText((EntityTextItem)ballcounter_list[0]);

            List<EntityBase> grouphud_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_GROUP_HUD, ref grouphud_list);
            iGroupHUD = (EntityGroup)grouphud_list[0];

            // Get the multiplier icons, which appear under certain conditions next to the player score
            for (int iconidx = 0; iconidx < MULTIPLIER_COUNT + 1; ++iconidx)
            {
                // The loop runs MULTIPLIER_COUNT + 1 times, trying tags from the base up to base +
                // MULTIPLIER_COUNT.
                List<EntityBase> iconlist = new List<EntityBase>();
                Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MULTIPLIER_ICON_BASE + iconidx, ref iconlist);
                // Tags that are missing are skipped, so list positions can shift. For example, if
                // base + 1 is absent, the icon for base + 2 lands at index 1.
                if (iconlist.Count > 0)
                { iMultiplierIcons.Add((EntityScreenQuad)iconlist[0]); }
            }

            // Get the 'large' multiplier icons; which are above the peg board and often in view
            for (int iconidx = 0; iconidx < MULTIPLIER_COUNT + 1; ++iconidx)
            {
                List<EntityBase> largeiconlist = new List<EntityBase>();
                // The large icons use their own tag base, and gaps shift list positions the same
                // way as with the small icons.
                Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MULTIPLIER_LARGE_ICON_BASE + iconidx, ref largeiconlist);
                if (largeiconlist.Count > 0)
                { iMultiplierIconsLarge.Add((EntityScreenQuad)largeiconlist[0]); }
            }

            //Get the large multiplier text
            List<EntityBase> multiplierlargetext_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MULTIPLIER_LARGE_TEXT, ref multiplierlargetext_list);
            // The large multiplier text must be a screen quad, not a text item.
            iMultiplierLargeText = (EntityScreenQuad)multiplierlargetext_list[0];

            // Retrieve reference to bonus value text element
            List<EntityBase> bonusvalue_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_BONUS_VALUE, ref bonusvalue_list);
            iBonusValue = (EntityTextItem)bonusvalue_list[0];

            // Retrieve reference to bonus value shadow
            List<EntityBase> bonusvalueshadow_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_BONUS_VALUE_SHADOW, ref bonusvalueshadow_list);
            // The bonus value and its shadow are separate text items that are looked up
            // separately.
            iBonusValueShadow = (EntityTextItem)bonusvalueshadow_list[0];

            // Retrieve reference to medallion
            List<EntityBase> medallion_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MEDALLION, ref medallion_list);
            iMedallion = (Entity3DTransform)medallion_list[0];

            // Retrieve reference to game message text element
            List<EntityBase> gamemessage_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_GAME_MESSAGE, ref gamemessage_list);
            // The game message and its shadow are also fetched as a separate pair.
            iGameMessage = (EntityTextItem)gamemessage_list[0];

            // Retrieve reference to game message shadow
            List<EntityBase> gamemessageshadow_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_GAME_MESSAGE_SHADOW, ref gamemessageshadow_list);
            iGameMessageShadow = (EntityTextItem)gamemessageshadow_list[0];

            // Retrieve references to big bumpers
            List<EntityBase> bigbumper_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_BIG_BUMPER, ref bigbumper_list);
            // Unlike the single-object lookups, this loop works with any number of bumpers,
            // including none.
            for (int bumperidx = 0; bumperidx < bigbumper_list.Count; ++bumperidx)
            {
                bigbumper_list[bumperidx].EventReportTarget = this;
                // Each bumper reports events to this stage and gets its own UserData_Bumper built
                // from BUMPER_IMPULSE and BUMPER_POINTS.
                bigbumper_list[bumperidx].UserData = new UserData_Bumper(BUMPER_IMPULSE, BUMPER_POINTS);
            }

            //Get a reference to the group for the crazy mode score size icons
            List<EntityBase> crazymodegroup_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_CRAZYMODE_GROUP, ref crazymodegroup_list);
            iCrazyModeGroup = (EntityGroup)crazymodegroup_list[0];

            // The ball ladder is created only on the first call. On later calls the existing
            // ladder is kept, with the HUD group it was created under.
            if (iLadder_Balls == null)
            {
                // Uses the cannonball icon texture at 44 by 44 with the two float arguments 30 and
                // 36, and is placed under iGroupHUD.
                iLadder_Balls = new GameplayCounterScreenQuads("Textures/cannonball_icon", new Vector2(44, 44), 30f, 36f, iGroupHUD);
            }

            List<EntityBase> consechitbar_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_CONSEC_HIT_BAR, ref consechitbar_list);
            iConsecHitBar = new GameplayConsecHitBar((EntityScreenQuad)consechitbar_list[0]);
            // A value of 110 fills the consecutive-hit bar completely.
            iConsecHitBar.Maximum = 110;

            List<EntityBase> levelname_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELNAME, ref levelname_list);
            iLevelName = (EntityTextItem)levelname_list[0];

            List<EntityBase> colourbar_list = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MULTIPLIER_COLOUR_BAR, ref colourbar_list);
            iColourBar = (EntityScreenQuad)colourbar_list[0];

            EntityParticleEmitter temp_emitter = new EntityParticleEmitter();
            string smallflameparticle_path = Globals.SceneGraphPath;
            smallflameparticle_path += "Particles - Small Flame.xml";
            // The path is made by appending the file name to Globals.SceneGraphPath, so that path
            // must end with a separator. The file is loaded into the current scene graph, and the
            // result must be an EntityParticleEmitter or the cast throws.
            temp_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, smallflameparticle_path);
            // Builds a separate EntityParticleEmitter_Data from the loaded emitter's Data before
            // that emitter is flagged. Later code uses this field, not the loaded entity.
            iSmallFlameData = new EntityParticleEmitter_Data(temp_emitter.Data);
            // The loaded emitter is needed only as a source for its data, so it is flagged for
            // deletion straight away.
            temp_emitter.flagForDelete();

            EntityParticleEmitter orbexplosion_emitter = new EntityParticleEmitter();
            string orbexplosionparticle_path = Globals.SceneGraphPath;
            orbexplosionparticle_path += "Particles - Peg Explosion.xml";
            orbexplosion_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbexplosionparticle_path);
            // The peg explosion, the three shard colours and the bubble pop below are built the
            // same way: load, build the data, flag for deletion.
            iOrbExplosionData = new EntityParticleEmitter_Data(orbexplosion_emitter.Data);
            orbexplosion_emitter.flagForDelete();

            EntityParticleEmitter orbshardyellow_emitter = new EntityParticleEmitter();
            string orbshardparticleyellow_path = Globals.SceneGraphPath;
            orbshardparticleyellow_path += "Particles - Peg Shards Yellow.xml";
            orbshardyellow_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbshardparticleyellow_path);
            iOrbShardData_Yellow = new EntityParticleEmitter_Data(orbshardyellow_emitter.Data);
            orbshardyellow_emitter.flagForDelete();

            EntityParticleEmitter orbshardred_emitter = new EntityParticleEmitter();
            string orbshardparticlered_path = Globals.SceneGraphPath;
            orbshardparticlered_path += "Particles - Peg Shards Red.xml";
            orbshardred_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbshardparticlered_path);
            iOrbShardData_Red = new EntityParticleEmitter_Data(orbshardred_emitter.Data);
            orbshardred_emitter.flagForDelete();

            EntityParticleEmitter orbshardblue_emitter = new EntityParticleEmitter();
            string orbshardparticleblue_path = Globals.SceneGraphPath;
            orbshardparticleblue_path += "Particles - Peg Shards Blue.xml";
            orbshardblue_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbshardparticleblue_path);
            iOrbShardData_Blue = new EntityParticleEmitter_Data(orbshardblue_emitter.Data);
            orbshardblue_emitter.flagForDelete();

            EntityParticleEmitter orbbubblepop_emitter = new EntityParticleEmitter();
            string orbbubblepopparticle_path = Globals.SceneGraphPath;
            orbbubblepopparticle_path += "Particles - Bubble Pop.xml";
            orbbubblepop_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbbubblepopparticle_path);
            iBonusBubblePopData = new EntityParticleEmitter_Data(orbbubblepop_emitter.Data);
            orbbubblepop_emitter.flagForDelete();

            // Inner peg glow particles, which sit just behind orbs
            EntityParticleEmitter orbglow_green_emitter = new EntityParticleEmitter();
            string orbglowparticle_green_path = Globals.SceneGraphPath;
            orbglowparticle_green_path += "Particles - Orb Glow Green.xml";
            orbglow_green_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbglowparticle_green_path);
            iOrbGlowData_Green = new EntityParticleEmitter_Data(orbglow_green_emitter.Data);
            orbglow_green_emitter.flagForDelete();

            EntityParticleEmitter orbglow_yellow_emitter = new EntityParticleEmitter();
            string orbglowparticle_yellow_path = Globals.SceneGraphPath;
            orbglowparticle_yellow_path += "Particles - Orb Glow Yellow.xml";
            orbglow_yellow_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbglowparticle_yellow_path);
            iOrbGlowData_Yellow = new EntityParticleEmitter_Data(orbglow_yellow_emitter.Data);
            orbglow_yellow_emitter.flagForDelete();

            EntityParticleEmitter orbglow_black_emitter = new EntityParticleEmitter();
            string orbglowparticle_black_path = Globals.SceneGraphPath;
            orbglowparticle_black_path += "Particles - Orb Glow Black.xml";
            orbglow_black_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbglowparticle_black_path);
            iOrbGlowData_Black = new EntityParticleEmitter_Data(orbglow_black_emitter.Data);
            orbglow_black_emitter.flagForDelete();

            EntityParticleEmitter orbglow_blue_emitter = new EntityParticleEmitter();
            string orbglowparticle_blue_path = Globals.SceneGraphPath;
            orbglowparticle_blue_path += "Particles - Orb Glow Blue.xml";
            orbglow_blue_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbglowparticle_blue_path);
            iOrbGlowData_Blue = new EntityParticleEmitter_Data(orbglow_blue_emitter.Data);
            orbglow_blue_emitter.flagForDelete();

            EntityParticleEmitter orbglow_red_emitter = new EntityParticleEmitter();
            string orbglowparticle_red_path = Globals.SceneGraphPath;
            orbglowparticle_red_path += "Particles - Orb Glow Red.xml";
            orbglow_red_emitter = (EntityParticleEmitter)EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, orbglowparticle_red_path);
            iOrbGlowData_Red = new EntityParticleEmitter_Data(orbglow_red_emitter.Data);
            orbglow_red_emitter.flagForDelete();

            // Make sure all the fade texts are invisible at game start
            for (int letterpicidx = 8880; letterpicidx < 8885; ++letterpicidx)
            {
                List<EntityBase> letterpic_list = new List<EntityBase>();
                // User tags 8880 to 8884 are fetched one at a time, and each must exist or the
                // indexing throws.
                Globals.CurrentSceneGraph.findDescendantsByUserTag(letterpicidx, ref letterpic_list);
                // Only the first match for each tag is hidden.
                letterpic_list[0].Base_Data.Visible = false;
            }

            // Clearing first means a repeated call does not add duplicates. List positions follow
            // the add order: 0 green, 1 yellow, 2 black, 3 blue, 4 red.
            iPegColourGlowParticles.Clear();
            iPegColourGlowParticles.Add(iOrbGlowData_Green);
            iPegColourGlowParticles.Add(iOrbGlowData_Yellow);
            iPegColourGlowParticles.Add(iOrbGlowData_Black);
            iPegColourGlowParticles.Add(iOrbGlowData_Blue);
            iPegColourGlowParticles.Add(iOrbGlowData_Red);

            // Runs after the bumpers have been given their event target and data, so they start
            // out hidden.
            hideBigBumpers();

            if (iCrazyModeGroup != null)
                iCrazyModeGroup.setVisible(false, true) ;

            // Resets the consecutive-hit count and bar to 0, then calls updateMultiplier with
            // false so the multiplier display matches the reset state.
            iCounter_ConsecutiveHits.Value = 0;
            iConsecHitBar.Value = 0;
            updateMultiplier(false);
        }
    }
}
