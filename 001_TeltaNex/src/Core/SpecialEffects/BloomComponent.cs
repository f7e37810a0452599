using System;
using TeltaNex.Entities;

namespace TeltaNex.Core.SpecialEffects
{
    /// <summary>
    /// Controls the post-processed bloom effect.
    /// Draws the scene into a rendertarget, which is
    /// then passed through a two part blur, followed by a
    /// final combine pass that overlays the result on top
    /// of the original scene.
    /// </summary>
    public class BloomComponent : Microsoft.Xna.Framework.DrawableGameComponent
    {


        /// <summary>
        /// Controls how the image data is passed through the bloom shader.
        /// This is a debugging feature, letting you view the various
        /// intermediate results.
        /// </summary>
        public IntermediateBuffer ShowBuffer
        {
            get { return showBuffer; }
            set { showBuffer = value; }
        }

        private IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;


        // Controls the current bloom settings preset accessor
        private int iCurrentSettingsIndex;
        /// <summary>
        /// Setting the index copies the preset's values into a new BloomSettings, so MoveToCallback
        /// and updateSettings change that copy and never the PresetSettings entry. The value must
        /// be a valid PresetSettings index.
        /// </summary>
        public int CurrentSettingsIndex
        {
            get { return iCurrentSettingsIndex; }
            set 
            { 
                iCurrentSettingsIndex = value;
                iBloomSettings = new BloomSettings(
                    "",
                    BloomSettings.PresetSettings[value].BloomThreshold,
                    BloomSettings.PresetSettings[value].BlurAmount,
                    BloomSettings.PresetSettings[value].BloomIntensity,
                    BloomSettings.PresetSettings[value].BaseIntensity,
                    BloomSettings.PresetSettings[value].BloomSaturation,
                    BloomSettings.PresetSettings[value].BaseSaturation
                    );
            }
        }

        private BloomSettings iBloomSettings;
        public BloomSettings Settings
        {
            get { return iBloomSettings; }
        }

        /// <summary>
        /// This replaces the live settings but leaves CurrentSettingsIndex as it was. A later
        /// moveTo therefore starts from the preset at that index, not from these values.
        /// </summary>
        public void updateSettings(BloomSettings aSettings)
        {
            iBloomSettings = aSettings;
        }
        

        /// <summary>
        /// Constructs a new bloom postprocess component.
        /// </summary>
        public BloomComponent(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            // This goes through the property rather than the field so Settings is never null by
            // the time Draw or ComputeGaussian reads it. Preset 0 must exist.
            CurrentSettingsIndex = 0;
        }

        // delegate interface for call back function, on moveTo() complete
        public delegate void MoveToCompleteCallbackType();
        // holder for call back delegate
        private MoveToCompleteCallbackType iMoveToCompleteCB;
        private bool iMoving = false;
        // variables for moveTo implementation
        private int iMoveToPresetIdx = -1;        // target preset for bloom settings
        private int iInitialPresetIdx = -1;       // initial preset for bloom settings at start of move
        private ValueModifier iMoveValueModifier;
        // method to move from one bloom settings preset to another
        public void moveTo(int aTargetPresetIdx, float aTransitionTime, ValueModifier.InterpolationStyleType aInterpolationType, MoveToCompleteCallbackType aCallback = null)
        {
            // While a move is running, new requests are dropped rather than queued. Call
            // cancelMove first to redirect the blend.
            if (iMoving)
            {
                return;
            }
            iMoveToPresetIdx = aTargetPresetIdx;
            iMoveToCompleteCB = aCallback;
            // The blend starts from the preset at the current index, not from the live Settings
            // values. If updateSettings was called or a move was cancelled part way, the first
            // step jumps back onto that preset's values.
            iInitialPresetIdx = CurrentSettingsIndex;
            // aValue is used as the blend fraction, where 0 gives the initial preset and 1 gives
            // the target.
            iMoveValueModifier = new ValueModifier(0.0f, 1.0f, aTransitionTime, MoveToCallback);
            iMoveValueModifier.InterpolationStyle = aInterpolationType;
            iMoving = true;
        }
        /// <summary>
        /// Settings keep whatever blend they last reached, CurrentSettingsIndex is unchanged, and
        /// the completion callback is not invoked.
        /// </summary>
        public void cancelMove()
        {
            if (iMoveValueModifier != null)
            {
                iMoveValueModifier.cancel();
                iMoving = false;
                iMoveValueModifier = null;
            }
        }
        
