/*
 * Bobs an enemy up and down around StartPosition.Y by a fixed 0.005 step in TempY per call. The
 * direction reverses once TempY passes ±0.4. Dead enemies, or ones with a nonzero DeadCounter,
 * sink and spin.
 */
using Microsoft.Xna.Framework;
using System;

namespace MysticMayhem.Objects
{
    public class BadGuyMoveVerticalAction : IBadGuyActionHandler
    {
        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead && data.DeadCounter == TimeSpan.Zero)
            {
                if (data.MoveState)
                    data.TempY += 0.005f;
                else
                    data.TempY -= 0.005f;

                if (data.TempY > 0.4f || data.TempY < -0.4f)
                {
                    data.MoveState = !data.MoveState;
                }

                // The height is 1.5 × sin(TempY). With TempY held near ±0.4, the swing is about
                // ±0.58 units.
                data.Position = new Vector3(data.Position.X, data.StartPosition.Y + (1.5f * (float)Math.Sin(data.TempY)), data.Position.Z);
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
