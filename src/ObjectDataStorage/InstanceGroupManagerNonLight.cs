using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;

namespace MysticMayhem.ObjectDataStorage
{
    /// <summary>
    /// stores the objects that will need instancing so that we don't have multiple objects connected to the same model
    /// in effect each object will have the same model and all the same properties. This will be used for the Hitblocks
    /// the NormalBlocks, the Items, the background, Things of that nature.
    /// </summary>
    public struct InstanceGroupManagerNonLight : IInstanceManager
    {
        #region Fields and Inits

        /// <summary>
        /// so it has a transform manager, this transform manager will set the InstanceTransforms
        /// into the correct Matrices.
        /// </summary>
        InstanceTransformManager transformManager;

        /// <summary>
        /// so the ShowIDs are the ID's of the objects are pretty much only the objects that we need to draw, like only the objects that are on the screen
        ///  between the camera ranges and there are visible ids these are passed in from a QuadTree and will limit the number of instances that we will draw
        ///  onto the screen
        /// </summary>
        List<IdObject> ShowIDs;

        /// <summary>
        /// so this is an array of the instances, this array of the Ids we need to display and that are in the view of the Camera
        /// </summary>
        public InstanceDataVertex[] InstanceTransforms;

        /// <summary>
        /// this ObjectTextureData is a dictionary item that is loaded with all of the models from the game this is only holds the data not the actual
        /// textures so we are able to use the data in different places at the same time with different rotations etc.
        /// </summary>
        private ObjectTextureData data;

        /// <summary>
        /// so the Frame number and ans start of what animation the textures loaded on a model
        /// </summary>
        private int _frameNumber;
        
        /// <summary>
        /// this is a true or false hasMoved that is a object ie a fan or a moving platform that is always animating normally this should be false
        /// </summary>
        public bool IsUpdatable;

        /// <summary>
        /// so the Type of the Group and everything in the Group is the same treated the same has the same textures and animation and rotations
        /// </summary>
        public GroupType _type;

        /// <summary>
        /// so each instance group will also have a QuadTree of the objects that are needed to be Instanced
        /// </summary>
        public QuadTree<IdObject> QuadTree;
        #endregion

        #region Graphics Components
        
        /// <summary>
        /// so this is the vertice buffer the data that will be passed into the shader to get rasterized onto the screen are stored here so we can get these to the correct
        /// model iteration
        /// </summary>
        DynamicVertexBuffer VertexBuffer;

        /// <summary>
        /// this IndexBuffer stores the data on how the triangles nesting etc this is normally read sequentielly but just in case we'll have it there.
        /// </summary>
        IndexBuffer IndexBuffer;
        
        /// <summary>
        /// so this is what stores all the matrices for the Instances all the matrices need to be copied and then modified per instance this is the purpose of the
        /// InstanceTransforms. All sent to the shader and apply the transformation.
        /// </summary>
        DynamicVertexBuffer InstanceBuffer;

        #endregion

        /// <summary>
        /// this is the maximum number of IdObjects we can have in a single group
        /// </summary>
        public int maxIds;


        /// <summary>
        /// so this is the ambient intensity or the overall lighting to not show anything in shadow on this object for sprite instancing we decided that sprits need to be
        /// 'lit' or light so that the shaders showed them is their original color because of the shader's calculations they do not do this automatically
        /// </summary>
        public float AmbientIntensity;
        
        /// <summary>
        /// so this is the ambient Color of the object sent to the shader to use when calculating the the lighting for the sprites instancing
        /// </summary>
        public Color AmbientColor;
        
        /// <summary>
        /// so this is the Diffuse intensity or the brightest the object can get. Times perpendicular dot product of the normal and the ray to the light source.
        /// </summary>
        public float DiffuseIntensity;

        /// <summary>
        /// so this is a boolean state that will tell us that the group should have AmbientColors set to draw
        /// </summary>
        bool hasAmbientColors;

        /// <summary>
        /// so this wil lbe the reference to the GraphicsDevice which controls this lighting for now 
        /// the shader controls lighitng this might change later but for now it does.
        /// </summary>
        GraphicsDevice device;

        /// <summary>
        /// so ModelId is the unique identifier of the model in the dictionary so we know how to get the data
        /// </summary>
        public string ModelId { get; set; }

        #region Initialization and Dispose Methods

