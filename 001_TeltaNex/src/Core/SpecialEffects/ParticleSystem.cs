using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Entities;

namespace TeltaNex.Core.SpecialEffects
{
    /// <summary>
    /// A pool of particles configured by an EntityParticleEmitter_Data. Each particle lives for
    /// the settings' Duration (shortened at random by DurationRandomness), moves with its start
    /// velocity slowing (or speeding) towards EndVelocity times it while Gravity accelerates it,
    /// grows from its start size to its end size, spins, and fades in quickly then out over its
    /// life, tinted with a colour between MinColor and MaxColor.
    /// XNA 4 has no point sprites, so particles are drawn as camera-facing textured quads built on
    /// the CPU and drawn with a BasicEffect.
    /// </summary>
    public class ParticleSystem
    {
        struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;        // start velocity, scaled over life by EndVelocity
            public Vector3 GravityVelocity; // velocity gained from gravity so far
            public Color Colour;
            public float RotateSpeed;       // radians per second
            public float StartSize;
            public float EndSize;
            public float AgeMS;
            public float LifetimeMS;
        }

        #region Fields
        /// <summary>Fraction of a particle's life spent fading in.</summary>
        const float FADE_IN_FRACTION = 0.1f;
        /// <summary>Indices are 16 bit, 4 vertices per particle.</summary>
        const int MAX_PARTICLES_LIMIT = 8000;

        static Random sRandom = new Random();
        static BasicEffect sEffect;

        EntityParticleEmitter_Data iSettings;
        Texture2D iTexture;
        BlendState iBlendState;

        Particle[] iParticles = new Particle[0];
        int iParticleCount = 0;

        VertexPositionColorTexture[] iVertices = new VertexPositionColorTexture[0];
        short[] iIndices = new short[0];

        Matrix iView = Matrix.Identity;
        Matrix iProjection = Matrix.Identity;
        #endregion

        #region Constructor
        public ParticleSystem()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// (Re)configures the system from aSettings: discards every live particle, sizes the pool
        /// to MaxParticles and loads the texture.
        /// </summary>
        public void Initialize(EntityParticleEmitter_Data aSettings)
        {
            iSettings = aSettings;
            iParticleCount = 0;

            int lMaxParticles = Math.Max(0, Math.Min(aSettings.MaxParticles, MAX_PARTICLES_LIMIT));
            if (iParticles.Length != lMaxParticles)
            {
                iParticles = new Particle[lMaxParticles];
                iVertices = new VertexPositionColorTexture[lMaxParticles * 4];
                iIndices = new short[lMaxParticles * 6];
                for (int i = 0; i < lMaxParticles; i++)
                {
                    iIndices[i * 6 + 0] = (short)(i * 4 + 0);
                    iIndices[i * 6 + 1] = (short)(i * 4 + 1);
                    iIndices[i * 6 + 2] = (short)(i * 4 + 2);
                    iIndices[i * 6 + 3] = (short)(i * 4 + 0);
                    iIndices[i * 6 + 4] = (short)(i * 4 + 2);
                    iIndices[i * 6 + 5] = (short)(i * 4 + 3);
                }
            }

            iTexture = Globals.CurrentContentManager.Load<Texture2D>(aSettings.TextureName);

            iBlendState = new BlendState();
            iBlendState.ColorSourceBlend = aSettings.SourceBlend;
            iBlendState.AlphaSourceBlend = aSettings.SourceBlend;
            iBlendState.ColorDestinationBlend = aSettings.DestinationBlend;
            iBlendState.AlphaDestinationBlend = aSettings.DestinationBlend;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            iView = view;
            iProjection = projection;
        }

        /// <summary>
        /// Starts a particle at position. Its velocity is velocity times the settings'
        /// EmitterVelocitySensitivity plus a random horizontal (XZ) and vertical (Y) part. Nothing
        /// happens when the pool is full or the system is not initialised.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (iSettings == null || iParticleCount >= iParticles.Length)
                return;

            float lHorizontalSpeed = MathHelper.Lerp(iSettings.MinHorizontalVelocity, iSettings.MaxHorizontalVelocity, nextFloat());
            float lHorizontalAngle = nextFloat() * MathHelper.TwoPi;
            Vector3 lVelocity = velocity * iSettings.EmitterVelocitySensitivity;
            lVelocity.X += lHorizontalSpeed * (float)Math.Cos(lHorizontalAngle);
            lVelocity.Z += lHorizontalSpeed * (float)Math.Sin(lHorizontalAngle);
            lVelocity.Y += MathHelper.Lerp(iSettings.MinVerticalVelocity, iSettings.MaxVerticalVelocity, nextFloat());

            Particle lParticle = new Particle();
            lParticle.Position = position;
            lParticle.Velocity = lVelocity;
            lParticle.GravityVelocity = Vector3.Zero;
            lParticle.Colour = Color.Lerp(iSettings.MinColor, iSettings.MaxColor, nextFloat());
            lParticle.RotateSpeed = MathHelper.Lerp(iSettings.MinRotateSpeed, iSettings.MaxRotateSpeed, nextFloat());
            lParticle.StartSize = MathHelper.Lerp(iSettings.MinStartSize, iSettings.MaxStartSize, nextFloat());
            lParticle.EndSize = MathHelper.Lerp(iSettings.MinEndSize, iSettings.MaxEndSize, nextFloat());
            lParticle.AgeMS = 0;
            lParticle.LifetimeMS = (float)iSettings.Duration.TotalMilliseconds / (1.0f + iSettings.DurationRandomness * nextFloat());
            if (!(lParticle.LifetimeMS > 0))
                return;

