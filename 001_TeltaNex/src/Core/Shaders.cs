/*
 * Loads one effect from the content pipeline and shares it statically. BasicEffect stays null
 * until Initialize has been given a ContentManager.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TeltaNex.Core
{
    public class Shaders
    {
        private static string sBasicEffectName = "Shaders/BasicEffects";
        private static Effect iBasicEffect = null;

        public static Effect BasicEffect
        {
            get { return iBasicEffect; }
        }
        
        public static void Initialize(ContentManager aContentManager)
        {
            iBasicEffect = aContentManager.Load<Effect>(sBasicEffectName);
        }


    }
}
