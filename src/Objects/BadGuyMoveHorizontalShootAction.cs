/*
 * Walks a shooting enemy left and right while data.CanShoot is set. It moves 0.005 units per call,
 * not scaled by frame time. TempY counts up and flips the direction past 0.4. A dead enemy, or one
 * with a nonzero DeadCounter, sinks and spins.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MysticMayhem.Objects
{
    public class BadGuyMoveHorizontalShootAction : IBadGuyActionHandler
    {
        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead && data.DeadCounter == TimeSpan.Zero)
            {
                if (data.CanShoot)
                {
                    if (data.MoveState)
                        data.TempX = 0.005f;
                    else
                        data.TempX = -0.005f;

                    // At 0.002 per call, the walk flips after about 200 calls.
                    data.TempY += 0.002f;

                    if (data.TempY > 0.4f || data.TempY < -0.4f)
                    {
                        // Facing is set from the direction just walked, before MoveState flips.
                        if (System.Math.Sign(data.TempX) > 0)
                        {
                            data.SetFacingLocation = SpriteEffects.None;
                        }
                        else
                        {
                            data.SetFacingLocation = SpriteEffects.FlipHorizontally;
                        }

                        data.MoveState = !data.MoveState;
                        data.TempY = 0;
                    }

                    data.Position = new Vector3(data.Position.X + data.TempX, data.Position.Y, data.Position.Z);
                }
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
