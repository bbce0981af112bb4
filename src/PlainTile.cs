/*
 * Sets up a tile that never moves, built either from a parsed map row or from a title registered
 * in DisplayManager.Models, and keeps its bounding box and mirror matrix. Both SetPlainTile and
 * InitializeData build a fresh InternalData and then call Initialize. Initialize measures the
 * tile's collision or display mesh and builds the matrices once through the dirty flag. Update
 * only re-runs SetTransform, and SetState, ApplyMovement, Draw3d and Draw are empty.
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
    public class PlainTile : AGameObject
    {
        /// <summary>
        /// set internal data and the mesh bounds of the tile's model
        /// </summary>
        public override void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;
            m_bUpdateMatrices = true;

            _rect = new Rectangle(1, 1, 1, 1);
            // A MapLocation of (3, 4) yields a 10 by 10 rectangle at (30, 40).
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;

            _modelBounds = new BoundingBox();

            // Without a title, no mesh is measured and the matrices are first built by Update.
            if (!string.IsNullOrEmpty(data.Title))
            {
                // A collision model registered under the title takes precedence over the display
                // model's first mesh.
                if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                {
                    data.Mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                }
                else
                {
                    data.Mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];
                }

                // Starting from the extreme float values lets the first vertex replace both
                // corners.
                data.MinMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                data.MaxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                foreach (ModelMeshPart part in data.Mesh.MeshParts)
                {
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    int vertexBufferSize = part.NumVertices * stride;

                    // Raw floats are read starting at the part's first vertex. A 32-byte stride
                    // gives 8 floats per vertex, so loop indices run 0, 8, 16 and so on, and the
                    // first three floats of each vertex are read as x, y and z.
                    float[] vertexData = new float[vertexBufferSize / sizeof(float)];
                    part.VertexBuffer.GetData<float>(part.VertexOffset * stride, vertexData, 0, vertexData.Length, sizeof(float));

                    // Iterate over all the vertices and compare each
                    // one with the mins and maxs
                    for (int i = 0; i < vertexBufferSize / sizeof(float); i += stride / sizeof(float))
                    {
                        Vector3 vertex = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);

                        data.MinMesh = Vector3.Min(data.MinMesh, vertex);
                        data.MaxMesh = Vector3.Max(data.MaxMesh, vertex);
                    }
                }
                // Only the measured extents are kept; the mesh reference is dropped from data.
                data.Mesh = null;
                SetTransform();
            }
        }

        public override void SetState(AniState newState)
        {
        }

        /// <summary>
        /// sets the data from the array that is passed in
        /// </summary>
        /// <param name="inputData"></param>
        public void SetPlainTile(string[] inputData)
        {
            try
            {
                data = new InternalData();
                data.InitializeData();
                data.IsVisible = true;
                // The row is read by position. Entries 2 to 4 are the position, parsed with the
                // game's culture; entry 5 is a content asset name for the model and entry 7 the
                // title, so at least 8 entries are needed. Entries 8 to 12 are optional.
                data.Position = data.StartPosition = new Vector3(float.Parse(inputData[2], Settings.Culture.NumberFormat), float.Parse(inputData[3], Settings.Culture.NumberFormat), float.Parse(inputData[4], Settings.Culture.NumberFormat));
                data.Rotation = new Vector3(0f, 0f, 0f);

                if (!string.IsNullOrEmpty(inputData[7]))
                {
                    data.Title = inputData[7];
                    ObjectTextureData info = new ObjectTextureData();
                    info.Model = DisplayManager.Content.Load<Model>(inputData[5]);
                    // The model is loaded even when the title is already registered, and only the
                    // first registration is kept.
                    if (!DisplayManager.TextureData.ContainsKey(inputData[7]))
                    {
                        DisplayManager.TextureData.Add(inputData[7], info);
                    }
                }
                if (inputData.Count() > 8 && !string.IsNullOrEmpty(inputData[8]))
                {
                    // The movement name is matched to an ImageMovement value, ignoring case.
                    data.ImageMovementSetting = (ImageMovement)Enum.Parse(typeof(ImageMovement), inputData[8], true);
                }

                // Start, Min, Max and Speed come from entries 9 to 12 and are read only when the
                // row is long enough and the entry is not empty.
                if (inputData.Count() > 9 && !string.IsNullOrEmpty(inputData[9]))
                {
                    data.Start = float.Parse(inputData[9], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 10 && !string.IsNullOrEmpty(inputData[10]))
                {
                    data.Min = float.Parse(inputData[10], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 11 && !string.IsNullOrEmpty(inputData[11]))
                {
                    data.Max = float.Parse(inputData[11], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 12 && !string.IsNullOrEmpty(inputData[12]))
                {
                    data.Speed = float.Parse(inputData[12], Settings.Culture.NumberFormat);
                }
            }
            catch (Exception ex)
            {
                // A bad row reaches the caller rather than leaving a half-filled tile.
                throw;
            }
            // Unlike InitializeData, this path sets no ID, Type or move type.
            data.IsJumping = false;
            data.CurrentState = AniState.Idle;
            Initialize();
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();
            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0f, 0f, 0f);


            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;

            data.IsJumping = false;

            // displayName must be a key of DisplayManager.Models.
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;

            Initialize();

            // The state is set after Initialize, which does not read it.
            data.CurrentState = AniState.Idle;
        }

        public override void ApplyMovement(GameTime gameTime)
        {
        }

        public void Draw3d(GameTime gameTime, Camera camera)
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

                // Scaling Z by -1 comes before translating to the position moved 1.045 along Z, so
                // a tile at (2, 3, 0.5) gets a translation of (2, 3, 1.545).
                Matrix.CreateScale(1f,1f,-1, out _tempFlipScale);
                _flipTemp = new Vector3(Position.X, Position.Y, Position.Z + (0.1f * 10f) + 0.045f);
                Matrix.CreateTranslation(ref _flipTemp, out _tempFlipTranslation);
                Matrix.Multiply(ref _tempFlipScale, ref _tempFlipTranslation, out m_flip);

                // Mesh extents are scaled by 0.01 and then moved to the position, so a MinMesh of
                // (-50, -50, -10) at (2, 1, 0) gives a corner at (1.5, 0.5, -0.1).
                _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, 0.01f), data.Position);
                _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, 0.01f), data.Position);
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
