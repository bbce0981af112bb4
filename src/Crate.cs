/*
 * A stationary crate that its first projectile hit destroys. Initialize measures mesh extents once
 * and fixes the bounding box at the position it holds then; nothing moves the crate afterward,
 * since ApplyMovement and Draw are empty. Each Update checks projectile collisions, and the first
 * hit zeroes health and marks the crate dead and finally dead through OnKilled.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;
using MysticMayhem.Objects;

namespace MysticMayhem
{
    public class Crate : MysticMayhem.Objects.AGameObject
    {
        #region Variables
        private IGameObject3D g;

        private Explode explode;

        /// <summary>
        /// Copy of ModelBounds taken on each collision check; its bottom becomes PreviousBottom.
        /// </summary>
        private BoundingBox bounds;
        private bool isShot;
        #endregion

        #region Methods
        public override void SetState(AniState newState)
        {
            data.CurrentState = newState;
        }

        /// <summary>
        /// Destroys the crate without a hit; the effects run only while IsDead is false.
        /// </summary>
        public void QueueDead()
        {
            data.Health = 0;
            data.IsExploding = true;
            OnKilled("explode");
        }

        public override void Initialize()
        {
            _rotXMatrixTemp = _rotYMatrixTemp = _rotZMatrixTemp = _transMatrixTemp = Matrix.Identity;

            m_bUpdateMatrices = true;

            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;
            _modelBounds = new BoundingBox();

            // With no title the bounds stay an empty default box.
            if (!String.IsNullOrEmpty(data.Title))
            {
                // Uses the collision mesh for the title if there is one, otherwise the first mesh
                // of the display model.
                if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                {
                    _mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                }
                else
                {
                    _mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];
                }

                // Seeds at the float extremes; the first three floats of each vertex are read as
                // its position, stepping by the stride in floats.
                _minMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                _maxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);

                foreach (ModelMeshPart meshPart in _mesh.MeshParts)
                {
                    int vertexStride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;
                    int vertexBufferSize = meshPart.NumVertices * vertexStride;
                    float[] vertexData = new float[vertexBufferSize / sizeof(float)];

                    meshPart.VertexBuffer.GetData(meshPart.VertexOffset * vertexStride, vertexData, 0, vertexData.Length, sizeof(float));

                    for (int i = 0; i < vertexBufferSize / sizeof(float); i += vertexStride / sizeof(float))
                    {
                        Vector3 vertex = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);
                        _minMesh = Vector3.Min(_minMesh, vertex);
                        _maxMesh = Vector3.Max(_maxMesh, vertex);
                    }
                }

                _mesh = null;
                _meshes = null;
                // m_bUpdateMatrices was set above, so this builds the translation and clears the
                // flag.
                SetTransfrom();

                // Bounds are computed only here: the extents scaled by 0.01 plus the position at
                // this moment.
                _modelBounds.Min = Vector3.Add(Vector3.Multiply(_minMesh, .01f), data.Position);
                _modelBounds.Max = Vector3.Add(Vector3.Multiply(_maxMesh, .01f), data.Position);
            }
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();

            // The position is set before Initialize, which places the bounds from it.
            Position = data.StartPosition = position;
            Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;

            data.IsJumping = false;

            this.Initialize();
            SetState(AniState.Walk);

            // With a title this does nothing, because Initialize already cleared the flag; with an
            // empty title the flag is still set and this call builds the translation.
            SetTransfrom();
        }

        public void SetTransfrom()
        {
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out data.Transform);

                m_bUpdateMatrices = false;
            }
        }

        private void HandleCollisions(GameTime gameTime)
        {
            bounds = ModelBounds;

            isShot = DisplayManager.ProjectileItems.CheckCollisions(ModelBounds, data.ID, data.IsFinallyDead);

            // IsFinallyDead blocks repeat handling, so only the first hit counts.
            if (isShot && !data.IsFinallyDead)
            {
                data.Health = 0;
                SetState(AniState.Dead);
                data.IsFinallyDead = true;

                OnKilled("explode");
            }

            data.PreviousBottom = bounds.Min.Y;
        }

        /// <summary>
        /// Plays the sound and takes a new MaxID while not dead; only the "explode" type sets
        /// IsDead and IsFinallyDead, which stops repeats.
        /// </summary>
        private void OnKilled(string type)
        {
            if (!data.IsDead)
            {
                DisplayManager.AudioSystem.PlaySound("growl");

                LevelController.MaxID = LevelController.MaxID + 1;

                switch (type)
                {
                    case "explode":
                        data.IsDead = true;
                        data.IsFinallyDead = true;

                        break;
                    default:
                        break;
                }
            }
        }

        #region Updating
        /// <summary>
        /// Collisions come first, then the translation refresh, which does nothing unless the flag
        /// is set.
        /// </summary>
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            HandleCollisions(gameTime);

            SetTransfrom();
        }
        #endregion

        #region Rendering
        public override void Draw(GameTime gameTime, Camera camera)
        { }
        #endregion

        public override void ApplyMovement(GameTime gameTime)
        { }
        #endregion
    }
}
