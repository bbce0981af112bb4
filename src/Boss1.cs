/*
 * Drives a boss enemy whose head bobs up and down, sways slightly sideways and moves to one of
 * three horizontal offsets after each full bob, with 20 body segments hanging below it that sway
 * on their own one-second cycles. Update runs ApplyMovement, then HandleCollisions, then advances
 * the hit, death and shoot timers, and finally refreshes the bounding box through SetTransform.
 * Each projectile hit outside the hit-flash window costs 10 health, and the hit that reaches zero
 * awards score and calls OnKilled, which plays a sound, spawns a score text item and switches to
 * the Dead state once. When the player is near, the boss turns toward them and fires a projectile
 * whenever its shoot cooldown allows. Draw3d renders the model under data.Title for the head, then
 * the "B1B" model once per segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class Boss1 : MysticMayhem.Objects.AGameObject
    {
        #region Variables
        /// <summary>
        /// Segments drawn with the "B1B" model; index 0 hangs closest to the head and each later
        /// one sits 0.2 lower.
        /// </summary>
        private List<BossBody> bodies;

        /// <summary>
        /// Selects which of the three horizontal offsets is active; it starts at -1 so the first
        /// wrap in ApplyMovement selects index 0.
        /// </summary>
        private int offsetIndex;
        /// <summary>
        /// Horizontal shift added to the head position: -1.5, 0 or 1.5 depending on offsetIndex.
        /// </summary>
        private float offSet;

        private float elapsed;

        /// <summary>
        /// Result of the latest projectile collision check, refreshed on every HandleCollisions
        /// call.
        /// </summary>
        private bool isShot;

        /// <summary>
        /// Most recently fired projectile, which is also added to DisplayManager.ProjectileItems.
        /// </summary>
        private Projectile projectile;

        /// <summary>
        /// Score text spawned on death.
        /// </summary>
        private TextItem go;

        /// <summary>
        /// Scratch copy of a segment position, needed because CreateTranslation takes its argument
        /// by ref and a property value cannot be passed that way.
        /// </summary>
        private Vector3 bodyPos;
        #endregion

        #region Methods
        #region General
        /// <summary>
        /// Reads the three-entry row stored for the state: entry 0 becomes DisplayPositionY, entry
        /// 1 MaxFrameCount and entry 2 DisplayPositionOverride. States without a row fall back to
        /// row 0 with a single frame. Both CurrentState and SettingState take the new state.
        /// </summary>
        public override void SetState(AniState newState)
        {
            if (DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(newState))
            {
                data.DisplayPositionY = DisplayManager.TextureData[data.Title].TextureInfo[newState][0];
                data.MaxFrameCount = DisplayManager.TextureData[data.Title].TextureInfo[newState][1];
                data.DisplayPositionOverride = DisplayManager.TextureData[data.Title].TextureInfo[newState][2];
            }
            else
            {
                data.DisplayPositionY = 0;
                data.DisplayPositionOverride = 0;
                data.MaxFrameCount = 1;
            }

            data.CurrentState = data.SettingState = newState;
        }

        /// <summary>
        /// Kills the boss without a projectile hit, and no 100000 score is added on this path.
        /// OnKilled acts only while IsDead is false, so later calls just zero health and set
        /// IsExploding again.
        /// </summary>
        public void QueueDead()
        {
            data.Health = 0;
            data.IsExploding = true;
            OnKilled();
        }
        #endregion

        #region Initialization
        public override void Initialize()
        {
            // The rotation and translation scratch matrices start as identity; Draw3d overwrites
            // them each frame.
            _rotXMatrixTemp = _rotYMatrixTemp = _rotZMatrixTemp = _transMatrixTemp = Matrix.Identity;

            m_bUpdateMatrices = true;

            // Each map cell is 10 units, so a MapLocation of (3, 2) gives X 30 and Y 20 with a 10
            // by 10 size.
            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = ((MapLocation.X.ToInt()) * 10);
            _rect.Y = ((MapLocation.Y.ToInt()) * 10);
            _rect.Width = 10;
            _rect.Height = 10;
            m_bUpdateMatrices = true;

            _modelBounds = new BoundingBox();
            disposed = false;

            bodies = new List<BossBody>();

            data.PreviousBottom = ModelBounds.Min.Y;

            // Texture dimensions are in hundredths, so a width of 250 gives an ActualX of 2.5 for
            // the quad.
            data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X / 100f;
            data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y / 100f;

            data.Health = 100;

            DisplayManager.TextureData[data.Title].Model.CopyAbsoluteBoneTransformsTo(new Matrix[DisplayManager.TextureData[data.Title].Model.Bones.Count]);

            DisplayManager.TextureData["B1B"].Model.CopyAbsoluteBoneTransformsTo(new Matrix[DisplayManager.TextureData["B1B"].Model.Bones.Count]);

            data.Quad = new Quad();
            data.Quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, data.ActualX, data.ActualY);

            SetState(AniState.Idle);

            data.IsDead = false;
            data.QueueReset = false;

            bodies = new List<BossBody>();

            // Builds the 20 segments. BodyTime phases are (i * 333) % 999 ms, so segments 0, 1 and
            // 2 start at 0, 333 and 666 ms and segment 3 wraps back to 0, repeating every three
            // segments. Start positions step 0.7 right and 0.27 down per index.
            for (int i = 0; i < 20; i++)
            {
                BossBody body = new BossBody();
                body.BodyTime = TimeSpan.FromMilliseconds((i * 333) % 999);
                body.TempX = i * .7f;
                body.StartPosition = new Vector3(data.Position.X + body.TempX, data.Position.Y - i * .27f, data.Position.Z);

                bodies.Add(body);
            }

            // Segment 0 has TempX 0, so the head keeps its X; the head's sideways sway direction
            // starts from segment 0's MoveState.
            data.Position.X = bodies[0].StartPosition.X;
            data.TempX = bodies[0].TempX;
            data.MoveXState = bodies[0].MoveState;

            try
            {
                // Bounds come from the collision mesh stored under "P", not from a mesh named
                // after data.Title.
                data.Mesh = DisplayManager.CollisionMeshes["P"].Meshes["CollisionMesh"];
            }
            catch (Exception)
            {
            }

            // Seeds at the float extremes so the first vertex replaces both.
            data.MinMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            data.MaxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            foreach (ModelMeshPart meshPart in data.Mesh.MeshParts)
            {
                // Reads each mesh part's vertices as raw floats and takes the first three floats
                // of every vertex as its position. With a 32-byte stride the step is 8 floats, so
                // positions are read at offsets 0, 8, 16 and so on.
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

            // Only the extents are kept; SetTransform turns them into the bounding box.
            data.Mesh = null;

            SetTransform();
        }

        /// <summary>
        /// Resets all per-object data, and Title must be set before Initialize, which indexes
        /// TextureData by it. The 500 ms ShootTimer is the shooting cooldown that Update checks.
        /// </summary>
        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();

            data.ShootTimer = TimeSpan.FromMilliseconds(500);
            // Position, StartPosition and OrigPosition start equal; ApplyMovement measures all
            // movement from StartPosition.
            data.Position = data.StartPosition = data.OrigPosition = position;
            data.Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.Type = DisplayManager.Models[data.Title].Type;
            data.IsJumping = false;
            offsetIndex = -1;
            offSet = 0;

            this.Initialize();
            SetState(AniState.Idle);
        }
        #endregion

        #region Updating
        /// <summary>
        /// The head moves by fixed steps per call that do not depend on elapsed time, while the
        /// segment sway follows real elapsed time.
        /// </summary>
        public override void ApplyMovement(GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead)
            {
                // Vertical bob of 0.015 per call that reverses above 2.4 or below -0.4, so one
                // sweep of the 2.8 range takes about 187 calls.
                if (data.MoveState)
                {
                    data.TempY += 0.015f;
                }
                else
                {
                    data.TempY -= 0.015f;
                }

                if (data.TempY > 2.4f)
                {
                    data.MoveState = !data.MoveState;
                }

                // Each turn at the bottom advances offsetIndex through 0, 1, 2, 0 and so on,
                // moving the boss between -1.5, 0 and 1.5 for the next bob.
                if (data.TempY < -0.4f)
                {
                    data.MoveState = !data.MoveState;

                    offsetIndex = (1 + offsetIndex) % 3;

                    switch (offsetIndex)
                    {
                        case 0:
                            offSet = -1.5f;
                            break;
                        case 1:
                            offSet = 0;
                            break;
                        case 2:
                            offSet = 1.5f;
                            break;
                        default:
                            offSet = 0;
                            break;
                    }
                }

                // Sideways sway of 0.004 per call between -0.25 and 0.25.
                if (data.MoveXState)
                {
                    data.TempX += 0.004f;
                }
                else
                {
                    data.TempX -= 0.004f;
                }

                if (data.TempX > .25 || data.TempX < -.25)
                {
                    data.MoveXState = !data.MoveXState;
                }

                // Example: a StartPosition.X of 10, TempX 0.1 and offSet -1.5 put the head at X
                // 8.6.
                Position = new Vector3(data.StartPosition.X + data.TempX + offSet, data.StartPosition.Y + data.TempY, Position.Z);

                for (int i = 0; i < bodies.Count(); i++)
                {
                    // Each segment sways from 0 to 0.15 over one second and back; with MoveState
                    // true and BodyTime 0.5 s, TempX is 0.075. The flip is checked after the lerp,
                    // so a frame that passes one second can extrapolate slightly beyond 0.15 or
                    // below 0 before BodyTime resets. The TempX values set in Initialize are
                    // replaced on the first call.
                    bodies[i].BodyTime += gameTime.ElapsedGameTime;

                    if (bodies[i].MoveState)
                    {
                        bodies[i].TempX = MathHelper.Lerp(0, .15f, ((float)bodies[i].BodyTime.Ticks / (float)TimeSpan.FromSeconds(1).Ticks));
                    }
                    else
                    {
                        bodies[i].TempX = MathHelper.Lerp(.15f, 0, ((float)bodies[i].BodyTime.Ticks / (float)TimeSpan.FromSeconds(1).Ticks));
                    }

                    if (bodies[i].BodyTime > TimeSpan.FromSeconds(1))
                    {
                        bodies[i].MoveState = !bodies[i].MoveState;
                        bodies[i].BodyTime = TimeSpan.Zero;
                    }

                    // Segment i hangs 0.27 + 0.2 * i below the head, so segment 0 is 0.27 down and
                    // segment 19 is 4.07 down.
                    bodies[i].Position = new Vector3(data.Position.X + bodies[i].TempX, data.Position.Y - .27f - i * .2f, data.Position.Z);
                }
            }
            else
            {
                // Once Dead, the boss drifts right and down and spins about Z on each call;
                // segments keep their last sway offset and hang 0.3 + 0.2 * i below.
                data.Position.X += .02f;
                data.Position.Y -= .03f;
                data.Rotation.Z += .1f;

                for (int i = 0; i < bodies.Count(); i++)
                {
                    bodies[i].Position = new Vector3(data.Position.X + bodies[i].TempX, data.Position.Y - .3f - i * .2f, data.Position.Z);
                }
            }
        }
        #endregion

        #region Collision Stuff
        private void HandleCollisions(GameTime gameTime)
        {
            isShot = DisplayManager.ProjectileItems.CheckCollisions(ModelBounds, data.ID, data.IsFinallyDead);

            // Hits are ignored while IsHit is set, so the hit-flash period timed in Update acts as
            // a cooldown. Starting at 100 health, the tenth counted hit takes health from 10 to 0.
            if (isShot && !data.IsHit)
            {
                // A hit landing when health is already zero goes straight to the Dead state.
                if (data.Health <= 0)
                {
                    data.IsExploding = true;
                    SetState(AniState.Dead);
                    OnKilled();
                }
                else
                {
                    data.IsHit = true;
                    DisplayManager.AudioSystem.PlaySound("growl");
                }

                data.Health -= 10;
                if (data.Health <= 0)
                {
                    // The 100000 score is only added on the hit that takes health to zero; the
                    // death through the first branch, or a boss already dead, gives no score here.
                    if (!data.IsDead)
                        DisplayManager.LevelScore += 100000;
                    data.Health = 0;
                    data.IsExploding = true;
                    OnKilled();
                }
            }

            // Within 4 on X the boss turns: Rotation.Y becomes pi (PiOver2 * 2) when the player is
            // level or to the right, and 0 when the player is to the left.
            if (Misc.Util.WithinXPosition(data.Position, LevelController.Player.Position, 4))
            {
                if (LevelController.Player.Position.X >= Position.X)
                {
                    data.Rotation.Y = MathHelper.PiOver2 * 2;
                }
                else
                {
                    data.Rotation.Y = 0;
                }
            }

            // Fires only within 2 on X, while alive and after the cooldown; CanShoot stays false
            // until Update's shoot timer passes.
            if (Misc.Util.WithinXPosition(data.Position, LevelController.Player.Position, 2) && !data.IsDead && data.CanShoot)
            {
                data.CanShoot = false;
                SetState(AniState.GunShoot);
                // Each new object takes the next MaxID as its ID.
                LevelController.MaxID = LevelController.MaxID + 1;
                DisplayManager.AudioSystem.PlaySound("fireball");
                projectile = new Projectile();
                // Facing is compared with the same PiOver2 * 2 expression assigned above, so the
                // exact float match holds. Facing pi passes 0.05 and a zero vector; any other
                // facing passes -0.05 and the other vector.
                projectile.ProjectileInit(Position, LevelController.MaxID, "PF", data.ID, 0, 0, data.Rotation.Y == MathHelper.PiOver2 * 2 ? .050f : -.050f, data.Rotation.Y == MathHelper.PiOver2 * 2 ? new Vector3(0, 0, 0) : new Vector3(0, 120, 0));
                DisplayManager.ProjectileItems.AddItem(projectile);
            }
        }

        public void ShootProjectile()
        {
        }

        #endregion

        /// <summary>
        /// The IsDead guard makes every later call do nothing.
        /// </summary>
        public void OnKilled()
        {
            //Check if was not dead already
            if (!data.IsDead)
            {
                DisplayManager.AudioSystem.PlaySound("growl");

                LevelController.MaxID = LevelController.MaxID + 1;
                //Show score text
                go = new TextItem();
                // The score text appears at the boss's position at the moment of death.
                go.InitializeData(data.Position, LevelController.MaxID, 1, "100000");

                go.TempX = 0f;
                go.TempY = 0;
                go.Speed = .005f;

                DisplayManager.TextItems.AddItem(go);

                //Set death state
                data.IsJumping = false;
                data.IsDead = true;

                SetState(AniState.Dead);
            }
        }

        #region Render
        /// <summary>
        /// Timers advance after HandleCollisions, so a hit registered this frame already counts
        /// this frame's elapsed time. SetTransform runs last, so the next collision check uses
        /// bounds that follow this frame's movement.
        /// </summary>
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            ApplyMovement(gameTime);
            HandleCollisions(gameTime);

            if (data.IsDead)
            {
                data.DeadCounter += gameTime.ElapsedGameTime;
            }

            // HitDisplayCounter counts the frames of the flash for Draw3d; both counters reset
            // once HitCounter reaches HitTimer.
            if (data.IsHit)
            {
                data.HitCounter += gameTime.ElapsedGameTime;

                data.HitDisplayCounter++;
            }

            if (data.HitCounter >= data.HitTimer)
            {
                data.HitCounter = TimeSpan.Zero;
                data.HitDisplayCounter = 0;
                data.IsHit = false;
            }

            if (!data.CanShoot)
            {
                data.ShootCounter += gameTime.ElapsedGameTime;
            }

            // Once DeadTimer has elapsed since death, IsFinallyDead is set and passed to the
            // projectile collision check.
            if (data.DeadCounter >= data.DeadTimer)
            {
                data.DeadCounter = TimeSpan.Zero;
                data.IsFinallyDead = true;
            }

            // After the 500 ms cooldown, shooting is re-enabled and the boss returns to the Walk
            // state; this never re-arms after death.
            if (data.ShootCounter >= data.ShootTimer && !data.IsDead)
            {
                data.CanShoot = true;
                SetState(AniState.Walk);
                data.ShootCounter = TimeSpan.Zero;
            }

            SetTransform();
        }

        /// <summary>
        /// Builds the head's world matrix as X, then Y, then Z rotation followed by translation,
        /// and draws each mesh of the head model.
        /// </summary>
        public void Draw3d(GameTime gameTime, Camera camera)
        {
            try
            {
                if (DisplayManager.TextureData[data.Title].Model != null)
                {
                    Matrix.CreateTranslation(ref data.Position, out _transMatrixTemp);

                    #region Rotations

                    Matrix.CreateRotationX(data.Rotation.X, out _rotXMatrixTemp);
                    Matrix.CreateRotationY(data.Rotation.Y, out _rotYMatrixTemp);
                    Matrix.CreateRotationZ(data.Rotation.Z, out _rotZMatrixTemp);

                    Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out data.Transform);
                    Matrix.Multiply(ref data.Transform, ref _rotZMatrixTemp, out data.Transform);
                    Matrix.Multiply(ref data.Transform, ref _transMatrixTemp, out data.Transform);

                    #endregion

                    #region Graphics Settings One

                    // Sampler 0 uses wrap addressing; depth is tested but not written, and
                    // counter-clockwise faces are culled.
                    Game1.Graphics.GraphicsDevice.SamplerStates[0] = new SamplerState()
                    {
                        AddressU = TextureAddressMode.Wrap,
                        AddressV = TextureAddressMode.Wrap
                    };

                    Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                    Game1.Graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

                    #endregion

                    #region Mesh zero

                    // Meshes named CollisionMesh skip the effect setup but are still drawn.
                    foreach (ModelMesh mesh in DisplayManager.TextureData[data.Title].Model.Meshes)
                    {
                        if (!mesh.Name.Equals("CollisionMesh"))
                        {
                            foreach (BasicEffect be in mesh.Effects)
                            {
                                // A counter divisible by both 2 and 3 means every sixth frame of a
                                // hit (6, 12, 18) shows white; all other frames use grey at half
                                // intensity.
                                if (data.IsHit && data.HitDisplayCounter % 2 == 0 && data.HitDisplayCounter % 3 == 0)
                                    be.DiffuseColor = new Vector3(1, 1, 1);
                                else
                                    be.DiffuseColor = new Vector3(.5f, .5f, .5f);

                                be.EnableDefaultLighting();
                                be.LightingEnabled = true;

                                be.SpecularPower = 100f;

                                be.PreferPerPixelLighting = true;
                                be.View = camera.ViewMatrix;
                                be.Projection = camera.ProjectionMatrix;
                                be.World = data.Transform;
                            }
                        }
                        mesh.Draw();
                    }

                    #endregion
                }

                #region Sides

                // Segments use only the Z spin, not the head's facing, and reuse data.Transform as
                // scratch, so after drawing it holds the last segment's matrix.
                for (int i = 0; i < bodies.Count(); i++)
                {
                    bodyPos = bodies[i].Position;

                    Matrix.CreateTranslation(ref bodyPos, out _transMatrixTemp);

                    #region Rotations

                    Matrix.CreateRotationZ(data.Rotation.Z, out _rotZMatrixTemp);

                    Matrix.Multiply(ref _rotZMatrixTemp, ref _transMatrixTemp, out data.Transform);

                    #endregion

                    #region Graphics Settings One

                    Game1.Graphics.GraphicsDevice.SamplerStates[0] = new SamplerState()
                    {
                        AddressU = TextureAddressMode.Wrap,
                        AddressV = TextureAddressMode.Wrap
                    };

                    #endregion

                    #region Mesh zero

                    foreach (ModelMesh mesh in DisplayManager.TextureData["B1B"].Model.Meshes)
                    {
                        foreach (BasicEffect be in mesh.Effects)
                        {
                            if (data.IsHit && data.HitDisplayCounter % 2 == 0 && data.HitDisplayCounter % 3 == 0)
                                be.DiffuseColor = new Vector3(1, 1, 1);
                            else
                                be.DiffuseColor = new Vector3(.5f, .5f, .5f);

                            be.EnableDefaultLighting();
                            be.LightingEnabled = true;

                            be.SpecularPower = 100f;

                            be.PreferPerPixelLighting = true;
                            be.View = camera.ViewMatrix;
                            be.Projection = camera.ProjectionMatrix;
                            be.World = data.Transform;
                        }

                        mesh.Draw();
                    }

                    #endregion
                }
                #endregion
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mesh extents are in hundredths of world units: a MinMesh of (-50, 0, -50) at position
        /// (4, 1, 0) gives a box minimum of (3.5, 1, -0.5). Rotation is not applied.
        /// </summary>
        public void SetTransform()
        {
            _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, .01f), data.Position);
            _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, .01f), data.Position);
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
            Draw3d(gameTime, camera);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Per-segment sway state: BodyTime is the time into the current one-second sweep, MoveState
    /// the sweep direction and TempX the current offset. StartPosition is only set in Initialize.
    /// </summary>
    public class BossBody
    {
        public TimeSpan BodyTime { get; set; }
        public Vector3 StartPosition { get; set; }
        public Vector3 Position { get; set; }
        public float TempX;
        public bool MoveState { get; set; }

        public BossBody() { }
    }
}
