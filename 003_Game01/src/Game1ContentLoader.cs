/*
 * Runs a start-up loading screen that loads the game's fonts, models and textures through the
 * content manager, one asset per call, and then asks the player to choose a widescreen or standard
 * television setting. initialise must run first: it builds the splash and progress bar entities,
 * creates the two sounds and fills three name lists whose combined length becomes the progress
 * total. The caller then calls loadNextItem repeatedly, and each call loads and removes one name
 * and widens the progress bar. When the lists are empty it starts a fade-out, and the fade's
 * completion callback swaps the loading screen for a screen-size panel; from then on loadNextItem
 * polls gamepads instead of loading. It returns false only on the first call after a pad has
 * confirmed the choice.
 */
namespace Game_01
{
    using TeltaNex;
    using TeltaNex.Core;
    using TeltaNex.Entities;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System.Collections.Generic;

    /// <summary>
    /// Keeps its progress between calls in fields, so one instance must be driven from initialise
    /// through repeated loadNextItem calls until that returns false.
    /// </summary>
    public class Game1ContentLoader
    {
        /// <summary>
        /// Parent of the splash and both bars, so the single flagForDelete in fadeScreenOutComplete
        /// removes all three together.
        /// </summary>
        private EntityGroup iLoadingScreenObjects;
        /// <summary>
        /// Its width is recomputed after every loaded item and grows from 0 to 250 when every item
        /// has been loaded.
        /// </summary>
        private EntityScreenQuad iProgressBar;
        /// <summary>
        /// Stays hidden with zero width until loading finishes; it is then shown at the first bar's
        /// position with the first bar's final width.
        /// </summary>
        private EntityScreenQuad iProgressBar2;
        /// <summary>
        /// Created only in startTVTypeSequence, so it is null until the fade-out has finished;
        /// loadNextItem uses it only after iScreenTypeScreen is set, which happens after it is
        /// built.
        /// </summary>
        private EntityGroup iScreenTypeObjects;
        /// <summary>
        /// Moved to X 260 when widescreen is selected and to X 510 for standard, matching the value
        /// of iWidescreen.
        /// </summary>
        private EntityScreenQuad iScreenTypeArrow;
        private MasterAudioController.Sound iLoadCompleteSound = null;
        private MasterAudioController.Sound iClickSound = null;
        /// <summary>
        /// Fixed once at the end of initialise; together with iLoadedItemCount it gives the bar's
        /// fill ratio.
        /// </summary>
        private int iTotalItemCount = 0;
        private int iLoadedItemCount = 0;
        /// <summary>
        /// Each of these lists is read and emptied from its end, so the last name added is the
        /// first one loaded.
        /// </summary>
        private List<string> iSpriteFonts = new List<string>();
        private List<string> iModels = new List<string>();
        private List<string> iTextures = new List<string>();
        /// <summary>
        /// Set once a pad confirms the screen type; after that loadNextItem does nothing and
        /// returns false.
        /// </summary>
        private bool iLoadComplete = false;
        /// <summary>
        /// Guards the end-of-loading branch so the sound, the second bar and the fade-out start
        /// only once while the fade is running.
        /// </summary>
        private bool iFadingScreenOut = false;
        /// <summary>
        /// Switches loadNextItem from loading assets to reading gamepads; set at the end of
        /// startTVTypeSequence.
        /// </summary>
        private bool iScreenTypeScreen = false;
        /// <summary>
        /// Starts true to agree with the arrow's starting X of 260.
        /// </summary>
        private bool iWidescreen = true;
        /// <summary>
        /// Screen positions for the title and prompt text of the screen-size panel.
        /// </summary>
        private GameWindowPosition iTextPos1 = new GameWindowPosition(400f, 85f);
        private GameWindowPosition iTextPos2 = new GameWindowPosition(400f, 440f);

