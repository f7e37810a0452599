/*
 * Updates each registered ValueModifier once per call and then drops those reporting Expired;
 * setting Paused freezes all of them.
 */
using System.Collections.Generic;

namespace TeltaNex.Core
{
    public class ValueModifierManager
    {
        List<ValueModifier> iModifiers = new List<ValueModifier>();

        public bool Paused;
        public void registerModifier(ValueModifier aModifier)
        {
            iModifiers.Add(aModifier);
        }
        public void update()
        {
            if( Paused )
            {
                return;
            }
            for (int i = 0; i < iModifiers.Count; i++)
            {
                iModifiers[i].update();
                if (iModifiers[i].Expired)
                {
                    iModifiers.RemoveAt(i);
                    // Steps back so the item shifted into this slot is not skipped.
                    i--;
                }
            }
        }
    }
}
