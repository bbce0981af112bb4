/*
 * Represents a static map tile that neither moves nor draws itself but carries a world transform
 * and an axis-aligned bounding box. InitializeData fills the tile's data from a display name
 * already registered in DisplayManager.Models, then calls Initialize. Initialize picks a mesh,
 * scans its vertex positions for minimum and maximum corners, reads texture dimensions, builds the
 * translation matrix and places the bounds at the tile's position. Update only re-runs
 * SetTransform.
 */
using MysticMayhem;
using MysticMayhem.Misc;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MysticMayhem
{
    public class TextureTile : MysticMayhem.Objects.AGameObject
    {

        public override void SetState(AniState newState) { }

        public override void Initialize()
        {
            _transMatrixTemp = Matrix.Identity;

            // Indicate that the transform matrix and bounding sphere should be updated.
            // This flag is checked and reset in the SetTransform() method.
            m_bUpdateMatrices = true;

            // A 10-unit cell at ten times the map location; titles in Settings.DoubleItemsPlatform
            // widen it by 20 further down.
            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;

            _modelBounds = new BoundingBox();
            

            // Mesh bounds and dimensions are only gathered for titles with texture data.
            if (!String.IsNullOrEmpty(data.Title))
            {
                if (DisplayManager.TextureData.ContainsKey(data.Title))
                {

                    // A BTY tile gets no mesh. Any other title uses the shared collision mesh
                    // under key P whenever that key exists and the title is not FB; failing that,
                    // its own collision mesh, and last the first mesh of its texture model.
                    if (data.Title != "BTY")
                    {
                        if (MysticMayhem.DisplayManager.CollisionMeshes.ContainsKey("P") && data.Title != "FB")
                        {
                            data.Mesh = MysticMayhem.DisplayManager.CollisionMeshes["P"].Meshes["CollisionMesh"];
                        }
                        else if (MysticMayhem.DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                        {
                            data.Mesh = MysticMayhem.DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                            if (Settings.DoubleItemsPlatform.Contains(data.Title))
                            {
                                _rect.Width += 20;
                            }
                        }
                        else
                        {
                            data.Mesh = MysticMayhem.DisplayManager.TextureData[data.Title].Model.Meshes[0];
                        }
                        // The extremes start at the opposite float limits, so the first vertex
                        // read sets both corners.
                        data.MinMesh = new Vector3(float.MaxValue);
                        data.MaxMesh = new Vector3(float.MinValue);
                    }
                    else
                    {
                        // BTY is moved 0.05 back along Z and gets zero extents, so its bounds
                        // collapse to a single point at its position.
                        data.Position.Z -= 0.05f;
                        data.Mesh = null;
                        data.MinMesh = Vector3.Zero;
                        data.MaxMesh = Vector3.Zero;
                    }
                    if (data.Mesh != null)
                    {
                        foreach (ModelMeshPart part in data.Mesh.MeshParts)
                        {
                            // Stride is in bytes; with a 32-byte vertex the loop steps 8 floats
                            // and takes the first three as the position, so position must lead
                            // each vertex layout.
                            int Stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                            int vertexBufferSize = part.NumVertices * Stride;
                            // Each part's vertices are read from its own vertex offset, since
                            // parts can share one buffer.
                            float[] vertexData = new float[vertexBufferSize / sizeof(float)];
                            part.VertexBuffer.GetData<float>(part.VertexOffset * Stride, vertexData, 0, vertexData.Length, sizeof(float));

                            for (int i = 0; i < vertexBufferSize / sizeof(float); i += Stride / sizeof(float))
                            {
                                Vector3 v = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);
                                data.MinMesh = Vector3.Min(data.MinMesh, v);
                                data.MaxMesh = Vector3.Max(data.MaxMesh, v);
                            }
                        }
                    }

                    // A texture width of 250 gives DimensionsX 250 and ActualX 2.5.
                    data.DimensionsX = MysticMayhem.DisplayManager.TextureData[data.Title].Dimensions.X.ToInt();
                    data.DimensionsY = MysticMayhem.DisplayManager.TextureData[data.Title].Dimensions.Y.ToInt();
                    data.ActualX = MysticMayhem.DisplayManager.TextureData[data.Title].Dimensions.X * 0.01f;
                    data.ActualY = MysticMayhem.DisplayManager.TextureData[data.Title].Dimensions.Y * 0.01f;

                    // Only an Idle entry with exactly three values sets these: the third becomes
                    // DisplayPositionOverride and the first DisplayPositionY.
                    if (DisplayManager.TextureData[data.Title].TextureInfo != null && DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(AniState.Idle) && DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle].Count() == 3)
                    {
                        data.DisplayPositionOverride = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][2];
                        data.DisplayPositionY = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][0];
                    }
                }
            }
            
            SetTransform();
            // Mesh extents are scaled by 0.01 and then offset by position, so a MaxMesh of (100,
            // 50, 0) at position (2, 0, 0) gives a Max of (3, 0.5, 0).
            _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, 0.01f), data.Position);
            _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, 0.01f), data.Position);
        }

        public override void InitializeData(Microsoft.Xna.Framework.Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();
            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0.0f, 0.0f, 0f);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.IsJumping = false;
            // Unlike TextItem, nothing is registered here, so displayName must already be a key in
            // DisplayManager.Models.
            data.Type = DisplayManager.Models[data.Title].Type;
            Initialize();
            
            data.CurrentState = AniState.Idle;
        }

        public override void ApplyMovement(Microsoft.Xna.Framework.GameTime gameTime) { }

        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                // Only translation goes into Transform; data.Rotation is not applied.
                Matrix.CreateTranslation(ref data.Position, out data.Transform);
                m_bUpdateMatrices = false;
            }
        }

        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            SetTransform();
        }

        public override void Draw(GameTime gameTime, Camera camera) { }
    }
}
