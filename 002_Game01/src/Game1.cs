#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TeltaNex.Core;
using TeltaNex;

using TeltaNex.Entities;

using FarseerGames.FarseerPhysics;

using Game_01_Logic_PC;


#endregion

namespace Game_01
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public delegate void GameCompleteCallbackType();

        ViewportSettings iViewportSettings = new ViewportSettings();
        RenderOptions iRenderOptions = new RenderOptions();

        MasterGameController iMGC = new MasterGameController();
        Game1ContentLoader iContentLoader = new Game1ContentLoader();
        bool iLoadingContent = true;

        Matrix iIdentityMatrix=Matrix.Identity;

        public Game1()
        {
            // Initialise XNA Framework settings
            GraphicsDeviceManager graphics = new GraphicsDeviceManager( this );

            // Initialise TeltaNex settings
            Globals.CurrentGraphicsDeviceManager = graphics;
            Globals.CurrentViewportSettings = iViewportSettings;
            Globals.CurrentViewportSettings.CurrentTelevisionType = ViewportSettings.TelevisionType.TelevisionTypeWidescreen;


            // The television type is set to TelevisionTypeWidescreen just above, so with this code
            // the 1280x720 branch is the one that runs.
            if (Globals.CurrentViewportSettings.CurrentTelevisionType == ViewportSettings.TelevisionType.TelevisionTypeStandard)
            {
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferWidth = 800;
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferHeight = 600;
            }
            else
            {
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferWidth = 1280;
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferHeight = 720;
            }

            Content.RootDirectory = "Content";

        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {      
            Globals.AudioEngine = new AudioEngine("Content\\XACTAudio\\XBox\\SceneStudioXY.xgs");
            Globals.SoundBank = new SoundBank(Globals.AudioEngine, "Content\\XACTAudio\\XBox\\Sound Bank.xsb");
            Globals.WaveBank = new WaveBank(Globals.AudioEngine, "Content\\XACTAudio\\XBox\\Wave Bank.xwb");

            Globals.CurrentContentManager = Content;
            Globals.CurrentSceneGraph = EntityFactory.create<EntitySceneGraph>("Scene Graph");
            Globals.CurrentRenderOptions = iRenderOptions;

            Globals.MouseInputHandler = new MouseInputHandlerDefault();
            Globals.MouseInputHandler.CursorVisible = false;
            Globals.SceneGraphPath = System.AppContext.BaseDirectory + "Content/SceneGraphs/";
            Globals.GamePaused = false;

            // GetTitleSafeArea reads GraphicsDevice.Viewport, so this call needs a created
            // graphics device and the back buffer size chosen in the constructor.
            Globals.TitleSafeArea = GetTitleSafeArea( 0.80f );

            Globals.CurrentViewportSettings.BackColour = Color.Black;

            GameWindowPosition.notifyScreenResize();

            // Gravity is 110 units toward negative Y, on the Y axis only.
            Globals.PhysicsSimulator = new PhysicsSimulator( new Vector2(0.0f,-110.0f) );

            Shaders.Initialize( base.Content );

            // Initialise and add additional XNA Framework components
            Components.Add( new GamerServicesComponent( this ) );

            // Continue with standard initialisation
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            Globals.SpriteBatch = new SpriteBatch( GraphicsDevice );

            iContentLoader.initialise();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        protected Rectangle GetTitleSafeArea( float percent )
        {
            Rectangle rect;
            Viewport vp = GraphicsDevice.Viewport;
            // X and Y are overwritten below from the border fraction, so the result ignores any
            // viewport origin.
            rect = new Rectangle( vp.X, vp.Y, vp.Width, vp.Height );

            /* Calculate the percentage difference between the full size of the viewport
             * and the title safe area */
            float border = ( 1.0f - percent ) / 2.0f;

            // Set the X,Y for the new rectangle
            rect.X = (int)( border * rect.Width );
            // With percent 0.80 on a 1280x720 back buffer, border is 0.10, giving X 128, Y 72,
            // width 1024 and height 576; the (int) casts truncate toward zero.
            rect.Y = (int)( border * rect.Height );
            // Set the width and height for the new rectangle
            rect.Width = (int)( percent * rect.Width );
            rect.Height = (int)( percent * rect.Height );

            return rect;
        }


        public void GameCompleteCallback()
        {
            // Passed to iMGC.initialize as its completion callback, so the game exits when the
            // controller reports it is complete.
            Exit();
        }


        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // When the window is inactive the begin/end update pair, loading and game logic are
            // all skipped, but base.Update still runs so framework components keep updating.
            if (this.IsActive == true)
            {
                CoreController.beginUpdate(gameTime);

                if (iLoadingContent)
                {
                    // loadNextItem loads one item per Update and returns false once nothing is
                    // left, so the game keeps ticking while media loads instead of stalling on a
                    // single frame.
                    iLoadingContent = iContentLoader.loadNextItem();

                    if (!iLoadingContent)
                    {
                        // All media assets have been loaded, so lets initialise the main gane logic
                        // and other ancillary components
                        iMGC.initialize(new MasterGameController.GameCompleteCallbackType(this.GameCompleteCallback));
                        // The bloom component is set only here,
                        // after loading ends and the controller is initialised, so bloom never
                        // draws during loading.
                        Globals.BloomEffect = new TeltaNex.Core.SpecialEffects.BloomComponent(this);
                        this.Components.Add(Globals.BloomEffect);
                        // CurrentSettingsIndex is assigned after the component is created and
                        // added, so the chosen preset replaces the component's default.
                        Globals.BloomEffect.CurrentSettingsIndex = 6;
                    }
                }
                else
                { 
                    // iMGC.update runs only after loading has finished, because iMGC.initialize is
                    // called solely once the loader reports no items left.
                    iMGC.update();
                }

                // endUpdate is paired with beginUpdate above, and both run only on active frames.
                CoreController.endUpdate(gameTime);
            }
            base.Update( gameTime );
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // beginRender and endRender wrap base.Draw, so every drawable component, bloom
            // included, draws between them.
            if (Globals.BloomEffect != null)
            {
                Globals.BloomEffect.BeginDraw();
            }
            CoreController.beginRender();

            base.Draw( gameTime );

            CoreController.endRender();
        }
    }
}
