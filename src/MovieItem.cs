/*
 * Data for one timed movie element: when it starts and how long it runs, its elapsed time and
 * frame counter, and the texture or text it shows, with position, scale, rotation, font size and
 * alignment.
 */
using Microsoft.Xna.Framework;
using System;

namespace MysticMayhem
{
    public class MovieItem
    {
        public TimeSpan StartTime { get; set; }
        public TimeSpan RunTime { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public float Scale { get; set; }
        public string TextureName { get; set; }
        public string Text { get; set; }
        public int FontSize { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float FrameCounter { get; set; }
        public TextDisplayType TextType { get; set; }
        public MovieActionType ActionType { get; set; }
        public TextAlignment TextAlign { get; set; }
        public ImageAlignment ImageAlign { get; set; }

        public void Read(string[] data)
        {
        }
    }
}
