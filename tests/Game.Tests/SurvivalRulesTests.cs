using System;
using System.IO;
using System.Reflection;
using EasyStorage;
using MysticMayhem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The survival high-score rule, without a running game: the save keeps the better score.
    /// </summary>
    [Collection("Game")]
    public class SurvivalRulesTests
    {
        private sealed class FolderDevice : SaveDevice
        {
            private readonly string folder;

            public FolderDevice(string folder)
            {
                this.folder = folder;
            }

            protected override string ChooseFolder()
            {
                return folder;
            }
        }

        /// <summary>
        /// Saves a run's score over a high score as the result screen does; returns whether it
        /// was a new high score and the saved line.
        /// </summary>
        private static string Save(decimal score, decimal highScore)
        {
            string dir = Path.Combine(Path.GetTempPath(), "survival-rule-" + Guid.NewGuid().ToString("N"));
            IAsyncSaveDevice device = Settings.SaveDevice;
            bool saved = Settings.IsSaved;
            FolderDevice folder = new FolderDevice(dir);
            folder.PromptForDevice();
            folder.Update(null);
            object hud = new HUD();
            typeof(HUD).GetField("_tempSurvivalScore", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hud, score);
            typeof(HUD).GetField("_tempSurvivalHighScore", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hud, highScore);
            try
            {
                Settings.SaveDevice = folder;
                bool isNew = (bool)typeof(HUD).GetMethod("OnSurvivalSave").Invoke(hud, null);
                return isNew + " " + File.ReadAllText(Path.Combine(dir, Settings.containerName, Settings.fileName_survivaldata)).Trim();
            }
            finally
            {
                Settings.SaveDevice = device;
                Settings.IsSaved = saved;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ABetterRunReplacesTheHighScoreAnEqualOrWorseOneKeepsIt()
        {
            Assert.Equal("True 700", Save(700, 300));
            Assert.Equal("False 300", Save(300, 300));
            Assert.Equal("False 300", Save(200, 300));
        }
    }
}
