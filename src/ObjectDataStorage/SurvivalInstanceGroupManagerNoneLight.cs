/*
 * Draws every copy of one model with a single instanced call. Initialize collects the ids whose
 * item Title matches the model id from one of DisplayManager's item tables, stores them in a
 * QuadTree, picks a per-type transform strategy and builds vertex, index and instance buffers from
 * the model's meshes. Update asks the QuadTree for the ids inside the view rectangle, keeps them
 * in ShowIDs and has the strategy update those items. DrawInstance then has the strategy copy each
 * visible item's Transform into the instance array, shrinks the unused slots to zero scale,
 * uploads the array and draws. Initialize must run first, and Update should run before
 * DrawInstance so that ShowIDs matches the current view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem.ObjectDataStorage
{
    // Group blocks with similar assets together to make it easier to draw on screen
    public class SurvivalInstanceGroupManagerNonLight : IInstanceManager
    {
        /// <summary>
        /// Strategy chosen by GroupType in Initialize; its Update and SetTransforms read the item
        /// table that matches that type.
        /// </summary>
        private SurvivalInstanceTransformManager transformManager;
        /// <summary>
        /// Ids returned by the last QuadTree query. SetTransforms fills slot i of
        /// InstanceTransforms from ShowIDs[i], so the slots follow the order of this list.
        /// </summary>
        private List<IdObject> ShowIDs { get; set; }
        // Instance data for this model. The verticies are the same so only the Transforms differ. 
        public InstanceDataVertex[] InstanceTransforms;
        private ObjectTextureData data { get; set; }
        private int _frameNumber { get; set; }
        /// <summary>
        /// Triangles per instance, taken as a third of the index count and passed as the primitive
        /// count to DrawInstancedPrimitives; 36 indices give a product near 12.
        /// </summary>
        public int indexThirds { get; set; }
        public bool hasAmbientColors { get; set; }
        public bool IsUpdatable;
        public GroupType _type;

        // Holds all ids of this model in the level; it is queried for the ones inside the camera view
        public QuadTree<IdObject> QuadTree;
        // The model data that we will use to pass to the GPU
        private DynamicVertexBuffer VertexBuffer { get; set; }
        // index buffer, to optimize the number of verticies we need to send to the GPU
        private IndexBuffer IndexBuffer { get; set; }
        // buffer that will hold all the dynamic data (Transforms)
        private DynamicVertexBuffer InstanceBuffer { get; set; }
        public int maxIds;
        public string ModelId {get;set;}
        public Color SpecularColor;
        public float SpecularPower;
        public float SpecularIntensity;
        public float AmbientIntensity;
        public Color AmbientColor;
        public float DiffuseIntensity;
        private GraphicsDevice device;
        private Vector3[] directions;
        private Vector4[] colors;
        private float[] radii;

        public void Initialize(string modelId, GroupType type)
        {
            // Any exception during setup is swallowed, so fields keep whatever values were set
            // before the throw; device is assigned after the try and gets set either way.
            try
            {
                ModelId = modelId;
                _type = type;
                IsUpdatable = false;
                hasAmbientColors = false;
                QuadTree = new QuadTree<IdObject>(-128, -128, int.MaxValue - 1, 1024);
                List<int> ids = new List<int>();
                ShowIDs = new List<IdObject>();
                // Lighting defaults, overridden below for some types and model ids. Only the
                // ambient and diffuse values are passed to the effect in DrawInstance.
                SpecularIntensity = 0.8f;
                SpecularPower = 90;
                SpecularColor = Color.White;
                AmbientColor = Color.Black;
                AmbientIntensity = 0.2f;
                DiffuseIntensity = 0.8f;

                // ////// TRANSFORM MANAGERS /////////////
                switch (type)
                {
                    // Only ids whose item Title equals modelId join this group. If five power-ups
                    // match, the array gets five slots and the QuadTree gets five entries.
                    case GroupType.PowerUps:
                        AmbientColor = Color.Black;
                        AmbientIntensity = 0.2f;
                        DiffuseIntensity = 0.8f;
                        ids = DisplayManager.PowerUpItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count];
                        // PowerUps and Moving set IsUpdatable before their loops, so their
                        // IdObjects carry HasMoved true; SpecialBackground and Normal leave it
                        // false.
                        IsUpdatable = true;
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i],
                                Rect = DisplayManager.PowerUpItems[ids[i]].Rect
                            });

                        }
                        transformManager = new SurvivalPowerUpManager();
                        break;

                    case GroupType.Moving:

                        // These model ids get a grey ambient at 0.8. WI, below, gets a black
                        // ambient with ambient and diffuse at full strength.
                        if (modelId == "SA" ||
                            modelId == "SSO" || modelId == "SSOL" || modelId == "SSA")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.Gray;
                            AmbientIntensity = 0.8f;
                            DiffuseIntensity = 0.8f;
                        }

                        if (modelId == "WI")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.Black;
                            AmbientIntensity = 1.0f;
                            DiffuseIntensity = 1.0f;
                        }

                        ids = DisplayManager.MovingGameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count];
                        IsUpdatable = true;
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i],
                                Rect = DisplayManager.MovingGameItems[ids[i]].Rect
                            });

                        }
                        transformManager = new SurvivalMovingManager();
                        break;

                    // Background items come from BackgroundGameItems and keep the default
                    // lighting.
                    case GroupType.SpecialBackground:
                        ids = DisplayManager.BackgroundGameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count];
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i],
                                Rect = DisplayManager.BackgroundGameItems[ids[i]].Rect
                            });
                        }
                        transformManager = new SurvivalSpecialBackgroundManager();
                        break;

                    case GroupType.Normal:

                        // The listed model ids are lit with an AntiqueWhite ambient at full
                        // intensity; all other Normal models keep the defaults.
                        if (modelId == "LA" || modelId == "LAD"
                            || modelId == "W" || modelId == "WD"
                            || modelId == "JPL" || modelId == "WI"
                            || modelId == "WID" || modelId == "JPLD"
                            || modelId == "JPL2x2" || modelId == "WF"
                            || modelId == "WFD" || modelId == "WF2x2")
                        {
                            hasAmbientColors = true;
                            AmbientColor = Color.AntiqueWhite;
                            AmbientIntensity = 1.0f;
                            DiffuseIntensity = 1.0f;
                        }

                        ids = DisplayManager.GameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[ids.Count];
                        for (int i = 0; i < ids.Count; i++)
                        {
                            QuadTree.Add(new IdObject
                            {
                                HasMoved = IsUpdatable,
                                Id = ids[i],
                                Rect = DisplayManager.GameItems[ids[i]].Rect
                            });

                        }
                        transformManager = new SurvivalNormalManager();
                        break;
                }
                // Types with no case above, such as Projectile and FlipBackground, reach this
                // point with InstanceTransforms and transformManager left unset by this method.
                maxIds = 0;

                // Buffers are built only when the model has texture data. Otherwise IndexBuffer is
                // unset, reading IndexCount below throws, the catch swallows it and InstanceBuffer
                // stays null, which DrawInstance checks.
                if (DisplayManager.TextureData.ContainsKey(modelId))
                {
                    // //// INSTANCE INITIALIZATION ////////
                    // //// VERTEX LIST //////////////////////
                    data = DisplayManager.TextureData[modelId];
                    VertexPositionNormalTexture[] vertices = null;
                    ushort[] indices = null;
                    // Merges every non-collision mesh part into one vertex list and one index
                    // list, with recalculated normals.
                    GetModelVerticesAndIndices(data.Model, out vertices, out indices);
                    // Holds a single copy of the model; the per-instance data comes from
                    // InstanceBuffer.
                    VertexBuffer = new DynamicVertexBuffer(DisplayManager.DisplayEffect.GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, vertices.Length, BufferUsage.None);
                    VertexBuffer.SetData(vertices);
                    // Sixteen-bit indices match the ushort array, so every merged index value must
                    // fit in a ushort.
                    IndexBuffer = new IndexBuffer(DisplayManager.DisplayEffect.GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
                    IndexBuffer.SetData(indices);
                    indices = null;
                    vertices = null;
                    // Queries the QuadTree with a fixed 100 by 100 rectangle at (-10,-10) and
                    // updates the items it returns, before any camera view is known. This also
                    // sets ShowIDs.
                    Update(new GameTime(TimeSpan.Zero, TimeSpan.Zero, false), new Rectangle(-10, -10, 100, 100));
                }

                // number of triangles to draw for each instance
                indexThirds = Misc.Extension.ToInt(IndexBuffer.IndexCount * 0.333333f);
                // Sized to every id of the model, not just the visible ones, so each frame uploads
                // and draws the full array.
                InstanceBuffer = new DynamicVertexBuffer(Game1.Graphics.GraphicsDevice, InstanceDataVertex.VertexDeclaration, InstanceTransforms.Length, BufferUsage.WriteOnly);
            }
            catch (Exception)
            {
                // Silent Fail.
            }
            device = DisplayManager.DisplayEffectNonLight.GraphicsDevice;
        }
        // update every instance - which of the instances need updating - works for non light instances only.
        public void Update(GameTime gameTime, Rectangle view)
        {

            try
            {
                // Projectiles skip the QuadTree and keep the ShowIDs they already have; every
                // other type refreshes it from the view.
                if (GroupType.Projectile != _type)
                {
                    // ShowIDs is replaced on every call. An empty result skips the item updates
                    // but still replaces the list, so the next draw hides every slot.
                    ShowIDs = QuadTree.GetObjects(view);
                    if (ShowIDs != null && ShowIDs.Count > 0)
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

        private void SetTransforms(GameTime gameTime)
        {
            // For a non-projectile group with a null ShowIDs, nothing is uploaded and the buffer
            // keeps the previous frame's data.
            if (ShowIDs != null || _type == GroupType.Projectile)
            {
                // go through list and tell them to map their position to our screen
                transformManager.SetTransforms(ShowIDs, gameTime, ref InstanceTransforms);

                // tell unused Ids to not render
                if (_type != GroupType.Projectile)
                {
                    // With 10 ids and 3 visible, slots 3 to 9 get a zero-scale World, so they
                    // collapse to a point instead of showing stale positions.
                    for (int i = ShowIDs.Count; i < InstanceTransforms.Length; i++)
                    {
                        InstanceTransforms[i].World = Matrix.CreateScale(0);
                    }
                }
                // Set the Instance Buffer with transforms
                InstanceBuffer.SetData(InstanceTransforms, 0, InstanceTransforms.Length, SetDataOptions.Discard);
            }
        }
        // This draws the instance
        public void DrawInstance(GameTime gameTime, Camera camera)
        {
            try
            {
                // Transforms are set before the null check on InstanceBuffer; a throw there is
                // swallowed together with the rest of the draw.
                SetTransforms(gameTime);
                if (InstanceBuffer != null)
                {
                    // Used to animate images
                    _frameNumber = DisplayManager.Counter.Counter % data.TextureInfo[AniState.Idle][1];
                    DisplayManager.DisplayEffectNonLight.Parameters["AmbientColor"].SetValue(AmbientColor.ToVector4());
                    DisplayManager.DisplayEffectNonLight.Parameters["AmbientIntensity"].SetValue(AmbientIntensity);
                    DisplayManager.DisplayEffectNonLight.Parameters["DiffuseIntensity"].SetValue(DiffuseIntensity);
                    DisplayManager.DisplayEffectNonLight.Parameters["View"].SetValue(camera.ViewMatrix);
                    DisplayManager.DisplayEffectNonLight.Parameters["Projection"].SetValue(camera.ProjectionMatrix);
                    DisplayManager.DisplayEffectNonLight.Parameters["Texture"].SetValue(data.AniTextures[AniState.Idle][_frameNumber]);
                    // Alpha blending with depth testing off, so overlapping instances are drawn in
                    // slot order without depth rejection.
                    device.BlendState = BlendState.AlphaBlend;
                    device.DepthStencilState = DepthStencilState.None;
                    // FlipBackground draws both faces of each triangle; other types cull
                    // counterclockwise-wound triangles.
                    if (_type != GroupType.FlipBackground)
                    {
                        device.RasterizerState = RasterizerState.CullCounterClockwise;
                    }
                    else
                    {
                        device.RasterizerState = RasterizerState.CullNone;
                    }

                    // Stream 0 carries the model's vertices. Stream 1 advances once per instance
                    // (frequency 1) and supplies each instance's World matrix.
                    device.SetVertexBuffers(
                        new VertexBufferBinding(VertexBuffer),
                        new VertexBufferBinding(InstanceBuffer, 0, 1));
                    device.Indices = IndexBuffer;
                    // The draw comes after this loop, so it runs with the state of the last pass
                    // applied.
                    foreach (EffectPass pass in DisplayManager.DisplayEffectNonLight.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                    }

                    // Draws indexThirds triangles from the shared buffers once per slot.
                    // InstanceBuffer.VertexCount equals InstanceTransforms.Length, so hidden slots
                    // are drawn too, at zero size.
                    device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, VertexBuffer.VertexCount, 0, indexThirds, InstanceBuffer.VertexCount);
                    // Unbinds both buffers so later draws on this device do not pick them up.
                    device.Indices = null;
                    device.SetVertexBuffers(null);

                }
            }
            catch (Exception)
            {

            }
        }

        
        // This will extract the vertex and index data off the model we pass in and rebuild its normals
        private void GetModelVerticesAndIndices(Model model, out VertexPositionNormalTexture[] vertices, out ushort[] indices)
        {
            List<VertexPositionNormalTexture> verticesList = new List<VertexPositionNormalTexture>();
            List<ushort> indicesList = new List<ushort>();
            foreach (ModelMesh mesh in model.Meshes)
            {
                // Meshes named CollisionMesh are left out of the drawn geometry.
                if (mesh.Name != "CollisionMesh")
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                        VertexPositionNormalTexture[] partVertices = new VertexPositionNormalTexture[part.NumVertices];
                        
                        // Reads the part's vertices starting at byte VertexOffset times stride,
                        // stepping one stride per element into the VertexPositionNormalTexture
                        // array.
                        part.VertexBuffer.GetData(part.VertexOffset * stride, partVertices, 0, partVertices.Length, stride);
                        ushort[] partIndices = new ushort[part.PrimitiveCount * 3];
                      
                        // StartIndex counts indices, so it is multiplied by the two bytes of a
                        // ushort to get the byte offset.
                        part.IndexBuffer.GetData(part.StartIndex * sizeof(ushort), partIndices, 0, partIndices.Length);
                        // Parts are merged in mesh order. Each part's indices count from its first
                        // vertex, so they move on by the vertices of earlier parts.
                        indicesList.AddRange(partIndices.Select(index => (ushort)(index + verticesList.Count)));
                        verticesList.AddRange(partVertices);
                    }
                }
            }
            // Normals are rebuilt from the merged triangles; the normals stored in the model are
            // cleared first.
            vertices = verticesList.ToArray();
            indices = indicesList.ToArray();
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal = new Vector3(0, 0, 0);

            // Each group of three indices is one triangle of the merged list.
            for (int i = 0; i < indices.Length / 3; i++)
            {
                Vector3 firstvec = vertices[indices[i * 3 + 1]].Position - vertices[indices[i * 3]].Position;
                Vector3 secondvec = vertices[indices[i * 3]].Position - vertices[indices[i * 3 + 2]].Position;
                // For v0=(0,0,0), v1=(1,0,0) and v2=(0,1,0), firstvec is (1,0,0), secondvec is
                // (0,-1,0) and the cross product is (0,0,-1).
                Vector3 normal = Vector3.Cross(firstvec, secondvec);
                // Degenerate triangles give a zero cross product; they are added as zero without
                // being normalised.
                if (normal != Vector3.Zero)
                    normal.Normalize();
                // Each corner adds the face normal, so a vertex shared by several triangles sums
                // their directions.
                vertices[indices[i * 3]].Normal += normal;
                vertices[indices[i * 3 + 1]].Normal += normal;
                vertices[indices[i * 3 + 2]].Normal += normal;
            }
            // Scales each summed normal back to unit length, which gives the average direction of
            // the faces around the vertex.
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal.Normalize();
        }
    }
    // This is a strategy pattern that will differ in setting transforms & updating depending on the model type
    public struct SurvivalSpecialBackgroundManager : SurvivalInstanceTransformManager
    {
        /// <summary>
        /// Updates each visible background item with SurvivalLevelController.Camera3d, then
        /// SetTransforms copies the resulting Transforms.
        /// </summary>
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                DisplayManager.BackgroundGameItems[ShowIDs[i].Id].Update(gameTime, SurvivalLevelController.Camera3d, true);
            }
        }

        /// <summary>
        /// Slot i receives the Transform of ShowIDs[i]; every background item is shown and none are
        /// hidden here.
        /// </summary>
        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                InstanceTransforms[i].World = DisplayManager.BackgroundGameItems[ShowIDs[i].Id].Transform;
            }
        }
    }

    public struct SurvivalMovingManager : SurvivalInstanceTransformManager
    {
        /// <summary>
        /// Moving items are updated with LevelController.Camera3d, while the other strategies use
        /// SurvivalLevelController.Camera3d.
        /// </summary>
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                DisplayManager.MovingGameItems[ShowIDs[i].Id].Update(gameTime, LevelController.Camera3d, true);
            }
        }

        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                // Items marked IsFinallyDead stay in the QuadTree but get a zero-scale World, so
                // their slots draw nothing.
                if (!DisplayManager.MovingGameItems[ShowIDs[i].Id].IsFinallyDead)
                    InstanceTransforms[i].World = DisplayManager.MovingGameItems[ShowIDs[i].Id].Transform;
                else
                    InstanceTransforms[i].World = Matrix.CreateScale(0f);
            }
        }
    }

    public struct SurvivalNormalManager : SurvivalInstanceTransformManager
    {
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                // Ids removed from GameItems after setup are skipped, as in SetTransforms.
                if (DisplayManager.GameItems.ContainsKey(ShowIDs[i].Id))
                    DisplayManager.GameItems[ShowIDs[i].Id].Update(gameTime, SurvivalLevelController.Camera3d, true);
            }
        }

        /// <summary>
        /// Ids missing from GameItems get a zero-scale World, so slot i still has a value and the
        /// item is not drawn.
        /// </summary>
        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {

                if (DisplayManager.GameItems.ContainsKey(ShowIDs[i].Id))
                {
                    InstanceTransforms[i].World = DisplayManager.GameItems[ShowIDs[i].Id].Transform;
                }
                else
                {
                    InstanceTransforms[i].World = Matrix.CreateScale(0f);
                }
            }
        }
    }

    public struct SurvivalPowerUpManager: SurvivalInstanceTransformManager
    {
        /// <summary>
        /// Updates each visible power-up with SurvivalLevelController.Camera3d.
        /// </summary>
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                DisplayManager.PowerUpItems[ShowIDs[i].Id].Update(gameTime, SurvivalLevelController.Camera3d, true);
            }
        }

        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)           
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                // Power-ups marked IsFinallyDead are hidden by scaling their slot to zero, in the
                // same way as moving items.
                if (!DisplayManager.PowerUpItems[ShowIDs[i].Id].IsFinallyDead)
                    InstanceTransforms[i].World = DisplayManager.PowerUpItems[ShowIDs[i].Id].Transform;
                else
                    InstanceTransforms[i].World = Matrix.CreateScale(0f);
            }
        }
    }

    // Used by the QuadTree
    public class IdObject : IQuadStorable
    {
        public IdObject()
        {

        }
        
        /// <summary>
        /// Type and Title are not set by Initialize in this file; only Id, Rect and HasMoved are
        /// filled there.
        /// </summary>
        public GroupType Type
        {
            get;
            set;
        }
        public int Id
        {
            get;
            set;
        }

        public Rectangle Rect
        {
            get;
            set;
        }

        public bool HasMoved
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

    }

    // the code is used to send the Transform info to the GPU
    public struct InstanceDataVertex
    {
        /// <summary>
        /// Sent to the GPU as four Vector4 rows, one for each of the first four vertex elements
        /// below.
        /// </summary>
        public Matrix World;
        public Vector3 Normal;

        /// <summary>
        /// The colour argument is not stored, and Normal is always set to zero here.
        /// </summary>
        public InstanceDataVertex(Matrix world, Color colour, Vector3 normal)
        {
            World = world;
            Normal = Vector3.Zero;
        }

        /// <summary>
        /// Byte offsets 0, 16, 32 and 48 hold the World rows as texture coordinates 5 to 8, and
        /// offset 64 holds the Normal, for 76 bytes per instance.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(

            new VertexElement(sizeof(float) * 0, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 5),
            new VertexElement(sizeof(float) * 4, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 6),
            new VertexElement(sizeof(float) * 8, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 7),
            new VertexElement(sizeof(float) * 12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 8),
            new VertexElement(sizeof(float) * 16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
            );
    }

}
