/*
 * Bumper payload: fixes Type to BumperUserDataType through the base constructor and stores the
 * impulse and point values it is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using TeltaNex;
using TeltaNex.Core;

namespace Game_01
{
    public class UserData_Bumper : UserDataBase
    {
        public int Impulse;
        public int Points;

        public UserData_Bumper(int aImpulse, int aPoints) : base (UserDataType.BumperUserDataType)
        {
            Impulse = aImpulse;
            Points = aPoints;
        }
    }
}