            iParticles[iParticleCount] = lParticle;
            iParticleCount++;
        }

        /// <summary>
        /// Ages and moves every particle by this frame's Globals.ModifiedElapsedGameTimeMS and drops
        /// the ones whose life is over (the rest keep their order).
        /// </summary>
        public void Update()
        {
            if (iSettings == null)
                return;

            float lElapsedMS = Globals.ModifiedElapsedGameTimeMS;
            float lElapsedS = lElapsedMS / 1000f;
            int lLiveCount = 0;

            for (int i = 0; i < iParticleCount; i++)
            {
                Particle lParticle = iParticles[i];
                lParticle.AgeMS += lElapsedMS;
                if (lParticle.AgeMS >= lParticle.LifetimeMS)
                    continue;

                float lAge = lParticle.AgeMS / lParticle.LifetimeMS;
                float lSpeedScale = MathHelper.Lerp(1.0f, iSettings.EndVelocity, lAge);
                lParticle.GravityVelocity += iSettings.Gravity * lElapsedS;
                lParticle.Position += (lParticle.Velocity * lSpeedScale + lParticle.GravityVelocity) * lElapsedS;

                iParticles[lLiveCount] = lParticle;
                lLiveCount++;
            }
            iParticleCount = lLiveCount;
        }

        /// <summary>
        /// Draws the live particles on Globals.CurrentRenderOptions.iDevice with the settings'
        /// blend factors, testing but not writing depth. The caller sets the blend state back.
        /// </summary>
        public void render()
        {
            if (iSettings == null || iParticleCount == 0 || iTexture == null)
                return;

            GraphicsDevice lDevice = Globals.CurrentRenderOptions.iDevice;
            if (sEffect == null || sEffect.GraphicsDevice != lDevice)
            {
                sEffect = new BasicEffect(lDevice);
                sEffect.VertexColorEnabled = true;
                sEffect.TextureEnabled = true;
                sEffect.LightingEnabled = false;
            }

            buildVertices();

            sEffect.World = Matrix.Identity;
            sEffect.View = iView;
            sEffect.Projection = iProjection;
            sEffect.Texture = iTexture;

            DepthStencilState lOldDepth = lDevice.DepthStencilState;
            RasterizerState lOldRasterizer = lDevice.RasterizerState;
            lDevice.BlendState = iBlendState;
            lDevice.DepthStencilState = DepthStencilState.DepthRead;
            lDevice.RasterizerState = RasterizerState.CullNone;

            foreach (EffectPass lPass in sEffect.CurrentTechnique.Passes)
            {
                lPass.Apply();
                lDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, iVertices, 0, iParticleCount * 4,
                                                  iIndices, 0, iParticleCount * 2);
            }

            lDevice.DepthStencilState = lOldDepth;
            lDevice.RasterizerState = lOldRasterizer;
        }

        /// <summary>
        /// Four corners per particle, facing the camera: the quad's axes are the view's right and
        /// up directions turned by the particle's rotation.
        /// </summary>
        private void buildVertices()
        {
            Vector3 lCameraRight = new Vector3(iView.M11, iView.M21, iView.M31);
            Vector3 lCameraUp = new Vector3(iView.M12, iView.M22, iView.M32);
            // With additive-style blending (source factor One) alpha does not fade, so the colour
            // itself is faded.
            bool lFadeColour = iSettings.SourceBlend == Blend.One;

            for (int i = 0; i < iParticleCount; i++)
            {
                Particle lParticle = iParticles[i];
                float lAge = lParticle.AgeMS / lParticle.LifetimeMS;
                float lHalfSize = 0.5f * MathHelper.Lerp(lParticle.StartSize, lParticle.EndSize, lAge);
                float lAngle = lParticle.RotateSpeed * lParticle.AgeMS / 1000f;
                float lCos = (float)Math.Cos(lAngle);
                float lSin = (float)Math.Sin(lAngle);
                Vector3 lAxisX = (lCameraRight * lCos + lCameraUp * lSin) * lHalfSize;
                Vector3 lAxisY = (lCameraUp * lCos - lCameraRight * lSin) * lHalfSize;

                float lFade = (lAge < FADE_IN_FRACTION) ? lAge / FADE_IN_FRACTION
                                                        : (1.0f - lAge) / (1.0f - FADE_IN_FRACTION);
                Color lColour = lParticle.Colour;
                lColour.A = (byte)(lColour.A * lFade);
                if (lFadeColour)
                {
                    lColour.R = (byte)(lColour.R * lFade);
                    lColour.G = (byte)(lColour.G * lFade);
                    lColour.B = (byte)(lColour.B * lFade);
                }

                int v = i * 4;
                iVertices[v + 0] = new VertexPositionColorTexture(lParticle.Position - lAxisX + lAxisY, lColour, new Vector2(0, 0));
                iVertices[v + 1] = new VertexPositionColorTexture(lParticle.Position + lAxisX + lAxisY, lColour, new Vector2(1, 0));
                iVertices[v + 2] = new VertexPositionColorTexture(lParticle.Position + lAxisX - lAxisY, lColour, new Vector2(1, 1));
                iVertices[v + 3] = new VertexPositionColorTexture(lParticle.Position - lAxisX - lAxisY, lColour, new Vector2(0, 1));
            }
        }

        private static float nextFloat()
        {
            return (float)sRandom.NextDouble();
        }
        #endregion
    }
}
