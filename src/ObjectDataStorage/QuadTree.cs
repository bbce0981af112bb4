/*
 * Builds a spatial index over a fixed rectangle. Add routes an item down to the deepest quarter
 * that wholly contains its Rect, splitting a leaf that already holds Capacity items. GetObjects
 * descends only into nodes whose bounds meet the query area. Enumeration yields a node's own items
 * before those of its four quarters, depth first.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MysticMayhem.ObjectDataStorage
{
    /// <summary>
    /// Finds the items whose rectangles meet an area. A node holds the items that fit in none of
    /// its four quarters; a full node splits. Items flagged HasMoved stay in the top node, since
    /// their rectangle may change after they are added, and are tested on every query.
    /// </summary>
    public class QuadTree<T> : IEnumerable<T> where T : IQuadStorable
    {
        /// <summary>
        /// A leaf splits when an Add finds it already holding 8 items. A node can still hold more
        /// than 8, namely the items that straddle its quarter lines.
        /// </summary>
        private const int Capacity = 8;
        /// <summary>
        /// From depth 10 on, Add no longer descends, so a 1024-wide root gets nodes no narrower
        /// than 1 unit.
        /// </summary>
        private const int MaxDepth = 10;

        private readonly Rectangle bounds;
        private readonly int depth;
        private readonly List<T> items = new List<T>();
        /// <summary>
        /// Null until Split runs. After that it always holds four quarters, in the order
        /// upper-left, upper-right, lower-left, lower-right.
        /// </summary>
        private QuadTree<T>[] children;

        public QuadTree(int x, int y, int width, int height)
            : this(new Rectangle(x, y, width, height), 0)
        {
        }

        private QuadTree(Rectangle bounds, int depth)
        {
            this.bounds = bounds;
            this.depth = depth;
        }

        public void Add(T item)
        {
            if (!item.HasMoved && depth < MaxDepth)
            {
                // The split happens before the new item is routed, so the new item can also go
                // into a fresh quarter.
                if (children == null && items.Count >= Capacity)
                    Split();

                QuadTree<T> child = ChildFor(item);
                if (child != null)
                {
                    child.Add(item);
                    return;
                }
            }
            items.Add(item);
        }

        /// <summary>
        /// Returns a new list of the items that meet area.
        /// </summary>
        public List<T> GetObjects(Rectangle area)
        {
            List<T> found = new List<T>();
            GetObjects(area, ref found);
            return found;
        }

        /// <summary>
        /// Appends the items that meet area to found; the list is not cleared first.
        /// </summary>
        public void GetObjects(Rectangle area, ref List<T> found)
        {
            foreach (T item in items)
            {
                if (item.Rect.Intersects(area))
                    found.Add(item);
            }

            if (children == null)
                return;

            foreach (QuadTree<T> child in children)
            {
                // Skipping a child whose bounds miss the area loses nothing, because Add and Split
                // only pass an item to a child whose bounds contain its whole Rect.
                if (child.bounds.Intersects(area))
                    child.GetObjects(area, ref found);
            }
        }

        private QuadTree<T> ChildFor(T item)
        {
            if (children != null)
            {
                foreach (QuadTree<T> child in children)
                {
                    if (child.bounds.Contains(item.Rect))
                        return child;
                }
            }
            return null;
        }

        private void Split()
        {
            // Integer halves give the remainder to the right and lower quarters. For example,
            // width 5 splits into 2 and 3, so the quarters tile the node with no gap.
            int halfWidth = bounds.Width / 2;
            int halfHeight = bounds.Height / 2;
            children = new QuadTree<T>[]
            {
                new QuadTree<T>(new Rectangle(bounds.X, bounds.Y, halfWidth, halfHeight), depth + 1),
                new QuadTree<T>(new Rectangle(bounds.X + halfWidth, bounds.Y, bounds.Width - halfWidth, halfHeight), depth + 1),
                new QuadTree<T>(new Rectangle(bounds.X, bounds.Y + halfHeight, halfWidth, bounds.Height - halfHeight), depth + 1),
                new QuadTree<T>(new Rectangle(bounds.X + halfWidth, bounds.Y + halfHeight, bounds.Width - halfWidth, bounds.Height - halfHeight), depth + 1)
            };

            List<T> kept = new List<T>();
            foreach (T item in items)
            {
                // Items already stored are moved into the new quarters. Moving items, and items
                // that cross a midline, stay in this node.
                QuadTree<T> child = item.HasMoved ? null : ChildFor(item);
                if (child != null)
                    child.Add(item);
                else
                    kept.Add(item);
            }
            items.Clear();
            items.AddRange(kept);
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (T item in items)
                yield return item;

            if (children == null)
                yield break;

            foreach (QuadTree<T> child in children)
            {
                foreach (T item in child)
                    yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
