/*
 * Base for objects tagged with one of a fixed set of kinds; each subclass passes its kind to this
 * constructor, so readers can check Type before downcasting.
 */
using System;

namespace Game_01
{
    public class UserDataBase
    {
        public enum UserDataType
        {
            UnknownUserDataType,
            CannonballUserDataType,
            GhostballUserDataType,
            MultiballUserDataType,
            PegUserDataType,
            BumperUserDataType,
            BubbleUserDataType,
            MagicLetterUserDataType,
            MagicBumperUserDataType
        };

        public UserDataType Type;

        public UserDataBase(UserDataType aType)
        {
            Type = aType;
        }
    }
}
