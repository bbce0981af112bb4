/*
 * Draws every instance of one model with a single instanced draw call, grouped by model id and
 * group type. Initialize picks the items whose Title equals the model id from one of
 * DisplayManager's collections, puts their rectangles into a quad tree, sets lighting values, and
 * builds a vertex and index buffer from the model plus one per-instance buffer. Each frame, Update
 * asks the quad tree which items touch the view rectangle and lets a type-specific transform
 * manager update them. DrawInstance then has that same manager write world matrices into the
 * instance array, uploads the array, sets the effect's lighting and camera parameters and draws.
 * Slot i of the instance array belongs to ShowIDs[i], so Update must run before DrawInstance for
 * the matrices to match the visible items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;
using Microsoft.Xna.Framework;

namespace MysticMayhem.ObjectDataStorage
{
    /// <summary>
    /// Holds the GPU buffers and per-frame state for one model's instances; the struct types after
    /// it supply the behaviour that differs per group type.
    /// </summary>
    public class InstanceGroupManager : IInstanceManager, IDisposable
    {
        private bool _isLightable = false;
        private InstanceTransformManager transformManager;
        public string ModelId { get; set; }
        /// <summary>
        /// Items found visible by the last Update, in quad tree order; entry i writes instance slot
        /// i, so its count must not exceed InstanceTransforms.Length.
        /// </summary>
        private List<IdObject> ShowIDs = new List<IdObject>();
        /// <summary>
        /// One per-instance world matrix per slot, sized once in Initialize and uploaded whole on
        /// every draw, so its length is also the instance count passed to the draw call.
        /// </summary>
        public InstanceDataVertex[] InstanceTransforms;
        private ObjectTextureData data;
        /// <summary>
        /// Index into the Idle animation frames, chosen fresh on each draw from the shared counter.
        /// </summary>
        private int _frameNumber;
        public bool IsUpdatable = false;
        public GroupType _type = GroupType.Normal;
        /// <summary>
        /// Spatial index over the group's item rectangles, queried with the view rectangle in
        /// Update to pick visible items.
        /// </summary>
        public QuadTree<IdObject> QuadTree;
        private DynamicVertexBuffer VertexBuffer;
        private IndexBuffer IndexBuffer;
        private DynamicVertexBuffer InstanceBuffer;
        public int maxIds = 0;
        public float AmbientIntensity;
        public Color AmbientColor;
        public float DiffuseIntensity;
        /// <summary>
        /// Triangle count for the draw call, taken from the index count at three indices per
        /// triangle.
        /// </summary>
        private int indexThirds = 0;
        private bool disposed;
        private GraphicsDevice device;
        /// <summary>
        /// Light data arrays sent to the effect; they are rebuilt on every draw, with slot 0
        /// reserved for the player's or the fixed light.
        /// </summary>
        private Vector3[] directions;
        private Vector4[] colors;
        private float[] radii;

        /// <summary>
        /// The finalizer path passes false, so it only marks the object disposed and leaves the GPU
        /// buffers alone.
        /// </summary>
        ~InstanceGroupManager()
        {
            dispose(false);
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.dispose(true);
            }
        }

        /// <summary>
        /// Runs at most once per disposed state; GC.SuppressFinalize keeps the finalizer from
        /// repeating the work after an explicit Dispose.
        /// </summary>
        private void dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The GPU buffers are released on Dispose; a finalizer leaves them to their own.
                if (disposing)
                {
                    if (VertexBuffer != null) VertexBuffer.Dispose();
                    if (IndexBuffer != null) IndexBuffer.Dispose();
                    if (InstanceBuffer != null) InstanceBuffer.Dispose();
                }
                GC.SuppressFinalize(this);
                this.disposed = true;
            }
            else
            {
                this.disposed = true;
            }
        }

        /// <summary>
        /// Resets every per-group field first, so one object can be set up again for another model
        /// or type. Any exception thrown inside is swallowed, leaving the fields as far as they
        /// got.
        /// </summary>
        public void Initialize(string modelId, GroupType type)
        {
            try
            {
                maxIds = 0;
                indexThirds = 0;
                this.disposed = false;
                ModelId = modelId;
                _type = type;
                IsUpdatable = false;
                // The bounds work out to -1024 / 8 = -128 in integer arithmetic, so the tree
                // covers -128 to 3968 on both axes.
                QuadTree = new QuadTree<IdObject>(-1024 / 8, -1024 / 8, 4096, 4096);
                var idsList = new List<int>();
                ShowIDs = new List<IdObject>();
                AmbientColor = Color.Black;
                AmbientIntensity = 0.2f;
                DiffuseIntensity = 0.8f;

                // Each case picks the source collection, the array size, the transform manager and
                // the lighting. The values set just above stay in force unless a case or model id
                // overrides them.
                switch(type)
                {
                    case GroupType.FlipBackground:
                        // For these model ids the lighting overrides the defaults set above; later
                        // checks in the same case can override again.
                        if (modelId == "BGL" || modelId == "BGLD" || modelId == "BGL2x2" || modelId == "BGW" || modelId == "BGWD" || modelId == "BGW2x2")
                        {
                            AmbientColor = Color.AntiqueWhite;
                            AmbientIntensity = 0.2f;
                            DiffuseIntensity = 0.4f;
                        }

                        if (modelId == "G1")
                        {
                            AmbientColor = Color.FromNonPremultiplied(190, 190, 190, 255);
                            AmbientIntensity = 0.4f;
                            DiffuseIntensity = 0.4f;
                        }
                        transformManager = new FlipBackgroundManager();
                        // Collects the keys of background items titled with this model id; the
                        // array that follows gets exactly one slot per item.
                        idsList = DisplayManager.BackgroundGameItems.Where(x => x.Value.Title == modelId)
                            .Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[idsList.Count];

                        for (int i = 0; i < idsList.Count; i++)
                        {
                            // HasMoved copies IsUpdatable, which is still false in this case, so
                            // background entries are marked as not moving.
                            this.QuadTree.Add(new IdObject()
                            {
                                HasMoved = IsUpdatable,
                                Id = idsList[i],
                                Rect = DisplayManager.BackgroundGameItems[idsList[i]].Rect,
                            });
                        }
                        break;
                    case GroupType.Background:
                        if (modelId == "BGPRINCESS" || modelId == "BGBOSS")
                        {
                            AmbientColor = Color.Gray;
                            AmbientIntensity = 0.2f;
                            DiffuseIntensity = 0.2f;
                        }
                        else if (modelId.ToUpper() == "SDOME" || modelId.ToUpper() == "FDOME")
                        {
                            AmbientColor = Color.Gray;
                            AmbientIntensity = 0.23f;
                            DiffuseIntensity = 0.23f;
                        }

                        // This check runs after the if/else above, so a model id matching both
                        // ends with these values.
                        if (modelId == "BGL" || modelId == "BGLD" || modelId == "BGL2x2" || modelId == "BGW" || modelId == "BGWD" || 
                            modelId == "BGW2x2" || modelId == "WBG" || modelId == "WBGD" || modelId == "WBG2x2")
                        {
                            AmbientColor = Color.AntiqueWhite;
                            AmbientIntensity = 0.2f;
                            DiffuseIntensity = 0.4f;
                        }

                        if (modelId == "G1")
                        {
                            AmbientColor = Color.FromNonPremultiplied(190, 190, 190, 255);
                            AmbientIntensity = 0.4f;
                            DiffuseIntensity = 0.4f;
                        }
                        // Same selection as the flip case; only the transform manager differs,
                        // which decides whether Transform or TransformFlip is used.
                        idsList = DisplayManager.BackgroundGameItems.Where(x => x.Value.Title == modelId)
                            .Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[idsList.Count];

                        for (int i = 0; i < idsList.Count; i++ )
                        {
                            this.QuadTree.Add(new IdObject()
                                {
                                    HasMoved = IsUpdatable,
                                    Id = idsList[i],
                                    Rect = DisplayManager.BackgroundGameItems[idsList[i]].Rect,
                                });
                        }
                        transformManager = new BackgroundManager();
                        break;
                    case GroupType.PowerUps:
                        if (modelId == "X")
                        {
                            AmbientColor = Color.Gray;
                            AmbientIntensity = 0.3f;
                            DiffuseIntensity = 0.3f;
                        }
                        else
                        {
                            AmbientColor = Color.GhostWhite;
                            AmbientIntensity = 0.4f;
                            DiffuseIntensity = 0.2f;
                        }
                        idsList = DisplayManager.PowerUpItems.Where(x => x.Value.Title == modelId)
                            .Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[idsList.Count]; 

                        // Set before the loop so every power-up entry goes into the tree with
                        // HasMoved true; moving this line after the loop would mark them false.
                        IsUpdatable = true;
                        for (int i = 0; i < idsList.Count; i++ )
                        {
                            this.QuadTree.Add(new IdObject()
                                {
                                    HasMoved = IsUpdatable,
                                    Id = idsList[i],
                                    Rect = DisplayManager.PowerUpItems[idsList[i]].Rect,
                                });
                        }
                        transformManager = new PowerUpManager();
                        break;
                    case GroupType.Moving:
                        idsList = DisplayManager.MovingGameItems.Where(x => x.Value.Title == modelId)
                            .Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[idsList.Count];
                        // As with power-ups, this must come before the loop so the entries carry
                        // HasMoved true.
                        IsUpdatable = true;
                        for (int i = 0; i < idsList.Count; i++)
                        {
                            this.QuadTree.Add(new IdObject()
                            {
                                HasMoved = IsUpdatable,
                                Id = idsList[i],
                                Rect = DisplayManager.MovingGameItems[idsList[i]].Rect,
                            });
                        }
                        transformManager = new MovingManager();
                        break;
                    case GroupType.Normal:
                        idsList = DisplayManager.GameItems.Where(x => x.Value.Title == modelId)
                            .Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[idsList.Count];

                        for (int i = 0; i < idsList.Count; i++ )
                        {
                            this.QuadTree.Add(new IdObject()
                                {
                                    HasMoved = IsUpdatable,
                                    Id = idsList[i],
                                    Rect = DisplayManager.GameItems[idsList[i]].Rect,
                                });
                        }
                        transformManager = new NormalManager();
                        if (modelId == "BTY")
                        {
                            AmbientColor = Color.White;
                            AmbientIntensity = 0.2f;
                            DiffuseIntensity = 0.2f;
                        }
                        break;
                    case GroupType.Projectile:
                        // Projectiles do not use the quad tree or item ids; the fixed 50 slots are
                        // filled directly by the projectile collection, and the tree stays empty.
                        InstanceTransforms = new InstanceDataVertex[50];
                        IsUpdatable = true;
                        transformManager = new ProjectileDisplayManager();
                        AmbientColor = Color.Red;
                        AmbientIntensity = 0.4f;
                        DiffuseIntensity = 0.2f;
                        break;
                    case GroupType.Interactive:
                        if (type == GroupType.Interactive)
                        {
                            AmbientColor = Color.White;
                            AmbientIntensity = 0.2f;
                            DiffuseIntensity = 0.2f;
                        }
                        // Interactive groups read from the same GameItems collection and use the
                        // same transform manager as Normal groups; only the lighting differs.
                        idsList = DisplayManager.GameItems.Where(x => x.Value.Title == modelId)
                            .Select(x => x.Key).Distinct().ToList();
                        InstanceTransforms = new InstanceDataVertex[idsList.Count];

                        for (int i = 0; i < idsList.Count; i++)
                        {
                            this.QuadTree.Add(new IdObject()
                            {
                                HasMoved = IsUpdatable,
                                Id = idsList[i],
                                Rect = DisplayManager.GameItems[idsList[i]].Rect,
                            });
                        }
                        transformManager = new NormalManager();
                        break;
                        
                }

                // Geometry is built only when texture data exists for the id; otherwise data,
                // VertexBuffer and IndexBuffer keep whatever they held before.
                if (DisplayManager.TextureData.ContainsKey(modelId))
                {
                    data = DisplayManager.TextureData[modelId];
                    VertexPositionNormalTexture[] vertices;
                    ushort[] indices;
                    // Merges the model's drawable meshes into one vertex list and one index list,
                    // with normals recomputed.
                    GetModelVerticesAndIndices(data.Model, out vertices, out indices);
                    VertexBuffer = new DynamicVertexBuffer(DisplayManager.DisplayEffect.GraphicsDevice,
                        VertexPositionNormalTexture.VertexDeclaration,
                        vertices.Length, BufferUsage.None);

                    // Set the vertex buffer data to the array of vertices.
                    VertexBuffer.SetData<VertexPositionNormalTexture>(vertices);

                    // Initialize the index buffer.
                    IndexBuffer = new IndexBuffer(DisplayManager.DisplayEffect.GraphicsDevice,
                        IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);

                    // Set the index buffer data to the array of indices.
                    IndexBuffer.SetData<ushort>(indices);
                    indices = null;
                    vertices = null;
                }

                // If no index buffer was built, reading IndexCount throws, the catch below
                // swallows it, and InstanceBuffer is not created on this call. DrawInstance checks
                // InstanceBuffer for null before drawing.
                indexThirds = (IndexBuffer.IndexCount * 0.333333f).ToInt();
                // One instance vertex per slot of InstanceTransforms; SetTransforms later uploads
                // the whole array into it.
                InstanceBuffer = new DynamicVertexBuffer(Game1.Graphics.GraphicsDevice, InstanceDataVertex.VertexDeclaration,
                    InstanceTransforms.Length, BufferUsage.WriteOnly);
            }
            catch (Exception)
            {
            }
            // Set after the try block, so the device is assigned even when setup above throws.
            device = DisplayManager.DisplayEffect.GraphicsDevice;       
        }

        /// <summary>
        /// Exceptions are swallowed, so a failing item update skips the rest of this group for the
        /// frame.
        /// </summary>
        public void Update(GameTime gameTime, Rectangle view)
        {
            try
            {
                // Non-projectile groups only update items inside the view rectangle, so items
                // outside it are not updated this frame.
                if (GroupType.Projectile != _type)
                {
                    ShowIDs = this.QuadTree.GetObjects(view);
                    if (ShowIDs != null && ShowIDs.Count > 0)
                    {
                        // Skipped when nothing is visible, so the manager never sees an empty list
                        // here.
                        transformManager.Update(ShowIDs, gameTime);
                    }
                }
                else
                {
                    // Projectile groups keep the empty ShowIDs list from Initialize; their manager
                    // ignores it and updates the shared projectile collection.
                    transformManager.Update(ShowIDs, gameTime);
                }
            }
            catch (Exception)
            {
            }          
        }

        private void SetTransforms(GameTime gameTime)
        {
            
            // For projectile groups ShowIDs is never reassigned, so the second test is what lets
            // them through.
            if (ShowIDs != null || _type == GroupType.Projectile)
            {
                transformManager.SetTransforms(ShowIDs, gameTime, ref InstanceTransforms);
                if (_type != GroupType.Projectile)
                {
                    // Slots past the visible count would otherwise keep matrices from earlier
                    // frames. With 10 slots and 4 visible items, slots 4 to 9 are scaled to zero
                    // so they draw as nothing.
                    for (int index = ShowIDs.Count; index < InstanceTransforms.Length; index++)
                    {
                        InstanceTransforms[index].World = Matrix.CreateScale(0f);
                    }
                }
                // Uploads every slot, hidden or not, because the draw call renders
                // InstanceBuffer.VertexCount instances.
                InstanceBuffer.SetData(InstanceTransforms, 0, InstanceTransforms.Length, SetDataOptions.None);
            }
        }

     
        /// <summary>
        /// Builds the instance data, sets all effect parameters and issues one instanced draw; any
        /// exception skips the draw for this frame.
        /// </summary>
        public void DrawInstance(GameTime gameTime, Camera camera)
        {
            try
            {
                SetTransforms(gameTime);

                if (InstanceBuffer != null)
                {
                    // The compare is case-sensitive; only ids spelled exactly "Sdome" or "Fdome"
                    // take the fixed single-light branch.
                    if (ModelId != "Sdome" && ModelId != "Fdome")
                    {
                        // One extra light for the player. With 3 nearby lights, the count is 4 and
                        // each array below has 4 entries.
                        DisplayManager.DisplayEffect.Parameters["LightCount"].SetValue(
                            DisplayManager.NearbyLights.Count + 1);

                        directions = new Vector3[DisplayManager.NearbyLights.Count + 1];
                        colors = new Vector4[DisplayManager.NearbyLights.Count + 1];
                        radii = new float[DisplayManager.NearbyLights.Count + 1];

                        // Nearby lights fill slots 1 onward, leaving slot 0 for the player set
                        // just after.
                        for (int i = 0; i < DisplayManager.NearbyLights.Count; i++)
                        {
                            directions[i + 1] = DisplayManager.NearbyLights[i].Position;
                            colors[i + 1] = DisplayManager.NearbyLights[i].Color;
                            radii[i + 1] = DisplayManager.NearbyLights[i].Radius;
                        }

                        directions[0] = LevelController.Player.Position;
                        colors[0] = LevelController.Player.HeroLight.Color;
                        radii[0] = LevelController.Player.HeroLight.Radius;
                    }
                    else
                    {
                        // A count of -1 is what the effect receives for the dome models, along
                        // with one fixed light in slot 0.
                        DisplayManager.DisplayEffect.Parameters["LightCount"].SetValue(-1);
                        directions = new Vector3[1];
                        colors = new Vector4[1];
                        radii = new float[1];

                        directions[0] = new Vector3(10, -2.5f, -3);
                        colors[0] = new Vector4(1, 1, 1, 1);
                        radii[0] = 250;
                    }

                    DisplayManager.DisplayEffect.Parameters["LightPositions"].SetValue(directions);
                    DisplayManager.DisplayEffect.Parameters["LightColors"].SetValue(colors);
                    DisplayManager.DisplayEffect.Parameters["LightRadius"].SetValue(radii);
                    DisplayManager.DisplayEffect.Parameters["AmbientColor"].SetValue(this.AmbientColor.ToVector4());
                    DisplayManager.DisplayEffect.Parameters["AmbientIntensity"].SetValue(this.AmbientIntensity);
                    DisplayManager.DisplayEffect.Parameters["DiffuseIntensity"].SetValue(this.DiffuseIntensity);
                    // The counter wraps by the second entry of the Idle texture info. With counter
                    // 17 and a value of 6, the frame is 5. That value must be nonzero and no
                    // larger than the Idle frame list.
                    _frameNumber = DisplayManager.Counter.Counter % data.TextureInfo[AniState.Idle][1];
                    DisplayManager.DisplayEffect.Parameters["View"].SetValue(camera.ViewMatrix);
                    DisplayManager.DisplayEffect.Parameters["Projection"].SetValue(camera.ProjectionMatrix);
                    DisplayManager.DisplayEffect.Parameters["Texture"].SetValue(data.AniTextures[AniState.Idle][_frameNumber]);
                    DisplayManager.DisplayEffect.Parameters["camPosition"].SetValue(camera.getEye());
                    device.DepthStencilState = DepthStencilState.Default;
                    // The condition reduces to the group not being FlipBackground, so only flip
                    // backgrounds draw with culling turned off.
                    if (_type != GroupType.FlipBackground || _type == GroupType.Background)
                    {
                        device.RasterizerState = RasterizerState.CullCounterClockwise;
                    }
                    else
                    {
                        device.RasterizerState = RasterizerState.CullNone;
                    }
                    
                    // The second binding has an instance frequency of 1, so the shader takes the
                    // next world matrix once per instance rather than once per vertex.
                    device.SetVertexBuffers(new VertexBufferBinding(VertexBuffer), new VertexBufferBinding(InstanceBuffer, 0, 1));
                    device.Indices = IndexBuffer;

                    // Each pass is applied in turn, and the draw follows after the loop, so the
                    // draw runs with the state of the last pass applied.
                    foreach (EffectPass pass in DisplayManager.DisplayEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                    }

                    // Draws indexThirds triangles of the shared geometry once per instance slot,
                    // starting at index 0 with no vertex offset.
                    device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        VertexBuffer.VertexCount, 0, indexThirds, InstanceBuffer.VertexCount);

                  
                    // Unbinds both buffers so the next draw on this device does not inherit this
                    // group's geometry or instance data.
                    device.Indices = null;
                    device.SetVertexBuffers((VertexBufferBinding[])null);

                    
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies each mesh part's vertices and indices out of the GPU buffers into one list, then
        /// replaces the model's normals with smoothed normals built from the triangles.
        /// </summary>
        private void GetModelVerticesAndIndices(Model model, out VertexPositionNormalTexture[] vertices, out ushort[] indices)
        {
            List<VertexPositionNormalTexture> verticesL = new List<VertexPositionNormalTexture>();
            List<ushort> indicesL = new List<ushort>();

            VertexPositionNormalTexture[] meshParts;
            ushort[] meshInd;
            
            foreach (var mesh in model.Meshes)
            {
                // A mesh named CollisionMesh is left out, so it never reaches the drawn geometry.
                if (mesh.Name != "CollisionMesh")
                {
                    foreach (var meshpart in mesh.MeshParts)
                    {
                        // Each part's own vertices and indices, which can share their buffers with
                        // other parts; its indices count from its first vertex, so they move on by
                        // the vertices merged before it.
                        int stride = meshpart.VertexBuffer.VertexDeclaration.VertexStride;
                        meshParts = new VertexPositionNormalTexture[meshpart.NumVertices];
                        // Reads NumVertices vertices starting VertexOffset vertices into the
                        // shared buffer, stepping by the buffer's own stride.
                        meshpart.VertexBuffer.GetData(meshpart.VertexOffset * stride, meshParts, 0, meshParts.Length, stride);
                        meshInd = new ushort[meshpart.PrimitiveCount * 3];
                        // The byte offset assumes 16-bit source indices, two bytes each, starting
                        // at the part's StartIndex.
                        meshpart.IndexBuffer.GetData(meshpart.StartIndex * sizeof(ushort), meshInd, 0, meshInd.Length);
                        // The Select runs inside AddRange, before this part's vertices are added,
                        // so the offset is the count of vertices already merged. If the first part
                        // had 24 vertices, index 0 of the second part becomes 24. The merged
                        // vertex count must stay within the range of ushort, or the cast wraps.
                        indicesL.AddRange(meshInd.Select(index => (ushort)(index + verticesL.Count)));
                        verticesL.AddRange(meshParts);
                    }
                }
            }

            // Both arrays are written back through the out parameters after the normals below are
            // filled in on the same array.
            vertices = verticesL.ToArray();
            indices = indicesL.ToArray();

            // Calculate the normal vectors for the model, using the positions of
            // vertices. Each vertex normal is calculated by averaging the surface
            // normals of the triangles it belongs to.

            // First, we'll set all the normal vectors to zero.
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal = new Vector3(0, 0, 0);

            // Next, we'll calculate the normal of each triangle and add that
            // normal to the triangle's three vertices.
            for (int i = 0; i < indices.Length / 3; i++)
            {
                // Calculate the normal of the triangle using cross product.
                Vector3 side1 = vertices[indices[i * 3 + 1]].Position - vertices[indices[i * 3 + 0]].Position;
                // This operand order sets which way the normals face; swapping side1 and side2
                // would turn every normal around.
                Vector3 side2 = vertices[indices[i * 3 + 0]].Position - vertices[indices[i * 3 + 2]].Position;
                Vector3 normal = Vector3.Cross(side1, side2);

                // Each face normal is unit length before it is summed, so every triangle counts
                // equally toward a vertex normal, whatever its area. A zero-area triangle adds
                // nothing.
                if (normal != Vector3.Zero)
                    normal.Normalize();
                // Add the normal to the three triangle vertices.
                vertices[indices[i * 3 + 0]].Normal += normal;
                vertices[indices[i * 3 + 1]].Normal += normal;
                vertices[indices[i * 3 + 2]].Normal += normal;
            }

            // Finally, we'll normalize each vertex normal, so that we don't get
            // incorrect lighting due to the different triangle surface areas.
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Normal.Normalize();
            }
        }
    }

    /// <summary>
    /// Background items do not change per frame, so Update does nothing and SetTransforms copies
    /// each visible item's stored Transform into its slot.
    /// </summary>
    public struct BackgroundManager : InstanceTransformManager
    {
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
        }

        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                InstanceTransforms[i].World = DisplayManager.BackgroundGameItems[ShowIDs[i].Id].Transform;
            }
        }
    }

    /// <summary>
    /// Same as the plain background manager, except it copies the items' TransformFlip matrix
    /// instead of Transform.
    /// </summary>
    public struct FlipBackgroundManager : InstanceTransformManager
    {
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
        }

        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                InstanceTransforms[i].World = DisplayManager.BackgroundGameItems[ShowIDs[i].Id].TransformFlip;
            }
        }
    }

    /// <summary>
    /// Updates each visible moving item, then writes its Transform; an item that is finally dead
    /// gets a zero scale so its slot draws nothing.
    /// </summary>
    public struct MovingManager : InstanceTransformManager
    {
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                // Throws if an id is no longer in MovingGameItems; Update's catch then ends the
                // loop for this frame.
                DisplayManager.MovingGameItems[ShowIDs[i].Id].Update(gameTime, LevelController.Camera3d, true);
            }
        }

        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                if (!DisplayManager.MovingGameItems[ShowIDs[i].Id].IsFinallyDead)
                {
                    InstanceTransforms[i].World = DisplayManager.MovingGameItems[ShowIDs[i].Id].Transform;                  
                }
                else
                {
                    InstanceTransforms[i].World = Matrix.CreateScale(0f);                    
                }
            }
        }
    }

    /// <summary>
    /// Ids missing from GameItems are tolerated in both methods: skipped during update and scaled
    /// to zero when setting transforms.
    /// </summary>
    public struct NormalManager : InstanceTransformManager
    {
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                // An id no longer in GameItems is passed over, as in SetTransforms, so the items
                // after it still update.
                if (DisplayManager.GameItems.ContainsKey(ShowIDs[i].Id))
                    DisplayManager.GameItems[ShowIDs[i].Id].Update(gameTime, LevelController.Camera3d, true);
            }
        }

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

    /// <summary>
    /// Mirrors the moving manager for power-ups: visible items update each frame, and finally-dead
    /// ones are hidden with a zero scale.
    /// </summary>
    public struct PowerUpManager : InstanceTransformManager
    {
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                DisplayManager.PowerUpItems[ShowIDs[i].Id].Update(gameTime, LevelController.Camera3d, true);
            }
        }

        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            for (int i = 0; i < ShowIDs.Count; i++)
            {
                if (!DisplayManager.PowerUpItems[ShowIDs[i].Id].IsFinallyDead)
                {
                    InstanceTransforms[i].World = DisplayManager.PowerUpItems[ShowIDs[i].Id].Transform;
                }
                else
                {
                    InstanceTransforms[i].World = Matrix.CreateScale(0f);
                }
            }
        }
    }

    /// <summary>
    /// Ignores the visible list and defers both steps to the shared projectile collection, which
    /// writes straight into the instance array passed by reference.
    /// </summary>
    public struct ProjectileDisplayManager : InstanceTransformManager
    {
        public void Update(List<IdObject> ShowIDs, GameTime gameTime)
        {
            DisplayManager.ProjectileItems.Update(gameTime, LevelController.Camera3d);
        }

        public void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms)
        {
            DisplayManager.ProjectileItems.SetTransforms(ref InstanceTransforms);
        }
    }
}
