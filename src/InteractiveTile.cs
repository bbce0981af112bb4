/*
 * Sets up a static level tile as a game object: a 10-unit grid rectangle, a collision mesh, an
 * axis-aligned bounding box measured from that mesh's vertices, and sprite sizing and frame data
 * read from DisplayManager.TextureData. InitializeData fills a fresh InternalData and then calls
 * Initialize. Initialize needs data.Title and data.Position set first. Each Update turns the tile
 * to ±90° around Y when the view is not side-on, and back to 0 in side view. SetTransform rebuilds
 * data.Transform only when m_bUpdateMatrices has been raised.
 */
using MysticMayhem.Objects;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem
{
    /// <summary>
    /// SetState, ApplyMovement and Draw are empty here, so Update's facing turn is all the tile
    /// does each frame.
    /// </summary>
    public class InteractiveTile : AGameObject
    {
        public override void SetState(AniState newState)
        {
        }

        public override void Initialize()
        {
            // Starting from identity with the flag raised makes the SetTransform call at the end
            // of Initialize build data.Transform.
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;

            m_bUpdateMatrices = true;

            // initialize the bounding rectangle
            _rect = new Rectangle(1, 1, 1, 1);

            // Map cells are 10 units wide, so MapLocation (3, 2) gives a 10×10 rectangle at (30,
            // 20).
            _rect.X = Misc.Extension.ToInt(MapLocation.X) * 10;
            _rect.Y = Misc.Extension.ToInt(MapLocation.Y) * 10;
            _rect.Width = 10;
            _rect.Height = 10;

            _modelBounds = new BoundingBox();

            if (!string.IsNullOrEmpty(data.Title) && DisplayManager.TextureData.ContainsKey(data.Title))
            {
                // When a shared "P" collision mesh exists, it is used for every title except "FB".
                // Otherwise the title's own collision mesh is used, and failing that, the first
                // mesh of the texture's model.
                if (DisplayManager.CollisionMeshes.ContainsKey("P") && data.Title != "FB")
                    data.Mesh = DisplayManager.CollisionMeshes["P"].Meshes["CollisionMesh"];
                else if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                    data.Mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                else
                    data.Mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];

                // Starting from the extreme float values lets the first vertex replace both
                // corners.
                data.MinMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                data.MaxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);
 
                if (data.Mesh != null)
                {
                    foreach (var part in data.Mesh.MeshParts)
                    {
                        // Each vertex is read as `stride / 4` floats. With a 32-byte stride and 4
                        // vertices, that is 32 floats, and the loop visits i = 0, 8, 16, 24.
                        int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                        int vertexBufferSize = part.NumVertices * stride;
                        float[] vertexData = new float[vertexBufferSize / sizeof(float)];

                        part.VertexBuffer.GetData(part.VertexOffset * stride, vertexData, 0, vertexData.Length, sizeof(float));

                        for (int i = 0; i < vertexBufferSize / sizeof(float); i += stride / sizeof(float))
                        {
                            // The position is taken from the first three floats of each vertex.
                            var v = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);
                            data.MinMesh = Vector3.Min(data.MinMesh, v);
                            data.MaxMesh = Vector3.Max(data.MaxMesh, v);
                        }
                    }
                }                

                // These lookups need the title check above too.
                data.DimensionsX = Misc.Extension.ToInt(DisplayManager.TextureData[data.Title].Dimensions.X);
                data.DimensionsY = Misc.Extension.ToInt(DisplayManager.TextureData[data.Title].Dimensions.Y);

                // The 0.01 factor matches the one applied to the mesh extents when the bounds are
                // built.
                data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X * 0.01f;
                data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y * 0.01f;

                // In the Idle entry of TextureInfo, element [1] is the frame count. Only a
                // three-element entry also supplies the override [2] and the display Y [0].
                if (DisplayManager.TextureData[data.Title].TextureInfo != null &&
                    DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(AniState.Idle))
                    data.MaxFrameCount = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][1];

                if (DisplayManager.TextureData[data.Title].TextureInfo != null &&
                    DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(AniState.Idle) &&
                    DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle].Count() == 3)
                {
                    data.DisplayPositionOverride = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][2];
                    data.DisplayPositionY = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][0];
                }
            }

            SetTransform();

            // The bounds are built from data.Position, not data.Transform, so the Y rotation never
            // changes them.
            _modelBounds.Min = (data.MinMesh * 0.01f) + data.Position;
            _modelBounds.Max = (data.MaxMesh * 0.01f) + data.Position;
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            // Title and Position must be set before Initialize, which reads both. The Idle state
            // is set only after Initialize returns.
            data = new InternalData();
            data.InitializeData();

            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.IsJumping = false;
            data.Type = DisplayManager.Models[data.Title].Type;

            Initialize();

            data.SettingState = data.CurrentState = AniState.Idle;
        }

        public override void ApplyMovement(GameTime gameTime)
        {
        }

        /// <summary>
        /// Row-vector order: rotation first, then translation. The flag is cleared, so unchanged
        /// frames skip the rebuild.
        /// </summary>
        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out _transMatrixTemp);
                Matrix.CreateRotationY(data.Rotation.Y, out _rotYMatrixTemp);
                Matrix.Multiply(ref _rotYMatrixTemp, ref _transMatrixTemp, out  data.Transform);
                m_bUpdateMatrices = false;
            }
        }

        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            // The turn happens only while Rotation.Y is 0, so once turned, the tile keeps its side
            // until side view resets it. For example, player X 5 and tile X 3 gives +90°.
            if (!DisplayManager.IsSideView && data.Rotation.Y == 0)
            {
                data.Rotation.Y = MathHelper.ToRadians(LevelController.Player.Position.X > data.Position.X ? 90 : -90);
                m_bUpdateMatrices = true;
            }
            else if (DisplayManager.IsSideView && data.Rotation.Y != 0)
            {
                data.Rotation.Y = 0;
                m_bUpdateMatrices = true;
            }

            SetTransform();
            
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
        }
    }
}
