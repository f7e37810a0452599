/*
 * Saves and reads back level score tables and gamer progress through MasterGameController inside a
 * new temporary directory for each test. The constructor points StorageDevice at that directory
 * and installs a fresh device on CoreController, and Dispose removes the directory afterward.
 * Scores and progress are read through callbacks; the helpers capture what the callback hands
 * over. Each kind of data is also checked against a file the reader can't parse, which must give
 * the default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using TeltaNex.Core;
using Xunit;

namespace Game_01.Tests
{
    /// <summary>
    /// Level score tables and gamer progress, saved and read back through MasterGameController's own calls.
    /// </summary>
    public class SaveDataTests : IDisposable
    {
        /// <summary>
        /// "N" formats the GUID as 32 hex digits with no hyphens, so each test instance writes to
        /// its own directory.
        /// </summary>
        string iRoot = Path.Combine(Path.GetTempPath(), "peg-tests-" + Guid.NewGuid().ToString("N"));

        public SaveDataTests()
        {
            StorageDevice.sRootPath = iRoot;
            CoreController.CurrentStorageDevice = new StorageDevice();
        }

        public void Dispose()
        {
            // A test that never saves creates no directory, and Directory.Delete throws on a
            // missing path; true removes the saved files with it.
            if (Directory.Exists(iRoot))
            {
                Directory.Delete(iRoot, true);
            }
        }

        static List<MasterGameController.LevelScore> readScores(int aLevel)
        {
            List<MasterGameController.LevelScore> lRead = null;
            // The result is set only if the callback runs before getLevelScores returns; otherwise
            // the helper returns null.
            MasterGameController.getLevelScores(aLevel, delegate(ref List<MasterGameController.LevelScore> aScores) { lRead = aScores; });
            return lRead;
        }

        [Fact]
        public void ScoreTableIsSavedAndReadBack()
        {
            List<MasterGameController.LevelScore> lScores = readScores(8);
            // The defaults hold five entries, as the corrupt-file test shows, so the list now has
            // six, yet only five come back below.
            lScores.Insert(2, new MasterGameController.LevelScore("Unknown Player", 300000, 1, new DateTime(2026, 12, 13)));
            bool lSaved = false;
            MasterGameController.saveLevelScores(8, ref lScores, delegate { lSaved = true; });

            Assert.True(lSaved);
            // The level number is padded to three digits, so level 8 is saved as
            // ScoreTable_008.dat.
            Assert.True(File.Exists(Path.Combine(iRoot, "Orbyx_ MOOC", "ScoreTable_008.dat")));
            List<MasterGameController.LevelScore> lRead = readScores(8);
            Assert.Equal(5, lRead.Count);
            Assert.Equal("Unknown Player", lRead[2].iPlayerName);
            Assert.Equal(300000, lRead[2].iScore);
            Assert.Equal(1, lRead[2].iCharIdx);
            Assert.Equal(new DateTime(2026, 12, 13), lRead[2].iDateTime);
            // Level 24 has no saved file, so it still reads as the default table.
            Assert.Equal("The Apprentice", readScores(24)[4].iPlayerName);
        }

        [Fact]
        public void CorruptScoreTableGivesTheDefaults()
        {
            Directory.CreateDirectory(Path.Combine(iRoot, "Orbyx_ MOOC"));
            File.WriteAllText(Path.Combine(iRoot, "Orbyx_ MOOC", "ScoreTable_001.dat"), "Someone\n12\n0\n31\n2\n2020\n");
            List<MasterGameController.LevelScore> lRead = readScores(1);
            Assert.Equal(5, lRead.Count);
            Assert.Equal("The Sorceror", lRead[0].iPlayerName);
            Assert.Equal(1000000, lRead[0].iScore);
        }

        static void readProgress()
        {
            // The storage callback is invoked here by hand right after the request; afterward
            // CurrentGamerData holds either the loaded or the default progress.
            MasterGameController.getGamerData(delegate { });
            MasterGameController.getGamerDataStorageDeviceCB();
        }

        [Fact]
        public void ProgressIsSavedAndReadBack()
        {
            readProgress();
            Assert.Equal(1, MasterGameController.CurrentGamerData.TotalLevelsUnlocked);
            MasterGameController.CurrentGamerData.unlockLevel(9);

            string lFile = Path.Combine(iRoot, "Orbyx_ MOOC", "Unknown Player.dat");
            // unlockLevel wrote the file by itself, one line per realm, without any explicit save
            // call.
            Assert.Equal(new[] { "1", "2", "0", "0" }, File.ReadAllLines(lFile));
            readProgress();
            Assert.Equal(new[] { 1, 2, 0, 0 }, MasterGameController.CurrentGamerData.RealmLevelsUnlocked);
            Assert.Equal(0, MasterGameController.CurrentGamerData.levelsToCompleteToUnlockCharacter(1));
            Assert.Equal(6, MasterGameController.CurrentGamerData.levelsToUnlockRealm(1));
        }

        [Fact]
        public void CorruptProgressGivesTheDefaults()
        {
            Directory.CreateDirectory(Path.Combine(iRoot, "Orbyx_ MOOC"));
            // Two lines with a non-number in the second, where a valid file has four numeric
            // lines.
            File.WriteAllText(Path.Combine(iRoot, "Orbyx_ MOOC", "Unknown Player.dat"), "8\nx\n");
            readProgress();
            Assert.Equal(new[] { 1, 0, 0, 0 }, MasterGameController.CurrentGamerData.RealmLevelsUnlocked);
        }
    }
}
