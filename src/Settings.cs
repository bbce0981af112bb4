using System;
using System.Collections.Generic;
using System.Globalization;
using EasyStorage;

namespace MysticMayhem
{
    /// <summary>
    /// Game-wide settings, save-file names, timers and the rules that sort object types for
    /// collision. Nothing here is saved; the options last until the game closes.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Data files and save files are read and written with this fixed culture, so the decimal
        /// separator does not depend on the machine.
        /// </summary>
        public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        public static IAsyncSaveDevice SaveDevice { get; set; }
        public static bool HasSelectedDevice { get; set; }
        public static string containerName = "SaveData";
        public static string fileName_leveldata = "leveldata.txt";
        public static string fileName_survivaldata = "survivaldata.txt";

        public static bool IsSaved { get; set; }
        public static bool HasSeenIsland { get; set; }
        public static bool IsControllerVibrate = true;

        /// <summary>
        /// Volumes run from 0 to 10.
        /// </summary>
        public static int MusicVolume = 5;
        public static int EffectVolume = 10;

        public static int StartDeath = 0;

        /// <summary>
        /// The level number after the last of the 30 levels: reaching it ends the game.
        /// </summary>
        public static int MaxLevel = 31;

        public static TimeSpan DeadTimeLimit = TimeSpan.FromMilliseconds(5500);
        public static TimeSpan HitTimerLimit = TimeSpan.FromMilliseconds(500);
        public static TimeSpan ShootTimeLimit = TimeSpan.FromMilliseconds(1500);
        public static TimeSpan DustTimerLimit = TimeSpan.FromMilliseconds(500);
        public static TimeSpan BadGuyShootTimerLimit = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Titles that move; they are drawn by the moving-item managers, not as static items.
        /// </summary>
        public static List<string> MovingItems = new List<string>();

        /// <summary>
        /// Platform titles two cells wide.
        /// </summary>
        public static List<string> DoubleItemsPlatform = new List<string>();

        /// <summary>
        /// States that play out by themselves: the hero is not sent back to idle during them.
        /// </summary>
        public static bool IsNonIdle(AniState state)
        {
            switch (state)
            {
                case AniState.Hit:
                case AniState.HitGun:
                case AniState.Dead:
                case AniState.Explode:
                case AniState.ExplodeGun:
                case AniState.Resurrect:
                case AniState.Recieve:
                case AniState.Intro:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Solid things the hero stands on, climbs, walks into or is stopped by: the walkable
        /// platforms and the ladders, doors, checkpoints, lava, spikes and pendulums. Pick-ups,
        /// text, triggers, wind and backgrounds only take effect on touch and never move the hero.
        /// </summary>
        public static bool IsAlterHeroPosoitionItem(ObjectType type)
        {
            switch (type)
            {
                case ObjectType.Ladder:
                case ObjectType.Door:
                case ObjectType.CheckPoint:
                case ObjectType.Lava:
                case ObjectType.InvisibleLava:
                case ObjectType.PlatformSpikes:
                case ObjectType.PlatformSpikesLeft:
                case ObjectType.RotatePendKill:
                    return true;
                default:
                    return IsWalkablePlatform(type);
            }
        }

        /// <summary>
        /// Surfaces the hero can land and walk on: the walls, and spikes that face right. Spikes
        /// that face up kill, and those that face left hurt, so neither is listed.
        /// </summary>
        public static bool IsWalkablePlatform(ObjectType type)
        {
            return type == ObjectType.PlatformSpikesRight || IsColliablePlatform(type);
        }

        /// <summary>
        /// Objects that act as a wall from the side: blocks and platforms.
        /// </summary>
        public static bool IsColliablePlatform(ObjectType type)
        {
            switch (type)
            {
                case ObjectType.Player:
                case ObjectType.MovePlatformX:
                case ObjectType.MovePlatformY:
                case ObjectType.UserMovePlatformLeft:
                case ObjectType.UserMovePlatformRight:
                case ObjectType.Rotate:
                case ObjectType.StaticShooter:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsPowerOfTwo(ulong value)
        {
            return (value != 0) && ((value & (value - 1)) == 0);
        }
    }
}
