namespace TeltaNex.Core.SpecialEffects
{
    /// <summary>
    /// One set of values for BloomComponent. BloomComponent copies a preset into its live settings
    /// and blends field by field between presets, so the fields are public and writable.
    /// </summary>
    public class BloomSettings
    {
        #region Fields
        /// <summary>Name of the preset, for debugging only.</summary>
        public string Name;

        /// <summary>
        /// Brightness (0 to 1) a pixel must exceed to bloom: 0 blooms the whole picture, 1 nothing.
        /// </summary>
        public float BloomThreshold;

        /// <summary>Width of the gaussian blur; must stay above zero.</summary>
        public float BlurAmount;

        /// <summary>How much of the blurred bright image is added back.</summary>
        public float BloomIntensity;

        /// <summary>How much of the original scene is kept.</summary>
        public float BaseIntensity;

        /// <summary>Saturation of the glow: 0 grey, 1 unchanged, above 1 more colourful.</summary>
        public float BloomSaturation;

        /// <summary>Saturation of the original scene.</summary>
        public float BaseSaturation;
        #endregion

        #region Constructor
        public BloomSettings(string aName, float aBloomThreshold, float aBlurAmount,
                             float aBloomIntensity, float aBaseIntensity,
                             float aBloomSaturation, float aBaseSaturation)
        {
            Name = aName;
            BloomThreshold = aBloomThreshold;
            BlurAmount = aBlurAmount;
            BloomIntensity = aBloomIntensity;
            BaseIntensity = aBaseIntensity;
            BloomSaturation = aBloomSaturation;
            BaseSaturation = aBaseSaturation;
        }
        #endregion

        #region Presets
        /// <summary>
        /// Indexed by BloomComponent.CurrentSettingsIndex and BloomComponent.moveTo. In use: 0 at
        /// construction, 6 the normal look of menus and gameplay, 5 the turned-down look behind the
        /// advert and credits screens, 7 the slow-motion zoom on the last ball, 9 the magic spell.
        /// Every BlurAmount is above zero, so blends between presets stay valid.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Name               Thresh  Blur   Bloom  Base   BloomSat BaseSat
            new BloomSettings("Neutral",         0.35f,  3.0f,  1.0f,  1.0f,  1.0f,    1.0f),
            new BloomSettings("Off",             1.0f,   1.0f,  0.0f,  1.0f,  1.0f,    1.0f),
            new BloomSettings("Haze",            0.1f,   5.0f,  0.8f,  1.0f,  1.0f,    1.0f),
            new BloomSettings("Muted",           0.45f,  4.0f,  1.5f,  0.9f,  0.2f,    0.6f),
            new BloomSettings("Vivid",           0.4f,   2.5f,  1.6f,  1.0f,  2.0f,    1.1f),
            new BloomSettings("Menu Dimmed",     0.6f,   2.0f,  0.6f,  1.0f,  0.8f,    1.0f),
            new BloomSettings("Gameplay",        0.4f,   3.5f,  1.2f,  1.0f,  1.2f,    1.0f),
            new BloomSettings("Last Ball Zoom",  0.2f,   6.0f,  2.2f,  0.85f, 1.5f,    0.8f),
            new BloomSettings("Flash",           0.05f,  8.0f,  2.5f,  0.7f,  0.5f,    0.9f),
            new BloomSettings("Magic Spell",     0.15f,  5.0f,  1.8f,  0.9f,  2.5f,    1.3f),
        };
        #endregion
    }
}
