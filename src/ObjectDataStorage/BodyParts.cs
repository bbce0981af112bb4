/*
 * Holds the drawing state of one body part: its Quad, BasicEffect, position, rotation, scale, an
 * AniState Name and an EndCounter. It only stores and sets these values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem.ObjectDataStorage
{
    public class BodyParts
    {
        /// <summary>
        /// This is a field because Vector3 is a struct, and a property getter would hand back only
        /// a copy. That lets SetPositionX and SetPositionY change one axis in place.
        /// </summary>
        private Vector3 _position;

        public void Initialize()
        {
            _position = Vector3.Zero;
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
        public AniState Name { get; set; }
        public TimeSpan EndCounter { get; set; }
        public BasicEffect Effect { get; set; }
    }
}