        /// <summary>
        /// Each field is blended linearly: initial + (target - initial) * aValue. For example,
        /// BloomIntensity going from 1.0 to 2.0 at aValue 0.25 gives 1.25.
        /// </summary>
        private void MoveToCallback(float aValue)
        {
            // handle the the modification of the settings
            iBloomSettings.BaseIntensity = BloomSettings.PresetSettings[iInitialPresetIdx].BaseIntensity + (BloomSettings.PresetSettings[iMoveToPresetIdx].BaseIntensity - BloomSettings.PresetSettings[iInitialPresetIdx].BaseIntensity) * aValue;
            iBloomSettings.BaseSaturation = BloomSettings.PresetSettings[iInitialPresetIdx].BaseSaturation + (BloomSettings.PresetSettings[iMoveToPresetIdx].BaseSaturation - BloomSettings.PresetSettings[iInitialPresetIdx].BaseSaturation) * aValue;
            iBloomSettings.BloomIntensity = BloomSettings.PresetSettings[iInitialPresetIdx].BloomIntensity + (BloomSettings.PresetSettings[iMoveToPresetIdx].BloomIntensity - BloomSettings.PresetSettings[iInitialPresetIdx].BloomIntensity) * aValue;
            iBloomSettings.BloomSaturation = BloomSettings.PresetSettings[iInitialPresetIdx].BloomSaturation + (BloomSettings.PresetSettings[iMoveToPresetIdx].BloomSaturation - BloomSettings.PresetSettings[iInitialPresetIdx].BloomSaturation) * aValue;
            iBloomSettings.BloomThreshold = BloomSettings.PresetSettings[iInitialPresetIdx].BloomThreshold + (BloomSettings.PresetSettings[iMoveToPresetIdx].BloomThreshold - BloomSettings.PresetSettings[iInitialPresetIdx].BloomThreshold) * aValue;
            iBloomSettings.BlurAmount = BloomSettings.PresetSettings[iInitialPresetIdx].BlurAmount + (BloomSettings.PresetSettings[iMoveToPresetIdx].BlurAmount - BloomSettings.PresetSettings[iInitialPresetIdx].BlurAmount) * aValue;

            // are we done?
            if (aValue >= 1.0f)
            {
                // ensure we cannot recurse in infinity loop
                MoveToCompleteCallbackType lCallback = iMoveToCompleteCB;
                // The callback is taken out and cleared before iMoving is reset. A callback that
                // starts another moveTo then installs its own callback, and this call does not
                // overwrite it.
                iMoveToCompleteCB = null;

                // mark all of the variables used during move to as done
                iMoving = false;
                // This rebuilds Settings from the target preset, so the end state equals that
                // preset exactly.
                CurrentSettingsIndex = iMoveToPresetIdx;

                // do call-back on move to complete
                if (lCallback != null)
                {
                    // The callback runs last, after all move state is final, so it may safely
                    // start a new move.
                    lCallback();
                }
            }
        }

        /// <summary>
        /// Load graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new Microsoft.Xna.Framework.Graphics.SpriteBatch(GraphicsDevice);

            bloomExtractEffect = Game.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Shaders/BloomExtract");
            bloomCombineEffect = Game.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Shaders/BloomCombine");
            gaussianBlurEffect = Game.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Shaders/GaussianBlur");

            // Look up the resolution and format of our main backbuffer.
            Microsoft.Xna.Framework.Graphics.PresentationParameters pp = GraphicsDevice.PresentationParameters;

            // The scene target matches the backbuffer size and format, so BeginDraw can draw the
            // whole frame into it.
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            Microsoft.Xna.Framework.Graphics.SurfaceFormat format = pp.BackBufferFormat;

            // Create the render target that the scene is drawn into.
            resolveTarget = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(GraphicsDevice, width, height, false, format, pp.DepthStencilFormat);

            // Create two rendertargets for the bloom processing. These are half the
            // size of the backbuffer, in order to minimize fillrate costs. Reducing
            // the resolution in this way doesn't hurt quality, because we are going
            // to be blurring the bloom images in any case.
            width /= 2;
            // Integer division truncates: 1280x720 gives 640x360, and an odd 1281 gives 640.
            height /= 2;

            renderTarget1 = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(GraphicsDevice, width, height, false, format, Microsoft.Xna.Framework.Graphics.DepthFormat.None);
            renderTarget2 = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(GraphicsDevice, width, height, false, format, Microsoft.Xna.Framework.Graphics.DepthFormat.None);
        }


