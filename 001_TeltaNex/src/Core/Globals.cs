/*
 * Static registry that the rest of the program reads through the type name: game, graphics,
 * content, scene graph, input state, physics, audio, timing and pause flags. Most references start
 * null and are filled by other code, and their getters do no checks. Only two accessors do work on
 * read. CurrentCameraRig falls back to the scene graph's default rig, and InfoFont loads its font
 * the first time it is read. The game starts paused.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using TeltaNex.Entities;
using FarseerGames.FarseerPhysics;

namespace TeltaNex.Core
{
    /// <summary>
    /// Declared abstract and holding only static members, so it is never instantiated.
    /// </summary>
    public abstract class Globals
    {
        public static Game Game = null;

        /// <summary>
        /// An empty rectangle until something assigns the real area.
        /// </summary>
        public static Microsoft.Xna.Framework.Rectangle TitleSafeArea = new Microsoft.Xna.Framework.Rectangle();

        private static MouseInputHandlerBase iMouseInputHandler = null;

        public static MouseInputHandlerBase MouseInputHandler
        {
            get { return iMouseInputHandler; }
            set { iMouseInputHandler = value; }
        }

        private static Transform3D iSelectedTransform3D = null;

        public static Transform3D SelectedTransform3D
        {
            get { return iSelectedTransform3D; }
            set { iSelectedTransform3D = value; }
        }

        private static EntityCameraRig iCurrentCameraRig = null;

        /// <summary>
        /// Returns the explicitly set rig if there is one; otherwise it reads the current scene
        /// graph's default rig, which throws NullReferenceException when CurrentSceneGraph is null.
        /// Assigning null restores the fallback.
        /// </summary>
        public static EntityCameraRig CurrentCameraRig
        {
            get
            {
                if (iCurrentCameraRig != null)
                {
                    return iCurrentCameraRig;
                }
                return Globals.CurrentSceneGraph.iDefaultCameraRig;
            }
            set { iCurrentCameraRig = value; }
        }

        private static string[] iSpriteFontNames = null;

        public static string[] SpriteFontNames
        {
            get { return iSpriteFontNames; }
            set { iSpriteFontNames = value; }
        }

        private static string[] iModelNames = null;

        public static string[] ModelNames
        {
            get { return iModelNames; }
            set { iModelNames = value; }
        }

        private static string[] iTextureNames = null;

        public static string[] TextureNames
        {
            get { return iTextureNames; }
            set { iTextureNames = value; }
        }

        /// <summary>
        /// Public field that SceneGraphPath also reads and writes, so both names hold one value.
        /// </summary>
        public static string iSceneGraphPath;

        private static EntitySceneGraph iSceneGraph = null;

        public static EntitySceneGraph CurrentSceneGraph
        {
            get { return iSceneGraph; }
            set { iSceneGraph = value; }
        }

        private static ContentManager iContentManager = null;

        public static ContentManager CurrentContentManager
        {
            get { return iContentManager; }
            set { iContentManager = value; }
        }

        private static GraphicsDeviceManager iGDM = null;

        public static GraphicsDeviceManager CurrentGraphicsDeviceManager
        {
            get { return iGDM; }
            set { iGDM = value; }
        }

        private static ViewportSettings iViewportSettings = null;

        public static ViewportSettings CurrentViewportSettings
        {
            get { return iViewportSettings; }
            set { iViewportSettings = value; }
        }

        private static PhysicsSimulator iPhysicsSimulator = null;

        public static PhysicsSimulator PhysicsSimulator
        {
            get { return iPhysicsSimulator; }
            set { iPhysicsSimulator = value; }
        }

        /// <summary>
        /// Separate from GamePaused; neither flag sets the other.
        /// </summary>
        public static bool PhysicsSimulatorPaused = false;

        /// <summary>
        /// True at start, so anything gated on GamePaused waits until it is cleared.
        /// </summary>
        private static bool iGamePaused = true;

        public static bool GamePaused
        {
            get { return iGamePaused; }
            set { iGamePaused = value; }
        }

        private static GameTime iGameTime = null;

        public static GameTime LatestGameTime
        {
            get { return iGameTime; }
            set { iGameTime = value; }
        }

        public static long CurrentFrameUID = 0;
        public static float iGameSpeedFactor = 1.0f;
        private static float iModifiedElapsedGameTimeMS = 0.0f;

        public static float ModifiedElapsedGameTimeMS
        {
            get { return iModifiedElapsedGameTimeMS; }
            set { iModifiedElapsedGameTimeMS = value; }
        }

        private static SpriteBatch iSpriteBatch = null;

        public static SpriteBatch SpriteBatch
        {
            get { return iSpriteBatch; }
            set { iSpriteBatch = value; }
        }

        public static SpecialEffects.BloomComponent BloomEffect = null;

        private static SpriteFont iInfoFont = null;

        /// <summary>
        /// Read-only and lazy: the first read loads "Fonts/Arial" through CurrentContentManager and
        /// caches it. The content manager must therefore be set before then, and later reads return
        /// the cached font.
        /// </summary>
        public static SpriteFont InfoFont
        {
            get 
            {
                if (iInfoFont == null)
                {
                    iInfoFont = CurrentContentManager.Load<SpriteFont>(@"Fonts/Arial");
                }

                return iInfoFont; 
            }
        }

        /// <summary>
        /// Public field and property expose the same object; both mouse states start as fresh
        /// instances rather than null.
        /// </summary>
        public static SimpleMouseState iPreviousMouseState = new SimpleMouseState();

        public static SimpleMouseState PreviousMouseState
        {
            get { return iPreviousMouseState; }
            set { iPreviousMouseState = value; }
        }

        public static SimpleMouseState iCurrentMouseState = new SimpleMouseState();

        public static SimpleMouseState CurrentMouseState
        {
            get { return iCurrentMouseState; }
            set { iCurrentMouseState = value; }
        }

        public static string SceneGraphPath
        {
            get { return Globals.iSceneGraphPath; }
            set { Globals.iSceneGraphPath = value; }
        }

        /// <summary>
        /// Created at type initialisation and exposed without a setter, so one manager lasts for
        /// the whole process.
        /// </summary>
        private static ValueModifierManager iValueModifierManager = new ValueModifierManager();

        public static ValueModifierManager ValueModifierManager
        {
            get { return iValueModifierManager; }
        }

        public static GameAudioController CurrentGameAudioController = null;

        public static PushButtonMesh CurrentPushButtonMesh = null;
        public static RenderOptions CurrentRenderOptions = null;

        /// <summary>
        /// Created eagerly like ValueModifierManager, but it is a public field that can be
        /// replaced.
        /// </summary>
        public static Events.EventManager EventManager = new Events.EventManager();

        // Audio:
        public static AudioEngine AudioEngine = null;
        /// <summary>
        /// The sound bank and both wave banks stay null until audio setup assigns them.
        /// </summary>
        public static SoundBank SoundBank = null;
        public static WaveBank WaveBank = null;
        public static WaveBank StreamingWaveBank = null;
    }
}
