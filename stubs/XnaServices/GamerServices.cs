// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (sign-in, trial, marketplace, the guide), which
// MonoGame does not have. Written for this project from its callers, with only the members it calls:
// nobody is signed in, no sign-in or purchase ever completes, and the game is in trial mode (unpaid).
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        CustomizingPlayer,
        AssemblingSpheres
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class Gamer
    {
        public string Gamertag { get; protected set; }

        // No profile is ever signed in, so every slot answers null.
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public GamerPresence Presence { get; } = new GamerPresence();
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex aIndex]
        {
            get
            {
                return (int)aIndex < Count ? this[(int)aIndex] : null;
            }
        }
    }

    public class GamerPrivilegeException : Exception
    {
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game aGame)
            : base(aGame)
        {
        }
    }

    public static class Guide
    {
        // Trial (unpaid) unless a test itself says otherwise; nothing in the program sets it.
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible
        {
            get { return false; }
        }

        // No sign-in screen exists here: the call completes with nobody signed in.
        public static void ShowSignIn(int aPaneCount, bool aOnlineOnly)
        {
        }

        // No marketplace exists here: the call completes with no purchase, so IsTrialMode stays as it is.
        public static void ShowMarketplace(PlayerIndex aPlayer)
        {
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex aPlayer, AsyncCallback aCallback, object aState)
        {
            StorageSelectorResult lResult = new StorageSelectorResult(aState);
            if (aCallback != null)
            {
                aCallback(lResult);
            }
            return lResult;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult aResult)
        {
            return new StorageDevice();
        }

        class StorageSelectorResult : IAsyncResult
        {
            public StorageSelectorResult(object aState)
            {
                AsyncState = aState;
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