        /// <summary>
        /// so this is the initialization of the InstanceGroupHolder.
        /// </summary>

        /// <param name="modelId"></param>
        /// <param name="type"></param>
        public void Initialize(string modelId, GroupType type)
        {
            try
            {
                hasAmbientColors = false;
                maxIds = 0;
                ModelId = modelId;
                _type = type;
                IsUpdatable = false;

                // Items are placed in a fixed world square from -128 to 3968 on each axis, so
                // anything outside it cannot be found by the camera query.
                QuadTree = new QuadTree<IdObject>(-128, -128, 4096, 4096);
                List<int> ids = new List<int>();
                ShowIDs = new List<IdObject>();

                #region Set GameItems based on the GroupType
                switch (type)
                {
                    case GroupType.FlipBackground:
                        if (modelId == "BGL" ||
                            modelId == "BGLD" ||
                            modelId == "BGL2x2" ||
                            modelId == "L1" ||
                            modelId == "L1D" ||
                            modelId == "L12x2" ||
                            modelId == "BGW" ||
                            modelId == "BGWD" ||
                            modelId == "BGW2x2" ||
                            modelId == "WBG" ||
                            modelId == "WBGD" ||
                            modelId == "WBG2x2")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.AntiqueWhite;
                            AmbientIntensity = 1f;
                            DiffuseIntensity = 1f;
                        }
                        transformManager = new FlipBackgroundManager();
                        // Distinct keeps any id from being added to the tree twice, and the array
                        // gets exactly one slot per placed item with this title.
                        ids = DisplayManager.BackgroundGameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        // The buffer holds one slot per placed item, so Update must never hand
                        // more visible ids than this to SetTransforms.
                        InstanceTransforms = new InstanceDataVertex[ids.Count]; //There should only ever be the max number of distinct blocks in the level...
                        //There should be no moving blocks in the game so we can limit if ids.Count is greater than we can instance...
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i], 
                                Rect = DisplayManager.BackgroundGameItems[ids[i]].Rect
                            });
                        }
                        break;
                    case GroupType.Background:
                        if (modelId == "BGL" ||
                            modelId == "BGLD" ||
                            modelId == "BGL2x2" ||
                            modelId == "L1" ||
                            modelId == "L1D" ||
                            modelId == "L12x2" ||
                            modelId == "BGW" ||
                            modelId == "BGWD" ||
                            modelId == "BGW2x2" ||
                            modelId == "WBG" ||
                            modelId == "WBGD" ||
                            modelId == "WBG2x2")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.AntiqueWhite;
                            AmbientIntensity = 1f;
                            DiffuseIntensity = 1f;
                        } ids = DisplayManager.BackgroundGameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count]; //There should only ever be the max number of distinct blocks in the level...
                        //There should be no moving blocks in the game so we can limit if ids.Count is greater than we can instance...
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i],
                                Rect = DisplayManager.BackgroundGameItems[ids[i]].Rect
                            });
                        }
                        transformManager = new BackgroundManager();
                        break;
                    case GroupType.PowerUps:
                        if (modelId == "X" ||
                            modelId == "*" ||
                            modelId == "HT")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.AntiqueWhite;
                            AmbientIntensity = 1f;
                            DiffuseIntensity = 1f;
                        }
                        ids = DisplayManager.PowerUpItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count]; //There should only ever be the max number of distinct blocks in the level...
                        // This is set after the array is made but before the tree is filled, so
                        // every power-up IdObject is flagged HasMoved true.
                        IsUpdatable = true;
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i], 
                                Rect = DisplayManager.PowerUpItems[ids[i]].Rect
                            }
                                );
                        }
                        transformManager = new PowerUpManager();
                        break;
                    case GroupType.Moving:
                        if (modelId == "MPL" ||
                            modelId == "MPR" ||
                            modelId == "JT" ||
                            modelId == "SPL" ||
                            modelId == "SPR" ||
                            modelId == "LB")
                        {
                            hasAmbientColors = true;
                            // A value of 190 on each channel gives a light grey, which is dimmer
                            // than the AntiqueWhite used for the background pieces.
                            AmbientColor = new Color(190, 190, 190, 255);
                            AmbientIntensity = 1f;
                            DiffuseIntensity = 1f;
                        }
                        if (modelId == "SA" ||
                            modelId == "SSO" ||
                            modelId == "SSOL" ||
                            modelId == "SSA")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.Gray;
                            AmbientIntensity = .8f;
                            DiffuseIntensity = .8f;
                        }
                        if (modelId == "WI")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.Black;
                            AmbientIntensity = 1f;
                            DiffuseIntensity = 1f;
                        }
                        ids = DisplayManager.MovingGameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count]; //There should only ever be the max number of distinct blocks in the level...
                        // Moving parts are flagged as moved, so the tree treats their rectangles
                        // as changing from frame to frame.
                        IsUpdatable = true;
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i], 
                                Rect = DisplayManager.MovingGameItems[ids[i]].Rect
                            }
                                );
                        }
                        transformManager = new MovingManager();
                        break;
                    case GroupType.Normal:
                        if (modelId == "BGPRINCESS" ||
                            modelId == "BGBOSS")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.White;
                            // At 0.2 intensity these large backdrop models show at about a fifth
                            // of full brightness.
                            AmbientIntensity = .2f;
                            DiffuseIntensity = .2f;
                        }
                        //the way i handle FW/W/L and the dark blocks is to make them white, I know that's not great
                        //After this point the only blocks left that are transparent are on the offscreen hint screens. 
                        if (modelId == "LA" ||
                            modelId == "LAD" ||
                            modelId == "W" ||
                            modelId == "WD" ||
                            modelId == "JPL" ||
                            modelId == "JPLD" ||
                            modelId == "JPL2x2" ||
                            modelId == "WF" ||
                            modelId == "WFD" ||
                            modelId == "WF2x2" ||
                            modelId == "L")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.AntiqueWhite;
                            AmbientIntensity = 1f;
                            DiffuseIntensity = 1f;
                        }
                        ids = DisplayManager.GameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count]; //There should only ever be the max number of distinct blocks in the level...
                        //There should be no moving blocks in the game so we can limit if ids.Count is greater than we can instance...
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i],
                                Rect = DisplayManager.GameItems[ids[i]].Rect
                            }
                                );
                        }
                        transformManager = new NormalManager();
                        break;
                    case GroupType.Projectile:
                        // Projectiles are not placed in the tree; a fixed 50 slots caps how many
                        // can be drawn in one call.
                        InstanceTransforms = new InstanceDataVertex[50];
                        IsUpdatable = true;
                        transformManager = new ProjectileDisplayManager();
                        break;
                    default:
                        break;
                }
                #endregion
                // With no match above, the group has zero ambient and diffuse, so the shader adds
                // no lighting term from this group.
                if(!hasAmbientColors)
                {
                    AmbientColor = Color.Black;
                    AmbientIntensity = 0f;
                    DiffuseIntensity = 0;
                }
                maxIds = 0;
                // When modelId has no texture data, the buffers stay null and the next line
                // throws, so the catch below ends setup without an instance buffer.
                if (DisplayManager.TextureData.ContainsKey(modelId))
                {
                    data = DisplayManager.TextureData[modelId];
                    Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[] vertices = null;
                    ushort[] indexes = null;
                    GetModelVerticesAndIndices(data.Model, out vertices, out indexes);
                    // Buffers are made from the device of the lit effect, while drawing later uses
                    // the device of the non-lit effect.
                    VertexBuffer = new DynamicVertexBuffer(DisplayManager.DisplayEffect.GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, vertices.Length, BufferUsage.None);
                    VertexBuffer.SetData(vertices);
                    IndexBuffer = new IndexBuffer(DisplayManager.DisplayEffect.GraphicsDevice, IndexElementSize.SixteenBits, indexes.Length, BufferUsage.WriteOnly);
                    IndexBuffer.SetData(indexes);
                    indexes = null;
                    vertices = null;
                }
                // This draws a third of the index count as the primitive count, so 300 indices
                // give 100 triangles, the whole triangle list.
                indexThirds = (IndexBuffer.IndexCount * .333333f).ToInt();
                // Each instance is one vertex of this buffer, so its vertex count is the instance
                // count given to the draw call.
                InstanceBuffer = new DynamicVertexBuffer(Game1.Graphics.GraphicsDevice, InstanceDataVertex.VertexDeclaration, InstanceTransforms.Length, BufferUsage.WriteOnly);
            }
            catch (Exception)
            {
            }
            // This runs after the catch, so the device is set even when setup fails partway.
            device = DisplayManager.DisplayEffectNonLight.GraphicsDevice;
        }
  
        #endregion

        #region Update

        /// <summary>
        /// so this is the crucial update for the InstanceGroupHolder this is where the transform manager gets the ids that are in the view rectangle and applies the
        /// current transforms to the data so that way when we draw we just call the instances of the data and not have to modify each instance every draw this way
        /// we only modify when we update. The view rectangle is the camera's rectangle.
        /// </summary>

        /// <param name="gameTime"></param>
        /// <param name="view"></param>
        public void Update(GameTime gameTime, Rectangle view)
        {
            try
            {
                // Projectiles skip the tree query because their transform manager tracks its own
                // list.
                if(GroupType.Projectile != _type )
                {
                    // Only the ids whose rectangles meet the camera rectangle are returned, so
                    // items off screen get no transform this frame.
                    ShowIDs = QuadTree.GetObjects(view);
                    // An empty result skips the manager update, but ShowIDs still holds the empty
                    // list for SetTransforms.
                    if (ShowIDs != null && ShowIDs.Count >0)
                    {
                        transformManager.Update(ShowIDs, gameTime);
                    }
                }
                else
                {
                    transformManager.Update(ShowIDs, gameTime);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// so this is the Set Transforms code it applies the transforms to the InstanceTransforms which then in turn we set to the final state
        /// on the instanceBuffer
        /// </summary>
        /// <param name="gameTime"></param>
        private void SetTransforms(GameTime gameTime)
        {
            // Projectiles pass a ShowIDs that may be null, so the null check must not apply to
            // them.
            if (ShowIDs != null || _type == GroupType.Projectile)
            {
                transformManager.SetTransforms(ShowIDs, gameTime, ref InstanceTransforms);
                if (_type != GroupType.Projectile)
                {
                    // Slots past the visible count still hold last frame's matrices, and scaling
                    // them to zero shrinks those instances to nothing.
                    for (int index = ShowIDs.Count; index < InstanceTransforms.Length; index++)
                    {

                        // A zero scale matrix sends every vertex to the origin, so the triangles
                        // have no area and are not drawn.
                        InstanceTransforms[index].World = Matrix.CreateScale(0.0f);
                    }
                }
                // Discard lets the driver give a fresh buffer, so the GPU never waits on last
                // frame's instance data.
                InstanceBuffer.SetData(InstanceTransforms, 0, InstanceTransforms.Length, SetDataOptions.Discard);
            }
        }

        /// <summary>
        /// so this is the draw instance so the draw Instance uses the InstanceBuffer that we just set to draw all of the slightly modified copies of the
        /// model with different transformations. The transformations are all very minor and use all the same shader all the same texture but different
        /// transform positions. One call to DrawInstanePrimitives which allows us to do all this. Well reduces that cost of drawing this way
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="camera"></param>
        public void DrawInstance(GameTime gameTime, Camera camera)
        {
            try
            {
                SetTransforms(gameTime);
                if (InstanceBuffer != null)
                {
                    // The frame comes from a shared counter modulo the idle frame count, so a
                    // counter of 13 with 4 frames shows frame 1, and every instance animates
                    // together.
                    _frameNumber = DisplayManager.Counter.Counter % data.TextureInfo[AniState.Idle][1];
                    DisplayManager.DisplayEffectNonLight.Parameters["AmbientColor"].SetValue(AmbientColor.ToVector4());
                    DisplayManager.DisplayEffectNonLight.Parameters["AmbientIntensity"].SetValue(AmbientIntensity);
                    DisplayManager.DisplayEffectNonLight.Parameters["DiffuseIntensity"].SetValue(DiffuseIntensity);
                    DisplayManager.DisplayEffectNonLight.Parameters["View"].SetValue(camera.ViewMatrix);
                    DisplayManager.DisplayEffectNonLight.Parameters["Projection"].SetValue(camera.ProjectionMatrix);
                    DisplayManager.DisplayEffectNonLight.Parameters["Texture"].SetValue(data.AniTextures[AniState.Idle][_frameNumber]);
                    device = DisplayManager.DisplayEffectNonLight.GraphicsDevice;
                    // Alpha blending is on for every group so that transparent texture pixels show
                    // what lies behind them.
                    device.BlendState = BlendState.AlphaBlend;
                    device.DepthStencilState = DepthStencilState.Default;
                    if (_type != GroupType.FlipBackground)
                    {
                        device.RasterizerState = RasterizerState.CullCounterClockwise;
                    }
                    else
                    {
                        // Flip backgrounds can be turned to show their back faces, so culling is
                        // off and both sides get drawn.
                        device.RasterizerState = RasterizerState.CullNone;
                    }
                    // Stream 1 steps once per instance, which sends one InstanceDataVertex matrix
                    // to each copy of the model.
                    device.SetVertexBuffers(new VertexBufferBinding(VertexBuffer), new VertexBufferBinding(InstanceBuffer, 0, 1));
                    device.Indices = IndexBuffer;
                    // Every pass is applied before the single draw, so only the last pass's state
                    // is in effect when it runs.
                    foreach (EffectPass currentPass in DisplayManager.DisplayEffectNonLight.CurrentTechnique.Passes)
                    {
                        currentPass.Apply();
                    }
                    device.DrawInstancedPrimitives(PrimitiveType.TriangleList,
                                                   0, 0, VertexBuffer.VertexCount, 0, indexThirds, InstanceBuffer.VertexCount);
                    // The buffers are unbound after the draw so the next group starts from a clear
                    // device state.
                    device.Indices = null;
                    device.SetVertexBuffers(null);
                }
            }
            catch (Exception)
            {
            }
        }

        public int indexThirds { get; set; }

        

        /// <summary>
        /// so this gets the data from the Model most of it is stored because we have a decent RAM but not a lot of V-RAM on PC typically and very limited on
        /// X-360 so we are going to always keep models around and reuse them for instancing all of the models.
        /// </summary>

        /// <param name="model"></param>
        /// <param name="vertices"></param>
        /// <param name="indices"></param>
        private void GetModelVerticesAndIndices(Model model, out VertexPositionNormalTexture[] vertices, out ushort[] indices)
        {
            List<VertexPositionNormalTexture> vertexList = new List<VertexPositionNormalTexture>();
            List<ushort> indexList = new List<ushort>();
            foreach (ModelMesh m in model.Meshes)
            {
                // The mesh named CollisionMesh is left out so it never shows on screen.
                if (m.Name != "CollisionMesh")
                {
                    foreach (ModelMeshPart part in m.MeshParts)
                    {
                        int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                        VertexPositionNormalTexture[] partVertices = new VertexPositionNormalTexture[part.NumVertices];
                        part.VertexBuffer.GetData(part.VertexOffset * stride, partVertices, 0, partVertices.Length, stride);
                        ushort[] partIndices = new ushort[part.PrimitiveCount * 3];
                        part.IndexBuffer.GetData(part.StartIndex * sizeof(ushort), partIndices, 0, partIndices.Length);
                        // Each part's indices count from its first vertex, so they move on by the
                        // vertices of earlier parts.
                        indexList.AddRange(partIndices.Select(index => (ushort)(index + vertexList.Count)));
                        vertexList.AddRange(partVertices);
                    }
                }
            }
            vertices = vertexList.ToArray();
            indices = indexList.ToArray();
            for (int vertCount = 0; vertCount < vertices.Length; vertCount++)
            {
                // The stored normals are zeroed first because the face normals below are added to
                // them.
                vertices[vertCount].Normal = new Vector3(0, 0, 0);
            }
            for (int index = 0; index < indices.Length / 3; index++)
            {
                // The normal is the cross of edge 0 to 1 and edge 2 to 0, which sets the face
                // direction from the winding order.
                Vector3 s1 = (vertices[indices[index * 3 + 1]]).Position - (vertices[indices[index * 3]]).Position;
                Vector3 s2 = (vertices[indices[index * 3]]).Position - (vertices[indices[index * 3 + 2]]).Position;

                Vector3 cross = Vector3.Cross(s1, s2);
                // A zero-area triangle gives a zero cross product, which adds nothing.
                if (cross != Vector3.Zero)
                    cross.Normalize();
                vertices[indices[index * 3]].Normal += cross;
                vertices[indices[index * 3 + 1]].Normal += cross;
                vertices[indices[index * 3 + 2]].Normal += cross;
            }
            for (int vertCount = 0; vertCount < vertices.Length; vertCount++)
            {
                // Summed face normals are normalized again, so a vertex shared by several faces
                // gets their averaged direction.
                vertices[vertCount].Normal.Normalize();
            }
        }
    }
}
