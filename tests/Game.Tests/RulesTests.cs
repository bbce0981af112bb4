/*
 * Checks, without starting the game, the input latching of InputSettings and
 * InputSettingsSurvival, area queries on QuadTree, CSV rows read into ModelSettings, box overlap
 * depth, two enemy move actions, the camera frustum and the Settings type checks. Each test builds
 * its inputs directly and asserts on the results. The three input tests share the static
 * InputSettings state, so each begins with Initialize and a released step. The class is in the
 * "Game" collection, so xUnit does not run it alongside the other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MysticMayhem;
using MysticMayhem.Input;
using MysticMayhem.Misc;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.Objects;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rules the jobs rest on, each without a running game.
    /// </summary>
    [Collection("Game")]
    public class RulesTests
    {
        /// <summary>
        /// Every step counts as 16 ms. Against the 20 ms response time used below, one held frame
        /// is too short, and two (32 ms) are enough.
        /// </summary>
        private static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

        /// <summary>
        /// ORs the given buttons into one flag value; with no arguments the seed 0 leaves nothing
        /// held.
        /// </summary>
        private static GamePadState Pad(params Buttons[] held)
        {
            return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(held.Aggregate((Buttons)0, (a, b) => a | b)), new GamePadDPad());
        }

        /// <summary>
        /// One frame: CheckInput takes the pad with Frame's 16 ms, then FromInput reports what the
        /// same pad yields, with no keys down.
        /// </summary>
        private static ButtonMap Step(GamePadState pad)
        {
            InputSettings.CheckInput(pad, new KeyboardState(), Frame);
            return InputSettings.FromInput(pad, new KeyboardState());
        }

        [Fact]
        public void HeldPadButtonFiresOnceAfterTheResponseTime()
        {
            InputSettings.Initialize(20f);
            // A released frame first, so nothing held by an earlier test counts towards this one.
            Step(Pad());

            // 16 ms held is under the 20 ms limit; 32 ms fires; holding on does not fire again.
            Assert.Equal(ButtonMap.None, Step(Pad(Buttons.A)));
            Assert.Equal(ButtonMap.A, Step(Pad(Buttons.A)));
            Assert.Equal(ButtonMap.None, Step(Pad(Buttons.A)));

            // Releasing unlatches it, and a new hold fires again.
            Step(Pad());
            // The first frame of the new hold gives 16 ms, so only the second frame, at 32 ms, is
            // expected to fire.
            Step(Pad(Buttons.A));
            Assert.Equal(ButtonMap.A, Step(Pad(Buttons.A)));
            // Ends with A released, so later tests do not start with it held.
            Step(Pad());
        }

        [Fact]
        public void DirectionsNeedNoLatchButAnActionButtonReplacesThem()
        {
            InputSettings.Initialize(20f);
            Step(Pad());
            // Directions report on the first held frame, with no 20 ms wait, and two of them
            // combine into one flag value.
            Assert.Equal(ButtonMap.Left | ButtonMap.Up, Step(Pad(Buttons.DPadLeft, Buttons.DPadUp)));
            // X's first 16 ms; on the next frame X fires, and the result is expected to hold X
            // alone, without Left.
            Step(Pad(Buttons.DPadLeft, Buttons.X));
            Assert.Equal(ButtonMap.X, Step(Pad(Buttons.DPadLeft, Buttons.X)));
            Step(Pad());
        }

        [Fact]
        public void KeysFireAsTheirButtonsAndATapDoesNotCountTowardsTheNextPress()
        {
            InputSettings.Initialize(20f);
            Step(Pad());
            KeyboardState x = new KeyboardState(Keys.X);
            // X held on the keyboard for two frames (32 ms) is expected to report ButtonMap.X, as
            // the pad's X would.
            InputSettings.CheckInput(Pad(), x, Frame);
            InputSettings.CheckInput(Pad(), x, Frame);
            Assert.Equal(ButtonMap.X, InputSettings.FromInput(Pad(), x));
            Step(Pad());

            // Two taps of 16 ms, each under the 20 ms limit.
            Assert.Equal(ButtonMap.None, Step(Pad(Buttons.A)));
            // The release must drop the first tap's 16 ms, or the second tap would make 32 ms and
            // fire.
            Step(Pad());
            Assert.Equal(ButtonMap.None, Step(Pad(Buttons.A)));
            Step(Pad());

            // The same in survival, where A is read on every frame it is held, with the view.
            InputSettingsSurvival.Initialize(20f);
            KeyboardState space = new KeyboardState(Keys.Space);
            // Space held for two frames is expected to give Start in survival.
            InputSettingsSurvival.CheckInput(Pad(), space, Frame);
            InputSettingsSurvival.CheckInput(Pad(), space, Frame);
            Assert.Equal(ButtonMap.Start, InputSettingsSurvival.FromInput(Pad(), space));
            // B held, released, then held again, 16 ms each time: survival is expected to drop a
            // tap's time at release too.
            InputSettingsSurvival.CheckInput(Pad(Buttons.B), new KeyboardState(), Frame);
            InputSettingsSurvival.CheckInput(Pad(), new KeyboardState(), Frame);
            InputSettingsSurvival.CheckInput(Pad(Buttons.B), new KeyboardState(), Frame);
            Assert.Equal(ButtonMap.None, InputSettingsSurvival.FromInput(Pad(Buttons.B), new KeyboardState()));
            // No CheckInput frame comes before this state, so A and the right stick up are
            // expected without any hold time.
            Assert.Equal(ButtonMap.A | ButtonMap.RightThumbstickUp, InputSettingsSurvival.FromInput(Pad(Buttons.A, Buttons.RightThumbstickUp), new KeyboardState()));
            // Puts survival's response time back to 0, so later tests do not keep the 20 ms.
            InputSettingsSurvival.Initialize(0f);
        }

        private class Item : IQuadStorable
        {
            public Rectangle Rect { get; set; }
            public bool HasMoved { get; set; }
        }

        [Fact]
        public void QuadTreeFindsTheItemsThatMeetAnArea()
        {
            QuadTree<Item> tree = new QuadTree<Item>(-256, -256, 4096, 4096);
            List<Item> all = new List<Item>();
            for (int i = 0; i < 200; i++)
            {
                // Squares of 42 with x from 0 to 8358 and y cycling through seven rows from 0 to
                // 252. The area below meets the items with i = 9, 10, 11, 14, 15 and 16, six in
                // all.
                Item item = new Item { Rect = new Rectangle(i * 42, (i % 7) * 42, 42, 42) };
                all.Add(item);
                tree.Add(item);
            }
            Item mover = new Item { Rect = new Rectangle(0, 0, 10, 10), HasMoved = true };
            tree.Add(mover);

            Rectangle area = new Rectangle(400, 0, 300, 200);
            // The expected set comes from a brute-force check of every item, so the tree's answer
            // is compared against a plain scan.
            List<Item> expected = all.Where(x => x.Rect.Intersects(area)).ToList();
            List<Item> found = tree.GetObjects(area);
            Assert.Equal(expected.Count, found.Count);
            Assert.All(expected, x => Assert.Contains(x, found));

            // The ref form appends to what the list already holds.
            List<Item> appended = new List<Item> { mover };
            tree.GetObjects(area, ref appended);
            // The list already held the mover, and the six found are added after it, giving seven.
            Assert.Equal(expected.Count + 1, appended.Count);

            // A moving item is found where it is now, not where it was added.
            mover.Rect = new Rectangle(3000, 3000, 10, 10);
            Assert.Equal(new[] { mover }, tree.GetObjects(new Rectangle(2990, 2990, 30, 30)));
            // The 200 grid items plus the mover.
            Assert.Equal(201, tree.Count());
        }

        [Fact]
        public void CsvRowsReadThroughTheTitleFolderAndFeedModelSettings()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "RowsData");
            Directory.CreateDirectory(folder);
            // The first row has a trailing space in its id and 16 fields; the second has 13.
            File.WriteAllText(Path.Combine(folder, "Objects.csv"), "E ,enemy,Enemy,100,Other,0.5,0,0,true,10,L,false,MoveHorizontal,1.5,2,0.25\nP,block,Block,0,Player,0,0,0,true,0,R,true,None\n");

            List<string[]> rows = new List<string[]>();
            using (CSVReader reader = new CSVReader("RowsData\\Objects.csv"))
            {
                string[] fields;
                // GetCSVLine returns null at the end, so the loop collects one field array per
                // row.
                while ((fields = reader.GetCSVLine()) != null)
                    rows.Add(fields);
            }
            Assert.Equal(2, rows.Count);
            // The reader keeps the raw trailing space; ModelSettings is expected to drop it and
            // give "E".
            Assert.Equal("E ", rows[0][0]);

            ModelSettings enemy = new ModelSettings();
            enemy.Read(rows[0]);
            Assert.Equal("E", enemy.MapId);
            Assert.Equal(100, enemy.Health);
            Assert.Equal(ObjectType.Other, enemy.Type);
            // Index 9 holds 10. Of indices 13 to 15 (1.5, 2, 0.25), Min is expected from 13 and
            // Speed from 15.
            Assert.Equal(10, enemy.HitPoints);
            Assert.Equal("L", enemy.Facing);
            Assert.Equal(PlatformMoveType.MoveHorizontal, enemy.PlatformMoveType);
            Assert.Equal(1.5f, enemy.Min);
            Assert.Equal(0.25f, enemy.Speed);

            // A type name in the wrong case is not applied.
            ModelSettings block = new ModelSettings();
            // The row said "Player"; lowercased, it is expected to leave the type at Other.
            rows[1][4] = "player";
            block.Read(rows[1]);
            Assert.Equal(ObjectType.Other, block.Type);
        }

        [Fact]
        public void OverlapIsMeasuredBetweenTheCentresOfBoxesOfAnySize()
        {
            // A hero-sized box at the bottom left corner of a platform ten times its size.
            BoundingBox small = new BoundingBox(Vector3.Zero, Vector3.One);
            BoundingBox large = new BoundingBox(Vector3.Zero, new Vector3(10));
            // The centres are 4.5 apart on each axis and the half sizes add up to 5.5. That gives
            // a depth of 1 on each axis, negative because the small box's centre lies below and to
            // the left.
            Assert.Equal(new Vector2(-1, -1), Util.GetIntersectionDepth(small, large));
        }

        private static InternalData Enemy(Vector3 at)
        {
            InternalData data = new InternalData();
            // Data is initialized before the positions are set; StartPosition is set too, since
            // the fish's bob is measured from it.
            data.InitializeData();
            data.Position = data.StartPosition = at;
            return data;
        }

        [Fact]
        public void AHitFollowerRecoilsDownAndAFishBobsOnOneSineWaveEachCycle()
        {
            InternalData follower = Enemy(new Vector3(1, 3, 0));
            follower.IsHit = true;
            bool moved = false;
            // One 16 ms frame on a hit follower: x is expected to stay 1 and y to fall below 3.
            new BadGuyMoveFollowAction().PerformAction(ref follower, ref moved, Frame);
            Assert.Equal(1f, follower.Position.X);
            Assert.True(follower.Position.Y < 3f);

            // A second of the 4-second cycle is a quarter wave: the bob's full 0.3 above the start
            // (swimming right); the cycle ends back at the start height.
            InternalData fish = Enemy(new Vector3(0, 1, 0));
            fish.MoveState = true;
            BadGuyMoveFishAction swim = new BadGuyMoveFishAction();
            GameTime second = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1));
            swim.PerformAction(ref fish, ref moved, second);
            // Compared to three decimal places, since the float result of the sine need not be
            // exactly 1.3.
            Assert.Equal(1.3f, fish.Position.Y, 3);
            // Three more one-second steps bring the total to four seconds.
            for (int i = 0; i < 3; i++)
                swim.PerformAction(ref fish, ref moved, second);
            Assert.Equal(1f, fish.Position.Y, 3);
        }

        [Fact]
        public void TheCameraFrustumHoldsWhatTheCameraSees()
        {
            Camera camera = new Camera();
            camera.CameraInit();
            camera.setViewport(new Microsoft.Xna.Framework.Graphics.Viewport(0, 0, 1280, 720));
            camera.set(new Vector3(0, 0, 5), Vector3.Zero, Vector3.Up);
            // The camera sits at z = 5 looking at the origin, so z = -100 lies ahead and z = 10
            // behind.
            Assert.Equal(ContainmentType.Contains, camera.Frustum.Contains(new Vector3(0, 0, -100)));
            Assert.Equal(ContainmentType.Disjoint, camera.Frustum.Contains(new Vector3(0, 0, 10)));
            // At the origin's depth, 5 ahead, a point 50 to the side would need a half-angle of
            // about 84 degrees to be seen.
            Assert.Equal(ContainmentType.Disjoint, camera.Frustum.Contains(new Vector3(50, 0, 0)));
        }

        [Fact]
        public void SettingsSortObjectTypesForCollision()
        {
            // Player is expected to count in all three platform checks.
            Assert.True(Settings.IsAlterHeroPosoitionItem(ObjectType.Player));
            Assert.True(Settings.IsWalkablePlatform(ObjectType.Player));
            Assert.True(Settings.IsColliablePlatform(ObjectType.Player));

            // A ladder is climbed, not walked on or bumped into.
            Assert.True(Settings.IsAlterHeroPosoitionItem(ObjectType.Ladder));
            Assert.False(Settings.IsWalkablePlatform(ObjectType.Ladder));

            // Pick-ups and triggers act on touch only.
            foreach (ObjectType type in new[] { ObjectType.PowerUp, ObjectType.RotateYKey, ObjectType.Trigger, ObjectType.Wind })
                Assert.False(Settings.IsAlterHeroPosoitionItem(type));

            // Up-facing spikes kill rather than carry the hero.
            Assert.False(Settings.IsWalkablePlatform(ObjectType.PlatformSpikes));

            Assert.True(Settings.IsNonIdle(AniState.Resurrect));
            Assert.False(Settings.IsNonIdle(AniState.Walk));

            // 64 is a power of two and 40 is not; the check with 0 expects zero to be rejected as
            // well.
            Assert.True(Settings.IsPowerOfTwo(64));
            Assert.False(Settings.IsPowerOfTwo(40));
            Assert.False(Settings.IsPowerOfTwo(0));
        }
    }
}
