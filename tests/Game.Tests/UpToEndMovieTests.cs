using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using MysticMayhem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The jobs of the later levels on the one running game, after the tests of
    /// TitleToSavedResultTests.cs (this file is compiled after it): level 1's mission text, the
    /// camera modes, restart, the trial gate at level 3, level 4 with trial off, the boss of level
    /// 30 and the end movie. The exit test ends the game, so it comes last.
    /// </summary>
    public partial class StartTests
    {
        private LevelController Level()
        {
            return game.Display.GetScreens().OfType<LevelController>().Single();
        }

        private string SaveFile()
        {
            return Path.Combine(game.SaveDir, Settings.containerName, Settings.fileName_leveldata);
        }

        /// <summary>
        /// Saved results for the levels up to last, in the line the game writes (the level 1 line
        /// with another level number), so level select unlocks the next one.
        /// </summary>
        private void SaveCompletedUpTo(int last)
        {
            string[] first = File.ReadAllLines(SaveFile()).First(l => l.Split('|')[1] == "1").Split('|');
            File.WriteAllLines(SaveFile(), Enumerable.Range(1, last).Select(n => string.Join("|", first[0], n, first[2], first[3], first[4])));
        }

        /// <summary>
        /// From the title list to level select, where the lowest level not completed is
        /// highlighted; A starts it or shows what it leads to.
        /// </summary>
        private void OpenLevelSelect(int highlighted)
        {
            Select(MenuStates.OnePlayerGame);
            game.Press(Buttons.A, "level select", () => game.Top() is LevelSelect);
            game.Until("end of the glide", () => !GameHarness.Private<bool>(game.Top(), "isChangingLocation") && GameHarness.Private<TimeSpan>(game.Top(), "StaticTimer") > TimeSpan.FromMilliseconds(500));
            Assert.Equal(highlighted - 1, game.Read(() => GameHarness.Private<int>(game.Top(), "highlight")));
        }

        private void KillTheEnemy()
        {
            WalkTo(4.3f, "coins");
            Settle();
            for (int i = 0; i < 8 && game.Read(() => DisplayManager.LevelScore) < 300; i++)
            {
                game.Press(Buttons.X, "a shot", () => Hero.Data.IsShooting);
                game.Until("shot over", () => !Hero.Data.IsShooting, 200);
            }
            Assert.Equal(300, game.Read(() => DisplayManager.LevelScore));
        }

        /// <summary>
        /// A level laid out as level 2: coins, the enemy shot, the key, back to the door.
        /// </summary>
        private void PlayToTheDoor()
        {
            Settle();
            KillTheEnemy();
            WalkTo(8.9f, "key");
            Settle();
            Hold(Buttons.DPadLeft, "level complete", () => Hero.IsComplete);
            game.Until("saved", () => Settings.IsSaved);
        }

        [Fact]
        public void J07_OnLevel1TheTriggerStartsTheKingsSpeechAndItsEndShowsTheCompass()
        {
            OpenLevelSelect(2);
            game.Press(Buttons.DPadLeft, "level 1", () => GameHarness.Private<int>(game.Top(), "highlight") == 0);
            game.Until("end of the glide", () => !GameHarness.Private<bool>(game.Top(), "isChangingLocation"));
            Hold(Buttons.A, "level 1", () => game.Top() is LevelController, 1800);
            Settle();
            Assert.False(game.Read(() => Hero.isCompassShown));
            KillTheEnemy();

            // Over the lava by a jump; the trigger tile past it starts the speech.
            WalkTo(9.8f, "lava");
            int frame = 0;
            game.Do(() => game.Pad.SetButton(Buttons.DPadRight, true));
            game.Until("speech", () =>
            {
                game.Pad.SetButton(Buttons.A, ++frame < 12);
                return Hero.MissionLoc == 0 || Hero.IsDead;
            });
            game.Do(() => game.Pad.SetButton(Buttons.DPadRight, false));
            Assert.Equal(0, game.Read(() => Hero.MissionLoc));
            Assert.False(game.Read(() => Hero.MissionDataItems.IsViewed));

            // Each A shows the next four of the sixteen lines; after the last the compass shows.
            for (int shown = 4; shown <= 12; shown += 4)
            {
                game.Press(Buttons.A, "next lines", () => Hero.MissionDataItems.DisplayPosition == shown);
                Assert.Equal(0, game.Read(() => Hero.MissionLoc));
                Assert.False(game.Read(() => Hero.isCompassShown));
            }
            game.Press(Buttons.A, "end of the speech", () => Hero.MissionDataItems.IsViewed);
            Assert.Equal(-1, game.Read(() => Hero.MissionLoc));
            Assert.True(game.Read(() => Hero.isCompassShown));
        }

        private string CameraLabel()
        {
            return GameHarness.Private<string>(GameHarness.Private<object>(Level(), "Hud"), "cameraType");
        }

        [Fact]
        public void CameraModes_TheRightTriggerCyclesStandardCatchUpFirstPersonAndStandard()
        {
            Settle();
            Assert.Equal(CameraType.Side, game.Read(() => DisplayManager.CameraType));
            Assert.Equal("STANDARD", game.Read(() => CameraLabel()));

            game.Press(Buttons.RightTrigger, "catch up", () => DisplayManager.CameraType == CameraType.Slow);
            game.Until("label", () => CameraLabel() == "CATCH UP");
            Assert.True(game.Read(() => DisplayManager.IsSideView));

            // First person: the view turns into the hero; the radar shows once the turn is over.
            game.Press(Buttons.RightTrigger, "first person", () => DisplayManager.CameraType == CameraType.FPS);
            game.Until("turn", () => !DisplayManager.IsChangingView);
            Assert.Equal("FIRST PERSON", game.Read(() => CameraLabel()));
            Assert.False(game.Read(() => DisplayManager.IsSideView));
            Assert.True(game.Read(() => DisplayManager.IsFirstPersonView));

            // Left turns the view around; Up then walks the new way.
            float direction = game.Read(() => GameHarness.Private<float>(Level(), "direction"));
            game.Press(Buttons.DPadLeft, "turn around", () => DisplayManager.IsChangingView);
            game.Until("turn", () => !DisplayManager.IsChangingView);
            Assert.Equal(-direction, game.Read(() => GameHarness.Private<float>(Level(), "direction")));
            float x = game.Read(() => Hero.Position.X);
            Hold(Buttons.DPadUp, "walk", () => Math.Abs(Hero.Position.X - x) > 0.15f);
            Assert.Equal(-direction, Math.Sign(game.Read(() => Hero.Position.X) - x));

            // 8 and 2 tilt the view up and down.
            Func<float> tilt = () => GameHarness.Private<Vector3>(Level(), "cameraLookAtFirstPerson").Y;
            HoldFrames(Buttons.RightThumbstickUp, 10);
            float up = game.Read(tilt);
            Assert.True(up > 0);
            HoldFrames(Buttons.RightThumbstickDown, 20);
            Assert.True(game.Read(tilt) < up);

            game.Press(Buttons.RightTrigger, "standard", () => DisplayManager.CameraType == CameraType.Side);
            game.Until("turn", () => !DisplayManager.IsChangingView);
            Assert.True(game.Read(() => DisplayManager.IsSideView));
            game.Until("label", () => CameraLabel() == "STANDARD");
        }

        [Fact]
        public void J12_RestartLevelLoadsTheLevelAgainWithTheScoreResetAndQuitAsksFirst()
        {
            Settle();
            Assert.Equal(300, game.Read(() => DisplayManager.LevelScore));
            LevelController before = game.Read(() => Level());
            game.Press(Buttons.Start, "pause", () => game.Top() is Menu);
            Select(MenuStates.RestartLevel);
            Hold(Buttons.A, "restarted level", () => game.Top() is LevelController && game.Top() != before, 1800);
            Assert.Equal(0, game.Read(() => DisplayManager.LevelScore));
            Assert.Equal(0, game.Read(() => DisplayManager.OverallScore["hero"]));
            Settle();
            Assert.Equal(LevelReader.CellPosition(4, 1).X, game.Read(() => Hero.Position.X));

            game.Press(Buttons.Start, "pause", () => game.Top() is Menu);
            Select(MenuStates.AreYouSure);
            game.Press(Buttons.A, "Are You Sure?", () => Title().GetCurrentState() == MenuStates.QuitCurrentGame);
            game.Press(Buttons.A, "Press Start", () => game.Top() is Menu && Title().GetCurrentState() == MenuStates.Start);
            game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
        }

        [Fact]
        public void J17_InTrialLevel3PlaysAndItsEndShowsTheBuyScreenWhereXAsksForPermission()
        {
            Assert.True(Guide.IsTrialMode);
            SaveCompletedUpTo(2);
            OpenLevelSelect(3);
            Hold(Buttons.A, "level 3", () => game.Top() is LevelController, 1800);
            Assert.Equal(3, LevelController.Level);
            PlayToTheDoor();

            Hold(Buttons.A, "buy screen", () => game.Top() is ShowBuyGame, 1800);
            Assert.Empty(game.Read(() => game.Display.GetScreens().OfType<LevelController>().ToArray()));
            game.Press(Buttons.X, "permission error", () => game.Top() is Menu);
            Assert.Equal(5, game.Read(() => Highlight()));
            game.Press(Buttons.B, "Press Start", () => Title().GetCurrentState() == MenuStates.Start);
            game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
        }

        [Fact]
        public void J17_InTrialLevel4ShowsTheBuyScreenAndWithTrialOffItIsPlayedToItsEnd()
        {
            SaveCompletedUpTo(3);
            OpenLevelSelect(4);
            HoldFrames(Buttons.A, 15);
            game.Until("buy screen", () => game.Top() is ShowBuyGame);

            // Bought (the test turns trial off): the buy screen goes on to level select.
            game.Do(() => Guide.IsTrialMode = false);
            game.Until("level select", () => game.Top() is LevelSelect, 1800);
            game.Until("end of the glide", () => !GameHarness.Private<bool>(game.Top(), "isChangingLocation") && GameHarness.Private<TimeSpan>(game.Top(), "StaticTimer") > TimeSpan.FromMilliseconds(500));
            Assert.Equal(3, game.Read(() => GameHarness.Private<int>(game.Top(), "highlight")));
            Hold(Buttons.A, "level 4", () => game.Top() is LevelController, 1800);
            Assert.Equal(4, LevelController.Level);
            PlayToTheDoor();
            Assert.Contains(File.ReadAllLines(SaveFile()), l => l.Split('|')[1] == "4");

            Hold(Buttons.A, "level select", () => game.Top() is LevelSelect, 1800);
            Assert.True(game.Read(() => Levels()[3].isCompleted));
            game.Press(Buttons.B, "title list", () => game.Top() is Menu);
        }

        private Boss1 Boss
        {
            get { return LevelController.Boss; }
        }

        /// <summary>
        /// A shot of the hero's own kind, put on the boss.
        /// </summary>
        private Projectile ShotOnTheBoss()
        {
            Projectile shot = new Projectile();
            shot.ProjectileInit(Boss.Position, ++LevelController.MaxID, "PF", Hero.Data.ID, 0f, 0f, 0f, Vector3.Zero);
            DisplayManager.ProjectileItems.AddItem(shot);
            return shot;
        }

        [Fact]
        public void J08_TheBossOfLevel30TakesShotsFiresBackAndItsDeathCompletesTheLevel()
        {
            SaveCompletedUpTo(29);
            OpenLevelSelect(30);
            Hold(Buttons.A, "level 30", () => game.Top() is LevelController, 1800);
            Assert.Equal(30, LevelController.Level);
            Assert.True(game.Read(() => GameHarness.Private<bool>(Level(), "hasBoss")));
            Assert.Equal(100, game.Read(() => Boss.Health));
            Settle();

            // The hit window: a hit costs 10, a second one while the boss flashes costs nothing.
            // (Put on the boss above the ground, which would take the shot first.)
            game.Until("boss above the ground", () => Boss.Position.Y > 1.4f);
            game.Do(() => ShotOnTheBoss());
            game.Until("first hit", () => Boss.Health == 90);
            Assert.True(game.Read(() => Boss.Data.IsHit));
            Projectile second = game.Read(() => ShotOnTheBoss());
            game.Until("second shot spent", () => second.IsFinallyDead);
            Assert.Equal(90, game.Read(() => Boss.Health));
            game.Until("end of the flash", () => !Boss.Data.IsHit && Boss.Position.Y > 1.4f);
            game.Do(() => ShotOnTheBoss());
            game.Until("third hit", () => Boss.Health == 80);

            // A boss already at zero health, hit once its flash is over, dies without the kill's
            // 100000 (a second boss, above this one, that only the test updates).
            game.Do(() =>
            {
                Boss1 dying = new Boss1();
                dying.InitializeData(Boss.Position + new Vector3(0, 3, 0), ++LevelController.MaxID, 1f, "B1");
                dying.Data.Health = 0;
                Projectile shot = new Projectile();
                shot.ProjectileInit(dying.Position, ++LevelController.MaxID, "PF", Hero.Data.ID, 0f, 0f, 0f, Vector3.Zero);
                DisplayManager.ProjectileItems.AddItem(shot);
                dying.Update(new GameTime(), null, true);
                Assert.True(dying.IsDead);
                Assert.Equal(0, DisplayManager.LevelScore);
            });

            // By keys: near the boss, the hero's shots cost it health and it fires back.
            WalkTo(2.6f, "the boss");
            Settle();
            // The shot leaves at this height and 0.07 a frame, a few frames after X goes down;
            // the boss's head bobs 0.015 a frame. X goes down when the head will meet the shot.
            Func<bool> inLine = () =>
            {
                float y = (Hero.Position.Y + Hero.ModelBounds.Min.Y) * 0.5f;
                float frames = 6 + (Boss.Position.X - Hero.Position.X - 0.25f) / 0.07f;
                float at = Boss.Position.Y + (Boss.Data.MoveState ? 0.015f : -0.015f) * frames;
                return Math.Abs(at - y) < 0.1f && at > 0.8f && !Boss.Data.IsHit && !Hero.Data.IsShooting && Hero.IsOnGround;
            };
            for (int i = 0; i < 20 && game.Read(() => Boss.Health) == 80; i++)
            {
                game.Until("boss in line", inLine, 1200);
                game.Press(Buttons.X, "a shot", () => Hero.Data.IsShooting);
                game.Until("shot over", () => !Hero.Data.IsShooting, 200);
            }
            Assert.Equal(70, game.Read(() => Boss.Health));
            game.Until("the boss fires back", () => DisplayManager.ProjectileItems.Childs.Any(p => p != null && p.ShooterID == Boss.Data.ID), 3000);

            // The last hit (health lowered by the test) kills it for 100000 and ends the level.
            game.Do(() => Boss.Data.Health = 10);
            for (int i = 0; i < 20 && !game.Read(() => Boss.IsDead); i++)
            {
                game.Until("boss in line", () => inLine() || Hero.IsDead, 1200);
                Settle();
                game.Press(Buttons.X, "a shot", () => Hero.Data.IsShooting);
                game.Until("shot over", () => !Hero.Data.IsShooting, 200);
            }
            game.Until("level complete", () => Hero.IsComplete);
            Assert.Equal(100000, game.Read(() => DisplayManager.LevelScore));
            game.Until("saved", () => Settings.IsSaved);
        }

        [Fact]
        public void J06_AfterLevel30TheEndVideoPlaysAndTheGameGoesBackToTheMenu()
        {
            Hold(Buttons.A, "end video", () => game.Top() is Movie, 1800);
            TimeSpan start;
            lock (game.TopHistory)
                start = game.TopHistory.Last(t => t.Key == "Movie").Value;
            game.Until("menu", () => game.Top() is Menu, 1200);
            TimeSpan end;
            lock (game.TopHistory)
                end = game.TopHistory.Last().Value;
            Assert.InRange(end - start, TimeSpan.FromSeconds(2.9), TimeSpan.FromSeconds(4));
            Assert.Equal(1, game.Read(() => game.Display.level));
            Assert.Equal(0, game.Read(() => DisplayManager.OverallScore["hero"]));
            Assert.Equal(MenuStates.Start, Current());
            Assert.Single(game.Read(() => game.Display.GetScreens()));

            // B skips the video at once.
            game.Do(() =>
            {
                game.Display.level = Settings.MaxLevel;
                Loading.Load(game.Display, true, false, false, true, new Screen[] { new Movie(true, false, VideoType.End) });
            });
            game.Until("end video", () => game.Top() is Movie, 1800);
            lock (game.TopHistory)
                start = game.TopHistory.Last().Value;
            game.Press(Buttons.B, "menu", () => game.Top() is Menu);
            lock (game.TopHistory)
                end = game.TopHistory.Last().Value;
            Assert.True(end - start < TimeSpan.FromSeconds(2), "B did not skip the video.");
            Assert.Equal(MenuStates.Start, Current());
            game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
        }

        // Moved here from TitleToSavedResultTests.cs: it ends the one game, so it runs last.
        [Fact]
        public void J24_ExitQuitsTheProgram()
        {
            Select(MenuStates.Exit);
            game.Do(() => game.Pad.SetButton(Buttons.A, true));
            Assert.True(game.Ended.Wait(TimeSpan.FromSeconds(30)), "The game loop still runs.");
            Assert.Null(game.RunError);
        }
    }
}
