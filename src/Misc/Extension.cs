/*
 * Rounds a float or double to the nearest int, with halves going away from zero: 2.5 gives 3 and
 * -2.5 gives -3.
 */
using Microsoft.Xna.Framework;
using System.Security.Cryptography;

namespace MysticMayhem.Misc
{
    public static class Extension
    {
        public static int ToInt(this float f)
        {
            return (int)((f > 0) ? (f + 0.5f) : (f - 0.5f));
        }

        public static int ToInt(this double f)
        {
            return (int)((f > 0) ? (f + 0.5f) : (f - 0.5f));
        }
    }
}
