using Microsoft.Xna.Framework;

namespace TeltaNex.Core
{
    /// <summary>
    /// Three independent waves, one per axis, sampled together as a Vector3 (for example a scale
    /// modifier). An axis without a wave gives 1, the neutral scale.
    /// </summary>
    public class Wave3
    {
        #region Fields
        public Wave X;
        public Wave Y;
        public Wave Z;
        #endregion

        #region Constructor
        public Wave3()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Samples each axis wave at aProgress (0 to 1 over the modifier's duration).
        /// </summary>
        public Vector3 getValueAt(double aProgress)
        {
            return new Vector3(getAxisValueAt(X, aProgress),
                               getAxisValueAt(Y, aProgress),
                               getAxisValueAt(Z, aProgress));
        }

        private static float getAxisValueAt(Wave aWave, double aProgress)
        {
            if (aWave == null)
                return 1.0f;
            return (float)aWave.getValueAt(aProgress);
        }
        #endregion
    }
}
