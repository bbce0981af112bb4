using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MysticMayhem;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Game.Tests
{
    /// <summary>
    /// The one game of the test run (DisplayManager keeps static state), started as Program.Main
    /// starts it and run on its own thread, to which SDL and GL are bound. A last component runs
    /// the tests' steps on that thread, once per frame, after the screens and the pad.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        public Game1 Game;
        public VirtualGamePad Pad;
        public DisplayManager Display;
        public Exception RunError;
        public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();

        /// <summary>
        /// Each change of the top screen: its type name and the game time it came.
        /// </summary>
        public readonly List<KeyValuePair<string, TimeSpan>> TopHistory = new List<KeyValuePair<string, TimeSpan>>();

        private readonly ManualResetEventSlim started = new ManualResetEventSlim();
        private readonly ManualResetEventSlim stepDone = new ManualResetEventSlim();
        private volatile Func<bool> step;
        private Exception stepError;

        public GameHarness()
        {
            Environment.SetEnvironmentVariable("GAME_SAVE_DIR", SaveDir);
            new Thread(Run) { IsBackground = true, Name = "game" }.Start();
            started.Wait();
            if (RunError != null)
                ExceptionDispatchInfo.Capture(RunError).Throw();
        }

        private void Run()
        {
            try
            {
                // As Program.Main.
                using (Game1 game = new Game1())
                {
                    game.Components.Add(new VirtualGamePad(game));

                    Game = game;
                    Pad = game.Components.OfType<VirtualGamePad>().Single();
                    Display = game.Components.OfType<DisplayManager>().Single();
                    // One Update per frame, so a slow frame is not caught up by several Updates
                    // that all read the same pad state.
                    game.MaxElapsedTime = game.TargetElapsedTime;
                    game.Components.Add(new Driver(game, this));
                    started.Set();
                    game.Run();
                }
            }
            catch (Exception e)
            {
                RunError = e;
            }
            started.Set();
            Ended.Set();
        }

        private sealed class Driver : GameComponent
        {
            private readonly GameHarness harness;

            public Driver(Microsoft.Xna.Framework.Game game, GameHarness harness)
                : base(game)
            {
                this.harness = harness;
            }

            public override void Update(GameTime gameTime)
            {
                Screen[] screens = harness.Display.GetScreens();
                string top = screens.Length > 0 ? screens[screens.Length - 1].GetType().Name : "";
                lock (harness.TopHistory)
                {
                    if (harness.TopHistory.Count == 0 || harness.TopHistory[harness.TopHistory.Count - 1].Key != top)
                        harness.TopHistory.Add(new KeyValuePair<string, TimeSpan>(top, gameTime.TotalGameTime));
                }

                Func<bool> current = harness.step;
                if (current == null)
                    return;
                bool done;
                try
                {
                    done = current();
                }
                catch (Exception e)
                {
                    harness.stepError = e;
                    done = true;
                }
                if (done)
                {
                    harness.step = null;
                    harness.stepDone.Set();
                }
            }
        }

        /// <summary>
        /// Runs done on the game thread once a frame until it returns true.
        /// </summary>
        public void Until(string what, Func<bool> done, int frames = 900)
        {
            int frame = 0;
            stepError = null;
            stepDone.Reset();
            step = () =>
            {
                if (++frame > frames)
                    throw new TimeoutException("No " + what + " after " + frames + " frames.");
                return done();
            };
            if (WaitHandle.WaitAny(new[] { stepDone.WaitHandle, Ended.WaitHandle }, TimeSpan.FromSeconds(120)) != 0)
                throw new InvalidOperationException("The game did not run the step for " + what + ".", RunError);
            if (stepError != null)
                ExceptionDispatchInfo.Capture(stepError).Throw();
        }

        public T Read<T>(Func<T> read)
        {
            T value = default(T);
            Until("read", () => { value = read(); return true; });
            return value;
        }

        public void Do(Action action)
        {
            Until("action", () => { action(); return true; });
        }

        /// <summary>
        /// Holds a button on the controller stand-in until done, then lets it go and waits until
        /// the game reads it released.
        /// </summary>
        public void Press(Buttons button, string what, Func<bool> done)
        {
            Do(() => Pad.SetButton(button, true));
            Until(what, () =>
            {
                if (!done())
                    return false;
                Pad.SetButton(button, false);
                return true;
            });
            Until("release of " + button, () => GamePad.GetState(PlayerIndex.One).IsButtonUp(button));
        }

        /// <summary>
        /// A press the game reads for one frame only: shorter than any screen's response time.
        /// </summary>
        public void Tap(Buttons button)
        {
            int frame = 0;
            Until("tap", () =>
            {
                Pad.SetButton(button, ++frame == 1);
                return frame == 2;
            });
            Until("release of " + button, () => GamePad.GetState(PlayerIndex.One).IsButtonUp(button));
        }

        public Screen Top()
        {
            Screen[] screens = Display.GetScreens();
            return screens.Length > 0 ? screens[screens.Length - 1] : null;
        }

        public static T Private<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public void Dispose()
        {
            if (!Ended.IsSet)
            {
                Do(() => Game.Exit());
                Ended.Wait(TimeSpan.FromSeconds(30));
            }
            if (Directory.Exists(SaveDir))
                Directory.Delete(SaveDir, true);
        }
    }

    /// <summary>
    /// Runs a class's tests in the order they are written, since they share one running game.
    /// </summary>
    public class DeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(x => x.TestMethod.Method.ToRuntimeMethod().MetadataToken);
        }
    }
}
