/*
 * Loads and draws a large textured sky dome model that can spin slowly about its vertical axis.
 * SetSkyDomeTile turns one split level-data row into position, model, texture and optional motion
 * values. It registers the model and its rendered textures under the row's title in
 * DisplayManager.TextureData, then calls Initialize. Each Update adds Speed to the Y rotation and
 * rebuilds the world matrix when it is dirty. Draw then renders every mesh with fixed lighting and
 * wrapped texture addressing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Objects;
using MysticMayhem.RenderTargetAnimation;

namespace MysticMayhem
{
    public class SkyDomeTile : AGameObject
    {
        RenderTargetAnimation.RenderTargetAnimation _renderAnimation;

        #region Initialize

        public override void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;
            this.m_bUpdateMatrices = true;

            // A huge rectangle starting at (-20,-20) keeps the dome inside any region test based
            // on the rectangle.
            _rect = new Rectangle();
            _rect.X = -20;
            _rect.Y = -20;
            _rect.Width = Int32.MaxValue;
            _rect.Height = Int32.MaxValue;

            _modelBounds = new BoundingBox();


            var transforms = new Matrix[DisplayManager.TextureData[data.Title].Model.Bones.Count];
            DisplayManager.TextureData[data.Title].Model.CopyAbsoluteBoneTransformsTo(transforms);
            

            SetTransform();
        }

        #endregion

        /// <summary>
        /// Left empty: the dome only ever uses the Idle state, which is set directly in
        /// SetSkyDomeTile and InitializeData.
        /// </summary>
        public override void SetState(AniState newState)
        {
        }

        #region InitializeData

        /// <summary>
        /// Row layout: fields 3 to 5 are the position, 6 is the model asset, 7 is the texture asset
        /// and 8 is the title. Fields 9 to 13 are optional and are read only when the row is long
        /// enough and the field is not empty.
        /// </summary>
        public void SetSkyDomeTile(string[] inputData, bool isAdventure)
        {
            try
            {                
                // A parse error stops the row and is passed on to the caller by the catch below.
                data = new InternalData();
                _renderAnimation = new RenderTargetAnimation.RenderTargetAnimation();
                data.InitializeData();
                data.IsVisible = true;
                data.Position = data.StartPosition = new Vector3(float.Parse(inputData[3], Settings.Culture.NumberFormat),
                                                                float.Parse(inputData[4], Settings.Culture.NumberFormat),
                                                                float.Parse(inputData[5], Settings.Culture.NumberFormat));
                data.Rotation = Vector3.Zero;                
                // The fixed scale of 200 enlarges the model in SetTransform.
                data.Scale = 200;

                if (!String.IsNullOrEmpty(inputData[8]))
                {
                    data.Title = inputData[8];                    
                    ObjectTextureData textureData = new ObjectTextureData();
                    textureData.Model = DisplayManager.Content.Load<Model>(inputData[6]);

                    if (!String.IsNullOrEmpty(inputData[7]))
                    {
                        // A texture asset is loaded only once and shared by name through
                        // TextureItems.
                        if (!DisplayManager.TextureItems.ContainsKey(inputData[7]))
                        {
                            DisplayManager.TextureItems.Add(inputData[7], DisplayManager.Content.Load<Texture2D>(inputData[7]));
                        }
                        textureData.Texture = inputData[7];
                        textureData.TextureInfo = new Dictionary<AniState, int[]>();
                        // The texture info is fixed at 1024x512 with Idle entries {1024, 512, 0}.
                        // The loop below uses index 1, so it renders 512 Idle textures.
                        textureData.Dimensions = new Vector2(1024, 512);
                        textureData.TextureInfo.Add(AniState.Idle, new int[3] { 1024, 512, 0 });

                        List<Texture2D> textures = new List<Texture2D>();
                        for (int i = 0; i < textureData.TextureInfo[AniState.Idle][1]; i++)
                        {
                            textures.Add(_renderAnimation.RenderAnimation(data.Title, AniState.Idle, i,
                                SpriteEffects.None, Color.White, textureData));
                        }

                        textureData.AniTextures.Add(AniState.Idle, textures);
                    }

                    // The first row registered under a title keeps its TextureData entry, and
                    // later rows with that title draw with it.
                    if (!DisplayManager.TextureData.ContainsKey(inputData[8]))
                    {
                        DisplayManager.TextureData.Add(data.Title, textureData);
                    }
                }

                if (inputData.Count() > 9 && !String.IsNullOrEmpty(inputData[9]))
                {
                    // The move type is parsed by name, ignoring case. An unknown name throws and
                    // passes through the catch.
                    data.PlatformMoveType = (PlatformMoveType)Enum.Parse(typeof(PlatformMoveType), inputData[9], true);
                }

                if (inputData.Count() > 10 && !String.IsNullOrEmpty(inputData[10]))
                {
                    data.Start = float.Parse(inputData[10], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 11 && !String.IsNullOrEmpty(inputData[11]))
                {
                    data.Min = float.Parse(inputData[11], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 12 && !String.IsNullOrEmpty(inputData[12]))
                {
                    data.Max = float.Parse(inputData[12], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 13 && !String.IsNullOrEmpty(inputData[13]))
                {
                    data.Speed = float.Parse(inputData[13], Settings.Culture.NumberFormat);
                }
            }
            catch (Exception)
            {
                // A bad row reaches the caller rather than leaving a half-filled dome.
                throw;
            }

            data.IsJumping = false;
            data.CurrentState = AniState.Idle;
            // Needs an entry for the title in TextureData. Without field 8, the lookup relies on
            // an entry that already exists.
            _meshes = DisplayManager.TextureData[data.Title].Model.Meshes;

            this.Initialize();
        }

        /// <summary>
        /// Unlike SetSkyDomeTile, the scale comes from the parameter, and Title must already be a
        /// key in DisplayManager.Models.
        /// </summary>
        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();

            data.Position = data.StartPosition = position;
            data.Rotation = Vector3.Zero;

            data.IsVisible = true;

            data.ID = id;
            data.Title = displayName;
            data.Type = DisplayManager.Models[data.Title].Type;
            data.IsJumping = false;

            data.Scale = scale;

            this.Initialize();

            data.CurrentState = AniState.Idle;
        }
        #endregion

        #region IGameObject

        public override void ApplyMovement(GameTime gameTime)
        {
            if (data.Speed > 0)
            {
                // Rotation.Y is in radians, as CreateRotationY reads it, and it wraps to zero only
                // after it exceeds 360. With Speed 0.5, it reaches 360 after 720 updates and
                // resets two updates later.
                if (data.Rotation.Y <= 360)
                {
                    this.Rotation = new Vector3(0, data.Rotation.Y + data.Speed, 0);
                }
                else
                {
                    this.Rotation = Vector3.Zero;
                }
            }
        }

        /// <summary>
        /// Rotates the dome about a pivot at the top back edge of its bounds instead of its center.
        /// The offset from pivot to position is rotated by X, then Y, then Z, and added back to the
        /// pivot. The result is scale 0.01, then the rotation, then the translation to the new
        /// position.
        /// </summary>
        public Matrix OriginRotationSet()
        {
            Vector3 objPos = this.data.Position;        //Where the model is
            Vector3 objToOrigVec = new Vector3(this.data.Position.X, this.ModelBounds.Max.Y, this.ModelBounds.Max.Z);

            //Get the vector from the point of rotation
            //to the object
            Vector3 toObject = objPos - objToOrigVec;

            //manually rotate the vector
            Matrix rotMatrix = Matrix.CreateRotationX(this.data.Rotation.X) *
                                Matrix.CreateRotationY(this.data.Rotation.Y) *
                                Matrix.CreateRotationZ(this.data.Rotation.Z);

            toObject = Vector3.Transform(toObject, rotMatrix);
            //Calculate where the vector is after rotation
            Vector3 newObjPos = toObject + objToOrigVec;


            //Now create the transform
            Matrix transform = Matrix.CreateScale(0.01f) * rotMatrix *
                                    Matrix.CreateTranslation(newObjPos);


            return transform;
        }

        public void Draw3d(GameTime gameTime, Camera camera)
        {
            if (_meshes != null)
            {
                // Wrap addressing on both axes lets texture coordinates outside 0 to 1 repeat the
                // texture.
                Game1.Graphics.GraphicsDevice.SamplerStates[0] = new SamplerState()
                {
                    AddressU = TextureAddressMode.Wrap, 
                    AddressV = TextureAddressMode.Wrap
                };

                foreach (ModelMesh mesh in _meshes)
                {
                    // The foreach casts each mesh effect to BasicEffect, so a model with any other
                    // effect type throws here.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.SpecularColor = new Vector3(0.35f, 0.35f, 0.35f);
                        effect.AmbientLightColor = new Vector3(0.65f, 0.65f, 0.65f);
                        effect.DiffuseColor = new Vector3(0.65f, 0.65f, 0.65f);
                        effect.View = camera.ViewMatrix;
                        effect.Projection = camera.ProjectionMatrix;
                        effect.World = this.Transform;
                    }
                    mesh.Draw();
                }

                // Sets counter-clockwise culling once all meshes are drawn, for whatever is drawn
                // next.
                Game1.Graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            }
        }
        
        /// <summary>
        /// Rebuilds only when m_bUpdateMatrices is set. The order is RotX*RotY*RotZ, then the
        /// uniform scale, then the translation. Because the scale is uniform, placing it after the
        /// rotations gives the same result as before them.
        /// </summary>
        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out this._transMatrixTemp);
                Matrix.CreateRotationX(data.Rotation.X, out this._rotXMatrixTemp);
                Matrix.CreateRotationY(data.Rotation.Y, out this._rotYMatrixTemp);
                Matrix.CreateRotationZ(data.Rotation.Z, out this._rotZMatrixTemp);
                Matrix.CreateScale(data.Scale, out this._scaleMatrixTemp);

                Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _rotZMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _scaleMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _transMatrixTemp, out data.Transform);                
                                
                this.m_bUpdateMatrices = false;
            }
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {            
            // Movement runs before SetTransform so the new rotation can reach the world matrix in
            // the same frame. That happens only if setting Rotation marks the matrices dirty.
            ApplyMovement(gameTime);

            SetTransform();            
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
            Draw3d(gameTime, camera);
        }
        #endregion
    }
}