        /// <summary>
        /// Must be called once before loadNextItem: it puts the loading screen on the scene graph
        /// and fills the lists that loadNextItem consumes.
        /// </summary>
        public void initialise()
        {
            this.iLoadingScreenObjects = new EntityGroup();
            EntityScreenQuad entity = new EntityScreenQuad();
            entity.Data.ScreenQuad.setTexture("Textures/loading_splash", true);
            // The splash and the bar both use 200 plus an offset, so the bar sits 74 right and 89
            // down from the splash's corner as long as both keep the same base.
            entity.Data.ScreenQuad.Position.X = 200 + 3;
            entity.Data.ScreenQuad.Position.Y = 200 + 4;
            this.iLoadingScreenObjects.addChild(entity);
            this.iProgressBar = new EntityScreenQuad();
            this.iProgressBar.Data.ScreenQuad.setTexture("Textures/loading_colour_bar", true);
            this.iProgressBar.Data.ScreenQuad.Position.X = 200 + 77;
            this.iProgressBar.Data.ScreenQuad.Position.Y = 200 + 93;
            // Zero width hides the bar's fill until the first item has been loaded.
            this.iProgressBar.Data.ScreenQuad.Width = 0f;
            this.iLoadingScreenObjects.addChild(this.iProgressBar);
            this.iProgressBar2 = new EntityScreenQuad();
            this.iProgressBar2.Data.ScreenQuad.setTexture("Textures/loading_colour_bar2", true);
            // Takes the first bar's position so that, once shown, the second bar lies exactly over
            // the first.
            this.iProgressBar2.Data.ScreenQuad.Position = this.iProgressBar.Data.ScreenQuad.Position;
            this.iProgressBar2.Data.ScreenQuad.Width = 0f;
            this.iProgressBar2.Base_Data.Visible = false;
            this.iLoadingScreenObjects.addChild(this.iProgressBar2);
            // Adding the group to the current scene graph is what puts the loading screen on
            // screen.
            Globals.CurrentSceneGraph.addChild(this.iLoadingScreenObjects);
            // Both sounds are only played later: the first when loading finishes, the second each
            // time the selected screen type changes.
            this.iLoadCompleteSound = new MasterAudioController.Sound("load_complete");
            this.iClickSound = new MasterAudioController.Sound("glitch");
            // Fonts are loaded before any model and models before any texture, and within each
            // list the order is reversed because loadNextItem takes names from the end.
            this.iSpriteFonts.Add("Fonts/Arial");
            this.iSpriteFonts.Add("Fonts/AvQest");
            this.iSpriteFonts.Add("Fonts/AvQest_Med");
            this.iSpriteFonts.Add("Fonts/AvQest_Large");
            this.iSpriteFonts.Add("Fonts/AvQest_Small");
            this.iSpriteFonts.Add("Fonts/BoereTudor_Small");
            this.iSpriteFonts.Add("Fonts/BoereTudor");
            this.iSpriteFonts.Add("Fonts/BoereTudor_Big");
            this.iSpriteFonts.Add("Fonts/BoereTudor_Very_Big");
            this.iSpriteFonts.Add("Fonts/Candara");
            this.iSpriteFonts.Add("Fonts/Candara_Large");
            this.iSpriteFonts.Add("Fonts/CheeseBurger");
            this.iModels.Add("Models/Box");
            this.iModels.Add("Models/bubble");
            this.iModels.Add("Models/big_bubble");
            this.iModels.Add("Models/click_zone_8x6");
            this.iModels.Add("Models/bg_landscape");
            this.iModels.Add("Models/bg_landscape_1_1");
            this.iModels.Add("Models/bg_landscape_1_2");
            this.iModels.Add("Models/bg_landscape_2_1");
            this.iModels.Add("Models/bg_landscape_2_2");
            this.iModels.Add("Models/bg_landscape_3_1");
            this.iModels.Add("Models/bg_landscape_3_2");
            this.iModels.Add("Models/bg_landscape_4_1");
            this.iModels.Add("Models/bg_landscape_4_2");
            this.iModels.Add("Models/bg_landscape_5_1");
            this.iModels.Add("Models/bg_landscape_5_2");
            this.iModels.Add("Models/bg_menus");
            this.iModels.Add("Models/bg_menus_symbol_01");
            this.iModels.Add("Models/Bumper_01_10");
            this.iModels.Add("Models/Bumper_01_20");
            this.iModels.Add("Models/Bumper_big_bumper");
            this.iModels.Add("Models/free_ball_bucket");
            this.iModels.Add("Models/side_brick_left");
            this.iModels.Add("Models/side_brick_right");
            this.iModels.Add("Models/cannon_ball");
            this.iModels.Add("Models/bubble_prize_100");
            this.iModels.Add("Models/bubble_prize_500");
            this.iModels.Add("Models/bubble_prize_5000");
            this.iModels.Add("Models/bubble_normal");
            this.iModels.Add("Models/bubble_gold_512");
            this.iModels.Add("Models/bubble_gold_256");
            this.iModels.Add("Models/bubble_gold_128");
            this.iModels.Add("Models/bubble_multiball_128");
            this.iModels.Add("Models/peg_blue");
            this.iModels.Add("Models/peg_blue2");
            this.iModels.Add("Models/peg_yellow");
            this.iModels.Add("Models/peg_orange");
            this.iModels.Add("Models/peg_red");
            this.iModels.Add("Models/peg_black");
            this.iModels.Add("Models/octagon_purple");
            this.iModels.Add("Models/cube_mesh");
            this.iModels.Add("Models/SideWalls_01_Left");
            this.iModels.Add("Models/SideWalls_01_Right");
            this.iModels.Add("Models/SideWalls_02_Left");
            this.iModels.Add("Models/SideWalls_02_Right");
            this.iModels.Add("Models/medallion");
            this.iModels.Add("Models/medal_bronze");
            this.iModels.Add("Models/peg_halo");
            this.iModels.Add("Models/peg_halo_yellow");
            this.iModels.Add("Models/peg_halo_black");
            this.iModels.Add("Models/ship");
            this.iModels.Add("Models/small_square_block");
            this.iModels.Add("Models/ghost_ball");
            this.iModels.Add("Models/moving_platform_01");
            this.iModels.Add("Models/colours");
            this.iModels.Add("Models/cog_medium");
            this.iModels.Add("Models/cog_large");
            this.iModels.Add("Models/cog_barrier_01");
            this.iModels.Add("Models/big_star");
            this.iModels.Add("Models/big_circle");
            this.iModels.Add("Models/big_square_checked");
            this.iModels.Add("Models/big_square_matrix");
            this.iModels.Add("Models/side_brick_01");
            this.iModels.Add("Models/side_brick_02");
            this.iModels.Add("Models/white_line_horiz");
            this.iModels.Add("Models/eyebrow_left");
            this.iModels.Add("Models/eyebrow_right");
            this.iModels.Add("Models/big_square_spiral");
            this.iModels.Add("Models/ball_launcher");
            this.iModels.Add("Models/ball_launcher_base");
            this.iModels.Add("Models/advert_model");
            this.iTextures.Add("Textures/Default");
            this.iTextures.Add("Textures/fire");
            this.iTextures.Add("Textures/explosion");
            this.iTextures.Add("Textures/smoke");
            this.iTextures.Add("Textures/lightbulb");
            this.iTextures.Add("Textures/Icon_Drag");
            this.iTextures.Add("Textures/MoveXY");
            this.iTextures.Add("Textures/btnDisabled");
            this.iTextures.Add("Textures/btnHover");
            this.iTextures.Add("Textures/btnNormal");
            this.iTextures.Add("Textures/btnPressed");
            this.iTextures.Add("Textures/free_ball");
            this.iTextures.Add("Textures/multi_ball");
            this.iTextures.Add("Textures/ribbon_01");
            this.iTextures.Add("Textures/ribbon_02");
            this.iTextures.Add("Textures/lightning_01");
            this.iTextures.Add("Textures/btn_menu_normal");
            this.iTextures.Add("Textures/btn_menu_hover");
            this.iTextures.Add("Textures/btn_menu_pressed");
            this.iTextures.Add("Textures/btn_mainmenu_normal");
            this.iTextures.Add("Textures/btn_mainmenu_hover");
            this.iTextures.Add("Textures/btn_mainmenu_pressed");
            this.iTextures.Add("Textures/btn_nextlevel_disabled");
            this.iTextures.Add("Textures/btn_nextlevel_normal");
            this.iTextures.Add("Textures/btn_nextlevel_hover");
            this.iTextures.Add("Textures/btn_nextlevel_pressed");
            this.iTextures.Add("Textures/btn_retry_normal");
            this.iTextures.Add("Textures/btn_retry_hover");
            this.iTextures.Add("Textures/btn_retry_pressed");
            this.iTextures.Add("Textures/btn_back_normal");
            this.iTextures.Add("Textures/btn_back_hover");
            this.iTextures.Add("Textures/btn_back_pressed");
            this.iTextures.Add("Textures/btn_quit_normal");
            this.iTextures.Add("Textures/btn_quit_hover");
            this.iTextures.Add("Textures/btn_quit_pressed");
            this.iTextures.Add("Textures/btn_start_normal");
            this.iTextures.Add("Textures/btn_start_hover");
            this.iTextures.Add("Textures/btn_start_pressed");
            this.iTextures.Add("Textures/btn_accept_disabled");
            this.iTextures.Add("Textures/btn_accept_normal");
            this.iTextures.Add("Textures/btn_accept_hover");
            this.iTextures.Add("Textures/btn_accept_pressed");
            this.iTextures.Add("Textures/HUD_Main");
            this.iTextures.Add("Textures/Circular_HUD");
            this.iTextures.Add("Textures/consec_ladder_light");
            this.iTextures.Add("Textures/HEMI_Logo");
            this.iTextures.Add("Textures/HEMI_Logo_small");
            this.iTextures.Add("Textures/info_window");
            this.iTextures.Add("Textures/title_gemstone_forest");
            this.iTextures.Add("Textures/excellent");
            this.iTextures.Add("Textures/reversion_spell");
            this.iTextures.Add("Textures/magic_spell");
            this.iTextures.Add("Textures/levelname_01_large");
            this.iTextures.Add("Textures/levelname_01_medium");
            this.iTextures.Add("Textures/levelname_01_small");
            this.iTextures.Add("Textures/levelname_02_medium");
            this.iTextures.Add("Textures/levelname_03_medium");
            this.iTextures.Add("Textures/levelname_04_medium");
            this.iTextures.Add("Textures/levelname_05_medium");
            this.iTextures.Add("Textures/char_head_bubble");
            this.iTextures.Add("Textures/ballcount_10");
            this.iTextures.Add("Textures/reincarnation_spell");
            this.iTextures.Add("Textures/counter_bubble_dome");
            this.iTextures.Add("Textures/combo_bonus_20000");
            this.iTextures.Add("Textures/combo_bonus");
            this.iTextures.Add("Textures/cosmic_trance");
            this.iTextures.Add("Textures/consec_colour_bar");
            this.iTextures.Add("Textures/consec_outer_frame");
            this.iTextures.Add("Textures/multiplier_small_x1");
            this.iTextures.Add("Textures/multiplier_small_x2");
            this.iTextures.Add("Textures/multiplier_small_x5");
            this.iTextures.Add("Textures/multiplier_small_x10");
            this.iTextures.Add("Textures/multiplier_small_x25");
            this.iTextures.Add("Textures/multiplier_large_x1");
            this.iTextures.Add("Textures/multiplier_large_x2");
            this.iTextures.Add("Textures/multiplier_large_x5");
            this.iTextures.Add("Textures/multiplier_large_x10");
            this.iTextures.Add("Textures/multiplier_large_x25");
            this.iTextures.Add("Textures/score_multiplier_large");
            this.iTextures.Add("Textures/levelshot_frame");
            this.iTextures.Add("Textures/medal_bronze");
            this.iTextures.Add("Textures/medal_silver");
            this.iTextures.Add("Textures/medal_gold");
            this.iTextures.Add("Textures/btn_realm_01_normal");
            this.iTextures.Add("Textures/btn_realm_01_hover");
            this.iTextures.Add("Textures/btn_realm_01_pressed");
            this.iTextures.Add("Textures/btn_realm_02_normal");
            this.iTextures.Add("Textures/btn_realm_02_hover");
            this.iTextures.Add("Textures/btn_realm_02_pressed");
            this.iTextures.Add("Textures/btn_realm_03_normal");
            this.iTextures.Add("Textures/btn_realm_03_hover");
            this.iTextures.Add("Textures/btn_realm_03_pressed");
            this.iTextures.Add("Textures/btn_realm_04_normal");
            this.iTextures.Add("Textures/btn_realm_04_hover");
            this.iTextures.Add("Textures/btn_realm_04_pressed");
            this.iTextures.Add("Textures/btn_realm_05_normal");
            this.iTextures.Add("Textures/btn_realm_05_hover");
            this.iTextures.Add("Textures/btn_realm_05_pressed");
            this.iTextures.Add("Textures/btn_emerald_normal");
            this.iTextures.Add("Textures/btn_emerald_hover");
            this.iTextures.Add("Textures/btn_emerald_pressed");
            this.iTextures.Add("Textures/btn_ruby_normal");
            this.iTextures.Add("Textures/btn_ruby_hover");
            this.iTextures.Add("Textures/btn_ruby_pressed");
            this.iTextures.Add("Textures/btn_sapphire_normal");
            this.iTextures.Add("Textures/btn_sapphire_hover");
            this.iTextures.Add("Textures/btn_sapphire_pressed");
            this.iTextures.Add("Textures/btn_amber_normal");
            this.iTextures.Add("Textures/btn_amber_hover");
            this.iTextures.Add("Textures/btn_amber_pressed");
            this.iTextures.Add("Textures/big_square_button_glaze");
            this.iTextures.Add("Textures/big_square_button_outline");
            this.iTextures.Add("Textures/big_rectangle_button_glaze");
            this.iTextures.Add("Textures/big_rectangle_button_disabled");
            this.iTextures.Add("Textures/big_rectangle_button_normal");
            this.iTextures.Add("Textures/big_rectangle_button_hover");
            this.iTextures.Add("Textures/big_rectangle_button_pressed");
            this.iTextures.Add("Textures/lock_small");
            this.iTextures.Add("Textures/btn_level_disabled");
            this.iTextures.Add("Textures/Characters/1_small");
            this.iTextures.Add("Textures/Characters/2_small");
            this.iTextures.Add("Textures/Characters/3_small");
            this.iTextures.Add("Textures/Characters/4_small");
            this.iTextures.Add("Textures/Characters/5_small");
            this.iTextures.Add("Textures/particle_01");
            this.iTextures.Add("Textures/particle_02");
            this.iTextures.Add("Textures/particle_star");
            this.iTextures.Add("Textures/particle_fireball");
            this.iTextures.Add("Textures/particle_orb");
            this.iTextures.Add("Textures/particle_symbol_01");
            this.iTextures.Add("Textures/particle_symbol_02");
            this.iTextures.Add("Textures/particle_symbol_03");
            this.iTextures.Add("Textures/particle_swirl");
            this.iTextures.Add("Textures/crystal_paradise");
            this.iTextures.Add("Textures/peg_shard_green");
            this.iTextures.Add("Textures/peg_shard_yellow");
            this.iTextures.Add("Textures/peg_shard_red");
            this.iTextures.Add("Textures/peg_shard_black");
            this.iTextures.Add("Textures/peg_shard_blue");
            this.iTextures.Add("Textures/panel_levelstartwindow");
            this.iTextures.Add("Textures/panel_charselect");
            this.iTextures.Add("Textures/game_subtitle");
            this.iTextures.Add("Textures/mouse_cursor_01");
            this.iTextures.Add("Textures/tiny_black_square");
            this.iTextures.Add("Textures/hud_black_sphere");
            this.iTextures.Add("Textures/hud_char_frame");
            this.iTextures.Add("Textures/hud_char_emerald");
            this.iTextures.Add("Textures/hud_panel_balls");
            this.iTextures.Add("Textures/hud_panel_02");
            this.iTextures.Add("Textures/hud_circle_frame");
            this.iTextures.Add("Textures/hud_banner_1");
            this.iTextures.Add("Textures/multiplier_bar");
            this.iTextures.Add("Textures/magic_m");
            this.iTextures.Add("Textures/magic_a");
            this.iTextures.Add("Textures/magic_g");
            this.iTextures.Add("Textures/magic_i");
            this.iTextures.Add("Textures/magic_c");
            this.iTextures.Add("Textures/magic_m_lit");
            this.iTextures.Add("Textures/magic_a_lit");
            this.iTextures.Add("Textures/magic_g_lit");
            this.iTextures.Add("Textures/magic_i_lit");
            this.iTextures.Add("Textures/magic_c_lit");
            this.iTextures.Add("Textures/cannonball_icon");
            // 32 level shots, named 001 to 032 by the "000" format. Changing the level
            // count means changing this bound.
            for (int i = 0; i < 32; i++)
            {
                this.iTextures.Add("Textures/levelshots/" + (i + 1).ToString("000"));
            }
            // The total is summed only after every list has been filled; names added after this
            // point would be loaded but would push the ratio above 1.
            this.iTotalItemCount += this.iSpriteFonts.Count;
            this.iTotalItemCount += this.iModels.Count;
            this.iTotalItemCount += this.iTextures.Count;
        }

