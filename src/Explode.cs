/*
 * Builds a short star burst. Initialize lays out five textured quads at the object's position.
 * Draw3d, reached through Draw each frame, pushes each quad out along its own direction and fades
 * it over half a second. InitializeData fills a fresh InternalData and calls Initialize last,
 * because every position used here is read from data. SetState puts the quads back on the burst
 * point for any state other than Idle. Update only turns the object relative to the player and
 * flags the translation for SetTransform to rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem;
using MysticMayhem.Objects;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class Explode : AGameObject
    {
        /// <summary>
        /// Star quads of this burst, each with its own position, rotation and fade counter;
        /// Initialize fills it with five entries, and SetState and Draw3d walk it.
        /// </summary>
        private List<MysticMayhem.ObjectDataStorage.ProjectileExplode> ProjectilesExplode;
        private float lerpValue;

        public  override void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;

            _transMatrixTemp = Matrix.Identity;

            // The rectangle comes from the world position: X and Y are shifted, scaled, turned to
            // integers and multiplied by 10, and Y is negated so higher world positions give
            // smaller values; the size is fixed at 50 by 50.
            _rect = new Rectangle(1,1,1,1);
            _rect.X = (((data.Position.X - 1f ) * 2.38095238)).ToInt() * 10;
            _rect.Y = (((-((data.Position.Y + 1f) - 2f) * 2.3809f))).ToInt() * 10;
            _rect.Width =50;
            _rect.Height = 50;

            _modelBounds = new BoundingBox();

            ProjectilesExplode = new List<ProjectileExplode>();

            // Quad size in world units is the sprite cell size divided by 100, so a 64-pixel cell
            // gives a 0.64-unit quad.
            var ProjectileWidth = DisplayManager.TextureData["bodyParts"].Dimensions.X / 100f;
            var ProjectileHeight = DisplayManager.TextureData["bodyParts"].Dimensions.Y / 100f;

            //Setup projectiles for this explode.
            ProjectilesExplode = new List<ProjectileExplode>();


            for (int i = 0; i < 5; i++)
            {
                var tempProjectile = new ProjectileExplode();
                tempProjectile.Initialize();
                tempProjectile.Quad = new Quad();
                tempProjectile.Quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, ProjectileWidth, ProjectileHeight);

                tempProjectile.Name = "star";
                tempProjectile.state = AniState.star;
                // Every quad starts on the burst centre; the spreading comes only from the
                // per-frame steps in Draw3d.
                tempProjectile.Position = data.Position;
                // Both radian bounds are cast to int before Next, whose upper bound is exclusive,
                // so the Z rotation is a whole number from 0 to 5.
                tempProjectile.Rotation = new Vector3(0, 0, Util.random.Next((int) MathHelper.ToRadians(0), (int) MathHelper.ToRadians(360)));
                // A zero counter makes the quad drawn at full alpha on the first Draw3d, which
                // only draws quads younger than half a second.
                tempProjectile.Counter = TimeSpan.Zero;
                tempProjectile.Scale = Vector3.One;

                ProjectilesExplode.Add(tempProjectile);

            }

            // Picks the star cell of the shared bodyParts sheet: TextureInfo[star][1] is used as
            // the column and [0] as the row, each multiplied by the cell size.
            data.SourceRectangle = new Rectangle(DisplayManager.TextureData["bodyParts"].TextureInfo[AniState.star][1] * DisplayManager.TextureData["bodyParts"].Dimensions.X.ToInt(), DisplayManager.TextureData["bodyParts"].TextureInfo[AniState.star][0] * DisplayManager.TextureData["bodyParts"].Dimensions.Y.ToInt(), DisplayManager.TextureData["bodyParts"].Dimensions.X.ToInt(), DisplayManager.TextureData["bodyParts"].Dimensions.Y.ToInt());

            // SetTransform rebuilds data.Transform only when m_bUpdateMatrices is set; the bounds
            // below come straight from data.Position plus the mesh extents scaled by 0.01.
            SetTransform();
            _modelBounds.Min = Vector3.Add((Vector3.Multiply(data.MinMesh, 0.01f)), data.Position);
            _modelBounds.Max = Vector3.Add((Vector3.Multiply(data.MaxMesh, 0.01f)), data.Position);
        }

        /// <summary>
        /// Any state other than Idle puts every quad back on the burst centre, 0.1 behind it on Z,
        /// before the new state is stored; Idle only stores the state.
        /// </summary>
        public override void SetState(AniState newState)
        {
            if (newState != AniState.Idle)
            {
                for (int i = 0; i < ProjectilesExplode.Count(); i++)
                {
                    ProjectilesExplode[i].Position = new Vector3(data.Position.X, data.Position.Y, data.Position.Z - 0.1f);
                }
            }

            data.CurrentState = newState;
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();
            // Position and StartPosition both take the spawn point.
            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.Type = ObjectType.Other;
            data.IsJumping = false;
            data.CurrentState = AniState.Idle;
            // Initialize runs last because it reads data.Position and needs data to exist.
            Initialize();
        }

        /// <summary>
        /// Same as the override, but also records fromId in data.Max.
        /// </summary>
        public void InitializeData(Vector3 position,int id,float scale,string displayName,int fromId)
        {
            data = new InternalData();
            data.InitializeData();
            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            data.ID = id;
            data.Max = fromId;
            data.Title = displayName;
            data.Type = ObjectType.Other;
            data.IsJumping = false;
            data.CurrentState = AniState.Idle;
            Initialize();
        }

        /// <summary>
        /// Moves, renders and ages each quad while its counter is under half a second; older quads
        /// are skipped and so vanish. Each frame quad i steps 0.01 × (i + 1) units on each axis it
        /// moves, so quad 0 drifts up-right by 0.01 and quad 4 left by 0.05. The shared BasicEffect
        /// is set up again for every quad, and its alpha is set back to 1 afterwards so later draws
        /// are not faded.
        /// </summary>
        public void Draw3d(GameTime gameTime, Camera camera)
        {
            for (int i = 0; i < ProjectilesExplode.Count(); i++)
            {
                if (ProjectilesExplode[i].Counter < TimeSpan.FromSeconds(.5))
                {
                    // An exception while drawing one quad is caught and ignored, and the loop
                    // carries on with the next quad.
                    try
                    {
                        // The remainder picks the direction: 0 up-right, 1 down-right, 2 up-left,
                        // 3 up, 4 left, 5 right.
                        switch (i % 6)
                        {
                            case 0:
                                ProjectilesExplode[i].SetPositionX(ProjectilesExplode[i].Position.X + (.01f * (i + 1)));
                                ProjectilesExplode[i].SetPositionY(ProjectilesExplode[i].Position.Y + (.01f * (i + 1)));
                                break;
                            case 1:
                                ProjectilesExplode[i].SetPositionX(ProjectilesExplode[i].Position.X + (.01f * (i + 1)));
                                ProjectilesExplode[i].SetPositionY(ProjectilesExplode[i].Position.Y - (.01f * (i + 1)));
                                break;
                            case 2:
                                ProjectilesExplode[i].SetPositionX(ProjectilesExplode[i].Position.X - (.01f * (i + 1)));
                                ProjectilesExplode[i].SetPositionY(ProjectilesExplode[i].Position.Y + (.01f * (i + 1)));
                                break;
                            case 3:
                                ProjectilesExplode[i].SetPositionY(ProjectilesExplode[i].Position.Y + (.01f * (i + 1)));
                                break;
                            case 4:
                                ProjectilesExplode[i].SetPositionX(ProjectilesExplode[i].Position.X - (.01f * (i + 1)));
                                break;
                            case 5:
                                ProjectilesExplode[i].SetPositionX(ProjectilesExplode[i].Position.X + (.01f * (i + 1)));
                                break;
                            default:
                                ProjectilesExplode[i].SetPositionX(ProjectilesExplode[i].Position.X - (.01f * (i + 1)));
                                ProjectilesExplode[i].SetPositionY(ProjectilesExplode[i].Position.Y - (.01f * (i + 1)));
                                break;
                        }

                        // The inherited Transform is reused as the world matrix for each quad in
                        // turn.
                        Transform = Matrix.CreateTranslation(ProjectilesExplode[i].Position);

                        DisplayManager.BasicEffect.PreferPerPixelLighting = true;
                        DisplayManager.BasicEffect.SpecularPower = 120;

                        DisplayManager.BasicEffect.View = camera.ViewMatrix;
                        DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
                        DisplayManager.BasicEffect.World = Transform;

                        DisplayManager.BasicEffect.DiffuseColor = new Vector3(1, 1, 1);
                        DisplayManager.BasicEffect.EmissiveColor = new Vector3(1, 1, 1);
                        DisplayManager.BasicEffect.Texture = DisplayManager.TextureData["bodyParts"].AniTextures[ProjectilesExplode[i].state][0];

                        // Alpha falls by 0.002 per elapsed millisecond: 1 at birth, 0.5 at 250 ms,
                        // near 0 as the counter nears the 500 ms cut-off.
                        DisplayManager.BasicEffect.Alpha = 1f - (float)(ProjectilesExplode[i].Counter.TotalMilliseconds * .002f);

                        for (int pass = 0; pass < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; pass++)
                        {
                            DisplayManager.BasicEffect.CurrentTechnique.Passes[pass].Apply();
                        }

                        // Four vertices and two triangles, taken from the quad's own vertex and
                        // index arrays.
                        Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives
                        (
                            PrimitiveType.TriangleList, ProjectilesExplode[i].Quad.Vertices,
                            0, 4,
                            ProjectilesExplode[i].Quad.Indexes, 0, 2
                        );
                        // Passes this frame's elapsed time to SetCounter; the half-second test
                        // above reads the quad's age back from Counter.
                        ProjectilesExplode[i].SetCounter(gameTime.ElapsedGameTime);
                        DisplayManager.BasicEffect.Alpha = 1f;
                    }
                    catch (Exception)
                    {
                    }

                }

            }
        }

        /// <summary>
        /// Rebuilds data.Transform as a plain translation of data.Position, and only when the flag
        /// is set; clearing the flag skips the rebuild until Update sets it again.
        /// </summary>
        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out data.Transform);
                m_bUpdateMatrices = false;
            }
        }

        /// <summary>
        /// Outside side view, the object is turned once relative to the player: +90° on Y when the
        /// player is to the right, -90° otherwise, and the method returns. This only fires while
        /// Rotation.Y is 0, so the facing stays fixed until side view sets it back to 0.
        /// </summary>
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            if (!DisplayManager.IsSideView && data.Rotation.Y == 0)
            {
                data.Rotation.Y = MathHelper.ToRadians(LevelController.Player.Position.X > data.Position.X ? 90 : -90);
                m_bUpdateMatrices = true;
                return;
            }

            if (DisplayManager.IsSideView && data.Rotation.Y != 0)
            {
                data.Rotation.Y = 0;
                m_bUpdateMatrices = true;
            }

        }

        public override void Draw(GameTime gameTime, Camera camera)
        {

            Draw3d(gameTime, camera);

        }

        /// <summary>
        /// Left empty: the burst itself stays put, and its quads are moved inside Draw3d.
        /// </summary>
        public override void ApplyMovement(GameTime gameTime)
        {
        }

    }
}
