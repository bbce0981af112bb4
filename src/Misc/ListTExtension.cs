/*
 * RemoveAll copies the matches into a separate list first, so the source list is not changed while
 * it is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem.Misc
{
    public static class ListTExtension
    {
        public static void RemoveAll<T>(this List<T> theList, Func<T, bool> predicate)
        {
            var toRemove = theList.Where(predicate).ToList();
            toRemove.ForEach(e => theList.Remove(e));
        }
    }
}
