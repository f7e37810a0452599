/*
 * Marks user data for magic-letter entities by passing MagicLetterUserDataType to UserDataBase,
 * and adds no fields or behaviour of its own.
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
    
    public class UserData_MagicLetter : UserDataBase
    {
        public UserData_MagicLetter() :
            base(UserDataType.MagicLetterUserDataType)
        {
        }
    }
}