        /// <summary>
        /// Unload graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            // The effects came from Game.Content, which owns them, so only the targets created
            // here are disposed.
            resolveTarget.Dispose();
            renderTarget1.Dispose();
            renderTarget2.Dispose();
        }


        /// <summary>
        /// Reused for every quad to avoid a new Rectangle per pass. Width and Height are
        /// overwritten before each draw, so 100x100 is never drawn.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle iDestRect = new Microsoft.Xna.Framework.Rectangle(0, 0, 100, 100);

        /// <summary>
        /// Redirects the scene that is drawn next into the render target that Draw reads.
        /// </summary>
        public void BeginDraw()
        {
            if (Enabled && Visible)
            {
                GraphicsDevice.SetRenderTarget(resolveTarget);
            }
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // When disabled, the backbuffer is left exactly as the scene drew it.
            if (Enabled)
            {
                // Pass 1: draw the scene into rendertarget 1, using a
                // shader that extracts only the brightest parts of the image.
                bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);

                DrawFullscreenQuad(resolveTarget, renderTarget1, bloomExtractEffect, IntermediateBuffer.PreBloom);

                // Pass 2: draw from rendertarget 1 into rendertarget 2,
                // using a shader to apply a horizontal gaussian blur filter.
                SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);

                DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect, IntermediateBuffer.BlurredHorizontally);

                // Pass 3: draw from rendertarget 2 back into rendertarget 1,
                // using a shader to apply a vertical gaussian blur filter.
                SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);

                // This pass overwrites the bright-extract result in renderTarget1. Pass 4 reads
                // the fully blurred image from there.
                DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect, IntermediateBuffer.BlurredBothWays);

                // Pass 4: draw both rendertarget 1 and the original scene
                // image back into the main backbuffer, using a shader that
                // combines them to produce the final bloomed result.
                GraphicsDevice.SetRenderTarget(null);

                Microsoft.Xna.Framework.Graphics.EffectParameterCollection parameters = bloomCombineEffect.Parameters;

                parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
                parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
                parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
                parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);

                // SpriteBatch binds the blurred image to texture slot 0; the original scene is the
                // BaseTexture for the combine shader.
                parameters["BaseTexture"].SetValue(resolveTarget);

                // The final quad is sized to the viewport, not to the backbuffer.
                Microsoft.Xna.Framework.Graphics.Viewport viewport = GraphicsDevice.Viewport;

                DrawFullscreenQuad(renderTarget1,
                                   viewport.Width, viewport.Height,
                                   bloomCombineEffect,
                                   IntermediateBuffer.FinalResult);
            }
        }

        /// <summary>
        /// Helper for drawing a texture into a rendertarget, using
        /// a custom shader to apply postprocessing effects.
        /// </summary>
        void DrawFullscreenQuad(Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Graphics.RenderTarget2D renderTarget,
                                Microsoft.Xna.Framework.Graphics.Effect effect, IntermediateBuffer currentBuffer)
        {
            // The target is reset to null after drawing, so the next pass can read it as a
            // texture.
            GraphicsDevice.SetRenderTarget(renderTarget);

            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, currentBuffer);

            GraphicsDevice.SetRenderTarget(null);
        }

        void DrawFullscreenQuad(Microsoft.Xna.Framework.Graphics.Texture2D texture, int width, int height, Microsoft.Xna.Framework.Graphics.Effect effect,
            IntermediateBuffer currentBuffer)
        {
            // Begin effect if it is to be used
            spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.Opaque, null, null, null, showBuffer >= currentBuffer ? effect : null);

            // This relies on IntermediateBuffer order matching the pass order. Passes after
            // ShowBuffer draw without their shader and just copy. For example, PreBloom shows the
            // raw bright-extract on screen.

            // Draw the quad.
            iDestRect.Width = width;
            iDestRect.Height = height;
            // White tint leaves the texels unchanged.
            spriteBatch.Draw(texture, iDestRect, Microsoft.Xna.Framework.Color.White);
            
            // In Deferred mode the quad is only submitted, with the effect given to Begin, at
            // spriteBatch.End.
            spriteBatch.End();
        }

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            Microsoft.Xna.Framework.Graphics.EffectParameter weightsParameter, offsetsParameter;

            // These names must match the GaussianBlur shader parameters.
            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Microsoft.Xna.Framework.Vector2[] sampleOffsets = new Microsoft.Xna.Framework.Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);

            sampleOffsets[0] = new Microsoft.Xna.Framework.Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                // Tap layout: index 0 is the centre, 2i+1 the positive tap and 2i+2 the negative
                // one. This assumes an odd count: 15 gives the centre plus 7 pairs filling 1..14.
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                // Counted twice because the weight is applied to both taps.
                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                // dx or dy is one texel in texture space. With dx = 1/640, i = 0 gives 1.5/640 and
                // i = 1 gives 3.5/640.
                Microsoft.Xna.Framework.Vector2 delta = new Microsoft.Xna.Framework.Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // After scaling, the weights sum to 1 so the blur keeps brightness. This also
                // cancels the constant leading factor of ComputeGaussian, leaving only the curve
                // shape.
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets); 
        }

        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        float ComputeGaussian(float n)
        {
            // BlurAmount acts as the curve width and must be positive; zero divides by zero. For
            // example, theta 2 and n = 1 gives exp(-1/8) ≈ 0.88 of the centre weight.
            float theta = Settings.BlurAmount;

            return (float)(1.0 / Math.Sqrt(2 * Math.PI * theta) *
                           Math.Exp(-(n* n) / (2 * theta* theta)));
        }


        #region Fields

        Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch;

        Microsoft.Xna.Framework.Graphics.Effect bloomExtractEffect;
        Microsoft.Xna.Framework.Graphics.Effect bloomCombineEffect;
        Microsoft.Xna.Framework.Graphics.Effect gaussianBlurEffect;

        Microsoft.Xna.Framework.Graphics.RenderTarget2D resolveTarget;
        Microsoft.Xna.Framework.Graphics.RenderTarget2D renderTarget1;
        Microsoft.Xna.Framework.Graphics.RenderTarget2D renderTarget2;
        
        /// <summary>
        /// Members must stay in pass order, because DrawFullscreenQuad compares them with &gt;=.
        /// </summary>
        public enum IntermediateBuffer
        {
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult,
        }

        #endregion
    }
}
