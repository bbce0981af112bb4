/*
 * Builds a map tile game object from a display model entry. InitializeData fills a fresh data
 * record and calls Initialize, which sets a 10-by-10 map rectangle, scans the mesh vertices for
 * min and max corners, and picks a movement handler from the model's platform move type. Each
 * Update passes data to that handler, which may set m_bUpdateMatrices, and SetTransform then
 * rebuilds the world matrix and bounds only while that flag is set. State changes and drawing do
 * nothing here.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MysticMayhem.Misc;
using MysticMayhem.Objects;
#endregion

namespace MysticMayhem
{
    public class PowerUpTile : AGameObject
    {
        /// <summary>
        /// Stays null for move types without a handler, and ApplyMovement then skips movement.
        /// </summary>
        public IActionHandler actionHandler;
        public override void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;

            // Forces the SetTransform call later in this method to build the matrices and bounds
            // at least once.
            m_bUpdateMatrices = true;

            _rect = new Rectangle(1, 1, 1, 1);
            // Each map cell covers a 10-unit square, so map location (3, 4) gives a rectangle at
            // (30, 40).
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;

            _modelBounds = new BoundingBox();
            if (!string.IsNullOrEmpty(data.Title))
            {

                data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;
                // Tiles move at half the speed configured for their model.
                data.Speed = DisplayManager.Models[data.Title].Speed * .5f;
                // A separate collision model, when present, supplies a mesh named CollisionMesh;
                // otherwise the first mesh of the display model is scanned.
                if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                {
                    data.Mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                }
                else
                {
                    data.Mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];
                }

                // The extents start at opposite extremes so that the first vertex replaces both.
                data.MinMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                data.MaxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                foreach (ModelMeshPart part in data.Mesh.MeshParts)
                {
                    int vertexStride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    int vertexBufferSize = part.NumVertices * vertexStride;
                    // The loop below treats the first three floats of each vertex as its position.
                    float[] vertexData = new float[vertexBufferSize / sizeof(float)];
                    part.VertexBuffer.GetData<float>(part.VertexOffset * vertexStride, vertexData, 0, vertexData.Length, sizeof(float));
                    // Steps one whole vertex at a time; with a 32-byte stride the index advances
                    // by 8 floats.
                    for (int j = 0; j < vertexBufferSize / sizeof(float); j += vertexStride / sizeof(float))
                    {
                        Vector3 vertex = new Vector3(vertexData[j], vertexData[j + 1], vertexData[j + 2]);
                        data.MinMesh = Vector3.Min(data.MinMesh, vertex);
                        data.MaxMesh = Vector3.Max(data.MaxMesh, vertex);
                    }
                }
                // Only the extents are kept; the mesh reference is dropped once they are known.
                data.Mesh = null;
                SetTransform();

                switch (data.PlatformMoveType)
                {
                    case PlatformMoveType.MoveHorizontal:
                        actionHandler = new MoveHorizontalAction();
                        break;
                    case PlatformMoveType.MoveVertical:
                        actionHandler = new MoveVerticalAction();
                        break;
                    case PlatformMoveType.RotateY:
                    case PlatformMoveType.Heart:
                        actionHandler = new RotateYAction();
                        break;
                    // Other move types leave actionHandler null, and the tile does not move.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Tiles ignore animation state changes.
        /// </summary>
        public override void SetState(AniState newState)
        {
        }

        /// <summary>
        /// Creates a new data record, so any earlier position, rotation or state is discarded;
        /// Title must be set before Initialize runs because Initialize looks up the model by it.
        /// </summary>
        public override void InitializeData(Vector3 position,
                                       int id,
                                       float scale,
                                       string displayName)
        {

            data = new InternalData();
            data.InitializeData();
            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.IsJumping = false;
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;

            Initialize();
            data.CurrentState = AniState.Idle;
        }

        public override void ApplyMovement(GameTime gameTime)
        {
            if (actionHandler != null)
                actionHandler.PerformAction(ref data, ref m_bUpdateMatrices, gameTime);
        }

        /// <summary>
        /// Returns a world matrix that rotates the tile about a pivot on the top back edge of its
        /// bounds (Max.Y, Max.Z) at its own X, not about its center. The center's offset from the
        /// pivot is rotated, then added back to the pivot to give the translation.
        /// </summary>
        public Matrix OrginRotationSet()
        {
            Origin = Vector3.Zero;
            Center = data.Position;
            RotationPoint = new Vector3(data.Position.X, ModelBounds.Max.Y, ModelBounds.Max.Z);
            AdjustedPoint = Center - RotationPoint;

            RotationMatrix = Matrix.CreateRotationX(data.Rotation.X)
            * Matrix.CreateRotationY(data.Rotation.Y)
            * Matrix.CreateRotationZ(data.Rotation.Z);

            AdjustedPoint = Vector3.Transform(AdjustedPoint, RotationMatrix);
            FinalPoint = AdjustedPoint + RotationPoint;

            return RotationMatrix * Matrix.CreateTranslation(FinalPoint);
        }

        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                // The product is rotation X, then Y, then Z, then translation, so with XNA's row
                // vectors the mesh turns about its local origin before moving to Position.
                Matrix.CreateTranslation(ref data.Position, out _transMatrixTemp);
                Matrix.CreateRotationX(data.Rotation.X, out _rotXMatrixTemp);
                Matrix.CreateRotationY(data.Rotation.Y, out _rotYMatrixTemp);
                Matrix.CreateRotationZ(data.Rotation.Z, out _rotZMatrixTemp);

                Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _rotZMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _transMatrixTemp, out data.Transform);

                // Mesh extents are scaled by 0.01 and offset by position; rotation is not applied.
                // For example, MaxMesh (100, 50, 100) at position (5, 0, 5) gives Max (6, 0.5, 6).
                _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, .01f), data.Position);
                _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, .01f), data.Position);
                // Later calls do nothing until a movement handler sets the flag again.
                m_bUpdateMatrices = false;
            }
        }

        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            // Movement runs even for dead tiles; only the transform rebuild is skipped.
            ApplyMovement(gameTime);
            if (!IsFinallyDead)
            {
                SetTransform();
            }
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
        }

    }
}
