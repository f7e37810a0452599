/*
 * Holds the game data for one peg, and the constructor tags it as PegUserDataType so base-class
 * code can tell it apart from other user data. Colour, impulse, points and the dead flag come
 * straight from the constructor arguments.
 */
using TeltaNex.Core;
using Microsoft.Xna.Framework;

namespace Game_01
{
    public class UserData_Peg : UserDataBase
    {
        //--------------------
        // STRUCTURES
        //--------------------
        public enum PegColourEnum
        {
            PegColourGreen = 0,
            PegColourYellow,
            PegColourBlack,
            PegColourBlue,
            PegColourRed,
            /// <summary>
            /// Numbered 5, one past the last real colour.
            /// </summary>
            PegColourUnknown
        }
        //---------------------
        // VARIABLES
        //---------------------
        public PegColourEnum Colour;
        public int Impulse;
        public int Points;
        public bool IsDead;
        /// <summary>
        /// The constructor does not set this, so it starts at zero.
        /// </summary>
        public int AwardedPoints;

        //--------------------------------------------------------------------
        // Class Constructor
        //--------------------------------------------------------------------
        public UserData_Peg(PegColourEnum aColour, int aImpulse, int aPoints, bool aIsDead)
            : base(UserDataType.PegUserDataType)
        {
            Colour = aColour;
            Impulse = aImpulse;
            Points = aPoints;
            IsDead = aIsDead;
        }
    }
}
