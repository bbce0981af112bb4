/*
 * Checks level data from the content files and plays the adventure on one running game.
 * LevelDataTests read the map, model and boundaries files directly, with no game loop. The
 * StartTests part drives the shared game: buttons are set on game.Pad, game.Until waits until a
 * condition holds on the game's side, and game.Read and game.Do run lambdas there. Each test
 * relies on where the one before left the game: J05 starts level 1, J07J09 takes the key that J10
 * and J11J20 need, J11J20 starts level 2, and J12 ends on the title list.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MysticMayhem;
using MysticMayhem.Input;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Rules of the level data, read without a running game.
    /// </summary>
    [Collection("Game")]
    public class LevelDataTests
    {
        /// <summary>
        /// Column times 0.42 goes on X, and 2 minus row times 0.42 goes on Y, with Z always 0. For
        /// example, (25,3) gives (10.5, 0.74, 0).
        /// </summary>
        [Fact]
        public void MapCellsArePlacedOnThe042Grid()
        {
            Assert.Equal(new Vector3(0f, 2f, 0f), LevelReader.CellPosition(0, 0));
            Assert.Equal(new Vector3(0.42f * 4, 2f - 0.42f, 0f), LevelReader.CellPosition(4, 1));
            Assert.Equal(new Vector3(0.42f * 25, 2f - 0.42f * 3, 0f), LevelReader.CellPosition(25, 3));
        }

        [Fact]
        public void EveryTitleOfThe30LevelMapsHasAnObjectAndATextureRow()
        {
            string data = Path.Combine(AppContext.BaseDirectory, "Content", "LevelData");
            // The object title is the first column of Objects.csv, and the texture title is the
            // second column of Textures.csv.
            string[] objects = File.ReadAllLines(Path.Combine(data, "ModelData", "Objects.csv")).Select(l => l.Split(',')[0]).ToArray();
            string[] textures = File.ReadAllLines(Path.Combine(data, "ModelData", "Textures.csv")).Select(l => l.Split(',')[1]).ToArray();
            foreach (int level in Enumerable.Range(1, 30))
            {
                // Every cell of the level's map is taken as a title, with empty cells dropped and
                // each title counted once.
                string[] titles = File.ReadAllLines(Path.Combine(data, "Level" + level, "Map.csv")).SelectMany(l => l.Split(',')).Where(t => t != "").Distinct().ToArray();
                // Each of the 30 maps must place a hero cell.
                Assert.Contains("H", titles);
                // A door and its key, or the boss.
                Assert.True(titles.Contains("D") && titles.Contains("X") || titles.Contains("B1"), "Level " + level);
                // The boss appears exactly on levels 10, 20 and 30, and on no other level.
                Assert.Equal(level % 10 == 0, titles.Contains("B1"));
                // A title with no row in Objects.csv or Textures.csv fails here, before it could
                // fail at load time.
                Assert.All(titles, t => Assert.Contains(t, objects));
                Assert.All(titles, t => Assert.Contains(t, textures));
                Assert.True(File.Exists(Path.Combine(data, "Level" + level, "BackgroundMap.csv")));
            }
        }

        [Fact]
        public void WalkLimitsAreTheLastCellOfFourPartsWhateverFollowsIt()
        {
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "LimitsData"));
            // The file has one cell of four pipe-separated parts, followed by a trailing comma.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "LimitsData", "Boundaries.csv"), "1|2|3|4,\n");
            WalkBoundaries level = new WalkBoundaries(), survival = new WalkBoundaries();
            new LevelReader().ReadBoundaries(ref level, "LimitsData\\Boundaries.csv");
            new SurvivalLevelReader().ReadBoundaries(ref survival, "LimitsData\\Boundaries.csv");
            // The parts map in the order up, down, left, right.
            Assert.Equal(new WalkBoundaries { UpLimit = 1, DownLimit = 2, LeftLimit = 3, RightLimit = 4 }, level);
            // The survival reader must give the same limits from the same file.
            Assert.Equal(level, survival);
        }
    }

    /// <summary>
    /// The adventure jobs on the running game, driven through the controller stand-in: from the
    /// title list through level select and level 1 to a saved result, level 2 and the pause menu.
    /// They are part of StartTests, whose one game they share, and run after its tests in the
    /// order written here (this file is compiled after StartTests.cs).
    /// </summary>
    public partial class StartTests
    {
        /// <summary>
        /// The hero is read from the static LevelController.Player, so it always follows the
        /// current level, even after a restart creates a new controller.
        /// </summary>
        private static Hero Hero
        {
            get { return LevelController.Player; }
        }

        /// <summary>
        /// Holds a button until done, then lets it go and waits until the game reads it released.
        /// </summary>
        private void Hold(Buttons button, string what, Func<bool> done, int frames = 900)
        {
            // Waits at most frames frames (900 by default) for done, then lets go.
            game.Do(() => game.Pad.SetButton(button, true));
            game.Until(what, done, frames);
            game.Do(() => game.Pad.SetButton(button, false));
            // The wait ends only once the pad state reads the button up, so a later press or hold
            // starts from a released button.
            game.Until("release of " + button, () => GamePad.GetState(PlayerIndex.One).IsButtonUp(button));
        }

        private void HoldFrames(Buttons button, int frames)
        {
            int frame = 0;
            // The condition counts its own calls and turns true on the frames-th call, so the
            // button stays down for about that many checks.
            Hold(button, button + " held", () => ++frame >= frames);
        }

        private void WalkTo(float x, string what)
        {
            // The direction is fixed once, from the start position. For example, a hero at 1.68
            // walking to 2.6 holds DPadRight until X >= 2.6.
            Buttons direction = game.Read(() => Hero.Position.X) < x ? Buttons.DPadRight : Buttons.DPadLeft;
            Hold(direction, what, () => direction == Buttons.DPadRight ? Hero.Position.X >= x : Hero.Position.X <= x);
        }

        private void Settle()
        {
            // At rest means on the ground, neither resurrecting nor dead, and with zero velocity.
            // Positions read after this are not mid-fall.
            game.Until("hero at rest", () => Hero.IsOnGround && !Hero.IsResurrect && !Hero.IsDead && Hero.Data.Velocity == Vector3.Zero);
        }

        private LevelSelectData[] Levels()
        {
            // This is only meaningful while a LevelSelect is on top.
            return GameHarness.Private<LevelSelectData[]>(game.Top(), "levels");
        }

        [Fact]
        public void J05_LevelSelectTourSkipsOnALocksLevel2AndStartsLevel1()
        {
            // Start is pressed only on the press-start state; if an earlier test left the title
            // list open, the press is skipped.
            if (Current() == MenuStates.Start)
                game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
            Select(MenuStates.OnePlayerGame);
            game.Press(Buttons.A, "level select", () => game.Top() is LevelSelect);

            // The island tour runs only while HasSeenIsland is false, and the first A ends it.
            Assert.False(game.Read(() => Settings.HasSeenIsland));
            game.Press(Buttons.A, "end of the tour", () => Settings.HasSeenIsland);
            // After the tour, level 1 (index 0) is highlighted.
            Assert.Equal(0, game.Read(() => GameHarness.Private<int>(game.Top(), "highlight")));

            // Level 2 is locked until level 1 is completed: A there leaves level select on top.
            game.Until("end of the glide", () => !GameHarness.Private<bool>(game.Top(), "isChangingLocation"));
            game.Press(Buttons.DPadRight, "level 2", () => GameHarness.Private<int>(game.Top(), "highlight") == 1);
            Assert.False(game.Read(() => Levels()[0].isCompleted));
            // Level 1 is not completed yet, so holding A on level 2 for 15 frames must leave level
            // select on top.
            HoldFrames(Buttons.A, 15);
            game.Until("glide", () => !GameHarness.Private<bool>(game.Top(), "isChangingLocation"));
            Assert.IsType<LevelSelect>(game.Read(() => game.Top()));

            game.Press(Buttons.DPadLeft, "level 1", () => GameHarness.Private<int>(game.Top(), "highlight") == 0);
            game.Until("end of the glide", () => !GameHarness.Private<bool>(game.Top(), "isChangingLocation"));
            // Loading the level may take up to 1800 frames.
            Hold(Buttons.A, "level 1", () => game.Top() is LevelController, 1800);
            Assert.Equal(1, LevelController.Level);
        }

        [Fact]
        public void J07J09_Level1IsReadFromTheMapAndPlayedByKeys()
        {
            // The hero has to fall onto the ground row before positions are compared.
            Settle();
            // ReadMap: the hero starts in cell (4,1), his checkpoint, and falls onto the ground row.
            Assert.Equal(LevelReader.CellPosition(4, 1).X, game.Read(() => Hero.Position.X));
            Assert.Equal(LevelReader.CellPosition(4, 1), game.Read(() => DisplayManager.CheckPoint));
            Assert.Equal(LevelReader.CellPosition(2, 2), game.Read(() => DisplayManager.DoorLocation));
            Assert.Equal(LevelReader.CellPosition(21, 2), game.Read(() => DisplayManager.KeyLocation));
            // 300 is two coins at 100 each plus the enemy's 100, which are the amounts the later
            // steps collect.
            Assert.Equal(300, game.Read(() => DisplayManager.TotalPossiblePoints));
            Assert.False(game.Read(() => DisplayManager.Models.ContainsKey("KEY FOUND")));

            // The door without the key warns.
            WalkTo(1.0f, "door");
            // The door is at cell (2,2), X 0.84, so stopping at X <= 1.0 puts the hero against it.
            game.Until("warning", () => Hero.WarningOutput == "You Need a Key to Continue");
            Assert.False(game.Read(() => Hero.IsComplete));
            Settle();

            // A jump rises; held longer, A lifts the hero higher.
            float ground = game.Read(() => Hero.Position.Y);
            // The tap releases A after 4 frames and the long jump after 30. The tap's peak must be
            // at least 0.1 above the ground and 0.1 below the long jump's peak.
            float tap = Jump(4), held = Jump(30);
            Assert.InRange(tap, ground + 0.1f, held - 0.1f);

            // The heart gives 10 health, each coin its 100 points.
            float health = game.Read(() => Hero.Data.Health);
            WalkTo(2.6f, "heart");
            // The heart lies between the start and X 2.6.
            Assert.Equal(health + 10, game.Read(() => Hero.Data.Health));
            WalkTo(4.3f, "coins");
            // Two coins by X 4.3 give 200.
            Assert.Equal(200, game.Read(() => DisplayManager.LevelScore));

            // X shoots; two shots kill the enemy for 100 more.
            Settle();
            // Up to 8 shots are fired, stopping as soon as the enemy's 100 brings the score to
            // 300.
            for (int i = 0; i < 8 && game.Read(() => DisplayManager.LevelScore) < 300; i++)
            {
                game.Press(Buttons.X, "a shot", () => Hero.Data.IsShooting);
                game.Until("shot over", () => !Hero.Data.IsShooting, 200);
            }
            Assert.Equal(300, game.Read(() => DisplayManager.LevelScore));
            Assert.True(game.Read(() => DisplayManager.BadGuys.Values.All(b => b.IsDead || b.IsFinallyDead)));

            // The key: "KEY FOUND", and the HUD's key count.
            WalkTo(8.9f, "key");
            // The key at cell (21,2), X 8.82, is reached by walking to 8.9. Picking it up moves
            // the checkpoint to cell (18,2).
            Assert.Single(game.Read(() => DisplayManager.Keys.ToArray()));
            Assert.True(game.Read(() => DisplayManager.Models.ContainsKey("KEY FOUND")));
            Assert.Equal(LevelReader.CellPosition(18, 2), game.Read(() => DisplayManager.CheckPoint));

            // HUD: deaths, hearts (health / 10), score and the camera mode, which RT cycles.
            Assert.Equal(0, game.Read(() => DisplayManager.DeathMapping["hero"]));
            // One RT press moves the camera from Side to Slow.
            Assert.Equal(CameraType.Side, game.Read(() => DisplayManager.CameraType));
            game.Press(Buttons.RightTrigger, "camera mode", () => DisplayManager.CameraType != CameraType.Side);
            Assert.Equal(CameraType.Slow, game.Read(() => DisplayManager.CameraType));
        }

        /// <summary>
        /// Returns the highest Y the hero reaches between pressing A and landing again.
        /// </summary>
        private float Jump(int heldFrames)
        {
            Settle();
            float top = game.Read(() => Hero.Position.Y);
            int frame = 0;
            // A goes down here and is let go inside the condition on the heldFrames-th check. The
            // landing counts only after the release.
            game.Do(() => game.Pad.SetButton(Buttons.A, true));
            game.Until("landing", () =>
            {
                if (++frame == heldFrames)
                    game.Pad.SetButton(Buttons.A, false);
                top = Math.Max(top, Hero.Position.Y);
                return frame > heldFrames && Hero.IsOnGround;
            });
            return top;
        }

        [Fact]
        public void J19_ShotsRumbleOnlyWhileVibrationIsOn()
        {
            // Vibration is tried first off, then on. Each pass waits for the previous shot to end,
            // so the X press starts a new shot.
            foreach (bool on in new[] { false, true })
            {
                game.Do(() => Settings.IsControllerVibrate = on);
                game.Until("shot over", () => !Hero.Data.IsShooting, 200);
                game.Press(Buttons.X, "a shot", () => Hero.Data.IsShooting);
                // The hero's rumble object must copy the setting at the moment of the shot.
                object rumble = game.Read(() => GameHarness.Private<Rumble>(Hero, "rumbleObject"));
                Assert.Equal(on, GameHarness.Private<bool>(rumble, "enableRumble"));
            }
        }

        [Fact]
        public void J10_LavaKillsAndTheHeroComesBackAtTheCheckpoint()
        {
            // The camera turn started by RT in J07J09 has to finish before walking.
            game.Until("camera", () => !DisplayManager.IsChangingView);
            // From the checkpoint, walking right leads into the lava.
            Hold(Buttons.DPadRight, "death in the lava", () => Hero.IsDead);
            game.Until("respawn", () => !Hero.IsDead, 600);
            Assert.Equal(1, game.Read(() => DisplayManager.DeathMapping["hero"]));
            // The respawn puts the hero at the checkpoint from the key pickup, X 7.56, with full
            // health.
            Assert.Equal(LevelReader.CellPosition(18, 2).X, game.Read(() => Hero.Position.X));
            Assert.Equal(100, game.Read(() => Hero.Data.Health));
            // The Slow mode set earlier is back to Side after the respawn.
            Assert.Equal(CameraType.Side, game.Read(() => DisplayManager.CameraType));
        }

        [Fact]
        public void J11J20_TheDoorWithTheKeyEndsTheLevelAndTheResultIsSavedAndShown()
        {
            Settle();
            // From the checkpoint, the door lies to the left, and the key is already held.
            Hold(Buttons.DPadLeft, "level complete", () => Hero.IsComplete);

            // The tally counts up to level score - 100 per death + 25 per 10 health.
            decimal total = game.Read(() => DisplayManager.LevelScore - 100 * DisplayManager.DeathMapping["hero"] + 25 * (int)(Hero.Data.Health / 10));
            Assert.Equal(300 - 100 + 250, total);
            // The result screen draws slowly in software GL: up to 500 ms of game time per drawn
            // frame lets its 6 s intro pass quickly; the tally still steps once per drawn frame.
            game.Do(() => game.Game.MaxElapsedTime = TimeSpan.FromMilliseconds(500));
            // The tally is first seen part way (above 0, below 450), then at its end. Afterwards
            // MaxElapsedTime goes back to one target frame.
            game.Until("tally", () => DisplayManager.OverallScore["hero"] > 0 && DisplayManager.OverallScore["hero"] < total, 3000);
            game.Until("tally end", () => DisplayManager.OverallScore["hero"] == total, 3000);
            game.Do(() => game.Game.MaxElapsedTime = game.Game.TargetElapsedTime);
            object hud = game.Read(() => GameHarness.Private<object>(game.Top(), "Hud"));
            // 450 / 300 * 100 = 150, which gives grade A+.
            float rank = (float)total / 300 * 100;
            Assert.Equal(rank, GameHarness.Private<float>(hud, "_rank"));
            Assert.Equal(rank >= 100 ? "A+" : rank >= 90 ? "A" : "B", GameHarness.Private<string>(hud, "_gradeValue"));

            // The saved line: date|level|rating|percent|score.
            string[] line = File.ReadAllLines(Path.Combine(game.SaveDir, Settings.containerName, Settings.fileName_leveldata)).Single().Split('|');
            // After the date come the level (1), the grade, the rounded percent (150) and the
            // total (450).
            Assert.Equal(new[] { "1", GameHarness.Private<string>(hud, "_gradeValue"), Math.Round(rank).ToString(), total.ToString() }, line.Skip(1));
            // The time of day on a 24-hour clock: an evening result is not saved as morning.
            Assert.InRange(DateTime.Parse(line[0], Settings.Culture.DateTimeFormat), DateTime.Now.AddMinutes(-10), DateTime.Now);

            // A goes back to a new level select, which reads the line back (as after a restart).
            Hold(Buttons.A, "level select", () => game.Top() is LevelSelect, 1800);
            // The new level select has to parse the saved line back into level 1's data.
            LevelSelectData first = game.Read(() => Levels()[0]);
            Assert.True(first.isCompleted);
            Assert.Equal(total, first.levelScore);
            Assert.Equal((float)Math.Round(rank), first.scorePercent);
            Assert.Equal(line[2], first.rating);
            Assert.Equal(DateTime.Parse(line[0], Settings.Culture.DateTimeFormat), first.scoreDate);
            // With level 1 completed, level 2 (index 1) is highlighted.
            Assert.Equal(1, game.Read(() => GameHarness.Private<int>(game.Top(), "highlight")));

            // A is held only after the glide ends and StaticTimer passes 500 ms.
            game.Until("end of the glide", () => !GameHarness.Private<bool>(game.Top(), "isChangingLocation") && GameHarness.Private<TimeSpan>(game.Top(), "StaticTimer") > TimeSpan.FromMilliseconds(500));
            Hold(Buttons.A, "level 2", () => game.Top() is LevelController, 1800);
            Assert.Equal(2, LevelController.Level);
        }

        [Fact]
        public void J10_OnLevel2TheEnemyTakesTheLastHealthAndTheHeroComesBackAtTheStart()
        {
            Settle();
            // A shooter killed with its shot ready stays dead and fires no more when the hero is
            // near (one beside the hero, that only the test updates).
            game.Do(() =>
            {
                // This shooter is made at the hero's position with a fresh ID from MaxID. It is
                // dead but ready to shoot, and one Update must neither revive it nor add a
                // projectile with its ID.
                ShooterBadGuy shooter = new ShooterBadGuy();
                shooter.InitializeData(Hero.Position, ++LevelController.MaxID, 1f, "E");
                shooter.Data.CanShoot = true;
                shooter.Data.IsDead = true;
                shooter.SetState(AniState.Dead);
                shooter.Update(new GameTime(), null, true);
                Assert.Equal(AniState.Dead, shooter.Data.CurrentState);
                Assert.DoesNotContain(DisplayManager.ProjectileItems.Childs, p => p != null && p.ShooterID == shooter.Data.ID);
            });
            WalkTo(4.3f, "coins");
            // At 10 health, one enemy hit is enough to kill the hero.
            game.Do(() => Hero.Data.Health = 10);
            Hold(Buttons.DPadRight, "death by the enemy", () => Hero.IsDead);
            // The hero dies between the coins at 4.3 and X 7, where the enemy is.
            Assert.InRange(game.Read(() => Hero.Position.X), 4.3f, 7f);
            game.Until("respawn", () => !Hero.IsDead, 600);
            // The death count restarts with the level: it reads 1 on level 2 after level 1's
            // death.
            Assert.Equal(1, game.Read(() => DisplayManager.DeathMapping["hero"]));
            // No checkpoint was passed on level 2, so the hero comes back at the start cell (4,1).
            Assert.Equal(LevelReader.CellPosition(4, 1).X, game.Read(() => Hero.Position.X));
        }

        [Fact]
        public void J12_StartPausesWithResumeRestartOptionsInstructionsCreditsAndQuit()
        {
            Settle();
            game.Press(Buttons.Start, "pause", () => game.Top() is Menu);
            // The pause menu opens with Resume selected.
            Assert.Equal(MenuStates.Resume, Current());
            game.Press(Buttons.A, "resume", () => game.Top() is LevelController);

            game.Press(Buttons.Start, "pause", () => game.Top() is Menu);
            // Options, Instructions and Credits each open on A, and B returns to the pause menu.
            Select(MenuStates.Options);
            game.Press(Buttons.A, "options", () => game.Top() is OptionsMenu);
            game.Press(Buttons.B, "back", () => game.Top() is Menu);
            Select(MenuStates.Instructions);
            game.Press(Buttons.A, "instructions", () => game.Top() is Instructions);
            game.Press(Buttons.B, "back", () => game.Top() is Menu);
            Select(MenuStates.Credits);
            game.Press(Buttons.A, "credits", () => game.Top() is Credits);
            game.Press(Buttons.B, "back", () => game.Top() is Menu);

            // The running controller is kept so a restart is recognised as a different instance on
            // top.
            LevelController before = game.Read(() => game.Display.GetScreens().OfType<LevelController>().Single());
            Select(MenuStates.RestartLevel);
            Hold(Buttons.A, "restarted level", () => game.Top() is LevelController && game.Top() != before, 1800);

            Settle();
            game.Press(Buttons.Start, "pause", () => game.Top() is Menu);
            Select(MenuStates.AreYouSure);
            // The first A asks for confirmation, and the second A leaves to the press-start menu
            // with no level left running.
            game.Press(Buttons.A, "are you sure", () => Title().GetCurrentState() == MenuStates.QuitCurrentGame);
            game.Press(Buttons.A, "press start", () => game.Top() is Menu && Title().GetCurrentState() == MenuStates.Start);
            Assert.Empty(game.Read(() => game.Display.GetScreens().OfType<LevelController>().ToArray()));
            // This leaves the title list open for the tests that follow.
            game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
        }
    }
}
