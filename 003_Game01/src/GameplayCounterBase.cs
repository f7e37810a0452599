/*
 * Holds an integer counter, and every assignment to Value calls the subclass's updateDisplay;
 * GameplayCounterText renders the counter as a prefixed number on a text entity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TeltaNex.Core;
using TeltaNex.Events;
using TeltaNex.Entities;

namespace Game_01
{
    //================================================================
    
    public abstract class GameplayCounterBase
    {
        //Fields:
        private int iValue = 0;

        public int Value
        {
            get { return iValue; }
            // Assigning Value redraws at once and is not clamped; only increment and decrement
            // respect Minimum and Maximum.
            set
            {
                iValue = value;
                updateDisplay();
            }
        }
        public int Minimum = 0;
        public int Maximum = 999999999;

        public void increment()
        {
            // At Maximum the call does nothing, so repeated increments stop there without
            // redrawing.
            if (Value < Maximum)
                Value++;
        }

        public void decrement()
        {
            if (Value > Minimum)
                Value--;
        }

        public abstract void updateDisplay();
    }

    //================================================================

    public class GameplayCounterText : GameplayCounterBase
    {
        public EntityTextItem TextItem;
        public string Prefix = "";

        public GameplayCounterText(EntityTextItem aTextItem)
        {
            TextItem = aTextItem;
            updateDisplay();
        }

        public override void updateDisplay()
        {
            // Prefix is read on each redraw, so a change to it shows only after the next Value
            // change or an explicit updateDisplay call.
            TextItem.Data.Text = Prefix + Utils.numberToString(Value);
        }
    }
}
