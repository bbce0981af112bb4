/*
 * Plays one survival level through the StartTests game, one job after another. Each job picks up
 * the level, score and save state the job before left: J16a enters, J16b to J16e move the hero
 * onto items and hazards, J16f checks the result screen and starts a new run, and J16g and J16h
 * pause, quit and re-enter. Runner always reads the current SurvivalLevelController.Player. Revive
 * puts that hero back at a position through HeroInit, Kill revives the hero next to a hazard and
 * waits for death, and First picks the leftmost live item with a given title. The last job leaves
 * a single screen with the title list showing.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MysticMayhem;
using MysticMayhem.Objects;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Survival mode (jobs J16, J20, J21) on the running game, one step after the other: each test
    /// goes on from where the one before left the game. They are part of StartTests, whose one game
    /// they share, and run after its tests and before the adventure ones (this file is compiled
    /// between StartTests.cs and TitleToSavedResultTests.cs); they end on the title list.
    /// </summary>
    public partial class StartTests
    {
        /// <summary>
        /// Runner is read anew on each use, so it follows whatever SurvivalLevelController.Player
        /// holds at that moment, including after a new run.
        /// </summary>
        private static SurvivalHero Runner
        {
            get { return SurvivalLevelController.Player; }
        }

        private Menu TopMenu()
        {
            // The as-cast gives null when the top screen is not a Menu; the callers use it only in
            // conditions and reads where a Menu should be on top.
            return game.Top() as Menu;
        }

        private string SavedHighScore()
        {
            // Reads the survival save file straight from the harness save folder. Trim drops the
            // trailing line break, so "123456\n" becomes "123456".
            return File.ReadAllText(Path.Combine(game.SaveDir, Settings.containerName, Settings.fileName_survivaldata)).Trim();
        }

        /// <summary>
        /// From the title (or "Press Start") into survival mode, until the intro has played.
        /// </summary>
        private SurvivalLevelController Enter()
        {
            // Works whether the title shows "Press Start" or the list. Start is pressed only in
            // the first case, and then the save device is awaited before the list is walked.
            game.Until("title", () => game.Top() is Menu, 3000);
            if (game.Read(() => TopMenu().GetCurrentState()) == MenuStates.Start)
                game.Press(Buttons.Start, "title list", () => TopMenu().GetCurrentState() != MenuStates.Start);
            game.Until("save device", () => Settings.HasSelectedDevice);
            // This is the same bounded walk as Select, up to seven moves, but it reads the menu
            // through TopMenu.
            for (int i = 0; i < 7 && game.Read(() => TopMenu().GetCurrentState()) != MenuStates.SurvivalMode; i++)
            {
                MenuStates before = game.Read(() => TopMenu().GetCurrentState());
                game.Press(Buttons.DPadDown, "a move", () => TopMenu().GetCurrentState() != before);
            }
            game.Press(Buttons.A, "survival", () => game.Top() is SurvivalLevelController);
            // The returned level is the one whose intro has played, read only after that wait.
            game.Until("intro", () => SurvivalLevelController.HasIntroPlayed, 600);
            return (SurvivalLevelController)game.Read(() => game.Top());
        }

        private IGameObject3D First(System.Collections.Generic.Dictionary<int, IGameObject3D> items, string title)
        {
            // Only items that are not finally dead count, and the one with the smallest X wins.
            // First throws when there is no such item.
            return game.Read(() => items.Values.Where(x => x.Title == title && !x.IsFinallyDead).OrderBy(x => x.Position.X).First());
        }

        /// <summary>
        /// Brings the hero back to life at a place, as at the start of a run.
        /// </summary>
        private void Revive(Vector3 position)
        {
            // HeroInit gets the hero's own ID and the title "H", so the same hero comes back to
            // life rather than a new one.
            game.Do(() => Runner.HeroInit(position, Runner.ID, "H"));
        }

        private void Kill(IGameObject3D hazard, Vector3 offset)
        {
            // The hero reappears at the hazard's position plus the offset, and must die within 60.
            // In J16d the offset is 0.41 above spikes and lava, and zero on a saw.
            Revive(hazard.Position + offset);
            game.Until(hazard.Title + " kills", () => Runner.IsDead, 60);
        }

        [Fact]
        public void J16a_TheMapIsReadReadySetGoSlidesInTheHeroRunsRightAndAFliesUp()
        {
            // The title list is already showing after the earlier tests, so Select and A are
            // enough here, without Enter.
            Select(MenuStates.SurvivalMode);
            game.Press(Buttons.A, "survival", () => game.Top() is SurvivalLevelController);
            SurvivalLevelController level = (SurvivalLevelController)game.Read(() => game.Top());

            // The map: the hero on cell (3, 10), tiles, pick-ups and moving items in their trees.
            Assert.Equal(new Vector3(0.42f * 3, 2f - 0.42f * 10, 0f), game.Read(() => Runner.Data.StartPosition));
            Assert.Equal(new[] { "LV", "P", "SP" }, game.Read(() => DisplayManager.GameItems.Values.Select(x => x.Title).Distinct().OrderBy(x => x).ToArray()));
            Assert.Equal(new[] { "C", "PT" }, game.Read(() => DisplayManager.PowerUpItems.Values.Select(x => x.Title).Distinct().OrderBy(x => x).ToArray()));
            Assert.Equal(new[] { "FIN", "SA", "WI" }, game.Read(() => DisplayManager.MovingGameItems.Values.Select(x => x.Title).Distinct().OrderBy(x => x).ToArray()));
            // The collision tree holds exactly one entry per item across the three item
            // dictionaries, and the light tree holds exactly one element.
            int items = game.Read(() => DisplayManager.GameItems.Count + DisplayManager.PowerUpItems.Count + DisplayManager.MovingGameItems.Count);
            Assert.Equal(items, game.Read(() => SurvivalLevelController.CollisionTree.Count()));
            Assert.Single(game.Read(() => SurvivalLevelController.LightTree.ToArray()));

            // "Ready" slides in while the hero waits; then he runs right by himself.
            Vector3 readyStart = game.Read(() => GameHarness.Private<GameObject3D>(level, "_readyDisplay").Position);
            // "Ready" has to move more than 5 right of where it began. During that time the hero
            // is still on his start X.
            game.Until("ready slides", () => GameHarness.Private<GameObject3D>(level, "_readyDisplay").Position.X > readyStart.X + 5);
            Vector3 start = game.Read(() => Runner.Position);
            Assert.Equal(start.X, game.Read(() => Runner.Data.StartPosition.X));
            game.Until("intro", () => SurvivalLevelController.HasIntroPlayed, 600);
            // After the intro, the hero must gain 0.5 in X within 120 without any input.
            game.Until("runs right", () => Runner.Position.X > start.X + 0.5, 120);

            // Holding A flies up, letting go drops.
            float y = game.Read(() => Runner.Position.Y);
            // SetButton holds A down rather than tapping it. The hero must rise 0.3, then after
            // release fall 0.2 below the highest point read.
            game.Do(() => game.Pad.SetButton(Buttons.A, true));
            game.Until("flies up", () => Runner.Position.Y > y + 0.3, 60);
            game.Do(() => game.Pad.SetButton(Buttons.A, false));
            float top = game.Read(() => Runner.Position.Y);
            game.Until("drops", () => Runner.Position.Y < top - 0.2, 60);
        }

        [Fact]
        public void J16b_CoinsAndPointsAddToTheScore()
        {
            // For each title in turn, the hero is put on the leftmost live item and the item must
            // be taken. Each pick-up adds exactly 100 to the score.
            foreach (string title in new[] { "C", "PT" })
            {
                IGameObject3D item = First(DisplayManager.PowerUpItems, title);
                decimal before = DisplayManager.CurrentSurvivalScore;
                game.Do(() => Runner.Position = item.Position);
                game.Until(title + " taken", () => item.IsFinallyDead, 30);
                Assert.Equal(before + 100, DisplayManager.CurrentSurvivalScore);
            }
        }

        [Fact]
        public void J16c_WindFlipsGravityUpThenDownAndOnlyOnceATouch()
        {
            // Wind items are grouped by X with one kept per group, so walls[0] and walls[1] are
            // the two leftmost wind columns.
            IGameObject3D[] walls = game.Read(() => DisplayManager.MovingGameItems.Values.Where(x => x.Title == "WI").GroupBy(x => x.Position.X).OrderBy(x => x.Key).Select(x => x.First()).ToArray());
            Assert.Equal(GravityMode.Down, DisplayManager.GravityMode);
            game.Do(() => Runner.Position = walls[0].Position);
            game.Until("gravity up", () => DisplayManager.GravityMode == GravityMode.Up, 30);
            Assert.True(SurvivalLevelController.IsChangingGravity);

            // Still in the wind: no flip back while the change lasts (one second).
            game.Until("a while in the wind", () => { Runner.Position = walls[0].Position; return SurvivalLevelController.ChangeGravityCounter > TimeSpan.FromSeconds(0.5); });
            Assert.Equal(GravityMode.Up, DisplayManager.GravityMode);
            game.Until("change over", () => !SurvivalLevelController.IsChangingGravity, 90);

            // Once the change is over, the second column flips gravity back to Down.
            game.Do(() => Runner.Position = walls[1].Position);
            game.Until("gravity down", () => DisplayManager.GravityMode == GravityMode.Down, 30);
        }

        [Fact]
        public void J16d_SawsSpikesAndLavaKill()
        {
            // onTop is 0.21 + 0.2 = 0.41, the same offset J16g and J16h write as a literal.
            float onTop = 0.21f + 0.2f;
            Kill(First(DisplayManager.GameItems, "SP"), new Vector3(0, onTop, 0));
            // Only lava below Y = 0 is considered. The filtered pairs are rebuilt into a
            // dictionary so that First can take them.
            Kill(First(DisplayManager.GameItems.Where(x => x.Value.Position.Y < 0).ToDictionary(x => x.Key, x => x.Value), "LV"), new Vector3(0, onTop, 0));
            Kill(First(DisplayManager.MovingGameItems, "SA"), Vector3.Zero);
            Assert.False(game.Read(() => Runner.IsComplete));
        }

        [Fact]
        public void J16e_TheFinishEndsTheRunWithAFiftyThousandBonusOnce()
        {
            // Reviving the hero on the leftmost finish must complete the run within 30 and add
            // 50000. The score is then checked again after more than a second at the finish, to
            // show the bonus is added only once.
            decimal before = DisplayManager.CurrentSurvivalScore;
            Revive(First(DisplayManager.MovingGameItems, "FIN").Position);
            game.Until("finish", () => Runner.IsComplete, 30);
            Assert.Equal(before + 50000, DisplayManager.CurrentSurvivalScore);
            // At the finish the hero is finally dead, with TempY set to 1.
            Assert.True(game.Read(() => Runner.IsFinallyDead && Runner.TempY == 1f));
            game.Until("frames at the finish", () => Runner.Data.DeadCounter > TimeSpan.FromSeconds(1));
            Assert.Equal(before + 50000, DisplayManager.CurrentSurvivalScore);
        }

        [Fact]
        public void J16f_TheResultShowsANewHighScoreSavesItAndAfterFiveSecondsATriesAgain()
        {
            SurvivalLevelController level = (SurvivalLevelController)game.Read(() => game.Top());
            decimal score = DisplayManager.CurrentSurvivalScore;
            // The result screen counts as shown when the hero has a queued reset and the save has
            // been written.
            game.Until("result screen", () => Runner.QueueReset && Settings.IsSaved, 600);
            HUD hud = SurvivalLevelController.Hud;
            Assert.Equal(score, GameHarness.Private<decimal>(hud, "_tempSurvivalScore"));
            // The run beat the stored high score, so the HUD marks it as savable, and the file
            // holds the score formatted with Settings.Culture.
            Assert.True(hud._isSavable, "NEW HIGH SCORE!!");
            Assert.Equal(score.ToString(Settings.Culture), SavedHighScore());

            // A does nothing before five seconds.
            game.Tap(Buttons.A);
            // The same level stays on top, so A before five seconds has no effect.
            Assert.Same(level, game.Read(() => game.Top()));
            game.Until("five seconds", () => SurvivalLevelController.FinishCounter >= TimeSpan.FromSeconds(5.5), 600);

            // The next run reads the high score from the save device, as after a restart: one
            // written there before (here by the test) is the one it shows.
            File.WriteAllText(Path.Combine(game.SaveDir, Settings.containerName, Settings.fileName_survivaldata), "123456\n");
            // The new run is a different SurvivalLevelController. It shows the 123456 just written
            // as its high score and starts from a score of 0.
            game.Press(Buttons.A, "new run", () => game.Top() is SurvivalLevelController && game.Top() != level);
            Assert.Equal(123456m, DisplayManager.SurvivalScore);
            Assert.Equal(0, DisplayManager.CurrentSurvivalScore);
        }

        [Fact]
        public void J16g_StartPausesAWorseRunKeepsTheHighScoreAndBOpensTheMenu()
        {
            // This is the new run from J16f. After its intro, Start pauses it into a Menu whose
            // first two entries are "Resume Game" and "Quit Current Game".
            game.Until("intro", () => SurvivalLevelController.HasIntroPlayed, 600);
            game.Press(Buttons.Start, "pause", () => game.Top() is Menu);
            string[] list = game.Read(() =>
            {
                MenuData[] states = GameHarness.Private<MenuData[]>(TopMenu(), "states");
                return GameHarness.Private<System.Collections.Generic.List<int[]>>(TopMenu(), "selectStates")[GameHarness.Private<int>(TopMenu(), "highlight")].Select(i => states[i].StateText).ToArray();
            });
            Assert.Equal(new[] { "Resume Game", "Quit Current Game", "Options", "Unlock Full Game", "Instructions", "Credits", "Exit" }, list);
            // B on "Are You Sure?" goes back to this list.
            game.Press(Buttons.DPadDown, "Quit Current Game", () => TopMenu().GetCurrentState() == MenuStates.AreYouSure);
            game.Press(Buttons.A, "Are You Sure?", () => TopMenu().GetCurrentState() == MenuStates.QuitCurrentGame);
            game.Press(Buttons.B, "the list again", () => TopMenu().GetCurrentState() != MenuStates.QuitCurrentGame);
            // After B, the highlight is back at 9 and A resumes the same level.
            Assert.Equal(9, game.Read(() => GameHarness.Private<int>(TopMenu(), "highlight")));
            game.Press(Buttons.A, "resume", () => game.Top() is SurvivalLevelController);

            // The saved high is 123456 from J16f, and a run that ends on the first spike scores
            // less than that. So the HUD is not savable and the file keeps its old value.
            string high = SavedHighScore();
            Kill(First(DisplayManager.GameItems, "SP"), new Vector3(0, 0.41f, 0));
            game.Until("result screen", () => Runner.QueueReset && Settings.IsSaved, 600);
            Assert.False(SurvivalLevelController.Hud._isSavable, "FAIL!!");
            Assert.Equal(high, SavedHighScore());

            // FinishCounter is set past five seconds directly, rather than waited for. B then
            // leads to a Menu showing "Press Start".
            game.Do(() => SurvivalLevelController.FinishCounter = TimeSpan.FromSeconds(5.5));
            game.Press(Buttons.B, "menu", () => game.Top() is Menu);
            Assert.Equal(MenuStates.Start, game.Read(() => TopMenu().GetCurrentState()));
        }

        [Fact]
        public void J16h_InTrialXWithNobodySignedInShowsThePermissionError()
        {
            // Enter starts from "Press Start", which J16g left.
            Enter();
            Kill(First(DisplayManager.GameItems, "SP"), new Vector3(0, 0.41f, 0));
            game.Until("result screen", () => Runner.QueueReset && Settings.IsSaved, 600);
            game.Do(() => SurvivalLevelController.FinishCounter = TimeSpan.FromSeconds(5.5));
            // In trial mode with nobody signed in, X opens a Menu with highlight 5, the same value
            // J17 reaches after its sign-in message. No survival level is left among the screens.
            game.Press(Buttons.X, "permission error", () => game.Top() is Menu);
            Assert.Equal(5, game.Read(() => GameHarness.Private<int>(TopMenu(), "highlight")));
            Assert.Empty(game.Read(() => game.Display.GetScreens().OfType<SurvivalLevelController>().ToArray()));

            // B then Start brings back the title list, with the Menu as the only screen, which is
            // how the tests that follow expect to find the game.
            game.Press(Buttons.B, "Press Start", () => TopMenu().GetCurrentState() == MenuStates.Start);
            game.Press(Buttons.Start, "title list", () => TopMenu().GetCurrentState() != MenuStates.Start);
            Assert.Single(game.Read(() => game.Display.GetScreens()));
        }
    }
}
