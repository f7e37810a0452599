/*
 * Runs the game's top-level flow and its saved data. initialize sets up shared audio and the
 * screen size, then chains stages through exit callbacks: logos, then menus, then gameplay, then
 * back to menus, until the menus return null and the completion callback passed to initialize
 * fires. update turns the gamepad into a mouse-style state in Globals each frame, either stepping
 * through a button mesh or moving a free cursor. Static members load and save each level's
 * five-entry score table and each gamer's unlock progress; every request keeps its level index and
 * callback in static fields, picks a storage device if none is set, and falls back to defaults
 * when reading fails.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using TeltaNex;
using TeltaNex.Core;

namespace Game_01
{
    public class MasterGameController
    {
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public bool WindowHasFocus = true;
        public delegate void GameCompleteCallbackType();
        /// <summary>
        /// Stored by initialize and invoked only by exitApplication, when the menus stage exits
        /// with null.
        /// </summary>
        private GameCompleteCallbackType iGameCompleteCallback;

        /// <summary>
        /// Thirty-two names. Level indexes 0 to 31 line up with GamerData's four realms of eight
        /// levels.
        /// </summary>
        public static string[] LevelNames = {
            "Basic Training",
            "Hungry Horus",
            "Surrounded",
            "Welcome to Orblivion",
            "A Broken Heart",
            "Two Golden Rings",
            "Zen Garden",
            "ORBOTRON",
            "Ledges of Chaos",
            "Over the Rainbow",
            "Gears of Doom",
            "Concentric Chaos",
            "The Wheel of Woe",
            "Invaders Must Die!",
            "Sacred Rites",
            "Mountaintop Ambush",
            "A Curious Contraption",
            "Slippery When Wet",
            "Three Golden Rings",
            "X Marks the Spot",
            "Golden Brick Road",
            "Orb Invaders",
            "The Witch's Curse",
            "A Rocky Outcrop",
            "Take the Blue Pill Neo",
            "Beneath the Wheel",
            "Kneel Before Zod!",
            "ORBOTRON's Revenge",
            "No Place Like Home",
            "Bustin' Makes Me Feel Good",
            "A Magic Talisman",
            "The Altar of Destiny"
        };

        /// <summary>
        /// One entry per name in LevelNames; the values 1 to 32 each appear exactly once.
        /// </summary>
        public static int[] sLevelNumberMap = {
             8, 24, 18,  1,  7,
             2, 26, 10,  4, 22,
             6, 14, 17, 25,  5,
            31,  3,  9, 12, 13,
            16, 23, 28, 29, 11,
            19, 15, 20, 21, 27,
            30, 32
        };

        /// <summary>
        /// One row of a level's score table, stored on disk as six text lines.
        /// </summary>
        public class LevelScore
        {
            public string iPlayerName;
            public int iScore;
            public int iCharIdx;
            /// <summary>
            /// The parameterless constructor leaves the default DateTime here until readFromFile
            /// replaces it.
            /// </summary>
            public DateTime iDateTime = new DateTime();

            public LevelScore()
            {
            }

            public LevelScore(string aPlayerName, int aScore, int aCharIdx, DateTime aDateTime)
            {
                iPlayerName = aPlayerName;
                iScore      = aScore;
                iCharIdx    = aCharIdx;
                iDateTime   = aDateTime;
            }

            /// <summary>
            /// Writes name, score, character index, day, month and year, one per line. readFromFile
            /// depends on this exact order, and the time of day is not stored.
            /// </summary>
            public void writeToFile(ref System.IO.StreamWriter aWriter)
            {
                aWriter.WriteLine(iPlayerName);
                aWriter.WriteLine(iScore);
                aWriter.WriteLine(iCharIdx);
                aWriter.WriteLine(iDateTime.Day);
                aWriter.WriteLine(iDateTime.Month);
                aWriter.WriteLine(iDateTime.Year);
            }

            /// <summary>
            /// Reads the six lines in the order writeToFile wrote them. A non-numeric line makes
            /// int.Parse throw, and so does the end of the stream, because ReadLine then returns
            /// null. An impossible day, month or year makes the DateTime constructor throw. The
            /// load callback below catches all of these and uses the default table.
            /// </summary>
            public void readFromFile(ref System.IO.StreamReader aReader)
            {
                iPlayerName = aReader.ReadLine();
                iScore      = int.Parse(aReader.ReadLine());
                iCharIdx    = int.Parse(aReader.ReadLine());
                int d = int.Parse(aReader.ReadLine());
                int m = int.Parse(aReader.ReadLine());
                int y = int.Parse(aReader.ReadLine());
                // The rebuilt date always has a time of midnight, because only day, month and year
                // were saved.
                iDateTime = new DateTime(y, m, d);
            }
        }

        /// <summary>
        /// Holds one gamer's unlock progress. Realm r holds level indexes r*8 to r*8+7.
        /// </summary>
        public class GamerData
        {
            /// <summary>
            /// The count of unlocked levels in each realm. In realm r, level r*8+k is open when k
            /// is less than this count.
            /// </summary>
            public int[] RealmLevelsUnlocked = new int[] { 0, 0, 0, 0 };
            /// <summary>
            /// The total number of unlocked levels across all realms that each realm needs before
            /// it opens. Realm 0 needs none.
            /// </summary>
            private int[] iLevelsToUnlockRealms = new int[] { 0, 9, 17, 25 };

            public GamerData()
            {
                // A new profile starts with only the first level of realm 0 open, so
                // TotalLevelsUnlocked starts at 1.
                RealmLevelsUnlocked[0] = 1;
            }

            /// <summary>
            /// Gives the threshold minus the current total, never below zero. For a new profile the
            /// total is 1, so realm 1 needs 9-1=8 more and realm 0 needs 0. An index outside 0 to 3
            /// throws IndexOutOfRangeException.
            /// </summary>
            public int levelsToUnlockRealm(int aRealmIdx)
            {
                int remainingLevels = iLevelsToUnlockRealms[aRealmIdx] - TotalLevelsUnlocked;
                if (remainingLevels < 0)
                    remainingLevels = 0;
                return remainingLevels;
            }

            public int levelsToCompleteToUnlockCharacter(int aCharIdx)
            {
                // Counts unlocked levels beyond the first. With a total of 1, tlu is 0, so
                // character 1 needs 1 level, character 2 needs 8 and character 3 needs 16.
                // Character 0, and any index not handled here, needs 0.
                int tlu = TotalLevelsUnlocked - 1;
                int lvls = 0;
                if (aCharIdx == 0)
                    lvls = 0;
                else if (aCharIdx == 1)
                    lvls = 1 - tlu;
                else if (aCharIdx == 2)
                    lvls = 8 - tlu;
                else if (aCharIdx == 3)
                    lvls = 16 - tlu;
                if (lvls < 0)
                    lvls = 0;
                return lvls;
            }

            public int TotalLevelsUnlocked
            {
                get
                {
                    // Sums all four realms. It reaches 32 when every realm has 8 levels unlocked.
                    return RealmLevelsUnlocked[0] + RealmLevelsUnlocked[1] + RealmLevelsUnlocked[2] + RealmLevelsUnlocked[3];
                }
            }

            /// <summary>
            /// Reads the shared CurrentGamerData, not this instance. That object must already be
            /// loaded, or a NullReferenceException follows.
            /// </summary>
            public bool isLevelLocked(int aLevelIdx)
            {
                // Indexes from 32 upward are never locked.
                if (aLevelIdx >= 32)
                    return false;
                // Example: index 19 gives realm 2 and position 3. The level is open once
                // RealmLevelsUnlocked[2] is at least 4.
                int realmIdx = (int)((float)aLevelIdx / 8.0f);
                int levelIntoRealmIdx = aLevelIdx % 8;
                if (levelIntoRealmIdx < MasterGameController.CurrentGamerData.RealmLevelsUnlocked[realmIdx])
                    return false;
                return true;
            }

            /// <summary>
            /// Uses the same realm and position split as isLevelLocked, also on the shared
            /// CurrentGamerData.
            /// </summary>
            public void unlockLevel(int aLevelIdx)
            {
                if (aLevelIdx >= 32)
                    return;
                int realmIdx = (int)((float)aLevelIdx / 8.0f);
                int levelIntoRealmIdx = aLevelIdx % 8;

                // Only ever raises a realm's count, so replaying an earlier level changes nothing.
                // Unlocking index 19 sets realm 2 to 4 when it was lower. The data is saved only
                // when the count actually grows.
                if (MasterGameController.CurrentGamerData.RealmLevelsUnlocked[realmIdx] < levelIntoRealmIdx + 1)
                {
                    MasterGameController.CurrentGamerData.RealmLevelsUnlocked[realmIdx] = levelIntoRealmIdx + 1;
                    save();
                }
            }

            public void save()
            {
                StorageContainer container = null;
                System.IO.StreamWriter fWriter = null;
                try
                {
                    // When the device is disconnected, nothing is written and no error is
                    // reported.
                    if (CoreController.CurrentStorageDevice.IsConnected)
                    {
                        container = CoreController.CurrentStorageDevice.OpenContainer("Orbyx: MOOC");
                        // Each signed-in gamer gets a separate file, named after the gamer tag
                        // plus ".dat", inside the shared container.
                        string filename = CoreController.getSignedInGamerTag();
                        filename += ".dat";
                        filename = System.IO.Path.Combine(container.Path, filename);

                        // CreateText replaces any earlier file. The four realm counts are written
                        // one per line, the format readFromFile expects.
                        fWriter = System.IO.File.CreateText(filename);
                        for (int i = 0; i < 4; i++)
                        {
                            fWriter.WriteLine(RealmLevelsUnlocked[i]);
                        }
                        fWriter.Close();
                    }
                }
                catch (System.Exception)
                {
                }
                // The writer and container are closed on both paths, including after an exception,
                // so neither is left open.
                if (fWriter != null)
                    fWriter.Close();
                if (container != null)
                    container.Dispose();
            }

            /// <summary>
            /// Reads back the four lines that save wrote. A missing or non-numeric line throws, and
            /// the caller handles it.
            /// </summary>
            public void readFromFile(ref System.IO.StreamReader aReader)
            {
                for (int i = 0; i < 4; i++)
                {
                    RealmLevelsUnlocked[i] = int.Parse(aReader.ReadLine());
                }
            }
        }

        /// <summary>
        /// Four names, so character indexes run from 0 to 3. This matches iCharIdx in score rows
        /// and the cases in levelsToCompleteToUnlockCharacter.
        /// </summary>
        public static string[] sCharacterNames = {
            "Emerald",
            "Ruby",
            "Sapphire",
            "Amber"
        };

        private enum MasterGameStates
        {
            Unknown,
            CompanyLogos,
            LoadComplete,
            MainMenu,
            GameSettings,
            Credits,
            InGame
        }

        //-----------------------------------------------------------------
        // Startup
        public void initialize(GameCompleteCallbackType aGameCompleteCallback)
        {
            // Audio is static, so only the first initialize creates the controller and registers
            // it in Globals. Later calls reuse it.
            if (Audio == null)
            {

                Audio = new MasterAudioController();
                Globals.CurrentGameAudioController = Audio;
            }

            // The screen size is applied before any stage is created.
            applyTelevisionType();

            // The completion callback must be stored before the stage chain starts, because
            // exitApplication invokes it.
            iGameCompleteCallback = aGameCompleteCallback;
            doStage_CompanyLogos();
        }

        //-----------------------------------------------------------------
        // Main loop
        public void update()
        {
            // This is the only per-frame work here. Stages advance on their own and report back
            // through their exit callbacks.
            processGamepad();
        }

        //-----------------------------------------------------------------
        // Persistent Data - Level Scores

        public delegate void GetLevelScoresCallbackType(ref List<MasterGameController.LevelScore> aScores);
        /// <summary>
        /// The storage device callbacks take no arguments, so the caller's callback and level index
        /// wait in static fields. A second request that starts before the first finishes overwrites
        /// them.
        /// </summary>
        private static GetLevelScoresCallbackType sGetLevelScoresCallback = null;
        /// <summary>
        /// Holds exactly five rows: the copy of a table waiting to be saved.
        /// </summary>
        private static MasterGameController.LevelScore[] sCurrentLevelScores = new MasterGameController.LevelScore[5];

        public static void getLevelScores(int aLevelIdx, GetLevelScoresCallbackType aCallback)
        {
            sCurrentLevelIdx = aLevelIdx;
            sGetLevelScoresCallback = aCallback;
            // With no device chosen yet, the load waits for device selection and finishes in
            // getLevelScoresStorageDeviceCB. Otherwise the load runs right away.
            if (CoreController.CurrentStorageDevice == null)
            {
                CoreController.selectStorageDevice(new CoreController.SelectStorageDeviceCallbackType(getLevelScoresStorageDeviceCB));
            }
            else
            {
                getLevelScoresStorageDeviceCB();
            }
        }

        /// <summary>
        /// Clears the list, then adds five rows with descending scores, from 1000000 down to 50000.
        /// Their character indexes fall within sCharacterNames.
        /// </summary>
        private static void getDefaultScoreTable(ref List<MasterGameController.LevelScore> aScores)
        {
            aScores.Clear();
            aScores.Add(new LevelScore("The Sorceror", 1000000, 0, new DateTime(2009, 3, 1)));
            aScores.Add(new LevelScore("The Conjurer",  500000, 3, new DateTime(2009, 3, 1)));
            aScores.Add(new LevelScore("The Warlock",   250000, 2, new DateTime(2009, 3, 1)));
            aScores.Add(new LevelScore("The Mage",      100000, 1, new DateTime(2009, 3, 1)));
            aScores.Add(new LevelScore("The Apprentice", 50000, 0, new DateTime(2009, 3, 1)));
        }

        /// <summary>
        /// Gives the stored callback either the five saved rows or the default table. A null
        /// device, a disconnected device, a missing file or a parse error all reach the fallback
        /// below.
        /// </summary>
        public static void getLevelScoresStorageDeviceCB()
        {
            List<MasterGameController.LevelScore> rScores = new List<LevelScore>();
            StorageContainer container = null;
            System.IO.StreamReader fReader = null;
            try
            {
                if (CoreController.CurrentStorageDevice.IsConnected)
                {
                    rScores.Clear();
                    // The level index is padded to three digits, so level 7 reads from
                    // "ScoreTable_007.dat".
                    string filename = "ScoreTable_" + sCurrentLevelIdx.ToString("000") + ".dat";
                    container = CoreController.CurrentStorageDevice.OpenContainer("Orbyx: MOOC");
                    filename = System.IO.Path.Combine(container.Path, filename);
                    // Throws on purpose to jump to the shared fallback path.
                    if (!System.IO.File.Exists(filename))
                        throw new System.Exception();

                    fReader = System.IO.File.OpenText(filename);
                    // Reads exactly five rows of six lines each. A shorter file throws partway
                    // through.
                    for (int i = 0; i < 5; i++)
                    {
                        LevelScore score = new LevelScore();
                        score.readFromFile(ref fReader);
                        rScores.Add(score);
                    }
                    fReader.Close();
                    container.Dispose();
                    // On success the reader and container are already closed, so the return skips
                    // the cleanup below.
                    sGetLevelScoresCallback(ref rScores);
                    return;
                }
            }
            catch (System.Exception)
            {
            }
            if (fReader != null)
                fReader.Close();
            if (container != null)
                container.Dispose();
            // getDefaultScoreTable clears the list first, so rows read before a failure are
            // dropped.
            getDefaultScoreTable(ref rScores);
            sGetLevelScoresCallback(ref rScores);
        }

        public delegate void RegisterScoreCallbackType();
        private static RegisterScoreCallbackType sSaveLevelScoresCallback = null;

        /// <summary>
        /// aScores must hold at least five entries, or List.CopyTo throws ArgumentException. Only
        /// the first five are saved. A later change to the caller's list does not affect the
        /// pending save.
        /// </summary>
        public static void saveLevelScores(int aLevelIdx, ref List<MasterGameController.LevelScore> aScores, RegisterScoreCallbackType aCallback)
        {
            sCurrentLevelIdx = aLevelIdx;
            sSaveLevelScoresCallback = aCallback;
            aScores.CopyTo(0, sCurrentLevelScores, 0, 5);
            if (CoreController.CurrentStorageDevice == null)
            {
                CoreController.selectStorageDevice(new CoreController.SelectStorageDeviceCallbackType(saveLevelScoresStorageDeviceCB));
            }
            else
            {
                saveLevelScoresStorageDeviceCB();
            }
        }

        /// <summary>
        /// Writes the five rows in order, each with writeToFile. Any failure is swallowed, and the
        /// caller is still notified afterwards.
        /// </summary>
        public static void saveLevelScoresStorageDeviceCB()
        {
            StorageContainer container = null;
            System.IO.StreamWriter fWriter = null;
            try
            {
                if (CoreController.CurrentStorageDevice.IsConnected)
                {
                    string filename = "ScoreTable_" + sCurrentLevelIdx.ToString("000") + ".dat";
                    container = CoreController.CurrentStorageDevice.OpenContainer("Orbyx: MOOC");
                    filename = System.IO.Path.Combine(container.Path, filename);
                    fWriter = System.IO.File.CreateText(filename);
                    // sCurrentLevelScores always has five slots, so the file always holds 30
                    // lines.
                    for (int i = 0; i < MasterGameController.sCurrentLevelScores.Length; i++)
                    {
                        MasterGameController.sCurrentLevelScores[i].writeToFile(ref fWriter);
                    }
                    fWriter.Close();
                }
            }
            catch (System.Exception)
            {
            }
            if (fWriter != null)
                fWriter.Close();
            if (container != null)
                container.Dispose();
            // The callback runs whether or not the write succeeded, and is then cleared so it
            // cannot fire twice.
            sSaveLevelScoresCallback();
            sSaveLevelScoresCallback = null;
        }

        //-----------------------------------------------------------------
        // Persistent Data - Gamer Data

        public delegate void GetGamerDataCallbackType();
        private static GetGamerDataCallbackType sGetGamerDataCB = null;

        /// <summary>
        /// A cache. Once loaded, it lives for the whole run and no later request reloads it.
        /// </summary>
        private static GamerData sCurrentGamerData = null;
        public static GamerData CurrentGamerData
        {
            get { return MasterGameController.sCurrentGamerData; }
        }

        public static void getGamerData(GetGamerDataCallbackType aCallback)
        {
            sGetGamerDataCB = aCallback;
            // When the data is already loaded, the callback runs at once, before getGamerData
            // returns.
            if (CurrentGamerData != null)
            {
                sGetGamerDataCB();
            }
            else
            {
                if (CoreController.CurrentStorageDevice == null)
                {
                    CoreController.selectStorageDevice(new CoreController.SelectStorageDeviceCallbackType(getGamerDataStorageDeviceCB));
                }
                else
                {
                    getGamerDataStorageDeviceCB();
                }
            }
        }

        public static void getGamerDataStorageDeviceCB()
        {
            // A fresh GamerData is created before reading; a partial parse is replaced by new
            // defaults after the catch below rather than kept.
            sCurrentGamerData = new GamerData();
            StorageContainer container = null;
            System.IO.StreamReader fReader = null;
            try
            {
                if (CoreController.CurrentStorageDevice.IsConnected)
                {
                    container = CoreController.CurrentStorageDevice.OpenContainer("Orbyx: MOOC");
                    string filename = CoreController.getSignedInGamerTag();
                    filename += ".dat";
                    filename = System.IO.Path.Combine(container.Path, filename);
                    if (!System.IO.File.Exists(filename))
                        throw new System.Exception();

                    fReader = System.IO.File.OpenText(filename);
                    sCurrentGamerData.readFromFile(ref fReader);
                    fReader.Close();
                    container.Dispose();
                    sGetGamerDataCB();
                    return;
                }
            }
            catch (System.Exception)
            {
            }
            if (fReader != null)
                fReader.Close();
            if (container != null)
                container.Dispose();
            // Reached on a null or disconnected device, a missing file or a parse error. The gamer
            // then starts with only the first level open.
            sCurrentGamerData = new GamerData();
            sGetGamerDataCB();
        }

        //-----------------------------------------------------------------
        // Input
        SimpleMouseState iNewMouseState = new SimpleMouseState();
        KeyboardState iPrevKeyboardState;

        /// <summary>
        /// Builds a mouse-style state from the gamepad of CurrentPlayerIndex. A maps to the left
        /// button, X or B to the right, and Y to the middle, and the D-pad, Back and Start are
        /// copied across. When the pad is disconnected, every button reads Released.
        /// </summary>
        private void processGamepad()
        {
            GamePadState lGamePadState = GamePad.GetState(CoreController.CurrentPlayerIndex);
            iNewMouseState.resetDefault();
            if (lGamePadState.IsConnected && lGamePadState.Buttons.A == ButtonState.Pressed)
                iNewMouseState.LeftButton = ButtonState.Pressed;
            else
                iNewMouseState.LeftButton = ButtonState.Released;
            if ((lGamePadState.IsConnected && lGamePadState.Buttons.X == ButtonState.Pressed) || (lGamePadState.IsConnected && lGamePadState.Buttons.B == ButtonState.Pressed))
                iNewMouseState.RightButton = ButtonState.Pressed;
            else
                iNewMouseState.RightButton = ButtonState.Released;
            if (lGamePadState.IsConnected && lGamePadState.Buttons.Y == ButtonState.Pressed)
                iNewMouseState.MiddleButton = ButtonState.Pressed;
            else
                iNewMouseState.MiddleButton = ButtonState.Released;
            if (lGamePadState.IsConnected && lGamePadState.DPad.Down == ButtonState.Pressed)
                iNewMouseState.DPadDown = ButtonState.Pressed;
            else
                iNewMouseState.DPadDown = ButtonState.Released;
            if (lGamePadState.IsConnected && lGamePadState.DPad.Up == ButtonState.Pressed)
                iNewMouseState.DPadUp = ButtonState.Pressed;
            else
                iNewMouseState.DPadUp = ButtonState.Released;
            if (lGamePadState.IsConnected && lGamePadState.DPad.Left == ButtonState.Pressed)
                iNewMouseState.DPadLeft = ButtonState.Pressed;
            else
                iNewMouseState.DPadLeft = ButtonState.Released;
            if (lGamePadState.IsConnected && lGamePadState.DPad.Right == ButtonState.Pressed)
                iNewMouseState.DPadRight = ButtonState.Pressed;
            else
                iNewMouseState.DPadRight = ButtonState.Released;
            if (lGamePadState.IsConnected && lGamePadState.Buttons.Back == ButtonState.Pressed)
                iNewMouseState.BackButton = ButtonState.Pressed;
            else
                iNewMouseState.BackButton = ButtonState.Released;
            if (lGamePadState.IsConnected && lGamePadState.Buttons.Start == ButtonState.Pressed)
                iNewMouseState.StartButton = ButtonState.Pressed;
            else
                iNewMouseState.StartButton = ButtonState.Released;

            // With a button mesh active, the cursor jumps between buttons. Otherwise it moves
            // freely below.
            if (Globals.CurrentPushButtonMesh != null && Globals.CurrentPushButtonMesh.CurrentNode != null)
            {
                // These checks read Globals.CurrentMouseState, which still holds the previous
                // call's state until the copy at the end. Navigation therefore reacts to last
                // update's D-pad.
                if (Globals.CurrentMouseState.DPadDown == ButtonState.Pressed)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideBelow, 1.0f);
                }
                if (Globals.CurrentMouseState.DPadRight == ButtonState.Pressed)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideRight, 1.0f);
                }
                if (Globals.CurrentMouseState.DPadUp == ButtonState.Pressed)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideAbove, 1.0f);
                }
                if (Globals.CurrentMouseState.DPadLeft == ButtonState.Pressed)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideLeft, 1.0f);
                }

                // Stick deflection under 0.25 on an axis is ignored. Beyond that, its size is
                // passed as the move amount, while a D-pad press always passes 1.0.
                if (lGamePadState.ThumbSticks.Left.Y < -0.25f)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideBelow, Math.Abs(lGamePadState.ThumbSticks.Left.Y));
                }
                else if (lGamePadState.ThumbSticks.Left.Y > 0.25f)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideAbove, Math.Abs(lGamePadState.ThumbSticks.Left.Y));
                }
                if (lGamePadState.ThumbSticks.Left.X < -0.25f)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideLeft, Math.Abs(lGamePadState.ThumbSticks.Left.X));
                }
                else if (lGamePadState.ThumbSticks.Left.X > 0.25f)
                {
                    Globals.CurrentPushButtonMesh.moveToNeighbour(PushButtonMesh.PushButtonMeshSide.PushButtonMeshSideRight, Math.Abs(lGamePadState.ThumbSticks.Left.X));
                }

                // The cursor sits 5 pixels in X and Y from the current button's screen quad
                // position.
                iNewMouseState.X = (int)Globals.CurrentPushButtonMesh.CurrentNode.Button.Data.ScreenQuad.AbsolutePosition.X + 5;
                iNewMouseState.Y = (int)Globals.CurrentPushButtonMesh.CurrentNode.Button.Data.ScreenQuad.AbsolutePosition.Y + 5;
            }
            else
            {
                float mouseSpeed = 10.0f;
                if (lGamePadState.IsConnected)
                {
                    // The larger trigger slows the cursor: speed = 10 - 9.5 * trigger. A half
                    // press gives 10 - 4.75 = 5.25 per update, and a full press gives 0.5.
                    float maxTrigger = lGamePadState.Triggers.Left;
                    if (lGamePadState.Triggers.Right > maxTrigger)
                        maxTrigger = lGamePadState.Triggers.Right;
                    if (maxTrigger > 0.0f)
                    {
                        float maxMouseSpeedReduction = mouseSpeed - 0.5f;
                        mouseSpeed = mouseSpeed - maxMouseSpeedReduction * maxTrigger;
                    }
                }


                // Stick Y is positive when pushed up, while screen Y grows downward, so Y is
                // subtracted.
                iNewMouseState.X = Globals.CurrentMouseState.X + lGamePadState.ThumbSticks.Left.X * mouseSpeed;
                iNewMouseState.Y = Globals.CurrentMouseState.Y - lGamePadState.ThumbSticks.Left.Y * mouseSpeed;

                // Keeps the free cursor within X 110 to 710 and Y 100 to 550.
                if (iNewMouseState.X < 110.0f)
                    iNewMouseState.X = 110.0f;
                if (iNewMouseState.X > 710.0f)
                    iNewMouseState.X = 710.0f;
                if (iNewMouseState.Y < 100.0f)
                    iNewMouseState.Y = 100.0f;
                if (iNewMouseState.Y > 550.0f)
                    iNewMouseState.Y = 550.0f;

                // Pauses on Start's release, when this update reads Released and the last one read
                // Pressed. This check runs only in free-cursor mode.
                if (iNewMouseState.StartButton == ButtonState.Released && Globals.CurrentMouseState.StartButton == ButtonState.Pressed)
                {
                    if (iStageGameplay != null)
                        iStageGameplay.requestGameplayPause();
                }

            }

            // While the pad is disconnected, a pause is requested on every update while gameplay
            // is running.
            if (lGamePadState.IsConnected == false)
            {
                if (iStageGameplay != null)
                    iStageGameplay.requestGameplayPause();
            }

            // Previous must be copied before current is overwritten, or both would hold the new
            // state.
            Globals.PreviousMouseState.copy(Globals.CurrentMouseState);
            Globals.CurrentMouseState.copy(iNewMouseState);
            // The mouse handler receives the state only after Globals has been updated, so both
            // hold the same values.
            Globals.MouseInputHandler.mouseMove(iNewMouseState, true);
        }

        //-----------------------------------------------------------------
        // Logic
        private void applyTelevisionType()
        {
            // The standard television type uses 800x600; all others use 1280x720. After the
            // resolution changes, the 2-D layout, the camera and the screen quads are rebuilt so
            // they match the new size.
            if (Globals.CurrentViewportSettings.CurrentTelevisionType == ViewportSettings.TelevisionType.TelevisionTypeStandard)
            {
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferWidth = 800;
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferHeight = 600;
            }
            else
            {
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferWidth = 1280;
                Globals.CurrentGraphicsDeviceManager.PreferredBackBufferHeight = 720;
            }

            Globals.CurrentGraphicsDeviceManager.ApplyChanges();
            GameWindowPosition.notifyScreenResize();
            Globals.CurrentCameraRig.Camera.reset();
            ScreenQuadManager.rebuildAll();
        }

        /// <summary>
        /// Leaves the game by invoking the callback given to initialize.
        /// </summary>
        private void exitApplication()
        {
            iGameCompleteCallback();
        }

        //-----------------------------------------------------------------
        // Inter-scene Stuff
        public static bool QuickPlayMode = false;

        /// <summary>
        /// Stages report back through this callback. The return data's type depends on the stage:
        /// none for logos, a level number or null for menus, and a bool for gameplay.
        /// </summary>
        public delegate void StageExitCallbackType(object aReturnData);

        /// <summary>
        /// Shared by the score load and save paths. It names the score file the next device
        /// callback uses.
        /// </summary>
        private static int sCurrentLevelIdx;
        public static MasterAudioController Audio = null;

        private void doStage_CompanyLogos()
        {
            new Stage_CompanyLogos(new StageExitCallbackType(exitStageCB_CompanyLogos));
        }

        private void exitStageCB_CompanyLogos(object aReturnData)
        {
            // After the logos, the menus open without the advert.
            doStage_Menus(false);
        }

        private void doStage_Menus(bool aShowAdvert)
        {
            new Stage_Menus(new StageExitCallbackType(exitStageCB_Menus), aShowAdvert);
        }

        private void exitStageCB_Menus(object aReturnData)
        {
            // The menus return null to quit the game. Any other value is taken as the starting
            // level number, and a non-int value throws InvalidCastException.
            if (aReturnData == null)
            {
                exitApplication();
                return;
            }
            doStage_Gameplay((int)aReturnData);
        }

        /// <summary>
        /// Only the gameplay stage is kept, so processGamepad can request pauses. Other stages are
        /// not kept here once created.
        /// </summary>
        Stage_Gameplay iStageGameplay = null;
        private void doStage_Gameplay(int aStartLevelNumber)
        {
            iStageGameplay = new Stage_Gameplay(new StageExitCallbackType(exitStageCB_Gameplay), aStartLevelNumber);
        }

        private void exitStageCB_Gameplay(object aReturnData)
        {
            // Clearing the reference stops processGamepad from asking a finished stage to pause.
            iStageGameplay = null;
            // Gameplay must return a bool, which decides whether the menus show the advert.
            bool showAdvert = (bool)aReturnData;
            doStage_Menus(showAdvert);
        }
    }
}
