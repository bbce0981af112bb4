/*
 * Sets up a tile that never moves and keeps only its transform, mirror matrix and bounding box.
 * InitializeData fills a fresh InternalData from DisplayManager.Models and calls Initialize.
 * Initialize measures the tile's mesh, copies size and idle-frame settings from
 * DisplayManager.TextureData, and builds the matrices. Update only re-runs SetTransform, whose
 * dirty flag this class raises only in Initialize. SetState, ApplyMovement and Draw are empty.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using MysticMayhem.Objects;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class BackgroundTextureTile : AGameObject
    {
        /// <summary>
        /// no need
        /// </summary>
        /// <param name="newState"></param>
        public override void SetState(AniState newState)
        {
        }

        public override void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;
            m_bUpdateMatrices = true;

            // A MapLocation of (3, 4) gives a 10 by 10 rectangle at (30, 40).
            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;
            data.SetFacingLocation = SpriteEffects.None;
            _modelBounds = new BoundingBox();

            // If the title is not registered in TextureData, the tile keeps an empty bounding box,
            // and Update builds its matrices the first time through the flag set above.
            if (!string.IsNullOrEmpty(data.Title) && DisplayManager.TextureData.ContainsKey(data.Title))
            {
                // A collision model registered under the same title takes precedence over the
                // display model's first mesh.
                if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                {
                    _mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                }
                else
                {
                    _mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];
                }
                // Starting from the extreme float values lets the first vertex replace both
                // corners.
                _minMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                _maxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                foreach (ModelMeshPart part in _mesh.MeshParts)
                {
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    int vertexBufferSize = part.NumVertices * stride;

                    // The buffer is read as raw floats starting at this part's first vertex. A
                    // 32-byte stride means 8 floats per vertex, so 4 vertices give indices 0, 8,
                    // 16 and 24, and the first three floats of each vertex are taken as x, y and
                    // z.
                    float[] vertexData = new float[vertexBufferSize / sizeof(float)];
                    part.VertexBuffer.GetData<float>(part.VertexOffset * stride, vertexData, 0, vertexData.Length, sizeof(float));

                    // Iterate over all the vertices and compare each
                    // one with the mins and maxs
                    for (int i = 0; i < vertexBufferSize / sizeof(float); i += stride / sizeof(float))
                    {
                        Vector3 vertex = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);

                        _minMesh = Vector3.Min(_minMesh, vertex);
                        _maxMesh = Vector3.Max(_maxMesh, vertex);
                    }
                }

                _meshes = null;
                // Dimensions are divided by 100, so 250 by 100 becomes 2.5 by 1.
                data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X / 100f;
                data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y / 100f;
                // A title without idle info keeps the default frame count.
                if (DisplayManager.TextureData[data.Title].TextureInfo != null &&
                       DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(AniState.Idle))
                    data.MaxFrameCount = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][1];

                // When there are exactly three idle values, the first becomes the display Y
                // position and the third the override; the second is the frame count read above.
                if (DisplayManager.TextureData[data.Title].TextureInfo != null &&
                       DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(AniState.Idle) &&
                       DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle].Count() == 3)
                {
                    data.DisplayPositionOverride = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][2];
                    data.DisplayPositionY = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][0];
                }

                SetTransform();

                // Mesh extents are scaled by 0.01 and moved to the position, so a MinMesh of (-50,
                // -50, 0) at (2, 1, 0) gives a corner at (1.5, 0.5, 0).
                _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, 0.01f), data.Position);
                _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, 0.01f), data.Position);
            }
        }

        /// <summary>
        /// displayName must be a key of DisplayManager.Models. The title is stored before
        /// Initialize because every lookup there uses it.
        /// </summary>
        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();
            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0f, 0f, 0f);

            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;

            data.IsJumping = false;

            Initialize();

            SetState(AniState.Idle);
        }

        public override void ApplyMovement(GameTime gameTime)
        {
        }

        /// <summary>
        /// update the tranform matrix
        /// </summary>
        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out data.Transform);

                // Scale is applied before translation, and the translation is the tile position
                // moved 1.045 along Z, so (2, 3, 0.5) yields (2, 3, 1.545).
                Matrix.CreateScale(1f,1f,-1, out _tempFlipScale);
                _flipTemp = new Vector3(Position.X, Position.Y, Position.Z + (0.1f * 10f) + 0.045f);
                Matrix.CreateTranslation(ref _flipTemp, out _tempFlipTranslation);
                Matrix.Multiply(ref _tempFlipScale, ref _tempFlipTranslation, out m_flip);
                m_bUpdateMatrices = false;
            }
        }

        /// <summary>
        /// updates the transform.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            SetTransform();
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
        }
    }
}
