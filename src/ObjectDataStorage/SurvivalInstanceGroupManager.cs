/*
 * Draws every game item that shares one model id in a single instanced call. Initialize takes the
 * matching items from the DisplayManager dictionary chosen by the group type and files their
 * rectangles in a quad tree. It also picks the transform manager for that type and builds one
 * vertex and index buffer from the model's meshes. Update asks the quad tree for the items inside
 * the view rectangle and keeps them in ShowIDs. DrawInstance then has the transform manager write
 * their transforms, uploads them and sets lighting, camera and texture parameters on the shared
 * effect before drawing; all three public methods swallow exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MysticMayhem.Misc;

namespace MysticMayhem.ObjectDataStorage
{
	public class SurvivalInstanceGroupManager : IInstanceManager
	{
		private SurvivalInstanceTransformManager transformManager;
		/// <summary>
		/// Items found inside the view by the last Update; SetTransforms uses its count to decide
		/// how many instance slots are live.
		/// </summary>
		private List<IdObject> ShowIDs;
		public string ModelId { get; set; }
		/// <summary>
		/// One slot per item in the group, sized once in Initialize; slots past the visible count
		/// are collapsed before upload.
		/// </summary>
		public InstanceDataVertex[] InstanceTransforms;
		
		private ObjectTextureData data;
		private int _frameNumber;
		public bool IsUpdatable;
		/// <summary>
		/// Chooses the transform manager in Initialize and the culling mode in DrawInstance.
		/// </summary>
		public GroupType _type;
		public QuadTree<IdObject> QuadTree;
		#region Fields accessable publicly
		
		private DynamicVertexBuffer VertexBuffer;
		private IndexBuffer IndexBuffer;
		/// <summary>
		/// Per-instance stream holding one InstanceDataVertex for each slot of InstanceTransforms.
		/// </summary>
		private DynamicVertexBuffer InstanceBuffer;
		
		#endregion
		public int maxIds;
		public float AmbientIntensity;
		public Color AmbientColor;
		public float DiffuseIntensity;
		
		#region Fields Accessable inside SurvivlInstanceGroupManager
		private bool disposed = false;
		private GraphicsDevice device;
		private Vector3[] directions;
		private Vector4[] colors;
		private float[] radii;
		#endregion
		
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				GC.SuppressFinalize(this);
				return;
			}
			
			disposed = true;
		}
		
		public void Initialize(string modelId, GroupType type)
		{
			try
			{
				ModelId = modelId;
				_type = type;
				// Only the PowerUps and Moving cases set this to true, and it is copied into each
				// item's HasMoved flag.
				IsUpdatable = false;
				QuadTree = new QuadTree<IdObject>(-128, -128, 2147483646, 1024);
				
				
				List<int> toInclud = new List<int>();
				ShowIDs = new List<IdObject>();
				
				AmbientColor = Color.Black;
				AmbientIntensity = 0.2f;
				DiffuseIntensity = 0.8f;
				
				switch (type)
				{
					case GroupType.PowerUps:
						// The model id "X" gets its own white lighting; other power-ups get a
						// stronger ambient term and weaker diffuse.
						if (modelId == "X")
						{
							AmbientColor = Color.White;
							AmbientIntensity = 0.3f;
							DiffuseIntensity = 0.3f;
						}
						else
						{
							AmbientColor = Color.GhostWhite;
							AmbientIntensity = 0.4f;
							DiffuseIntensity = 0.2f;
						}
						// Keys of every power-up whose Title equals the model id; their count
						// sizes InstanceTransforms.
						toInclud = DisplayManager.PowerUpItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
						InstanceTransforms = new InstanceDataVertex[toInclud.Count];
						IsUpdatable = true;
						for (int i = 0; i < toInclud.Count; i++)
						{
							QuadTree.Add(new IdObject()
							             {
							             	HasMoved = IsUpdatable,
							             	Id = toInclud[i],
							             	Rect = DisplayManager.PowerUpItems[toInclud[i]].Rect
							             });
						}
						transformManager = new SurvivalPowerUpManager();
						break;
					case GroupType.Moving:
						toInclud = DisplayManager.MovingGameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
						InstanceTransforms = new InstanceDataVertex[toInclud.Count];
						IsUpdatable = true;
						for (int i = 0; i < toInclud.Count; i++)
						{
							QuadTree.Add(new IdObject()
							             {
							             	HasMoved = IsUpdatable,
							             	Id = toInclud[i],
							             	Rect = DisplayManager.MovingGameItems[toInclud[i]].Rect,
							             });
						}
						transformManager = new SurvivalMovingManager();
						break;
					case GroupType.Normal:
						toInclud = DisplayManager.GameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
						InstanceTransforms = new InstanceDataVertex[toInclud.Count];
						for (int i = 0; i < toInclud.Count; i++)
						{
							QuadTree.Add(new IdObject()
							             {
							             	HasMoved = IsUpdatable,
							             	Id = toInclud[i],
							             	Rect = DisplayManager.GameItems[toInclud[i]].Rect,
							             });
						}
						transformManager = new SurvivalNormalManager();
						break;
					case GroupType.SpecialBackground:
						toInclud = DisplayManager.BackgroundGameItems.Where(x => x.Value.Title == modelId).Select(x => x.Key).Distinct().ToList();
						InstanceTransforms = new InstanceDataVertex[toInclud.Count];
						for (int i = 0; i < toInclud.Count; i++)
						{
							QuadTree.Add(new IdObject()
							             {
							             	HasMoved = IsUpdatable,
							             	Id = toInclud[i],
							             	Rect = DisplayManager.BackgroundGameItems[toInclud[i]].Rect,
							             });
						}
						transformManager = new SurvivalSpecialBackgroundManager();
						break;
				}
				// check if model is not empty
				if (DisplayManager.TextureData.ContainsKey(modelId))
				{
					// bind all model mesh parts to vertex declaration
					data = DisplayManager.TextureData[modelId];
					VertexPositionNormalTexture[] vertices = null;
					ushort[] indices = null;
					GetModelVerticesAndIndices(data.Model, out vertices, out indices);
					
					// Vertices of all mesh parts are merged into one buffer so the whole group
					// draws in one call.
					VertexBuffer = new DynamicVertexBuffer(DisplayManager.DisplayEffect.GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, vertices.Length, BufferUsage.None);
					VertexBuffer.SetData<VertexPositionNormalTexture>(vertices);
					
					// create index buffer and bind it to index array of model
					IndexBuffer = new IndexBuffer
						(
						 DisplayManager.DisplayEffect.GraphicsDevice,
						 IndexElementSize.SixteenBits,
						 indices.Length,
						 BufferUsage.WriteOnly
						);
					
					IndexBuffer.SetData<ushort>(indices);
					indices = null;
					vertices = null;
				}
				
				// A triangle list uses three indices per triangle, so this is the primitive count
				// passed to DrawInstancedPrimitives. If modelId has no texture data, IndexBuffer
				// is still null here, the exception lands in the empty catch and InstanceBuffer is
				// never created.
				indexThirds = (IndexBuffer.IndexCount * 0.333333f).ToInt();
				InstanceBuffer = new DynamicVertexBuffer(Game1.Graphics.GraphicsDevice, InstanceDataVertex.VertexDeclaration, InstanceTransforms.Length, BufferUsage.WriteOnly);
			} catch (Exception)
			{
			}
			// Set outside the try, so it is assigned even when setup stopped partway.
			device = DisplayManager.DisplayEffect.GraphicsDevice;
		}

		public int indexThirds { get; set; }

		public void Update(GameTime gameTime, Rectangle view)
		{
			try
			{
				// Replaces the visible set each frame; only these items are advanced by the
				// transform manager.
				ShowIDs = QuadTree.GetObjects(view);
				if (ShowIDs != null && ShowIDs.Count > 0)
				{
					transformManager.Update(ShowIDs, gameTime);
				}
			} catch (Exception)
			{
			}
		}
		
		private void SetTransforms(GameTime gameTime)
		{
			if (ShowIDs != null)
			{
				transformManager.SetTransforms(ShowIDs, gameTime, ref InstanceTransforms);
				// The draw covers every slot, so unused ones get a zero scale matrix and collapse
				// to nothing. With 10 items and 4 visible, slots 4 to 9 are zeroed.
				for (int i = ShowIDs.Count; i < InstanceTransforms.Length; i++)
				{
					InstanceTransforms[i].World = Matrix.CreateScale(0f);
				}
				// The whole array is uploaded each frame, visible or not.
				InstanceBuffer.SetData<InstanceDataVertex>(InstanceTransforms, 0, InstanceTransforms.Length, SetDataOptions.None);
			}
		}
		
		public void DrawInstance(GameTime gameTime, Camera camera)
		{
			try
			{
				SetTransforms(gameTime);
				if (InstanceBuffer != null)
				{
					DisplayManager.DisplayEffect.Parameters["LightCount"].SetValue(1);
					directions = new Vector3[1];
					colors = new Vector4[1];
					radii = new float[1];
					// A single point light follows the player, using its hero light colour and
					// radius.
					directions[0] = SurvivalLevelController.Player.Position;
					colors[0] = SurvivalLevelController.Player.HeroLight.Color;
					radii[0] = SurvivalLevelController.Player.HeroLight.Radius;
					DisplayManager.DisplayEffect.Parameters["LightPositions"].SetValue(directions);
					DisplayManager.DisplayEffect.Parameters["LightColors"].SetValue(colors);
					DisplayManager.DisplayEffect.Parameters["LightRadius"].SetValue(radii);
	
					DisplayManager.DisplayEffect.Parameters["AmbientColor"].SetValue(AmbientColor.ToVector4());
					DisplayManager.DisplayEffect.Parameters["AmbientIntensity"].SetValue(AmbientIntensity);
					DisplayManager.DisplayEffect.Parameters["DiffuseIntensity"].SetValue(DiffuseIntensity);
					// Taking the counter modulo the second element of the Idle entry keeps the
					// index inside the Idle textures; with counter 25 and a value of 8 this picks
					// frame 1.
					_frameNumber = DisplayManager.Counter.Counter % data.TextureInfo[AniState.Idle][1];
	
					// fetch camera view and projection
					DisplayManager.DisplayEffect.Parameters["View"].SetValue(camera.ViewMatrix);
					DisplayManager.DisplayEffect.Parameters["Projection"].SetValue(camera.ProjectionMatrix);
	
					// fetch texture and bind to effect
					DisplayManager.DisplayEffect.Parameters["Texture"].SetValue(data.AniTextures[AniState.Idle][_frameNumber]);
					// fetch camera position and bind to light
					DisplayManager.DisplayEffect.Parameters["camPosition"].SetValue(camera.getEye());
					
					
					// render instances
					device.DepthStencilState = DepthStencilState.Default;
					// Only SpecialBackground culls counterclockwise faces; every other type draws
					// both sides.
					if (_type == GroupType.FlipBackground)
					{
						device.RasterizerState = RasterizerState.CullNone;
					}
					else if (_type == GroupType.SpecialBackground)
					{
						device.RasterizerState = RasterizerState.CullCounterClockwise;
					} else
					{
						device.RasterizerState = RasterizerState.CullNone;
					}
					
	
					// The instance stream has frequency 1, so it advances once per instance rather
					// than once per vertex.
					device.SetVertexBuffers(
						new VertexBufferBinding(VertexBuffer), //this is VertexPositionNormalTexture vbo
						new VertexBufferBinding(InstanceBuffer, 0, 1) // this is InstanceDataVertex vbo
					);
					device.Indices = IndexBuffer;
					
					for (int i = 0; i < DisplayManager.DisplayEffect.CurrentTechnique.Passes.Count; i++)
					{
						DisplayManager.DisplayEffect.CurrentTechnique.Passes[i].Apply();
					}
					// Draws indexThirds triangles from the merged buffers once for each slot in
					// the instance buffer.
					device.DrawInstancedPrimitives
						(PrimitiveType.TriangleList,
						 0,
						 0,
						 VertexBuffer.VertexCount,
						 0,
						 indexThirds,
						 InstanceBuffer.VertexCount
						);
					// Unbinds the buffers so later draws on the shared device do not pick them up.
					device.Indices = null;
					device.SetVertexBuffers(null);
				}
			} catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// Merges every mesh part outside meshes named CollisionMesh into one vertex array and one
		/// index array, then rebuilds smooth normals from the triangles.
		/// </summary>
		private void GetModelVerticesAndIndices(Model model, out VertexPositionNormalTexture[] vertices, out ushort[] indices)
		{
			List<VertexPositionNormalTexture> verticesList = new List<VertexPositionNormalTexture>();
			List<ushort> indicesList = new List<ushort>();
			foreach (ModelMesh mesh in model.Meshes)
			{
				if (mesh.Name != "CollisionMesh")
				{
					foreach (ModelMeshPart part in mesh.MeshParts)
					{
						// The part's own vertices and indices; its indices count from its first
						// vertex, so they move on by the vertices of earlier parts.
						int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
						VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[part.NumVertices];
						// Reads the part's vertices with its own stride, starting at its vertex
						// offset.
						part.VertexBuffer.GetData<VertexPositionNormalTexture>(part.VertexOffset * stride, verts, 0, verts.Length, stride);
						ushort[] ind = new ushort[part.PrimitiveCount * 3];
						// The byte offset is StartIndex times two because the indices are read as
						// 16-bit values.
						part.IndexBuffer.GetData(part.StartIndex * sizeof(ushort), ind, 0, ind.Length);
						// Must run before the part's vertices are appended, since
						// verticesList.Count is then the position of the part's first vertex.
						indicesList.AddRange(ind.Select(index => (ushort)(index + verticesList.Count)));
						verticesList.AddRange(verts);
					}
				}
			}
			vertices = verticesList.ToArray();
			indices = indicesList.ToArray();
			
			
			// create normals
			for (int i = 0; i < vertices.Length; i++)
			{
				// Normals read from the model are discarded here and rebuilt from the triangles.
				vertices[i].Normal = new Vector3();
			}
			
			for (int i = 0; i < indices.Length / 3; i++)
			{
				Vector3 v1 = vertices[indices[i * 3 + 1]].Position - vertices[indices[i * 3]].Position;
				Vector3 v2 = vertices[indices[i * 3]].Position - vertices[indices[i * 3 + 2]].Position;
				// For the triangle (0,0,0),(1,0,0),(0,1,0) this is (1,0,0) cross (0,-1,0), giving
				// (0,0,-1).
				Vector3 normal = Vector3.Cross(v1, v2);
				// Degenerate triangles yield a zero vector, which is added unnormalized and so
				// changes nothing.
				if (normal != Vector3.Zero)
					normal.Normalize();
				
				// Each vertex sums the unit normals of every triangle that uses it.
				vertices[indices[i * 3]].Normal += normal;
				vertices[indices[i * 3 + 1]].Normal += normal;
				vertices[indices[i * 3 + 2]].Normal += normal;
			}
			
			for (int i = 0; i < vertices.Length; i++)
			{
				// Normalizing the sums turns them into an averaged direction for vertices shared
				// between triangles.
				vertices[i].Normal.Normalize();
			}
		}
	}
}
