using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.Objects;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tiles the level readers build and the tables they read, on the running game's device
    /// and content, between the survival and the adventure jobs; they leave the screens as they
    /// are.
    /// </summary>
    public partial class StartTests
    {
        /// <summary>
        /// One mesh of two parts, a triangle each, in one vertex and one index buffer, as a loaded
        /// model can lay them out: the first part's vertices span 0 to 100, the second's, from
        /// vertex 3 and index 3, -200 to 300; each part's indices count from its first vertex.
        /// </summary>
        private static Model TwoPartModel(string name)
        {
            GraphicsDevice device = Game1.Graphics.GraphicsDevice;
            VertexBuffer vertices = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, 6, BufferUsage.None);
            vertices.SetData(TwoPartPositions.Select(v => new VertexPositionNormalTexture(v, Vector3.Up, Vector2.Zero)).ToArray());
            IndexBuffer indices = new IndexBuffer(device, IndexElementSize.SixteenBits, 6, BufferUsage.None);
            indices.SetData(new short[] { 0, 1, 2, 0, 1, 2 });
            List<ModelMeshPart> parts = new List<ModelMeshPart>
            {
                new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 3, PrimitiveCount = 1, VertexOffset = 0, StartIndex = 0 },
                new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 3, PrimitiveCount = 1, VertexOffset = 3, StartIndex = 3 },
            };
            return new Model(device, new List<ModelBone>(), new List<ModelMesh> { new ModelMesh(device, parts) { Name = name } });
        }

        private static readonly Vector3[] TwoPartPositions = { new Vector3(0), new Vector3(100), new Vector3(0, 100, 0), new Vector3(-200), new Vector3(300), new Vector3(-200, 300, -200) };

        /// <summary>
        /// Registers title as the level data would: an object row (move type HotLava, which no
        /// tile moves by) and, with info, a texture row with that model as its collision mesh.
        /// </summary>
        private static void Register(string title, Model model, Dictionary<AniState, int[]> info)
        {
            DisplayManager.Models[title] = new ModelSettings { MapId = title, Type = ObjectType.Player, PlatformMoveType = PlatformMoveType.HotLava };
            if (info == null)
                return;
            DisplayManager.TextureData[title] = new ObjectTextureData { Model = model, Dimensions = new Vector2(42, 42), TextureInfo = info, AniTextures = new Dictionary<AniState, List<Texture2D>>() };
            DisplayManager.CollisionMeshes[title] = model;
        }

        private static void Unregister(params string[] titles)
        {
            foreach (string title in titles)
            {
                DisplayManager.Models.Remove(title);
                DisplayManager.TextureData.Remove(title);
                DisplayManager.CollisionMeshes.Remove(title);
            }
        }

        [Fact]
        public void TilesMeasureEveryMeshPartAndStandWithoutAHandlerOrATextureRow()
        {
            game.Until("title", () => game.Top() is Menu, 3000);
            game.Do(() =>
            {
                Model model = TwoPartModel("CollisionMesh");
                Register("TwoParts", model, new Dictionary<AniState, int[]> { { AniState.Idle, new[] { 0, 1, 0 } } });
                Register("NoIdle", model, new Dictionary<AniState, int[]>());
                Register("NoRow", null, null);
                // Without the shared collision mesh "P", every tile measures its own model.
                Model shared = DisplayManager.CollisionMeshes["P"];
                DisplayManager.CollisionMeshes.Remove("P");
                try
                {
                    Vector3 at = new Vector3(1, 2, 0);
                    AGameObject[] tiles = { new TextureTile(), new PowerUpTile(), new ChangeStateTile(), new InteractiveTile(), new PlainTile(), new PlatformTile(), new Crate(), new ActionTile(), new GameObject3D() };
                    foreach (AGameObject tile in tiles)
                    {
                        tile.InitializeData(at, 1, 1f, "TwoParts");
                        Assert.Equal(new BoundingBox(at - new Vector3(2), at + new Vector3(3)), tile.ModelBounds);
                    }
                    // The survival form marks a tile as survival's.
                    ChangeStateTile survivalTile = new ChangeStateTile();
                    survivalTile.InitializeData(at, 1, "TwoParts", true);
                    ActionTile survivalAction = new ActionTile();
                    survivalAction.InitializeData(at, 1, "TwoParts", true);
                    Assert.True(survivalTile._isSurvival && survivalAction._isSurvival);

                    // A move type without a handler leaves a moving tile where it is.
                    foreach (AGameObject tile in new[] { tiles[1], tiles[2], tiles[7] })
                    {
                        tile.Update(new GameTime(), null, true);
                        Assert.Equal(at, tile.Position);
                    }
                    BackgroundTextureTile background = new BackgroundTextureTile();
                    background.InitializeData(at, 1, 1f, "TwoParts");
                    Assert.Equal(new Vector3(300), background._maxMesh);
                    Projectile shot = new Projectile();
                    shot.ProjectileInit(at, 1, "TwoParts", 0);
                    Assert.Equal(at + new Vector3(3), shot.ModelBounds.Max);

                    // Without idle frame info a tile is made and measured; without a texture row, made.
                    new BackgroundTextureTile().InitializeData(at, 1, 1f, "NoIdle");
                    InteractiveTile noIdle = new InteractiveTile();
                    noIdle.InitializeData(at, 1, 1f, "NoIdle");
                    Assert.Equal(at + new Vector3(3), noIdle.ModelBounds.Max);
                    new InteractiveTile().InitializeData(at, 1, 1f, "NoRow");
                    new TextureTile().InitializeData(at, 1, 1f, "NoRow");

                    // A row with a bad number reaches the caller.
                    Assert.Throws<FormatException>(() => new PlainTile().SetPlainTile(new[] { "P", "", "one", "2", "0", "", "", "TwoParts" }));
                }
                finally
                {
                    DisplayManager.CollisionMeshes["P"] = shared;
                    Unregister("TwoParts", "NoIdle", "NoRow");
                }
            });
        }

        [Fact]
        public void InstanceGroupsMergeEachPartOnceSkipRemovedItemsAndReleaseTheirBuffers()
        {
            game.Until("title", () => game.Top() is Menu, 3000);
            game.Do(() =>
            {
                Model model = TwoPartModel("Visible");
                foreach (object group in new object[] { new InstanceGroupManager(), new InstanceGroupManagerNonLight(), new SurvivalInstanceGroupManager(), new SurvivalInstanceGroupManagerNonLight() })
                {
                    object[] args = { model, null, null };
                    group.GetType().GetMethod("GetModelVerticesAndIndices", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(group, args);
                    VertexPositionNormalTexture[] vertices = (VertexPositionNormalTexture[])args[1];
                    Assert.Equal(TwoPartPositions, vertices.Select(v => v.Position));
                    Assert.Equal(new ushort[] { 0, 1, 2, 3, 4, 5 }, (ushort[])args[2]);
                    Assert.All(vertices, v => Assert.Equal(1f, v.Normal.Length(), 3));
                }

                // An id in view that is no longer an item is passed over.
                new NormalManager().Update(new List<IdObject> { new IdObject { Id = -1 } }, new GameTime());
                new SurvivalNormalManager().Update(new List<IdObject> { new IdObject { Id = -1 } }, new GameTime());

                Register("TwoParts", model, new Dictionary<AniState, int[]>());
                try
                {
                    // The group builds its buffers on the device of the instancing effect a level loads.
                    if (DisplayManager.DisplayEffect == null)
                        DisplayManager.DisplayEffect = DisplayManager.Content.Load<Effect>("Effects\\Instance\\InstanceEffect");
                    InstanceGroupManager group = new InstanceGroupManager();
                    group.Initialize("TwoParts", GroupType.Normal);
                    group.Dispose();
                    Assert.True(GameHarness.Private<DynamicVertexBuffer>(group, "VertexBuffer").IsDisposed);
                    Assert.True(GameHarness.Private<IndexBuffer>(group, "IndexBuffer").IsDisposed);
                }
                finally
                {
                    Unregister("TwoParts");
                }
            });
        }

        [Fact]
        public void TextureTablesReadOnPastShortRowsAndTrailingCells()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "TablesData");
            Directory.CreateDirectory(folder);
            // A row of six fields (no height) for the level reader, five for the survival one,
            // each before a full row whose animation cell is followed by an empty one.
            File.WriteAllText(Path.Combine(folder, "Level.csv"), "false,SixFields,,,,42\nfalse,AfterSix,,,,42,42,Idle=0=1,\n");
            File.WriteAllText(Path.Combine(folder, "Survival.csv"), "false,FiveFields,,,42\nfalse,AfterFive,,,42,42,Idle=0=1,\n");
            game.Do(() =>
            {
                try
                {
                    new LevelReader().ReadTextures("TablesData\\Level.csv");
                    new SurvivalLevelReader().ReadTextures("TablesData\\Survival.csv");
                    Assert.Equal(new Vector2(0), DisplayManager.TextureData["SixFields"].Dimensions);
                    Assert.Equal(new[] { 0, 1, 0 }, DisplayManager.TextureData["AfterSix"].TextureInfo[AniState.Idle]);
                    Assert.Equal(new Vector2(0), DisplayManager.TextureData["FiveFields"].Dimensions);
                    Assert.Equal(new Vector2(42), DisplayManager.TextureData["AfterFive"].Dimensions);
                    Assert.Equal(new[] { 0, 1, 0 }, DisplayManager.TextureData["AfterFive"].TextureInfo[AniState.Idle]);
                }
                finally
                {
                    Unregister("SixFields", "AfterSix", "FiveFields", "AfterFive");
                }
            });
        }
    }
}
