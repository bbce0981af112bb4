/*
 * Moves a fish-style enemy back and forth along X while it bobs on a sine wave. Each bob cycle
 * lasts 4 seconds, and every third cycle reverses its direction with a higher bob. The timer and
 * counters are fields of the handler, not of InternalData. A dead enemy instead sinks, drifts in Z
 * and spins. performMove is set to true in either case.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MysticMayhem.Objects
{
    public class BadGuyMoveFishAction : IBadGuyActionHandler
    {
        private float _tempPos;
        private bool toggleHeight;
        private int toggleCount = 0;
        private float jumpHeight = 5f;
        private TimeSpan rotationTimer = TimeSpan.Zero;
        private float elapsed;
        private float cycleFraction;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead)
            {
                // cycleFraction runs from 0 to 1 over each 4-second cycle. Drift is 1.1 × 0.07 =
                // 0.077 units per second of game time.
                rotationTimer += gameTime.ElapsedGameTime;
                elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds * 0.07f;
                cycleFraction = ((float)rotationTimer.Ticks / (float)TimeSpan.FromSeconds(4).Ticks);

                if (data.MoveState)
                {
                    data.SetFacingLocation = SpriteEffects.FlipHorizontally;
                    data.TempX += 1.1f * elapsed;
                    // The sine angle sweeps 0 to 2π in one direction and 2π to 0 in the other, so
                    // the bob runs in reverse after a flip.
                    _tempPos = MathHelper.Lerp(0, MathHelper.ToRadians(360), cycleFraction);
                }
                else
                {
                    data.SetFacingLocation = SpriteEffects.None;
                    data.TempX -= 1.1f * elapsed;
                    _tempPos = MathHelper.Lerp(MathHelper.ToRadians(360), 0, cycleFraction);
                }
                if (rotationTimer >= TimeSpan.FromSeconds(4))
                {
                    rotationTimer = TimeSpan.Zero;
                    // The counter goes 1, 2, 0, 1, …, so a flip happens at 4 s, then again every
                    // 12 s.
                    toggleCount++;
                    toggleCount %= 3;

                    // Only count 1 of each three flips direction and raises the bob from 0.3 to
                    // 1.2.
                    if (toggleCount % 3 == 1)
                    {
                        toggleHeight = true;
                        data.MoveState = !data.MoveState;
                    }
                    else
                        toggleHeight = false;
                }
                if (toggleHeight)
                    jumpHeight = 1.2f;
                else
                    jumpHeight = 0.3f;

                // X is rebuilt from StartPosition plus the accumulated TempX each frame, rather
                // than stepped from the last position. Z is left unchanged.
                data.Position = new Vector3(data.StartPosition.X + data.TempX, data.StartPosition.Y + ((float)System.Math.Sin(_tempPos) * jumpHeight), data.Position.Z);
            }
            else
            {
                // The dead fall is a fixed step per call, not scaled by frame time.
                data.Position = Vector3.Add(data.Position, new Vector3(0, -0.03f, 0.02f));
                data.Rotation.Z += 0.1f;
            }

            performMove = true;
        }
    }
}
