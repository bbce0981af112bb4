/*
 * Drives the title screens of one running game, shared by every test through the GameHarness
 * fixture, with the tests run in the order they are declared so that each one carries on from the
 * state the one before left. The helpers build on each other: Title finds the one Menu screen,
 * Current reads its entry through game.Read, Select steps down the list until an entry is current,
 * and Open selects an entry and presses A until a screen of the wanted type is on top. Non-public
 * fields such as "highlight", "states" and "selectStates" are read by name through
 * GameHarness.Private. Most tests end back on the title list, where the next one expects to start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EasyStorage;
using MysticMayhem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start jobs, each done on the running game with the controller stand-in, one after the
    /// other: each test starts on the title list where the one before left it.
    /// </summary>
    [Collection("Game")]
    [TestCaseOrderer("Game.Tests.DeclarationOrder", "Game.Tests")]
    public partial class StartTests : IClassFixture<GameHarness>
    {
        /// <summary>
        /// xUnit makes one GameHarness for the class through IClassFixture, and the partial parts
        /// of StartTests share it, so anything a test changes in the game is still there for the
        /// next test.
        /// </summary>
        private readonly GameHarness game;

        public StartTests(GameHarness game)
        {
            this.game = game;
        }

        /// <summary>
        /// Single throws when the screens hold no Menu, or more than one, so every helper built on
        /// this needs exactly one Menu among the screens.
        /// </summary>
        private Menu Title()
        {
            return game.Display.GetScreens().OfType<Menu>().Single();
        }

        private MenuStates Current()
        {
            return game.Read(() => Title().GetCurrentState());
        }

        /// <summary>
        /// The read is not wrapped in game.Read here; callers such as J17 wrap it themselves, and
        /// J03 calls it inside its own game.Read.
        /// </summary>
        private int Highlight()
        {
            return GameHarness.Private<int>(Title(), "highlight");
        }

        /// <summary>
        /// Reads a named field of the static DisplayManager.AudioSystem; the tests use it for the
        /// "cues" dictionary and the "playing" list.
        /// </summary>
        private T Sound<T>(string field)
        {
            return GameHarness.Private<T>(DisplayManager.AudioSystem, field);
        }

        /// <summary>
        /// Presses down at most seven times, which is the length of the seven-entry list that J03
        /// checks, and stops as soon as the entry is current. With the wrap that J04 checks, every
        /// entry can be reached within six moves. For example, from OnePlayerGame to Options takes
        /// two presses: one to SurvivalMode, then one to Options.
        /// </summary>
        private void Select(MenuStates entry)
        {
            for (int i = 0; i < 7 && Current() != entry; i++)
            {
                // The state is captured before each press, so the press counts as done only once
                // the menu has moved off that state.
                MenuStates before = Current();
                game.Press(Buttons.DPadDown, "a move", () => Title().GetCurrentState() != before);
            }
            // Fails when seven moves never reach the entry.
            Assert.Equal(entry, Current());
        }

        private T Open<T>(MenuStates entry) where T : Screen
        {
            Select(entry);
            game.Press(Buttons.A, typeof(T).Name, () => game.Top() is T);
            // The top screen is read again after the press condition has held, so the cast to T
            // matches what was checked.
            return (T)game.Read(() => game.Top());
        }

        [Fact]
        public void J01J02_LoadingThenTheSplashForSixSecondsThenTheTitle()
        {
            // The steps seen so far are taken from TopHistory, which holds each screen name with
            // the time it came to the top.
            game.Until("title", () => game.Top() is Menu, 3000);
            List<KeyValuePair<string, TimeSpan>> history;
            // The history is copied under a lock on the list itself, so the assertions below work
            // on a snapshot that no later change can touch.
            lock (game.TopHistory)
                history = game.TopHistory.ToList();

            Assert.Equal(new[] { "Loading", "TextureLoading", "Initialize", "Loading", "Menu" }, history.Select(x => x.Key));
            // history[2] is Initialize and history[3] the second Loading, so their gap is how long
            // Initialize stayed on top: it must be between 6000 and 6100 ms.
            Assert.InRange((history[3].Value - history[2].Value).TotalMilliseconds, 6000, 6100);
            Assert.Equal(MenuStates.Start, Current());
        }

        [Fact]
        public void J03_StartBindsThePadSelectsTheSaveDeviceAndShowsTheTrialList()
        {
            // Start leaves "Press Start"; the save device is chosen later, so it is waited for
            // separately.
            game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
            game.Until("save device", () => Settings.HasSelectedDevice);

            // The pad that pressed Start is PlayerIndex.One, and it becomes the "hero" controller.
            Assert.Equal(PlayerIndex.One, Game1.ControllerMapping["hero"]);
            Assert.IsType<SharedSaveDevice>(Settings.SaveDevice);
            Assert.True(Settings.SaveDevice.IsReady);
            Assert.True(Directory.Exists(game.SaveDir));
            Assert.True(Guide.IsTrialMode);
            // selectStates[highlight] holds indices into states, and the text of each one gives
            // the visible list. For example, the index for "Exit" is the last one in the selected
            // row.
            string[] list = game.Read(() =>
            {
                MenuData[] states = GameHarness.Private<MenuData[]>(Title(), "states");
                return GameHarness.Private<List<int[]>>(Title(), "selectStates")[Highlight()].Select(i => states[i].StateText).ToArray();
            });
            Assert.Equal(new[] { "Adventure Mode", "Survival Mode", "Options", "Unlock Full Game", "Instructions", "Credits", "Exit" }, list);
        }

        [Fact]
        public void J04_UpAndDownMoveThePulsingHighlightAndBReturnsToPressStart()
        {
            // Starts from OnePlayerGame, where J03 leaves the list. Down goes to SurvivalMode, Up
            // comes back, Up again wraps to Exit, and Down wraps back to the top.
            game.Press(Buttons.DPadDown, "move down", () => Title().GetCurrentState() == MenuStates.SurvivalMode);
            Assert.True(game.Read(() => Sound<Dictionary<string, SoundEffect>>("cues").ContainsKey("click")));
            game.Press(Buttons.DPadUp, "move up", () => Title().GetCurrentState() == MenuStates.OnePlayerGame);
            game.Press(Buttons.DPadUp, "wrap to the end", () => Title().GetCurrentState() == MenuStates.Exit);
            game.Press(Buttons.DPadDown, "wrap to the top", () => Title().GetCurrentState() == MenuStates.OnePlayerGame);

            // The condition samples the menu's "scale" each time it is checked and returns true on
            // the 90th call. By then low and high span the pulse, which must swing by more than
            // 0.25.
            float low = float.MaxValue, high = float.MinValue;
            int frames = 0;
            game.Until("pulse", () =>
            {
                float scale = GameHarness.Private<float>(Title(), "scale");
                low = Math.Min(low, scale);
                high = Math.Max(high, scale);
                return ++frames == 90;
            });
            Assert.True(high - low > 0.25f, "scale " + low + " to " + high);

            // Choosing plays "chosen"; B on the level select comes back to the title list.
            game.Press(Buttons.A, "level select", () => game.Top() is LevelSelect);
            // Only the presence of a "chosen" key in the cue table is checked.
            Assert.True(game.Read(() => Sound<Dictionary<string, SoundEffect>>("cues").ContainsKey("chosen")));
            game.Press(Buttons.B, "title list", () => game.Top() is Menu);

            // B leaves the list for "Press Start", and Start brings it back, so the next test
            // finds the title list again.
            game.Press(Buttons.B, "Press Start", () => Title().GetCurrentState() == MenuStates.Start);
            game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
        }

        [Fact]
        public void J13_OptionsSetVolumesAndVibrationAndClearTheSavesOnlyOnA()
        {
            // Music begins at 5 here, so one press right sets 6 and MediaPlayer.Volume becomes
            // 0.6, which is MusicVolume divided by 10.
            OptionsMenu options = Open<OptionsMenu>(MenuStates.Options);

            game.Press(Buttons.DPadRight, "music up", () => Settings.MusicVolume == 6);
            Assert.Equal(0.6f, game.Read(() => MediaPlayer.Volume), 3);
            game.Press(Buttons.DPadLeft, "music down", () => Settings.MusicVolume == 5);
            Assert.Equal(0.5f, game.Read(() => MediaPlayer.Volume), 3);

            game.Press(Buttons.DPadDown, "effects row", () => options.GetCurrentState() == MenuStates.EffectVolume);
            // Effects begin at 10 here. One press left gives 9, which appears as 0.9 on the newest
            // instance in the audio system's "playing" list.
            game.Press(Buttons.DPadLeft, "effects down", () => Settings.EffectVolume == 9);
            Assert.Equal(0.9f, game.Read(() => Sound<List<SoundEffectInstance>>("playing").Last().Volume), 3);

            game.Press(Buttons.DPadDown, "vibration row", () => options.GetCurrentState() == MenuStates.ControllerVibrate);
            // On the vibration row, Right turns vibration off and Left turns it back on.
            game.Press(Buttons.DPadRight, "vibration off", () => !Settings.IsControllerVibrate);
            game.Press(Buttons.DPadLeft, "vibration on", () => Settings.IsControllerVibrate);

            // Both save files get known contents first, so the test can tell a clear from no
            // change.
            string levels = Path.Combine(game.SaveDir, Settings.containerName, Settings.fileName_leveldata);
            string survival = Path.Combine(game.SaveDir, Settings.containerName, Settings.fileName_survivaldata);
            // The container folder may not exist yet on this save device, so it is created before
            // the files are written.
            Directory.CreateDirectory(Path.GetDirectoryName(levels));
            File.WriteAllText(levels, "1,2\n");
            File.WriteAllText(survival, "3\n");

            game.Press(Buttons.DPadDown, "clear row", () => options.GetCurrentState() == MenuStates.ClearMem);
            // While the box is open the screens get no buttons; the press that answers it, on its
            // release, does not reach Options.
            game.Press(Buttons.A, "confirmation box", () => Guide.IsVisible);
            // Up held while the confirmation box is open must leave Options on ClearMem.
            HoldFrames(Buttons.DPadUp, 15);
            Assert.Equal(MenuStates.ClearMem, game.Read(() => options.GetCurrentState()));
            // B closes the box without deleting: the message says so, both files keep their
            // contents, and Options stays on top.
            HoldFrames(Buttons.B, 15);
            Assert.False(game.Read(() => Guide.IsVisible));
            Assert.Equal("No Changes Made...", GameHarness.Private<string>(options, "message"));
            Assert.Equal("1,2\n", File.ReadAllText(levels));
            Assert.Equal("3\n", File.ReadAllText(survival));
            Assert.Same(options, game.Read(() => game.Top()));

            // This time A confirms. Each file is cut down to a single line break, and Options
            // closes so that the title Menu is on top.
            game.Press(Buttons.A, "confirmation box", () => Guide.IsVisible);
            HoldFrames(Buttons.A, 15);
            Assert.Equal("Data Successfully Deleted...", GameHarness.Private<string>(options, "message"));
            Assert.Equal(Environment.NewLine, File.ReadAllText(levels));
            Assert.Equal(Environment.NewLine, File.ReadAllText(survival));
            Assert.IsType<Menu>(game.Read(() => game.Top()));

            // Options is opened again for each way of closing it: A on the Go Back row, then B.
            options = Open<OptionsMenu>(MenuStates.Options);
            game.Press(Buttons.DPadUp, "Go Back row", () => options.GetCurrentState() == MenuStates.Resume);
            game.Press(Buttons.A, "closed by Go Back", () => game.Top() is Menu);
            Open<OptionsMenu>(MenuStates.Options);
            game.Press(Buttons.B, "closed by B", () => game.Top() is Menu);
        }

        /// <summary>
        /// Pages start at 0, and X steps 1, 2, then wraps to 0, so a screen passes with exactly
        /// three pages. B then has to return to the title list.
        /// </summary>
        private void TurnPagesAndClose<T>(MenuStates entry) where T : Screen
        {
            T screen = Open<T>(entry);
            Assert.Equal(0, game.Read(() => GameHarness.Private<int>(screen, "page")));
            foreach (int page in new[] { 1, 2, 0 })
                game.Press(Buttons.X, "page " + (page + 1), () => GameHarness.Private<int>(screen, "page") == page);
            game.Press(Buttons.B, "title list", () => game.Top() is Menu);
        }

        [Fact]
        public void J14_InstructionsTurnThreePagesWithXAndCloseWithB()
        {
            TurnPagesAndClose<Instructions>(MenuStates.Instructions);
        }

        [Fact]
        public void J15_CreditsTurnThreePagesWithXAndCloseWithB()
        {
            TurnPagesAndClose<Credits>(MenuStates.Credits);
        }

        [Fact]
        public void J17_UnlockWithNobodySignedInAsksForSignIn()
        {
            // In trial mode with nobody signed in, A on Purchase opens the sign-in pane. The
            // highlight stays 8 both while the pane is open and after B closes it.
            Select(MenuStates.Purchase);
            game.Press(Buttons.A, "sign-in pane", () => Guide.IsVisible);
            Assert.Equal(8, game.Read(() => Highlight()));
            HoldFrames(Buttons.B, 15);
            Assert.False(game.Read(() => Guide.IsVisible));
            Assert.Equal(8, game.Read(() => Highlight()));

            // "I Have Signed In, Continue Unlock", but nobody is: the message again. B goes back
            // to the title list and, in the same frame, on to "Press Start".
            game.Press(Buttons.A, "sign-in message", () => Highlight() == 5);
            // Trial mode is still on after the attempt, and Start puts the title list back for the
            // next test.
            game.Press(Buttons.B, "Press Start", () => Title().GetCurrentState() == MenuStates.Start);
            Assert.True(Guide.IsTrialMode);
            game.Press(Buttons.Start, "title list", () => Title().GetCurrentState() != MenuStates.Start);
        }

        [Fact]
        public void J18_TheUnpluggedScreenShowsWhileThePadIsDetached()
        {
            // The pad is detached and attached inside game.Do. The unplugged screen must come to
            // the top and then leave the screen list entirely once the Menu is back.
            game.Do(() => game.Pad.Detach());
            game.Until("unplugged screen", () => game.Top() is ControllerUnplugged);
            game.Do(() => game.Pad.Attach());
            game.Until("title list", () => game.Top() is Menu);
            Assert.Empty(game.Read(() => game.Display.GetScreens().OfType<ControllerUnplugged>().ToArray()));
        }
    }
}
