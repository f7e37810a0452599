/*
 * Spawns particles into a ParticleSystem at a fixed rate along the straight path between
 * successive positions. Unspent time carries over between Update calls, so the rate holds across
 * uneven frames.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Core.SpecialEffects
{
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            timeBetweenParticles = 1.0f / particlesPerSecond;
            previousPosition = initialPosition;
        }
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
            {
                throw new ArgumentNullException("gameTime");
            }

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (dt > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / dt;

                float timeToSpend = timeLeftOver + dt;
                float currentTime = -timeLeftOver;
                // At 30 per second (0.0333 s apart), with dt 0.05 and nothing left over, one
                // particle goes at mu 0.667 of the way to newPosition and 0.0167 s carries to the
                // next call. Each particle gets the frame's average velocity. A zero dt spawns
                // nothing but still moves previousPosition.
                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    float mu = currentTime / dt;
                    Vector3 pos = Vector3.Lerp(previousPosition, newPosition, mu);

                    particleSystem.AddParticle(pos, velocity);
                }
                timeLeftOver = timeToSpend;
            }
            previousPosition = newPosition;
        }



    }
}
