/*
 * Drives a timed controller vibration pulse. Rumble_GunShot or Rumble_Killed starts both motors at
 * half strength and arms a countdown. Update is called with each frame's elapsed time, counts the
 * countdown down and switches the player's motors off once it expires. Both start methods return
 * at once while Settings.IsControllerVibrate is false.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MysticMayhem.Input
{
    public struct Rumble
    {
        private TimeSpan rumbleTimer;
        private bool enableRumble;

        public void Initialize()
        {
            enableRumble = false;
        }

        public void Update(TimeSpan elapsed, PlayerIndex playerIndex)
        {
            if (Settings.IsControllerVibrate || enableRumble)
            {
                if (enableRumble)
                {
                    // The motor stops one frame after the timer drops below zero, also when
                    // vibration is turned off mid-pulse.
                    if (rumbleTimer >= TimeSpan.Zero)
                        rumbleTimer -= elapsed;
                    else
                    {
                        enableRumble = false;
                        rumbleTimer = TimeSpan.Zero;
                        GamePad.SetVibration(playerIndex, 0, 0);
                    }
                }
            }
        }

        public void Rumble_GunShot(PlayerIndex playerIndex)
        {
            if (!Settings.IsControllerVibrate) return;

            // A new pulse replaces any running countdown instead of adding to it. A shot during a
            // 0.75 s kill pulse cuts what is left to 0.15 s.
            rumbleTimer = TimeSpan.FromSeconds(0.15);
            enableRumble = true;
            GamePad.SetVibration(playerIndex, 0.50f, 0.50f);
        }

        public void Rumble_Killed(PlayerIndex playerIndex)
        {
            if (!Settings.IsControllerVibrate) return;

            rumbleTimer = TimeSpan.FromSeconds(0.75);
            enableRumble = true;
            GamePad.SetVibration(playerIndex, 0.50f, 0.50f);
        }
    }
}
