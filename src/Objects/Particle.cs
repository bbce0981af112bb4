/*
 * Holds per-particle motion state: a start, an end and a current position, timers, and the scale,
 * rotation and colour values. Two reset methods pick a random end point. MenuReset makes a wide
 * menu burst 350–500 units out with a scale of 1. Reset makes a short 100°–110° spray with a scale
 * of 3. Both reset methods set CurrentTimer to zero and EndTimer equal to MoveTimer. Particle adds
 * a Quad and a BasicEffect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MysticMayhem.Objects
{
    public class MenuParticle
    {
        public TimeSpan CurrentTimer { get; set; }
        public TimeSpan EndTimer { get; set; }
        public TimeSpan MoveTimer { get; set; }

        public Vector2 CurrentPosition { get; set; }
        public Vector2 StartPosition { get; set; }
        public Vector2 EndPosition { get; set; }

        public float Rotation { get; set; }
        public bool RotationIncrement { get; set; }
        public float Scale { get; set; }
        public float Color { get; set; }

        public AniState Type { get; set; }

        public void MenuReset(Vector2 position)
        {
            // The random value is already in radians, so multiplying by 2π gives an angle from 0
            // up to 4π² (about 39.5), going round the circle a little over six times.
            double rad = (6.283185307179586 * Misc.Util.RandomBetween(MathHelper.ToRadians(0), MathHelper.ToRadians(360)));
            double dist = Misc.Util.RandomBetween(350, 500);
            // The end point uses sin for X and −cos for Y, so angle 0 points to smaller Y.
            // Positions are rounded to whole units. At distance 400 and angle π/2, the end is 400
            // units along X.
            Vector2 end = new Vector2((float)Misc.Extension.ToInt(Math.Round(position.X + (dist * Math.Sin(rad)))),
                                (float)Misc.Extension.ToInt(Math.Round(position.Y + (dist * -Math.Cos(rad)))));

            CurrentPosition = position;
            StartPosition = position;
            Color = 1.0f;
            Scale = 1.0f;
            Rotation = 0;
            RotationIncrement = (Misc.Util.RandomBetween(0, 10) > 5) ? true : false;

            EndPosition = end;

            // The travel time is 1–2 s for menu particles and 0.7–1.1 s for Reset particles.
            MoveTimer = TimeSpan.FromMilliseconds(Misc.Util.RandomBetween(1000, 2000));
            CurrentTimer = TimeSpan.Zero;
            EndTimer = MoveTimer;
        }

        public void Reset(Vector2 position)
        {
            // The range covers a narrow band of angles, 100 to 110 degrees, not the full circle
            // the menu burst uses.
            double rad = Misc.Util.RandomBetween(MathHelper.ToRadians(100), MathHelper.ToRadians(110));
            double dist = Misc.Util.RandomBetween(0.5f, 1.2f);
            // For example, 105° at distance 1 gives an offset of (0.97, 0.26), which rounds to (1,
            // 0).
            Vector2 end = new Vector2((float)Misc.Extension.ToInt(Math.Round(position.X + (dist * Math.Sin(rad)))),
                                (float)Misc.Extension.ToInt(Math.Round(position.Y + (dist * -Math.Cos(rad)))));

            CurrentPosition = position;
            StartPosition = position;
            Color = 1.0f;
            Scale = 3.0f;
            Rotation = 0;
            RotationIncrement = (Misc.Util.RandomBetween(0, 10) > 5) ? true : false;

            EndPosition = end;

            MoveTimer = TimeSpan.FromMilliseconds(Misc.Util.RandomBetween(700, 1100));
            CurrentTimer = TimeSpan.Zero;
            EndTimer = MoveTimer;
        }
    }

    public class Particle : MenuParticle
    {
        public Quad Quad { get; set; }
        public BasicEffect effect { get; set; }
    }
}
