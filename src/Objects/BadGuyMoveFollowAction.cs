/*
 * Makes an enemy ease toward the player each frame, or jerk downward while hit. A dead enemy sinks
 * and spins instead. Only X and Y change while alive.
 */
using Microsoft.Xna.Framework;

namespace MysticMayhem.Objects
{
    public class BadGuyMoveFollowAction : IBadGuyActionHandler
    {
        private float elapsed;
        private Vector3 nextPosition;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead)
            {
                // 0.4 × frame seconds is the share of the remaining gap closed per call. At 60 fps
                // that is about 0.0067.
                elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds * 0.4f;
                if (!data.IsHit)
                {
                    // The target sits 1 unit past the player on the far side. With the player at X
                    // 5 and the enemy at 3, the target X is 6.
                    nextPosition = Vector3.Lerp(data.Position, Vector3.Add(LevelController.Player.Position, new Vector3(LevelController.Player.Position.X >= data.Position.X ? 1 : -1, 0, 0)), elapsed);
                }
                else
                {
                    // The recoil pulls toward a point 2 below, ten times faster.
                    nextPosition = Vector3.Lerp(data.Position, Vector3.Add(data.Position, new Vector3(0, -2, 0)), elapsed * 10);
                }
                data.Position = new Vector3(nextPosition.X, nextPosition.Y, data.Position.Z);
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
