/*
 * Moves a float from a start value toward a target over a lifespan in milliseconds and passes each
 * new value to an optional callback. Each update adds the latest frame's elapsed game time and
 * turns elapsed/lifespan into a progress capped at 1. It then eases that progress by
 * InterpolationStyle and invokes the callback. Once progress exceeds 1, the value lands on the
 * target and Expired is set, so later updates return at once.
 */
using System;

namespace TeltaNex.Core
{
    /// <summary>
    /// Modifies a floating point value over a duration
    /// </summary>
    public class ValueModifier
    {
        #region Types
        public delegate void ValueModifierCallbackType(float aNewValue);       
        public enum InterpolationStyleType
        {
            Linear = 0,
            Sinusoidal = 1,
            InverseSinusoidal = 2
        }
        #endregion
        
        #region Attributes
        public bool Expired = false;
        float iInitialValue = 0;
        float iValue = 0;
        float iTarget = 0;
        double iTimeAlive = 0;
        double iPreviousUpdateGameTime = 0;
        float iInitialLifeSpan = 0;
        float iProgress = 0; //How "old" it is
        ValueModifierCallbackType iCallback = null;
        InterpolationStyleType iInterpolationStyle = InterpolationStyleType.Linear;
        #endregion

        #region Constructors
        public ValueModifier(float aInitialValue, float aTargetValue, float aLifeSpan, ValueModifierCallbackType aCallback)
        {
            iValue = iInitialValue = aInitialValue;
            iTarget = aTargetValue;
            iInitialLifeSpan = aLifeSpan;
            iTimeAlive = 0;
            iCallback = aCallback;
            // Registration happens on construction, so creating an instance is enough to enter it
            // in the global manager.
            Globals.ValueModifierManager.registerModifier(this);
        }
        #endregion


        #region Properties

        /// <summary>
        /// How the interpolating is handled
        /// </summary>
        public InterpolationStyleType InterpolationStyle
        {
            get { return iInterpolationStyle; }
            set { iInterpolationStyle = value; }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Cancel this modifier
        /// </summary>
        public void cancel()
        {
            // The next update returns immediately, so the value stays where it was and no further
            // callback is made.
            Expired = true;
        }

        /// <summary>
        /// Update this ValueModifier
        /// </summary>
        public void update()
        {
            
            if (Expired) { return; }

            iTimeAlive += Globals.LatestGameTime.ElapsedGameTime.TotalMilliseconds;     

            // Example: lifespan 500 and 250 ms alive give progress 0.5.
            iProgress = (float)iTimeAlive / iInitialLifeSpan;

            if (iProgress > 1)
            {
                // Clamping makes the final callback receive exactly the target value.
                iProgress = 1;
                Expired = true;
            }



            if (InterpolationStyle == InterpolationStyleType.Linear)
            {
                iValue = iInitialValue + (iTarget - iInitialValue) * iProgress;
            }
            else if (InterpolationStyle == InterpolationStyleType.Sinusoidal)
            {
                // Eases out: progress 0.5 gives sin(π/4) ≈ 0.707, so the value is already 70.7% of
                // the way there.
                float lEased = (float)System.Math.Sin(System.Math.PI/2 * iProgress);
                iValue = iInitialValue + (iTarget - iInitialValue) * lEased;
            }
            else if (InterpolationStyle == InterpolationStyleType.InverseSinusoidal)
            {
                iProgress = 1 - iProgress;
                
                // Eases in: progress 0.5 gives 1 - sin(π/4) ≈ 0.293, so movement starts slowly and
                // speeds up near the end.
                float lEased = 1- (float)System.Math.Sin(System.Math.PI / 2 * iProgress);
                iValue = iInitialValue + (iTarget - iInitialValue) * lEased;
            }



            if (iCallback != null)
            {
                iCallback(iValue);
            }
                         
        }
        #endregion
      
    }
}
