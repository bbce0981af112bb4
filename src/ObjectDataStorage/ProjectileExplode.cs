/*
 * Holds the drawing state of one projectile explosion: quad, effect, position, rotation, scale,
 * name, AniState and an elapsed-time counter. Initialize zeroes the position and the counter.
 * SetCounter adds to the counter, while the Counter setter replaces it outright.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem.ObjectDataStorage
{
    public class ProjectileExplode
    {
        private Vector3 _position;
        private TimeSpan _counter;

        public void Initialize()
        {
            _position = Vector3.Zero;
            _counter = TimeSpan.Zero;
        }

        public void SetPositionX(float x)
        {
            _position.X = x;
        }

        public void SetPositionY(float y)
        {
            _position.Y = y;
        }
        public Quad Quad { get; set; }
        public Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public Vector3 Rotation { get; set; }
        public Vector3 Scale { get; set; }
        public string Name { get; set; }
        public AniState state { get; set; }
        /// <summary>
        /// Adds rather than sets, so passing each frame's elapsed time builds a running total. For
        /// example, three 16 ms frames after Initialize give 48 ms.
        /// </summary>
        public void SetCounter(TimeSpan time)
        {
            _counter += time;
        }

        public TimeSpan Counter
        {
            get { return _counter; }
            set { _counter = value; }
        }

        public BasicEffect Effect { get; set; }
    }
}
