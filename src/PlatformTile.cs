/*
 * Sets up a static platform tile whose collision data comes from a 3D mesh. InitializeData creates
 * fresh InternalData, copies the type and move type from DisplayManager.Models for the tile's
 * title, and then calls Initialize, which needs Title set. Initialize builds a 10-unit map
 * rectangle, scans the chosen mesh's vertices for their bounding corners, drops the mesh reference
 * and derives a world bounding box. SetTransform builds the translation matrix once and leaves it
 * alone on later updates until m_bUpdateMatrices is set again.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using MysticMayhem.Input;
using MysticMayhem.Objects;
using MysticMayhem.Misc;
using MysticMayhem.RenderTargetAnimation;

namespace MysticMayhem
{
    public class PlatformTile : AGameObject
    {
        public override void SetState(AniState newState)
        {
        }

        public override void Initialize()
        {
            _transMatrixTemp = Matrix.Identity;
            m_bUpdateMatrices = true;
            // The map rectangle is 10 by 10 at ten times the map cell; for example, MapLocation
            // (3, 5) gives X 30 and Y 50.
            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;
            _modelBounds = new BoundingBox();

            // If a collision model keyed P exists, every tile except FB uses it. Otherwise a
            // collision model keyed by the title is used, and failing that, the first mesh of the
            // title's texture model, which needs a TextureData entry for the title.
            if (!string.IsNullOrEmpty(data.Title))
            {
                // See if the map texture name is contained in a 3D file.
                if ((DisplayManager.CollisionMeshes.ContainsKey("P")) && (data.Title != "FB"))
                    data.Mesh = DisplayManager.CollisionMeshes["P"].Meshes["CollisionMesh"];
                else if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                    data.Mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                else
                    // Use first mesh
                    data.Mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];

                // Min starts at the largest float and Max at the smallest, so the first vertex
                // sets both; if the mesh has no parts, they stay at these extremes.
                data.MinMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                data.MaxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                // Process all 3D mesh verts.
                foreach (var part in data.Mesh.MeshParts)
                {
                    // The buffer is read as raw floats, and the first three floats of each vertex
                    // are taken as its position, so position must be the first element of the
                    // vertex declaration.
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    int vertexBufferSize = part.NumVertices * stride;
                    float[] vertexData = new float[vertexBufferSize / sizeof(float)];
                    part.VertexBuffer.GetData<float>(part.VertexOffset * stride, vertexData, 0, vertexData.Length, sizeof(float));

                    // The loop steps one vertex at a time in floats; for example, a 32-byte stride
                    // and 3 vertices give 96 bytes, or 24 floats, and i visits 0, 8 and 16.
                    for (int i = 0; i < vertexBufferSize / sizeof(float); i += stride / sizeof(float))
                    {
                        Vector3 vertexPositions = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);
                        data.MinMesh = Vector3.Min(data.MinMesh, vertexPositions);
                        data.MaxMesh = Vector3.Max(data.MaxMesh, vertexPositions);
                    }
                }
                // Remove mesh reference
                data.Mesh = null;

                this.SetTransform();
                // Mesh extents are scaled by 0.01 and offset by Position, not by Transform; for
                // example, MaxMesh (50, 20, 0) at Position (1, 2, 0) gives (1.5, 2.2, 0).
                _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, 0.01f), data.Position);
                _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, 0.01f), data.Position);
            }
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();
            // Set after data.InitializeData, which zeroes Position and StartPosition.
            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.IsJumping = false;
            // Title must be a key in DisplayManager.Models, which SurvivalLevelReader.ReadObjects
            // fills.
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;
            
            // Initialize reads Title and Position, so it runs only after both are set.
            Initialize();
            data.CurrentState = AniState.Idle;
        }

        public override void ApplyMovement(GameTime gameTime)
        {
        }

        public void SetTransform()
        {
            // Rebuilds only when flagged; Initialize sets the flag, so the first call after it
            // builds the translation and later calls from Update reuse it.
            if (m_bUpdateMatrices)
            { 
                Matrix.CreateTranslation(ref data.Position, out data.Transform);
                m_bUpdateMatrices = false;
            }
        }

        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            // Set transform.
            this.SetTransform();
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
        }
    }
}
