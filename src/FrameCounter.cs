using System;
using Microsoft.Xna.Framework;

namespace MysticMayhem
{
    /// <summary>
    /// A shared animation clock: Counter goes up by one every FrameTime. Callers take it modulo
    /// their frame count, so every object that reads the same counter animates in step.
    /// </summary>
    public class FrameCounter
    {
        public static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(0.1);

        private TimeSpan time = TimeSpan.Zero;

        public int Counter { get; private set; }

        public void Update(GameTime gameTime)
        {
            time += gameTime.ElapsedGameTime;
            while (time >= FrameTime)
            {
                time -= FrameTime;
                Counter = (Counter == int.MaxValue) ? 0 : Counter + 1;
            }
        }

        public void Reset()
        {
            time = TimeSpan.Zero;
            Counter = 0;
        }
    }

    /// <summary>
    /// The frame clock of the hero's landing dust; it starts again from frame 0 at each landing.
    /// </summary>
    public class FallFrameCounter : FrameCounter
    {
    }

    /// <summary>
    /// Picks the numbered level song: each Change moves to the next of the level tracks
    /// (Audio\level1 to Audio\level7) and wraps round.
    /// </summary>
    public class SongCounter
    {
        public const int SongCount = 7;

        public int Counter { get; private set; }

        public void Change()
        {
            Counter = (Counter % SongCount) + 1;
        }
    }
}
