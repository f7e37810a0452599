/*
 * Drives each frame through static state shared with Globals. beginUpdate advances audio, the
 * speed-scaled elapsed time, physics, value modifiers, screen quads and event managers. endUpdate
 * updates the scene graph, removes flagged entities and steps a queue of hierarchy load jobs one
 * job at a time. beginRender and endRender draw the scene graph in three passes, each enabling
 * different entity types, then overlay borders, a fade quad and a loading icon. While an
 * asynchronous storage-device selector is open, the update methods hold back everything except
 * audio. Screen fades run through a ValueModifier callback.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using TeltaNex.Entities;
using TeltaNex.Events;
using Microsoft.Xna.Framework.GamerServices;

namespace TeltaNex.Core
{
    public class CoreController
    {
        public delegate void SelectStorageDeviceCallbackType();
        /// <summary>
        /// Jobs run in FIFO order. Only the head job is executed or mounted in each endUpdate, so
        /// later jobs wait until earlier ones are mounted and removed.
        /// </summary>
        static List<LoadJob> sLoadJobQueue = new List<LoadJob>();

        public static bool ForceGameWindowBorders = false;

        static public void beginUpdate(GameTime gameTime)
        {
            if (Globals.AudioEngine != null)
            {
                Globals.AudioEngine.Update();
            }

            // Scaled elapsed time used by every system below. For example, a 16.67 ms frame at
            // speed factor 0.5 gives 8.33 ms.
            Globals.ModifiedElapsedGameTimeMS = (float)gameTime.ElapsedGameTime.TotalMilliseconds * Globals.iGameSpeedFactor;

            // Polls the selector started by selectStorageDevice. The callback runs before the flag
            // is cleared, so during it the selection still counts as in progress.
            if (sSelectingStorageDevice && sSelectStorageDeviceResult.IsCompleted)
            {
                CurrentStorageDevice = Guide.EndShowStorageDeviceSelector(sSelectStorageDeviceResult);
                sSelectStorageDeviceCompleteCB();
                sSelectingStorageDevice = false;
            }
            // While the selector is open, physics, modifiers, screen quads and events are frozen,
            // and endUpdate skips the scene graph as well.
            if (!sSelectingStorageDevice)
            {
                if (!Globals.PhysicsSimulatorPaused)
                {
                    // The physics step takes seconds, hence the division of milliseconds by 1000.
                    Globals.PhysicsSimulator.Update(Globals.ModifiedElapsedGameTimeMS / 1000f);
                }
                // Gives each frame a new UID from wall-clock ticks. endUpdate compares it with a
                // load job's CreationFrameUID to hold a job back in the frame it was queued.
                Globals.CurrentFrameUID = DateTime.Now.Ticks;
                Globals.ValueModifierManager.update();
                ScreenQuadManager.update();
                Globals.EventManager.update(Globals.ModifiedElapsedGameTimeMS);

                for (int j = 0; j < EventManager.ManagedEventManagers.Count; j++)
                {
                    EventManager.ManagedEventManagers[j].update(Globals.ModifiedElapsedGameTimeMS);
                }
            }
        }
        private static Matrix iIdentity = Matrix.Identity;
        private static List<TeltaNex.Entities.EntityScreenQuad> iGameWindowBorderQuads = new List<TeltaNex.Entities.EntityScreenQuad>();
        /// <summary>
        /// Builds the two border quads on the first call only and renders them with an identity
        /// world matrix on every call. Both are 1400 wide from x -300 and 100 high; one starts at y
        /// -100 and the other at y 600.
        /// </summary>
        static void renderGameWindowBorders()
        {
            if (iGameWindowBorderQuads.Count == 0)
            {
                EntityScreenQuad lTopBorderQuad = new EntityScreenQuad();
                lTopBorderQuad.Data.ScreenQuad.Position.X = -300;
                lTopBorderQuad.Data.ScreenQuad.Position.Y = -100;
                lTopBorderQuad.Data.ScreenQuad.Width = 1400;
                lTopBorderQuad.Data.ScreenQuad.Height = 100;
                lTopBorderQuad.Data.ScreenQuad.setTexture("Textures/tiny_black_square", false);
                iGameWindowBorderQuads.Add(lTopBorderQuad);

                EntityScreenQuad lBottomBorderQuad = new EntityScreenQuad();
                lBottomBorderQuad.Data.ScreenQuad.Position.X = -300;
                lBottomBorderQuad.Data.ScreenQuad.Position.Y = 600;
                lBottomBorderQuad.Data.ScreenQuad.Width = 1400;
                lBottomBorderQuad.Data.ScreenQuad.Height = 100;
                lBottomBorderQuad.Data.ScreenQuad.setTexture("Textures/tiny_black_square", false);
                iGameWindowBorderQuads.Add(lBottomBorderQuad);
            }

            Matrix lWorldMatrix = Matrix.Identity;
            for (int i = 0; i < iGameWindowBorderQuads.Count; i++)
            {
                iGameWindowBorderQuads[i].render(ref lWorldMatrix);
            }
        }
        static public void endUpdate(GameTime gameTime)
        {
            SignedInGamer lLocalUser = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentPlayerIndex];
            if (!sSelectingStorageDevice)
            {
                Globals.LatestGameTime = gameTime;
                Globals.CurrentSceneGraph.update(ref iIdentity);

                if (sLoadingIcon != null)
                {
                    sLoadingIcon.update(ref iIdentity);
                }

                // Runs after the scene graph and loading icon updates, so entities flagged during
                // this frame's update are removed before rendering.
                Globals.CurrentSceneGraph.deleteFlaggedChildren();

                if (sLoadJobQueue.Count > 0)
                {
                    // A job whose CreationFrameUID matches the current frame is left for a later
                    // frame.
                    if (sLoadJobQueue[0].CreationFrameUID != Globals.CurrentFrameUID)
                    {
                        if (sLoadJobQueue[0].Status == LoadJob.LoadJobStatus.LoadJobStatusWaiting)
                        {
                            // Execute and the loaded check run in the same call, so a job that
                            // finishes inside execute is mounted and removed this frame. Otherwise
                            // its status is checked again each frame until it reports loaded.
                            sLoadJobQueue[0].execute();
                        }

                        if (sLoadJobQueue[0].Status == LoadJob.LoadJobStatus.LoadJobStatusLoaded)
                        {
                            sLoadJobQueue[0].mountLoadedObjects();
                            sLoadJobQueue.RemoveAt(0);
                        }
                    }
                }

                // The icon is removed once the queue is empty; the next loadHierarchyFromFile
                // creates a new one.
                if ((sLoadJobQueue.Count == 0) && (sLoadingIcon != null))
                {
                    sLoadingIcon.flagForDelete();
                    sLoadingIcon = null;
                }
            }
        }
        /// <summary>
        /// Queues a load job for aFilePath under aRootEntity and shows a loading icon if none
        /// exists. The load itself starts in a later endUpdate.
        /// </summary>
        public static void loadHierarchyFromFile(TeltaNex.Entities.EntityBase aRootEntity, string aFilePath, LoadJob.LoadCompleteCallbackType aCallback, object aUserData)
        {
            LoadJob newLoadJob = new LoadJob(aRootEntity, aFilePath, aCallback, aUserData);
            sLoadJobQueue.Add(newLoadJob);
            if (sLoadingIcon == null)
            {
                sLoadingIcon = new EntityScreenQuad();
                sLoadingIcon.Data.ScreenQuad.Position.X = 10;
                sLoadingIcon.Data.ScreenQuad.Position.Y = 500;
                sLoadingIcon.Data.ScreenQuad.setTexture("Textures/LoadingIcon", true);
            }
        }
        static EntityScreenQuad sLoadingIcon = null;
        static SpriteBatch sFadeSpriteBatch = null;
        static Texture2D sBlackFadeTexture = null;
        public delegate void FadeCompleteCallbackType();
        static bool sFadingScreen = false;
        static FadeCompleteCallbackType sFadeCompleteCB = null;
        public enum FadeScreenDirection
        {
            FadeScreenDirectionOut,
            FadeScreenDirectionIn,
        };
        static FadeScreenDirection sFadeDirection = FadeScreenDirection.FadeScreenDirectionOut;
        static float sFadeFactor = 0.0f;
        /// <summary>
        /// Clears to the back colour and copies the camera's view and a perspective projection into
        /// the render options. It then renders the scene graph twice: first every entity type
        /// except particle emitters, ribbons, text items and screen quads, then only screen quads,
        /// which therefore draw over the 3D scene. endRender must follow, because it reuses the
        /// device stored here and draws the remaining types.
        /// </summary>
        static public void beginRender()
        {
            Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Clear( Globals.CurrentViewportSettings.BackColour );
            Viewport lViewPort = Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport;
            float aspectRatio = lViewPort.Width / (float)lViewPort.Height;

            Globals.CurrentRenderOptions.iDevice = Globals.CurrentGraphicsDeviceManager.GraphicsDevice;
            Globals.CurrentRenderOptions.iViewMatrix = Globals.CurrentCameraRig.Camera.ViewMatrix;
            Globals.CurrentRenderOptions.iProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(Globals.CurrentCameraRig.Camera.FieldOfView, aspectRatio, Globals.CurrentCameraRig.Camera.NearClip, Globals.CurrentCameraRig.Camera.FarClip);

            for (int i = 0; i < (int)EntityBase.EntityTypeEnum.EntityTypeCount; i++)
            {
                Globals.CurrentRenderOptions.iRenderEntityType[i] = true;
            }
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.ParticleEmitter] = false;
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.Ribbon] = false;
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.TextItem] = false;
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.ScreenQuad] = false;
            Matrix lWorldMatrix = Matrix.Identity;
            Globals.CurrentSceneGraph.render(ref lWorldMatrix);

            for (int i = 0; i < (int)EntityBase.EntityTypeEnum.EntityTypeCount; i++)
            {
                Globals.CurrentRenderOptions.iRenderEntityType[i] = false;
            }
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.ScreenQuad] = true;
            Matrix lTempMatrix = Matrix.Identity;
            Globals.CurrentSceneGraph.render(ref lTempMatrix);
        }
        /// <summary>
        /// Draws aTexture over the whole viewport with alpha 255 times aFadeValue; for example, 0.5
        /// gives 127 after the byte cast. Values of 0 or less draw nothing, though the sprite batch
        /// is still created on the first call.
        /// </summary>
        private static void renderFadeQuad(float aFadeValue, Texture2D aTexture)
        {
            if (sFadeSpriteBatch == null)
            {
                sFadeSpriteBatch = new SpriteBatch(Globals.CurrentGraphicsDeviceManager.GraphicsDevice);
            }
            if (aFadeValue <= 0.0f)
            {
                return;
            }
            sFadeSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            sFadeSpriteBatch.Draw(aTexture, new Rectangle(0, 0, Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Width, Globals.CurrentGraphicsDeviceManager.GraphicsDevice.Viewport.Height), new Color((byte)255, (byte)255, (byte)255, (byte)(255 * aFadeValue)));
            sFadeSpriteBatch.End();
        }
        static public void endRender()
        {
            // Third pass draws only particle emitters, ribbons and text items, alpha-blended with
            // depth testing off. The states are set back to opaque and default depth afterwards.
            Globals.CurrentRenderOptions.iDevice.BlendState = BlendState.NonPremultiplied;
            Globals.CurrentRenderOptions.iDevice.DepthStencilState = DepthStencilState.None;
            for (int i = 0; i < (int)EntityBase.EntityTypeEnum.EntityTypeCount; i++)
            {
                Globals.CurrentRenderOptions.iRenderEntityType[i] = false;
            }
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.ParticleEmitter] = true;
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.Ribbon] = true;
            Globals.CurrentRenderOptions.iRenderEntityType[(int)EntityBase.EntityTypeEnum.TextItem] = true;
            Matrix lWorldMatrix = Matrix.Identity;
            Globals.CurrentSceneGraph.render(ref lWorldMatrix);
            

            Globals.CurrentRenderOptions.iDevice.BlendState = BlendState.Opaque;
            Globals.CurrentRenderOptions.iDevice.DepthStencilState = DepthStencilState.Default;

            Globals.MouseInputHandler.renderCursor();

            // Borders are drawn for any television type other than widescreen, or whenever
            // ForceGameWindowBorders is set.
            if (Globals.CurrentViewportSettings.CurrentTelevisionType != ViewportSettings.TelevisionType.TelevisionTypeWidescreen || ForceGameWindowBorders)
            {
                renderGameWindowBorders();
            }

            if (sBlackFadeTexture == null)
            {
                sBlackFadeTexture = Globals.CurrentContentManager.Load<Texture2D>("Textures/tiny_black_square");
            }
            // The fade quad and loading icon come last, so they cover the cursor and borders drawn
            // before them.
            renderFadeQuad(sFadeFactor, sBlackFadeTexture);
            if (sLoadingIcon != null)
            {
                sLoadingIcon.render(ref iIdentity);
            }
        }
        /// <summary>
        /// Fade level from 0, which draws nothing, to 1, which draws the fade texture fully opaque.
        /// Writes are ignored while a fade sequence is running.
        /// </summary>
        static public float FadeFactor
        {
            get
            {
                return sFadeFactor;
            }
            set
            {
                if (!sFadingScreen)
                {
                    sFadeFactor = value;
                }
            }
        }
        /// <summary>
        /// Starts a linear 0 to 1 ValueModifier over aDurationMS that drives FadeScreenCallback. A
        /// call made while another fade is running returns at once, and its callback is never
        /// invoked.
        /// </summary>
        static public void startFadeScreenSequence(FadeScreenDirection aDirection, int aDurationMS, FadeCompleteCallbackType aCallback = null)
        {
            if (sFadingScreen)
            {
                return;
            }

            sFadeCompleteCB = aCallback;
            ValueModifier lModifier = new ValueModifier(0.0f, 1.0f, aDurationMS, new ValueModifier.ValueModifierCallbackType(FadeScreenCallback));
            lModifier.InterpolationStyle = ValueModifier.InterpolationStyleType.Linear;
            sFadingScreen = true;
            sFadeDirection = aDirection;
        }
        /// <summary>
        /// Out sets the factor to the modifier value and In sets it to the complement; value 0.25
        /// gives 0.25 out or 0.75 in. On reaching 1, the factor snaps to its end value and the fade
        /// state is cleared before the stored callback runs, so that callback may start another
        /// fade.
        /// </summary>
        private static void FadeScreenCallback(float aValue)
        {
            if (sFadeDirection == FadeScreenDirection.FadeScreenDirectionOut)
            {
                sFadeFactor = aValue;
            }
            else
            {
                sFadeFactor = 1.0f - aValue;

            }

            if (aValue >= 1.0f)
            {
                if (sFadeDirection == FadeScreenDirection.FadeScreenDirectionOut)
                {
                    sFadeFactor = 1.0f;
                }
                else
                {
                    sFadeFactor = 0.0f;
                }
                FadeCompleteCallbackType lStoredCB = sFadeCompleteCB;
                sFadeCompleteCB = null;
                sFadingScreen = false;
                if (lStoredCB != null)
                {
                    lStoredCB();
                }
            }
        }

        static bool sSelectingStorageDevice = false;
        static SelectStorageDeviceCallbackType sSelectStorageDeviceCompleteCB = null;
        static IAsyncResult sSelectStorageDeviceResult = null;
        static public StorageDevice CurrentStorageDevice = null;
        /// <summary>
        /// Set when the first selector opens and never cleared, so the selector is shown at most
        /// once.
        /// </summary>
        static bool sAlreadyAskedForStorageDevice = false;

        public static PlayerIndex CurrentPlayerIndex = PlayerIndex.One;

        /// <summary>
        /// After the first request, every call runs aCallback at once and returns true, even while
        /// that first selector is still open and CurrentStorageDevice is unset. Otherwise it opens
        /// the selector for CurrentPlayerIndex and returns true. It returns false without storing
        /// the callback when the Guide is already visible.
        /// </summary>
        static public bool selectStorageDevice(SelectStorageDeviceCallbackType aCallback)
        {
            if (sAlreadyAskedForStorageDevice == true)
            {
                aCallback();
                return true;
            }
            if (!Guide.IsVisible && !sSelectingStorageDevice)
            {
                sSelectingStorageDevice = true;
                sSelectStorageDeviceCompleteCB = aCallback;
                sAlreadyAskedForStorageDevice = true;

                sSelectStorageDeviceResult = Guide.BeginShowStorageDeviceSelector(CurrentPlayerIndex, null, null);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the gamertag of the gamer signed in at CurrentPlayerIndex, or a fixed fallback
        /// when none is signed in.
        /// </summary>
        static public string getSignedInGamerTag()
        {
            SignedInGamer lLocalUser = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentPlayerIndex];
            if (lLocalUser != null)
            {
                return lLocalUser.Gamertag;
            }
            else
            {
                return "Unknown Player";
            }
        }
    }
}
