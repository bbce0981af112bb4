/*
 * Holds one light's radius, kind, group, id, position, colour and rectangle, with a HasMoved flag,
 * as an IQuadStorable record.
 */
using Microsoft.Xna.Framework;

namespace MysticMayhem.ObjectDataStorage
{
    public class Light : IQuadStorable
    {
        public float Radius { get; set; }
        public LightType LightType { get; set; }
        public GroupType Type { get; set; }

        public int Id { get; set; }
        public Rectangle Rect { get; set; }
        public Vector3 Position;
        public Vector4 Color;
        public bool HasMoved { get; set; }

        public Light()
        {
        }
    }
}
