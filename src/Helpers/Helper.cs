/*
 * Keeps the identity matrix in one static readonly field.
 */
using Microsoft.Xna.Framework;

namespace MysticMayhem.Helpers
{
    public static class Helper
    {
        public static readonly Matrix Identity = Matrix.Identity;
    }
}
