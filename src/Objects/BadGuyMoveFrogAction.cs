/*
 * Drives a frog-style enemy that hops toward the player while it is within 1.5 units of the player
 * in X and within 3 units of its start. Otherwise it stays idle. Hop height is |sin(angle·π)| ×
 * 0.3, and the state drops to Idle whenever that height is 0.1 or less. MoveState is decided at
 * the end of each call and acts on the next one. A dead frog sinks and spins.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem.Objects
{
    public class BadGuyMoveFrogAction : IBadGuyActionHandler
    {
        private float _tempPos;
        private float jumpHeight = 0.3f;
        private TimeSpan jumpTimer = TimeSpan.Zero;
        private float elapsed;
        private float cycleFraction;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead)
            {
                jumpTimer += gameTime.ElapsedGameTime;
                elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds * 0.3f;
                // The cycle fraction is measured over 6 seconds. jumpTimer is cleared only when
                // the player moves out of range.
                cycleFraction = ((float)jumpTimer.Ticks / (float)TimeSpan.FromSeconds(6).Ticks);

                bool nearStart = Misc.Util.WithinXPosition(data.Position, data.StartPosition, 3f);
                if (data.MoveState && nearStart)
                {                    
                   bool playerOnLeft = data.Position.X > LevelController.Player.Position.X ? true : false;
                   data.CurrentState = AniState.Jump;
                   data.SetFacingLocation = playerOnLeft ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                   // The frog stops stepping once within 0.09 of the player's X, so it does not
                   // jitter past them.
                   if (!Misc.Util.WithinXPosition(data.Position.X, LevelController.Player.Position.X, 0.09f))
                        data.TempX = playerOnLeft ? data.TempX - elapsed : data.TempX + elapsed;

                   _tempPos = MathHelper.Lerp(0, MathHelper.ToRadians(360), cycleFraction);
                }
                else
                {
                    data.CurrentState = AniState.Idle;
                    if(nearStart)
                        _tempPos = MathHelper.Lerp( MathHelper.ToRadians(360), 0, cycleFraction);
                }

                // This turns the swept angle into a height between 0 and 0.3. For example, angle
                // 0.5 gives sin(0.5π) × 0.3 = 0.3.
                _tempPos = Math.Abs((float)System.Math.Sin(_tempPos * Math.PI) * jumpHeight);
                if (_tempPos <= 0.1f)
                {
                    data.CurrentState = AniState.Idle;
                }

                // Out of range resets the hop, so it restarts from the beginning when the player
                // returns.
                if (!Misc.Util.WithinXPosition(data.Position, LevelController.Player.Position, 1.5f))
                {
                    jumpTimer = TimeSpan.Zero;
                    data.MoveState = false;
                    _tempPos = 0;
                }
                else
                {
                    data.MoveState = true;
                }

                data.Position = new Vector3(data.StartPosition.X + data.TempX, data.StartPosition.Y + _tempPos, data.Position.Z);             
            }
            else
            {
                data.Position = Vector3.Add(data.Position, new Vector3(0, -0.03f, 0.02f));
                data.Rotation.Z += 0.1f;
            }

            performMove = true;
        }
    }
}
