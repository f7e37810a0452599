/*
 * Runs a ParticleSystem as an entity, emitting particles at its world position at
 * Data.EmissionRate per second. Emission stops after Data.EmitterDuration milliseconds unless that
 * value is zero. A rebuild resets the timers and reinitialises the particle system from Data;
 * flagForRebuild delays it to the next update. A repeating emitter that expires schedules a timer
 * event, and reportEvent restarts it when that event arrives. Emission and particle updates stop
 * while the entity is disabled, the game is paused or AllPaused is set.
 */
using System;
using Microsoft.Xna.Framework;
using TeltaNex;
using Microsoft.Xna.Framework.Graphics;
using TeltaNex.Core;
using TeltaNex.Core.SpecialEffects;
using TeltaNex.Events;

namespace TeltaNex.Entities
{
    public class EntityParticleEmitter : EntityBase
    {
        ParticleSystem iParticleSystem;

        /// <summary>
        /// Timers are in milliseconds of modified game time.
        /// </summary>
        float iTimeSinceLastEmissionMS;
        float iTimeSinceCreationMS;
        bool iExpired;
        
        bool iFirstUpdate = true;
        /// <summary>
        /// Starts true, so the first update builds the particle system.
        /// </summary>
        bool iFlagForRebuild = true;

        /// <summary>
        /// Static, so one switch pauses every emitter.
        /// </summary>
        static bool iAllPaused;

        public static bool AllPaused
        {
            get { return EntityParticleEmitter.iAllPaused; }
            set { EntityParticleEmitter.iAllPaused = value; }
        }

        public EntityParticleEmitter() : base(EntityTypeEnum.ParticleEmitter)
        {
            iEntityData = new EntityParticleEmitter_Data();
            iParticleSystem = new ParticleSystem();
        }

        public EntityParticleEmitter(EntityParticleEmitter_Data aData) : base(EntityTypeEnum.ParticleEmitter)
        {
            // Builds its own data object from aData rather than keeping aData itself.
            iEntityData = new EntityParticleEmitter_Data(aData);
            iParticleSystem = new ParticleSystem();
        }

        public EntityParticleEmitter_Data Data
        {
            get { return (EntityParticleEmitter_Data)iEntityData; }
        }

        public void flagForRebuild()
        {
            iFlagForRebuild = true;
        }

        void rebuild()
        {
            iTimeSinceLastEmissionMS = 0;
            iTimeSinceCreationMS = 0;
            iExpired = false;
            iFirstUpdate = true;
            // Changes to Data reach the particles only through this call.
            iParticleSystem.Initialize(Data);
        }

        public override void update(ref Matrix aWorldMatrix)
        {           
            if (iFlagForRebuild == true)
            {
                rebuild();
                iFlagForRebuild = false;
            }

            // Set every update, even while paused, so the particles are drawn against the current
            // camera.
            iParticleSystem.SetCamera(Globals.CurrentCameraRig.Camera.ViewMatrix, Globals.CurrentCameraRig.Camera.ProjectionMatrix);
           
            if ((Base_Data.Enabled == true) && (Globals.GamePaused == false) && (iAllPaused == false))
            {
                // Only emitter a limited number of particles
                if (iExpired == false)
                {
                    // Records how long the emitter has existed vs its limit (Duration == 0 => emitter exists indefinitly)
                    if (Data.EmitterDuration != 0)
                    {
                        iTimeSinceCreationMS += Globals.ModifiedElapsedGameTimeMS;
                        // Expired?
                        if (iTimeSinceCreationMS > Data.EmitterDuration)
                        {
                            iExpired = true;
                            // If the emitter repeats, set a timer that will begin the emission anew
                            if (Data.Repeat == true)
                            {
                                // The restart delay is Data.Duration, a value separate from
                                // EmitterDuration.
                                EventManager.scheduleEvent(new EventTimerExpiry(this), (float)Data.Duration.TotalMilliseconds, false);
                            }
                        }
                    }

                    // Figure out how many particles to emit on this update
                    int noParticlesToEmit = 0;
                    if (iFirstUpdate == true) // Always emit at least one on the first update
                    {
                        noParticlesToEmit = 1;
                        iFirstUpdate = false;
                    }
                    else
                    {
                        iTimeSinceLastEmissionMS += Globals.ModifiedElapsedGameTimeMS;
                        // Example: a rate of 20 gives 50 ms, so 130 ms of accumulated time emits 2
                        // particles and carries 30 ms forward. A rate of 0 gives an infinite
                        // interval and emits nothing.
                        float dTimeBetweenEmissionsMS = 1000.0f / Data.EmissionRate;
                        noParticlesToEmit = (int)(iTimeSinceLastEmissionMS / dTimeBetweenEmissionsMS);
                        if (noParticlesToEmit > 0)
                        {
                           iTimeSinceLastEmissionMS -= dTimeBetweenEmissionsMS * noParticlesToEmit;
                        }
                    }

                    // Emit the necessary particles for this update
                    if (noParticlesToEmit > 0)
                    {
                        Vector3 vPos = aWorldMatrix.Translation;
                        for (int i = 0; i < noParticlesToEmit; i++)
                        {   
                          // Every particle starts at the entity's world translation with a zero
                          // velocity argument.
                          iParticleSystem.AddParticle(vPos, Vector3.Zero);
                        }
                    }
                }

                // Update the behaviour of each active particle in the emitter
                iParticleSystem.Update();
            }

            base.update(ref aWorldMatrix);
        }

        public override void render(ref Matrix aWorldMatrix)
        {            
            // Drawn only when its entity type is switched on in the render options and the entity
            // is visible.
            if (Globals.CurrentRenderOptions.iRenderEntityType[(int)Base_Data.Type] && Base_Data.Visible)
            {
                // Depth testing is turned on for the particle draw; the lines after it leave
                // blending off and depth testing on for later draws.
                Globals.CurrentRenderOptions.iDevice.DepthStencilState = DepthStencilState.Default;
                
                iParticleSystem.render();              
               
                Globals.CurrentRenderOptions.iDevice.BlendState = BlendState.Opaque;
                Globals.CurrentRenderOptions.iDevice.DepthStencilState = DepthStencilState.Default;
            }
            base.render(ref aWorldMatrix);
        }

        public override void reportEvent(EntityBase aEntity, EventBase aEvent)
        {
            // A disabled emitter ignores the timer; it stays expired and emits nothing until a
            // later rebuild.
            if (Base_Data.Enabled == true)
            {
                if (aEvent.Type == EventBase.EventType.TimerExpiryEvent)
                {
                    // Re-init the emitter
                    rebuild();
                }
            }
            
            // Passes this emitter to the base class, not the aEntity that was received.
            base.reportEvent(this, aEvent);
        }
    }
}