        /// <summary>
        /// Performs one step per call and returns true while there is still work: one asset load,
        /// or one wait during the fade, or one poll of the pads. The first call after the choice is
        /// confirmed returns false.
        /// </summary>
        public bool loadNextItem()
        {
            // Once the screen type has been confirmed every later call is a no-op, which is how
            // the caller sees that loading is over.
            if (this.iLoadComplete)
            {
                return false;
            }
            // Checked before the load chain, so once the panel is showing the empty lists and the
            // fade branch are no longer visited.
            if (this.iScreenTypeScreen)
            {
                PlayerIndex index;
                // Polls all four pads on each call, so any connected controller can change or
                // confirm the choice.
                for (index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                {
                    GamePadState state = GamePad.GetState(index);
                    // A stick deflection past half its travel counts like a D-pad press; because
                    // the right check is an else-if, holding left and right at once counts as
                    // left.
                    if ((state.DPad.Left == ButtonState.Pressed) || (state.ThumbSticks.Left.X < -0.5f))
                    {
                        // Acts only on a real change, so holding the direction across many calls
                        // moves the arrow and plays the click once.
                        if (!this.iWidescreen)
                        {
                            this.iScreenTypeArrow.Data.ScreenQuad.Position.X = 260f;
                            this.iScreenTypeArrow.Data.ScreenQuad.flagForRebuild();
                            this.iClickSound.play();
                            this.iWidescreen = true;
                        }
                    }
                    else if (((state.DPad.Right == ButtonState.Pressed) || (state.ThumbSticks.Left.X > 0.5f)) && this.iWidescreen)
                    {
                        // Mirrors the left branch: the arrow moves to the standard position and
                        // the flag guard keeps the click from repeating while the input is held.
                        this.iScreenTypeArrow.Data.ScreenQuad.Position.X = 510f;
                        this.iScreenTypeArrow.Data.ScreenQuad.flagForRebuild();
                        this.iClickSound.play();
                        this.iWidescreen = false;
                    }
                    // Start or A confirms the current choice for whichever pad pressed it.
                    if ((state.Buttons.Start == ButtonState.Pressed) || (state.Buttons.A == ButtonState.Pressed))
                    {
                        // The pad that confirmed becomes the current player index, and the
                        // signed-in gamer is looked up for that index.
                        CoreController.CurrentPlayerIndex = index;
                        SignedInGamer gamer = Gamer.SignedInGamers[CoreController.CurrentPlayerIndex];
                        // If no gamer is signed in on that pad, the sign-in guide is opened with
                        // one pane and without requiring an online profile; loading still
                        // completes without waiting for it.
                        if (gamer == null)
                        {
                            Guide.ShowSignIn(1, false);
                        }
                        // The arrow's position and iWidescreen always change together, so the
                        // setting chosen here is the one the arrow shows.
                        if (this.iWidescreen)
                        {
                            Globals.CurrentViewportSettings.CurrentTelevisionType = ViewportSettings.TelevisionType.TelevisionTypeWidescreen;
                        }
                        else
                        {
                            Globals.CurrentViewportSettings.CurrentTelevisionType = ViewportSettings.TelevisionType.TelevisionTypeStandard;
                        }
                        // Removes the panel from the scene and marks loading complete, so this
                        // call returns true and the next returns false.
                        this.iScreenTypeObjects.flagForDelete();
                        this.iLoadComplete = true;
                        // Stops polling the rest of the pads, so if several confirm during the
                        // same call the lowest-numbered pad becomes the current player.
                        break;
                    }
                }
                // Returns true even on the confirming call; false comes only through the check at
                // the top of the next call.
                return true;
            }
            // Exactly one asset is loaded per call, so the caller can redraw the progress bar
            // between loads.
            if (this.iSpriteFonts.Count > 0)
            {
                // The asset is loaded before its name is removed, so a failing load leaves the
                // name at the end of the list.
                Globals.CurrentContentManager.Load<SpriteFont>(this.iSpriteFonts[this.iSpriteFonts.Count - 1]);
                this.iSpriteFonts.RemoveAt(this.iSpriteFonts.Count - 1);
                this.iLoadedItemCount++;
            }
            else if (this.iModels.Count > 0)
            {
                Globals.CurrentContentManager.Load<Model>(this.iModels[this.iModels.Count - 1]);
                this.iModels.RemoveAt(this.iModels.Count - 1);
                this.iLoadedItemCount++;
            }
            else if (this.iTextures.Count > 0)
            {
                Globals.CurrentContentManager.Load<Texture2D>(this.iTextures[this.iTextures.Count - 1]);
                this.iTextures.RemoveAt(this.iTextures.Count - 1);
                this.iLoadedItemCount++;
            }
            else
            {
                // Entered on every call from the moment the last item is loaded until the fade
                // callback builds the panel; the flag makes its body run once.
                if (!this.iFadingScreenOut)
                {
                    this.iLoadCompleteSound.play();
                    // The first bar is at its full 250 width here, because the call that loaded
                    // the last item set it from a ratio of 1.
                    this.iProgressBar2.Data.ScreenQuad.Width = this.iProgressBar.Data.ScreenQuad.Width;
                    this.iProgressBar2.Base_Data.Visible = true;
                    // The callback builds the screen-size panel only when the fade-out has
                    // finished.
                    CoreController.startFadeScreenSequence(CoreController.FadeScreenDirection.FadeScreenDirectionOut, 1500, new CoreController.FadeCompleteCallbackType(this.fadeScreenOutComplete));
                    this.iFadingScreenOut = true;
                }
                // Returns without changing the bar, so the full width set by the last load
                // remains.
                return true;
            }
            // The float cast avoids integer division; for example, 50 loaded out of 200 gives
            // 0.25.
            float lRatio = (float)this.iLoadedItemCount / this.iTotalItemCount;
            // Scales the ratio to a 250-pixel bar, truncating toward zero: 0.25 gives 62, and
            // every item loaded gives 250.
            this.iProgressBar.Data.ScreenQuad.Width = (int)(250f * lRatio);
            return true;
        }

        /// <summary>
        /// Passed as the fade-out's completion callback, so it runs only after the 1500 fade has
        /// finished and the loading screen has gone dark.
        /// </summary>
        private void fadeScreenOutComplete()
        {
            // Removes the splash and both bars through their shared group before the screen-size
            // panel is added.
            this.iLoadingScreenObjects.flagForDelete();
            // Builds the panel and sets the flag that makes loadNextItem poll the pads from then
            // on.
            this.startTVTypeSequence();
        }

        /// <summary>
        /// Builds the screen-size panel as its own group so that one flagForDelete removes it after
        /// confirmation, then fades back in and switches loadNextItem into pad polling.
        /// </summary>
        private void startTVTypeSequence()
        {
            this.iScreenTypeObjects = new EntityGroup();
            EntityScreenQuad entity = new EntityScreenQuad();
            entity.Data.ScreenQuad.setTexture("Textures/screen_sizes", true);
            // The image is placed at 146, 204, while the arrow is placed above it and moves
            // between 260 and 510 to point at one of the two choices.
            entity.Data.ScreenQuad.Position.X = 146;
            entity.Data.ScreenQuad.Position.Y = 204;
            this.iScreenTypeObjects.addChild(entity);
            EntityTextItem lTitleText = new EntityTextItem();
            lTitleText.Data.FontName = "Fonts/Candara_Large";
            lTitleText.Data.Text = "SELECT SCREEN SIZE";
            lTitleText.Data.ScreenQuad.Position = this.iTextPos1;
            this.iScreenTypeObjects.addChild(lTitleText);
            EntityTextItem lPromptText = new EntityTextItem();
            lPromptText.Data.FontName = "Fonts/Candara_Large";
            lPromptText.Data.Text = "Press START to continue...";
            lPromptText.Data.ScreenQuad.Position = this.iTextPos2;
            this.iScreenTypeObjects.addChild(lPromptText);
            this.iScreenTypeArrow = new EntityScreenQuad();
            this.iScreenTypeArrow.Data.ScreenQuad.setTexture("Textures/green_arrow", true);
            // Starts at the widescreen X of 260 because iWidescreen starts true, so the first
            // input that changes the choice is a move to the right.
            this.iScreenTypeArrow.Data.ScreenQuad.Position.X = 260f;
            this.iScreenTypeArrow.Data.ScreenQuad.Position.Y = 160f;
            this.iScreenTypeObjects.addChild(this.iScreenTypeArrow);
            Globals.CurrentSceneGraph.addChild(this.iScreenTypeObjects);
            // Fades in over 500 with no callback, as nothing has to happen when it ends.
            CoreController.startFadeScreenSequence(CoreController.FadeScreenDirection.FadeScreenDirectionIn, 500, null);
            // Set last, after the arrow and panel exist, so that loadNextItem never polls pads
            // before iScreenTypeArrow and iScreenTypeObjects have been created.
            this.iScreenTypeScreen = true;
        }
    }
}
