using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem
{
    /// <summary>
    /// A textured rectangle of two triangles, drawn with DrawUserIndexedPrimitives. The whole
    /// texture is stretched over it, upper left at (0, 0).
    /// </summary>
    public class Quad
    {
        public VertexPositionNormalTexture[] Vertices = new VertexPositionNormalTexture[4];
        public short[] Indexes = new short[6];

        /// <summary>
        /// Places the quad centred on origin, facing along normal, with up along the height.
        /// </summary>
        public void Initialize(Vector3 origin, Vector3 normal, Vector3 up, float width, float height)
        {
            Vector3 left = Vector3.Cross(normal, up);
            Vector3 upperCenter = (up * height / 2) + origin;
            Vector3 upperLeft = upperCenter + (left * width / 2);
            Vector3 upperRight = upperCenter - (left * width / 2);
            Vector3 lowerLeft = upperLeft - (up * height);
            Vector3 lowerRight = upperRight - (up * height);

            Vertices[0] = new VertexPositionNormalTexture(lowerLeft, normal, new Vector2(0, 1));
            Vertices[1] = new VertexPositionNormalTexture(upperLeft, normal, new Vector2(0, 0));
            Vertices[2] = new VertexPositionNormalTexture(lowerRight, normal, new Vector2(1, 1));
            Vertices[3] = new VertexPositionNormalTexture(upperRight, normal, new Vector2(1, 0));

            // Clockwise seen from the front, the face XNA draws by default.
            Indexes[0] = 0;
            Indexes[1] = 1;
            Indexes[2] = 2;
            Indexes[3] = 2;
            Indexes[4] = 1;
            Indexes[5] = 3;
        }
    }
}
