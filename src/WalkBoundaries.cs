namespace MysticMayhem
{
    /// <summary>
    /// The walkable limits of a map, in cells, as ReadBoundaries reads them (up|down|left|right).
    /// </summary>
    public struct WalkBoundaries
    {
        public int UpLimit;
        public int DownLimit;
        public int LeftLimit;
        public int RightLimit;
    }
}
