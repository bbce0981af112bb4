/*
 * Shared static helpers for game objects: range tests on X, Y or both axes, box overlap depth,
 * random values, text drawing and padding, and mapping animation states to their gun variants.
 * RandomBetween and RandomizeStrings both draw from the single static random field, so a call to
 * either advances the same sequence. Most methods depend only on their arguments. CanBuyGame reads
 * the signed-in gamer list, and DrawShadowText issues draw calls on a SpriteBatch the caller has
 * already begun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using MysticMayhem;

namespace MysticMayhem.Misc
{
    public static class Util
    {
        /// <summary>
        /// A fixed seed, so the random sequence, and with it the results of RandomBetween and
        /// RandomizeStrings, repeats from run to run.
        /// </summary>
        public static Random random = new Random(Int32.MaxValue);

        public static bool CanBuyGame(PlayerIndex player)
        {
            // When no gamer is signed in at that controller index, the method returns false
            // instead of reading privileges.
            if (Gamer.SignedInGamers[player] != null)
            {
                return Gamer.SignedInGamers[player].Privileges.AllowPurchaseContent;
            }
            return false;
        }

        public static bool WithinPosition(Vector2 source, Vector2 checkObject, float distance)
        {
            // An inclusive square test, not a circle: each axis must be within distance. For
            // source (10,10) and distance 2, (12,8) passes while (12.1,10) fails. The Vector3
            // overload measures straight-line distance instead.
            if ((source.X - distance <= checkObject.X) && (source.X + distance >= checkObject.X) && (source.Y - distance <= checkObject.Y) && (source.Y + distance >= checkObject.Y))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the signed X and Y overlap, or zero when the boxes only touch or are apart.
        /// Distances are taken between the two box centres.
        /// </summary>
        public static Vector2 GetIntersectionDepth(BoundingBox rectA, BoundingBox rectB)
        {
            // Calculate half sizes.
            float halfWidthA = (rectA.Max.X - rectA.Min.X) / 2.0f;
            float halfHeightA = (rectA.Max.Y - rectA.Min.Y) / 2.0f;
            float halfWidthB = (rectB.Max.X - rectB.Min.X) / 2.0f;
            float halfHeightB = (rectB.Max.Y - rectB.Min.Y) / 2.0f;

            Vector3 centerA = (rectA.Min + rectA.Max) / 2.0f;
            Vector3 centerB = (rectB.Min + rectB.Max) / 2.0f;
            // Only X and Y are used, so the boxes' Z extent plays no part.
            float centerAx = centerA.X;
            float centerAy = centerA.Y;
            float centerBx = centerB.X;
            float centerBy = centerB.Y;

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceX = centerAx - centerBx;
            float distanceY = centerAy - centerBy;
            float minDistanceX = halfWidthA + halfWidthB;
            float minDistanceY = halfHeightA + halfHeightB;

            // If we are not intersecting at all, return (0, 0).
            if (Math.Abs(distanceX) >= minDistanceX || Math.Abs(distanceY) >= minDistanceY)
                return Vector2.Zero;

            // Calculate and return intersection depths.
            float depthX = distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
            // Each depth is the signed amount to add to A to just separate it on that axis.
            // Example: A from (0,0) to (4,4) and B from (3,1) to (7,5) have centres (2,2) and
            // (5,3), distances -3 and -1, and minimums 4 and 4, so the depth is (-4+3, -4+1) =
            // (-1,-3). A distance of exactly zero takes the negative branch.
            float depthY = distanceY > 0 ? minDistanceY - distanceY : -minDistanceY - distanceY;
            return new Vector2(depthX, depthY);
        }

        public static bool WithinPosition(Vector3 source, Vector3 checkObject, float distance)
        {
            // Straight-line distance over all three axes, with the boundary included.
            if (Vector3.Distance(source, checkObject) <= distance)
            {
                return true;
            }

            return false;
        }

        public static bool WithinXPosition(Vector2 source, Vector2 checkObject, float distance)
        {
            if ((source.X - distance <= checkObject.X) && (source.X + distance >= checkObject.X))
            {
                return true;
            }

            return false;
        }

        public static bool WithinXPosition(float source, float checkObject, float distance)
        {
            // An inclusive one-dimensional range check: source 5 with distance 2 accepts 3 through
            // 7.
            if (source - distance <= checkObject && source + distance >= checkObject)
            {
                return true;
            }

            return false;
        }

        public static bool WithinXPosition(Vector3 source, Vector3 checkObject, float distance)
        {
            if ((source.X - distance <= checkObject.X) && (source.X + distance >= checkObject.X))
            {
                return true;
            }

            return false;
        }

        public static bool WithinYPosition(Vector2 source, Vector2 checkObject, float distance)
        {
            if ((source.Y - distance <= checkObject.Y) && (source.Y + distance >= checkObject.Y))
            {
                return true;
            }

            return false;
        }

        public static bool WithinYPosition(Vector3 source, Vector3 checkObject, float distance)
        {
            if ((source.Y - distance <= checkObject.Y) && (source.Y + distance >= checkObject.Y))
            {
                return true;
            }

            return false;
        }

        public static bool GreaterThanXPosition(Vector2 source, Vector2 checkObject, float distance)
        {
            // True when checkObject lies at least distance below source on X: source 10 with
            // distance 3 accepts 7 or less.
            if ((source.X - distance >= checkObject.X))
            {
                return true;
            }

            return false;
        }

        public static float RandomBetween(float min, float max)
        {
            // NextDouble is in [0,1), so the result is in [min, max). For min 2, max 6 and a draw
            // of 0.25, the result is 3.
            return min + (float)random.NextDouble() * (max - min);
        }

        public static string[]RandomizeStrings(string[] arr)
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            // Add all strings from array
            // Add new random int each time
            foreach (string s in arr)
            {
                // Each string gets a random sort key, and the input array itself is never
                // reordered.
                list.Add(new KeyValuePair<int, string>(random.Next(), s));
            }
            // Sort the list by the random number
            var sorted = from item in list
                         orderby item.Key
                         select item;
            // Allocate new string array
            string[] result = new string[arr.Length];
            // Copy values to array
            int index = 0;
            // LINQ orderby is a stable sort, so strings whose keys tie keep their input order. An
            // empty input gives an empty array.
            foreach (KeyValuePair<int, string> pair in sorted)
            {
                result[index] = pair.Value;
                index++;
            }
            // Return copied array
            return result;
        }

        public static void DrawShadowText(SpriteBatch spriteBatch, SpriteFont spriteFont, string text, Vector2 position, Color colorFront, Color colorBack, float scale, Vector2 origin)
        {
            spriteBatch.DrawString(spriteFont, text, new Vector2(position.X, position.Y), colorFront, 0, origin, scale, SpriteEffects.None, 0);
            // The second copy, in colorBack, is shifted half a pixel down and right. Both copies
            // use layer depth 0, so which one ends up on top depends on the sort mode passed to
            // the caller's Begin.
            spriteBatch.DrawString(spriteFont, text, new Vector2(position.X + 0.5f, position.Y + 0.5f), colorBack, 0, origin, scale, SpriteEffects.None, 0f);
        }

        public static string PadStringsWithZeros(this string input, uint totalDigits)
        {
            string result = string.Empty;

            // totalDigits is a uint and input.Length an int, so the subtraction is done as long.
            // An input longer than totalDigits gives a negative count and no zeros are added; "42"
            // with 5 gives "00042".
            for (int i = 0; i < (totalDigits - input.Length); i++) 
                result += "0";

            return result + input;
        }

        public static Vector2 Midpoint(Vector2 a, Vector2 b)
        {
            return new Vector2((a.X + b.X) / 2.0f,(a.Y + b.Y) / 2.0f);
        }

        /// <summary>
        /// Unlike the BoundingBox overload, this takes no sizes: it returns positionB minus
        /// positionA on X and Y, with Z dropped. A (1,2,3) and B (4,0,9) give (3,-2).
        /// </summary>
        public static Vector2 GetIntersectionDepth(Vector3 positionA, Vector3 positionB)
        {
            // Work out how far apart the objects are

            var dp = Vector3.Subtract(positionB, positionA);

            // Make a new vector to return

            var depth = new Vector2(dp.X, dp.Y);

            // Send it back!

            return depth;
        }

        public static Microsoft.Xna.Framework.Vector2 GetBottomCenter(this Rectangle rect)
        {
            // Rectangle.Bottom is Y plus Height, so X 10, width 20, Y 5 and height 30 give (20,
            // 35).
            return new Vector2((float)rect.X + (float)rect.Width / 2f, (float)rect.Bottom);
        }

        /// <summary>
        /// With isGunState false, the state passes through unchanged. Otherwise each of the nine
        /// listed base states maps to its Gun counterpart.
        /// </summary>
        public static AniState SetGunState(AniState state, bool isGunState)
        {
            if (!isGunState)
            {
                return state;
            }
            switch (state)
            {
                case AniState.Climb:
                    {
                        return AniState.ClimbGun;
                    }
                case AniState.Explode:
                    {
                        return AniState.ExplodeGun;
                    }
                case AniState.Fall:
                    {
                        return AniState.FallGun;
                    }
                case AniState.Hit:
                    {
                        return AniState.HitGun;
                    }
                case AniState.Idle:
                    {
                        return AniState.IdleGun;
                    }
                case AniState.Jump:
                    {
                        return AniState.JumpGun;
                    }
                case AniState.SkyFall:
                    {
                        return AniState.SkyFallGun;
                    }
                case AniState.Walk:
                    {
                        return AniState.WalkGun;
                    }
                case AniState.ClimbIdle:
                    {
                        return AniState.ClimbIdleGun;
                    }
                // Any state without a listed counterpart, including states that are already gun
                // variants, is returned unchanged.
                default:
                    {
                        return state;
                    }
            }
        }
    }
}
