/*
 * A level tile whose Draw does nothing and which keeps only a transform and a bounding box, moved
 * on each update by an action handler chosen from its platform move type. Either InitializeData
 * overload builds fresh data and goes through SetValues, which fills data from the Models entry
 * and then calls Initialize to measure mesh extents and pick the handler. Update lets the handler
 * change data, then SetTransfrom rebuilds the translation and bounds only when the update flag is
 * set.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class ChangeStateTile : MysticMayhem.Objects.AGameObject
    {
        #region Variables
        /// <summary>
        /// Null unless PlatformMoveType is Fall; ApplyMovement skips a null handler.
        /// </summary>
        public MysticMayhem.Objects.IActionHandler actionHandler;
        #endregion

        #region Methods

        #region Initialization

        public override void Initialize()
        {
            _rotXMatrixTemp = _rotYMatrixTemp = _rotZMatrixTemp = _transMatrixTemp = Matrix.Identity;

            // With no title or no texture data, no handler is created, and the tile does not
            // move.
            if (!String.IsNullOrEmpty(data.Title) && DisplayManager.TextureData.ContainsKey(data.Title))
            {
                m_bUpdateMatrices = true;

                _rect = new Rectangle(1, 1, 1, 1);

                _modelBounds = new BoundingBox();
                moveTime = TimeSpan.Zero;
                data.Speed = DisplayManager.Models[data.Title].Speed;

                // Uses the collision mesh stored under the title if there is one, otherwise the
                // first mesh of the display model.
                if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                {
                    try
                    {
                        data.Mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    data.Mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];
                }

                // Seeds at the float extremes so the first vertex replaces both; the first three
                // floats of each vertex are read as its position.
                data.MinMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                data.MaxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);

                foreach (ModelMeshPart meshPart in data.Mesh.MeshParts)
                {
                    int vertexStride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;
                    int vertexBufferSize = meshPart.NumVertices * vertexStride;
                    float[] vertexData = new float[vertexBufferSize / sizeof(float)];

                    meshPart.VertexBuffer.GetData(meshPart.VertexOffset * vertexStride, vertexData, 0, vertexData.Length, sizeof(float));

                    for (int i = 0; i < vertexBufferSize / sizeof(float); i += vertexStride / sizeof(float))
                    {
                        Vector3 vertex = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);
                        data.MinMesh = Vector3.Min(data.MinMesh, vertex);
                        data.MaxMesh = Vector3.Max(data.MaxMesh, vertex);
                    }
                }

                // Only the extents are kept.
                data.Mesh = null;

                data.CanShoot = true;
                // m_bUpdateMatrices was set above, so this call builds the first transform and
                // bounds.
                SetTransfrom();

                // Only Fall has a handler; any other move type leaves actionHandler null and the
                // tile still.
                switch (data.PlatformMoveType)
                {
                    case PlatformMoveType.Fall:
                        actionHandler = new MysticMayhem.Objects.FallAction();
                        break;
                }
            }
        }

        #region Initializing Data

        /// <summary>
        /// Only records the state; this tile reads no animation rows.
        /// </summary>
        public override void SetState(AniState newState)
        {
            data.CurrentState = newState;
        }

        /// <summary>
        /// This overload sets _isSurvival to true and the other sets it to false; both build fresh
        /// data.
        /// </summary>
        public void InitializeData(Vector3 position, int id, string displayName, bool isFromSurvival)
        {
            data = new InternalData();
            data.InitializeData();
            _isSurvival = true;
            SetValues(position, id, displayName);
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();
            _isSurvival = false;
            SetValues(position, id, displayName);
        }

        protected void SetValues(Vector3 position, int id, string displayName)
        {
            //Default state setting
            moveStateYDown = false;
            moveStateYUp = false;

            data.Position = data.StartPosition = position;
            data.Rotation = Vector3.Zero;
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.Type = DisplayManager.Models[data.Title].Type;

            data.Min = DisplayManager.Models[data.Title].Min;
            // TempX and Max both take the model's Max value, while Min takes its Min.
            data.TempX = data.Max = DisplayManager.Models[data.Title].Max;

            data.IsJumping = false;

            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;

            // Initialize runs after Title and PlatformMoveType are set, since it reads both.
            Initialize();

            data.CurrentState = AniState.Idle;
        }
        #endregion
        #endregion

        #region Updating

        public override void ApplyMovement(GameTime gameTime)
        {
            // The handler gets data and the update flag by ref, so it can move the tile and ask
            // for a bounds rebuild.
            if (actionHandler != null)
                actionHandler.PerformAction(ref data, ref m_bUpdateMatrices, gameTime);
        }

        public void SetTransfrom()
        {
            // The flag is cleared after each rebuild, so a tile that does not move does no matrix
            // work per frame. Bounds are the mesh extents scaled by 0.01 plus the position.
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out data.Transform);
                
                _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, .01f), data.Position);
                _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, .01f), data.Position);

                m_bUpdateMatrices = false;
            }
        }

        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            ApplyMovement(gameTime);

            SetTransfrom();
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Draws nothing.
        /// </summary>
        public override void Draw(GameTime gameTime, Camera camera)
        {
        }
        #endregion
        #endregion
    }
}
