using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using TeltaNex.Core;
using TeltaNex.Entities;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Game_01.Tests
{
    /// <summary>
    /// One real Game1 for the whole run, on its own thread (its GL context and MonoGame's UI thread stay
    /// there), stepped frame by frame with an SDL2 virtual game controller as PlayerIndex.One.
    /// </summary>
    public unsafe sealed class GameHarness : IDisposable
    {
        public const int A = 0, B = 1, X = 2, Y = 3, START = 6, UP = 11, DOWN = 12, LEFT = 13, RIGHT = 14;

        public readonly string iSaveRoot = Path.Combine(Path.GetTempPath(), "peg-e2e-" + Guid.NewGuid().ToString("N"));
        public Game1 iGame;
        public bool iExiting;
        public int iFrame;
        public bool iQuiet;
        readonly BlockingCollection<Action> iWork = new BlockingCollection<Action>();
        readonly Thread iThread;
        Action iPump;
        IntPtr iJoystick;
        delegate* unmanaged<IntPtr, int, short, int> iSetAxis;
        delegate* unmanaged<IntPtr, int, byte, int> iSetButton;

        public GameHarness()
        {
            iThread = new Thread(() =>
            {
                foreach (Action lWork in iWork.GetConsumingEnumerable())
                {
                    lWork();
                }
            });
            iThread.Start();
            onGame(start);
        }

        void start()
        {
            StorageDevice.sRootPath = iSaveRoot;
            CoreController.CurrentStorageDevice = null;
            iGame = new Game1();
            iGame.Exiting += (s, e) => iExiting = true;
            // MonoGame's own SDL2 handle: the pad must live in the SDL instance the game polls.
            Assembly lMonoGame = typeof(Game).Assembly;
            IntPtr lSdl = (IntPtr)lMonoGame.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            IntPtr fn(string aName) => NativeLibrary.GetExport(lSdl, aName);
            delegate* unmanaged<int, int, int, int, int> lAttach = (delegate* unmanaged<int, int, int, int, int>)fn("SDL_JoystickAttachVirtual");
            delegate* unmanaged<int, int> lInstance = (delegate* unmanaged<int, int>)fn("SDL_JoystickGetDeviceInstanceID");
            delegate* unmanaged<int, IntPtr> lFromInstance = (delegate* unmanaged<int, IntPtr>)fn("SDL_JoystickFromInstanceID");
            iSetAxis = (delegate* unmanaged<IntPtr, int, short, int>)fn("SDL_JoystickSetVirtualAxis");
            iSetButton = (delegate* unmanaged<IntPtr, int, byte, int>)fn("SDL_JoystickSetVirtualButton");
            // SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6 axes, 15 buttons: SDL maps button i to controller button i.
            int lIndex = lAttach(1, 6, 15, 0);
            Assert.True(lIndex >= 0, "SDL_JoystickAttachVirtual failed");
            int lId = lInstance(lIndex);
            // The platform's event loop (JOYDEVICEADDED opens the pad), as SdlGamePlatform.RunLoop runs it per frame.
            object lPlatform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iGame);
            iPump = (Action)Delegate.CreateDelegate(typeof(Action), lPlatform, "SdlRunLoop");
            iPump();
            iJoystick = lFromInstance(lId);
            Assert.NotEqual(IntPtr.Zero, iJoystick);
            // Triggers rest at -32768 on a virtual pad.
            iSetAxis(iJoystick, 4, short.MinValue);
            iSetAxis(iJoystick, 5, short.MinValue);
        }

        /// <summary>Runs aWork on the game thread and waits for it; its exceptions come back here.</summary>
        public void onGame(Action aWork)
        {
            if (Thread.CurrentThread == iThread)
            {
                aWork();
                return;
            }
            Exception lError = null;
            using (ManualResetEventSlim lDone = new ManualResetEventSlim())
            {
                iWork.Add(() =>
                {
                    try
                    {
                        aWork();
                    }
                    catch (Exception e)
                    {
                        lError = e;
                    }
                    lDone.Set();
                });
                Assert.True(lDone.Wait(TimeSpan.FromMinutes(2)), "the game thread did not answer within 2 minutes");
            }
            if (lError != null)
            {
                ExceptionDispatchInfo.Capture(lError).Throw();
            }
        }

        void step()
        {
            // Software GL draws a 1280x720 bloomed frame in ~120 ms, which the next frame catches
            // up on with several fixed 60 Hz updates. Drawing every 8th frame, and never while
            // iQuiet (input that must land in one update), keeps most frames at one update.
            if (iQuiet || iFrame % 8 != 0)
            {
                iGame.SuppressDraw();
            }
            iPump();
            iGame.RunOneFrame();
            iFrame++;
        }

        public void frames(int aCount)
        {
            onGame(() =>
            {
                for (int i = 0; i < aCount; i++)
                {
                    step();
                }
            });
        }

        /// <summary>Steps until aDone holds (checked before each frame); fails after aMaxFrames.</summary>
        public void until(Func<bool> aDone, int aMaxFrames, string aWhat)
        {
            bool lMet = false;
            onGame(() =>
            {
                for (int i = 0; i <= aMaxFrames && !(lMet = aDone()); i++)
                {
                    step();
                }
            });
            Assert.True(lMet, "timed out after " + aMaxFrames + " frames waiting for: " + aWhat);
        }

        public void button(int aButton, bool aDown)
        {
            onGame(() => iSetButton(iJoystick, aButton, (byte)(aDown ? 1 : 0)));
        }

        /// <summary>
        /// Holds aButton for one undrawn frame (one update or two, after a frame that absorbed any
        /// catch-up), then lets go for ten, past the 150 ms minimum between focus moves of a PushButtonMesh.
        /// </summary>
        public void press(int aButton)
        {
            iQuiet = true;
            frames(1);
            button(aButton, true);
            frames(1);
            button(aButton, false);
            iQuiet = false;
            frames(10);
        }

        /// <summary>Left stick in XNA convention (y up), -1..1.</summary>
        public void stick(float aX, float aY)
        {
            onGame(() =>
            {
                iSetAxis(iJoystick, 0, (short)Math.Round(aX * 32767));
                iSetAxis(iJoystick, 1, (short)Math.Round(-aY * 32767));
            });
        }

        public static EntityBase tag(int aTag)
        {
            List<EntityBase> lFound = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByUserTag(aTag, ref lFound);
            return lFound.FirstOrDefault();
        }

        public static EntityBase label(string aLabel)
        {
            return Globals.CurrentSceneGraph.findDescendant(aLabel);
        }

        /// <summary>The first text item in the scene whose text satisfies aWhich, or null.</summary>
        public static EntityTextItem textItem(Func<string, bool> aWhich)
        {
            List<EntityBase> lItems = new List<EntityBase>();
            Globals.CurrentSceneGraph.findDescendantsByType(EntityBase.EntityTypeEnum.TextItem, ref lItems);
            return lItems.Cast<EntityTextItem>().FirstOrDefault(t => aWhich(t.Data.Text ?? ""));
        }

        /// <summary>User tag of the push button that has the gamepad focus, or 0.</summary>
        public static int focused()
        {
            PushButtonMesh lMesh = Globals.CurrentPushButtonMesh;
            return lMesh == null || lMesh.CurrentNode == null ? 0 : lMesh.CurrentNode.Button.Base_Data.UserTag;
        }

        /// <summary>A private field of the game's objects, e.g. field(iGame, "iMGC").</summary>
        public static object field(object aOwner, string aName)
        {
            for (Type t = aOwner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo lField = t.GetField(aName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (lField != null)
                {
                    return lField.GetValue(aOwner);
                }
            }
            throw new MissingFieldException(aOwner.GetType().Name, aName);
        }

        public static string text(int aTag)
        {
            EntityTextItem lItem = tag(aTag) as EntityTextItem;
            return lItem == null ? null : lItem.Data.Text;
        }

        public void Dispose()
        {
            onGame(() =>
            {
                // The game's screen quads stay registered with ScreenQuadManager until their entities go.
                Globals.CurrentSceneGraph.flagForDelete();
                Globals.CurrentSceneGraph.deleteFlaggedChildren();
                iGame.Dispose();
            });
            iWork.CompleteAdding();
            iThread.Join();
            if (Directory.Exists(iSaveRoot))
            {
                Directory.Delete(iSaveRoot, true);
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHarness>
    {
    }

    /// <summary>Runs a class's tests in method-name order, so J-numbered tests follow the game's flow.</summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> aCases) where TTestCase : ITestCase
        {
            return aCases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
