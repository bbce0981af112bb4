using MysticMayhem.Objects;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class GameObject3D : AGameObject
    {
        public bool isLevel;

        /// <summary>
        /// Initializes the internaldata for the gameobject.
        /// </summary>
        /// <param name="position">The starting positon.</param>
        /// <param name="id">The unique id of the object.</param>
        /// <param name="scale">The scale of the object.</param>
        /// <param name="displayName">The name of the texture assigned.</param>
        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();

            Position = data.StartPosition = position;
            data.Rotation = new Vector3(0f, 0f, 0f);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.IsJumping = false;
            data.Type = DisplayManager.Models[data.Title].Type;

            Initialize();
            data.CurrentState = AniState.Idle;
        }

        public void QueueDead()
        {
            data.Health = 0;
            data.IsExploding = true;
        }

        public override void SetState(AniState newState)
        {
            data.CurrentState = data.SettingState = newState;
        }

        public override void Initialize()
        {
            data.HitCounter = TimeSpan.Zero;
            m_bUpdateMatrices = true;
            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = Extension.ToInt(MapLocation.X) * 10;
            _rect.Y = Extension.ToInt(MapLocation.Y) * 10;
            _rect.Width = 10;
            _rect.Height = 10;
            _modelBounds = new BoundingBox();

            if (data != null && data.Title != null)
            {
                DisplayManager.TextureData[data.Title].Model.CopyAbsoluteBoneTransformsTo(
                    new Matrix[DisplayManager.TextureData[data.Title].Model.Bones.Count]);

                if (!string.IsNullOrEmpty(data.Title) && data.Title != "test" && data.Title != "ready" && data.Title != "set" && data.Title != "go" && !data.Title.StartsWith("levelSpot"))
                {
                    data.Type = DisplayManager.Models[data.Title].Type;
                    data.PreviousBottom = ModelBounds.Min.Y;
                    data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X * 0.01f;
                    data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y * 0.01f;
                    data.IsDead = false;
                    data.QueueReset = false;
                }

                if (!string.IsNullOrEmpty(data.Title))
                {
                    if (DisplayManager.CollisionMeshes.ContainsKey(data.Title))
                    {
                        data.Mesh = DisplayManager.CollisionMeshes[data.Title].Meshes["CollisionMesh"];
                    }
                    else
                    {
                        data.Mesh = DisplayManager.TextureData[data.Title].Model.Meshes[0];
                    }

                    // Determine mesh bounds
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

                    data.Mesh = null;
                    SetTransform();

                    _modelBounds.Min = Vector3.Multiply(data.MinMesh, .01f) + data.Position;
                    _modelBounds.Max = Vector3.Multiply(data.MaxMesh, .01f) + data.Position;
                }
            }
        }

        public void SetGameObject3D(string[] inputData)
        {
            try
            {
                data = new InternalData();
                data.InitializeData();
                data.IsVisible = true;
                Position = data.StartPosition = new Vector3(
                    float.Parse(inputData[2], Settings.Culture.NumberFormat),
                    float.Parse(inputData[3], Settings.Culture.NumberFormat),
                    float.Parse(inputData[4], Settings.Culture.NumberFormat));
                Rotation = new Vector3(0f, 0f, 0f);

                if (!string.IsNullOrEmpty(inputData[6])) { }

                #if WINDOWS
                if (!string.IsNullOrEmpty(inputData[7]))
                {
                    data.Title = inputData[7];

                    ObjectTextureData objModel = new ObjectTextureData(); 
                    objModel.Model = DisplayManager.Content.Load<Model>(inputData[5]);

                    if (!DisplayManager.TextureData.ContainsKey(inputData[7]))
                    {
                        DisplayManager.TextureData.Add(inputData[7], objModel);
                    }

                    DisplayManager.Models[data.Title] = new ModelSettings() { Type = ObjectType.Other };
                    data.Type = ObjectType.Other;
                }
                #endif

                if (inputData.Count() > 8 && !string.IsNullOrEmpty(inputData[8]))
                {
                    data.ImageMovementSetting = (ImageMovement)Enum.Parse(typeof(ImageMovement), inputData[8], true);
                }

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
            catch (Exception) { throw; }

            data.IsJumping = false;
            data.CurrentState = AniState.Idle;

            Initialize();
        }

        public Matrix OrginRotationSet()
        {
            Center = data.Position;
            RotationPoint = new Vector3(data.Position.X, ModelBounds.Max.Y, data.Position.Z);
            AdjustedPoint = Center - RotationPoint;

            // create the rotation matrix
            Matrix.CreateRotationX(data.Rotation.X, out _tempOriginRotX);
            Matrix.CreateRotationY(data.Rotation.Y, out _tempOriginRotY);
            Matrix.CreateRotationZ(data.Rotation.Z, out _tempOriginRotZ);

            Matrix.Multiply(ref _tempOriginRotX, ref _tempOriginRotY, out RotationMatrix);
            Matrix.Multiply(ref RotationMatrix, ref _tempOriginRotZ, out RotationMatrix);

            AdjustedPoint = Vector3.Transform(AdjustedPoint, RotationMatrix);
            FinalPoint = AdjustedPoint + RotationPoint;

            Matrix.CreateTranslation(ref FinalPoint, out _tempOriginTrans);
            Matrix.Multiply(ref RotationMatrix, ref _tempOriginTrans, out _tempFinal);

            return _tempFinal;
        }

        public LevelType LevelType { get; set; }

        public float lerpValue { get; set; }
        public void Draw3d(GameTime gameTime, Camera camera)
        {
            if (isLevel)
            {
                data.HitCounter += gameTime.ElapsedGameTime;
                if (data.HitCounter > Settings.BadGuyShootTimerLimit)
                {
                    data.HitCounter = TimeSpan.Zero;
                }

                lerpValue = (float)(data.HitCounter.TotalMilliseconds / Settings.BadGuyShootTimerLimit.TotalMilliseconds);
                if (lerpValue <= .5f)
                {
                    lerpValue = MathHelper.Clamp(.2f + lerpValue * 2, .2f, 1f);
                }
                else
                {
                    lerpValue = MathHelper.Clamp(1 - lerpValue, .2f, 1f);
                }
            }

            if (DisplayManager.TextureData[data.Title].Model.Meshes != null)
            {
                for (int meshIndex = 0; meshIndex < DisplayManager.TextureData[data.Title].Model.Meshes.Count; meshIndex++)
                {
                    foreach (BasicEffect effect in DisplayManager.TextureData[data.Title].Model.Meshes[meshIndex].Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.LightingEnabled = true;
                        effect.View = camera.ViewMatrix;
                        effect.SpecularPower = 120;
                        effect.PreferPerPixelLighting = true;
                        effect.Projection = camera.ProjectionMatrix;
                        effect.World = Transform;
                        if (isLevel)
                        {
                            switch (LevelType)
                            {
                                case LevelType.Finished:
                                    effect.DiffuseColor = new Vector3(.1f, .1f, .1f);
                                    effect.EmissiveColor = new Vector3(1, .4f, 0);
                                    break;
                                case LevelType.InProgress:
                                    effect.DiffuseColor = new Vector3(.4f, .4f, .4f);
                                    effect.EmissiveColor = new Vector3(lerpValue, 0, 0);
                                    break;
                                case LevelType.NotStarted:
                                    effect.DiffuseColor = new Vector3(.3f, .3f, .3f);
                                    effect.EmissiveColor = new Vector3(0, 0, 1);
                                    break;
                            }
                        }
                    }

                    Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                    Game1.Graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                    DisplayManager.TextureData[data.Title].Model.Meshes[meshIndex].Draw();
                }
            }
        }

        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                if (DisplayManager.Models.ContainsKey(data.Title) && DisplayManager.Models[data.Title].Type == ObjectType.RotatePendKill)
                {
                    Transform = OrginRotationSet();
                }
                else
                {
                    Matrix.CreateTranslation(ref data.Position, out _transMatrixTemp);
                    Matrix.CreateRotationX(data.Rotation.X, out _rotXMatrixTemp);
                    Matrix.CreateRotationY(data.Rotation.Y, out _rotYMatrixTemp);                          
                    Matrix.CreateRotationZ(data.Rotation.Z, out _rotZMatrixTemp);
                    Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out data.Transform);
                    Matrix.Multiply(ref data.Transform, ref _rotZMatrixTemp, out data.Transform);
                    Matrix.Multiply(ref data.Transform, ref _transMatrixTemp, out data.Transform);
                }
                m_bUpdateMatrices = false;
            }
        }

        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            SetTransform();
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
            Draw3d(gameTime, camera);
        }

        public override void ApplyMovement(GameTime gameTime) { }
    }
}
