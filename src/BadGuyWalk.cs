/*
 * Runs an enemy that is drawn as a textured quad, moved by a pluggable handler, and killed by
 * projectile hits. InitializeData fills a fresh InternalData and calls Initialize. Initialize
 * sizes the quad and collision box from DisplayManager data, picks an IBadGuyActionHandler by move
 * type, and leaves the bad guy walking. Each Update turns it toward the player outside side view,
 * lets the handler move it, checks hits and advances the hit and death timers. Draw rebuilds the
 * matrices and bounds when the shared dirty flag is set, then renders the quad with a red tint
 * while hit.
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
    public class BadGuyWalk : AGameObject
    {
        /// <summary>
        /// An off-screen target sized to the sprite in pixels, created in Initialize.
        /// </summary>
        RenderTarget2D rtSprite;

        /// <summary>
        /// This is the handler that moves the bad guy
        /// </summary>
        IBadGuyActionHandler actionHandler;

        /// <summary>
        /// bounds of this bad guy
        /// used for collisions.
        /// </summary>
        BoundingBox bounds;

        /// <summary>
        /// used for bullet collisions.
        /// </summary>
        bool isShot;

        /// <summary>
        /// amount of red tint used to represent being hit
        /// </summary>
        float lerpValue;

        /// <summary>
        /// shootable item's world matrix
        /// </summary>
        Matrix world;

        /// <summary>
        /// shootable item's world matrix for backdrop
        /// </summary>
        Matrix world_back;

        TextItem go;

        public override void SetState(AniState newState)
        {
            data.CurrentState = newState;
        }

        /// <summary>
        /// kills the bad guy straight away.
        /// </summary>
        public void QueueDead()
        {
            // Health is zeroed before OnKilled, as a fatal hit would leave it, but the animation
            // state is left unchanged here, unlike in HandleCollisions.
            data.Health = 0f;
            data.IsExploding = true;
            OnKilled();
        }

        /// <summary>
        /// set internal data from the model and texture settings
        /// of this bad guy and pick its movement handler.
        /// </summary>
        public override void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;
            m_bUpdateMatrices = true;
            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;

            _modelBounds = new BoundingBox();

            
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PreviousBottom = this.ModelBounds.Min.Y;
            // Pixel dimensions become world size at 0.01, so a 64 by 128 texture gives a 0.64 by
            // 1.28 quad with halves of 0.32 and 0.64.
            data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X * 0.01f;
            data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y * 0.01f;
            data.HalfActualX = data.ActualX * 0.5f;
            data.HalfActualY = data.ActualY * 0.5f;

            data.Quad = new Quad();
            data.Quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up,
                data.ActualX, data.ActualY);

            // The target size turns the world size back into pixels, which is 64 by 128 in that
            // example.
            rtSprite = new RenderTarget2D(Game1.Graphics.GraphicsDevice, (data.ActualX * 100f).ToInt(), (data.ActualY * 100f).ToInt(), 
                false, SurfaceFormat.Color, DepthFormat.Depth24, 1, RenderTargetUsage.PreserveContents);
          

            data.Health = DisplayManager.Models[data.Title].Health;

            // Models whose Facing is "L" start flipped and with MoveState true; any other value
            // keeps the default facing.
            data.SetFacingLocation = DisplayManager.Models[data.Title].Facing == "L" ?
               SpriteEffects.FlipHorizontally : SpriteEffects.None;


            data.MoveState = DisplayManager.Models[data.Title].Facing == "L" ? true : false;
            data.IsDead = false;
            data.QueueReset = false;
            // Fish start 0.3 lower only in StartPosition, while frogs are raised 0.02 in both
            // positions. The Z nudge below applies to the current position alone.
            if (DisplayManager.Models[data.Title].PlatformMoveType == PlatformMoveType.MoveFish)
            {
                data.StartPosition.Y -= 0.3f;
            }
            if (DisplayManager.Models[data.Title].PlatformMoveType == PlatformMoveType.MoveFrog)
            {
                data.StartPosition.Y += 0.02f;
                data.Position.Y += 0.02f;
            }
            data.Position.Z += 0.02f;

            if (DisplayManager.TextureData[data.Title].TextureInfo != null &&
                DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(AniState.Idle) &&
                DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle].Count() == 3)
            {
                data.DisplayPositionOverride = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][2];
                data.DisplayPositionY = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][0];
            }

            // The collision box is centered on the quad and spans -1 to 1 in Z. A title of "FG"
            // halves X and Y, so a 0.64 by 1.28 FG quad gets corners at ±0.16 and ±0.32.
            data.MinMesh = new Vector3(-(data.HalfActualX + (data.Title == "FG" ? -(data.HalfActualX * 0.5f): 0)),
                -(data.HalfActualY + (data.Title == "FG" ? -(data.HalfActualY * 0.5f) : 0)),-1f);
            data.MaxMesh = new Vector3((data.HalfActualX + (data.Title == "FG" ? -(data.HalfActualX * 0.5f ): 0)),
                (data.HalfActualY + (data.Title == "FG" ? -(data.HalfActualY *0.5f): 0)), 1);

            SetTransform();

            // The move type copied in InitializeData picks the handler that ApplyMovement calls on
            // each update. Followers also get a 1.28-unit square highlight quad drawn behind them.
            switch (data.PlatformMoveType)
            {
                case PlatformMoveType.MoveHorizontal:
                    actionHandler = new BadGuyMoveHorizontalAction();
                    break;
                case PlatformMoveType.MoveWave:
                    actionHandler = new BadGuyMoveWaveAction();
                    break;
                case PlatformMoveType.MoveFish:
                    actionHandler = new BadGuyMoveFishAction();
                    break;
                case PlatformMoveType.MoveFrog:
                    actionHandler = new BadGuyMoveFrogAction();
                    break;
                case PlatformMoveType.Follower:
                    actionHandler = new BadGuyMoveFollowAction();

                    data.QuadHighlight = new Quad();
                    data.QuadHighlight.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up,
                        1.28f, 1.28f);
                    break;

            }
        }

        /// <summary>
        /// Position is lowered 0.05 below StartPosition, and because Vector3 is a value type,
        /// StartPosition itself is unchanged. The title must be set before Initialize, and the bad
        /// guy starts in the Walk state.
        /// </summary>
        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.Position = data.StartPosition = position;
            data.Position.Y -= 0.05f;
            data.Rotation = new Vector3(0f, 0f, 0f);
            data.IsVisible = true;
            data.ID = id;
            data.Title = displayName;
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;

            data.IsJumping = false;

            Initialize();

            SetState(AniState.Walk);
        }

        /// <summary>
        /// Checks for projectile hits; a hit costs health,
        /// and running out of health kills the bad guy.
        /// </summary>
        /// <param name="gameTime"></param>
        private void HandleCollisions(GameTime gameTime)
        {
            // IsOnGround and IsOnLadder are cleared on every check, and the current IsHit is
            // passed to the projectile check.
            bounds = this.ModelBounds;
            data.IsOnGround = false;
            data.IsOnLadder = false;
            isShot = DisplayManager.ProjectileItems.CheckCollisions(ModelBounds, data.ID, data.IsHit);

            // A hit counts only while the bad guy is not already flashing from an earlier one, so
            // health drops by at most 50 per hit window. For example, 100 health falls to 50 with
            // a growl, and a later hit takes it to 0, which kills.
            if (isShot && !data.IsHit)
            {
                data.Health -= 50;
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
            }

            // The bottom of this frame's box becomes the previous bottom for the next check.
            data.PreviousBottom = bounds.Min.Y;
        }

        public void DrawQuad(GameTime gameTime, Camera camera)
        {
            if (this.data.IsHit)
            {
                // The tint follows the hit timer's progress: it rises from 0.2 to 1 over the first
                // half and falls back over the second, never going below 0.2. At 0.25 the value is
                // 0.7, at 0.75 it is 0.25, and at 0.9 it stays at 0.2.
                lerpValue = (float)(data.HitCounter.TotalMilliseconds / Settings.HitTimerLimit.TotalMilliseconds);

                if (lerpValue <= 0.5f)
                {
                    lerpValue = MathHelper.Clamp(0.2f + (lerpValue * 2), 0.2f, 1f);
                }
                else
                {
                    lerpValue = MathHelper.Clamp(1 - lerpValue, 0.2f, 1f);
                }
            }

            // The highlight is drawn first, at half opacity and with the same hit tint, using the
            // "BNB" idle frames.
            if (data.QuadHighlight != null && !data.IsDead)
            {
                DisplayManager.BasicEffect.View = camera.ViewMatrix;
                DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
                DisplayManager.BasicEffect.World = world_back;
                DisplayManager.BasicEffect.Alpha = 0.5f;
                DisplayManager.BasicEffect.DiffuseColor = data.IsHit ? new Vector3(0.3f, 0.3f, 0.3f) : new Vector3(1, 1, 1);
                DisplayManager.BasicEffect.EmissiveColor = data.IsHit ? new Vector3(lerpValue, 0, 0) : new Vector3(0, 0, 0);

                DisplayManager.BasicEffect.Texture = DisplayManager.TextureData["BNB"].AniTextures[AniState.Idle][(DisplayManager.Counter.Counter % DisplayManager.TextureData["BNB"].TextureInfo[AniState.Idle][1])];
                foreach (EffectPass pass in DisplayManager.BasicEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                }
                Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList,
                    data.QuadHighlight.Vertices, 0, 4, data.QuadHighlight.Indexes, 0, 2);
            }

            DisplayManager.BasicEffect.View = camera.ViewMatrix;
            DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
            DisplayManager.BasicEffect.World = world;
            DisplayManager.BasicEffect.Alpha = 1f;

            DisplayManager.BasicEffect.DiffuseColor = data.IsHit ? new Vector3(0.3f, 0.3f, 0.3f) : new Vector3(1,1,1);
            DisplayManager.BasicEffect.EmissiveColor = data.IsHit ? new Vector3(lerpValue, 0, 0) : new Vector3(0, 0, 0);

            // Frames cycle with the shared counter: a counter of 17 with 4 frames picks frame 1,
            // and a flipped bad guy adds the frame count to read frame 5 from the same list.
            data.FrameNumber = (DisplayManager.Counter.Counter % DisplayManager.TextureData[data.Title].TextureInfo[data.CurrentState][1]);

            if (data.SetFacingLocation == SpriteEffects.FlipHorizontally)
            {
                data.FrameNumber +=  DisplayManager.TextureData[data.Title].TextureInfo[data.CurrentState][1];
            }

            DisplayManager.BasicEffect.Texture = DisplayManager.TextureData[data.Title].AniTextures[data.CurrentState][data.FrameNumber];
                
            foreach (EffectPass pass in DisplayManager.BasicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
            }
            Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList,
                data.Quad.Vertices, 0, 4, data.Quad.Indexes, 0, 2);
        }

        /// <summary>
        /// marks the bad guy as dead, plays a sound and awards points.
        /// </summary>
        public void OnKilled()
        {
            // The IsDead guard makes the sound and the points happen only once, even if both
            // QueueDead and a fatal hit arrive.
            if (!data.IsDead)
            {
                DisplayManager.AudioSystem.PlaySound("growl");

                // MaxID is raised first so the floating "100" text takes the next ID from the
                // level counter.
                LevelController.MaxID += 1;
                // Any failure while creating the text or adding the score is swallowed, and the
                // bad guy is still marked dead below.
                try
                {
                    go = new TextItem();
                    go.InitializeData(data.Position, LevelController.MaxID, 1f, "100");
                    go.TempX = 0;
                    go.TempY = 0;
                    go.Speed = 0.005f;
                    DisplayManager.TextItems.AddItem(go);
                    DisplayManager.LevelScore += 100;
                }
                catch (Exception)
                {

                }
                data.IsJumping = false;
                data.IsDead = true;
            }
        }

        /// <summary>
        /// update the tranform matrix
        /// </summary>
        public void SetTransform()
        {
            // Rotations are combined in X, Y, Z order and then translated, so with XNA's
            // row-vector order the quad turns about its own center before moving to its position.
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out _transMatrixTemp);
                Matrix.CreateRotationX(data.Rotation.X, out _rotXMatrixTemp);
                Matrix.CreateRotationY(data.Rotation.Y, out _rotYMatrixTemp);
                Matrix.CreateRotationZ(data.Rotation.Z, out _rotZMatrixTemp);
                Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _rotZMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _transMatrixTemp, out world);
                // The highlight quad is turned by the same Y rotation and placed at the position
                // offset by (-0.032, 0.032, -0.02).
                if (data.QuadHighlight != null && !data.IsDead)
                {
                    Matrix.CreateTranslation(Position.X - 0.032f,
                        Position.Y + 0.032f, Position.Z - 0.02f, out world_back);
                    Matrix.CreateRotationY(data.Rotation.Y, out _rotYMatrixTemp);
                    Matrix.Multiply(ref _rotYMatrixTemp, ref world_back, out world_back);
                }

                // The box moves with the position but is not rotated.
                _modelBounds.Min = Vector3.Add(data.MinMesh, data.Position);
                _modelBounds.Max = Vector3.Add(data.MaxMesh, data.Position);

                m_bUpdateMatrices = false;
            }
        }

        /// <summary>
        /// turns the bad guy with the view, moves it, checks
        /// collisions and runs the hit and death timers
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            // Outside side view, the bad guy turns 90 degrees toward the player's side. The side
            // is chosen once, because this only runs while the Y rotation is still zero. Returning
            // to side view restores zero, and either change raises the dirty flag.
            if (!DisplayManager.IsSideView && data.Rotation.Y == 0f)
            {
                data.Rotation.Y = MathHelper.ToRadians(LevelController.Player.Position.X > data.Position.X ? 90f : -90f);
                m_bUpdateMatrices = true;
            }
            else if (DisplayManager.IsSideView && data.Rotation.Y != 0f)
            {
                data.Rotation.Y = 0f;
                m_bUpdateMatrices = true;
            }

            // Once the level is complete, movement and hit checks stop, but the timers below keep
            // running.
            if (!DisplayManager.IsLevelComplete)
            {
                ApplyMovement(gameTime);

                HandleCollisions(gameTime);
            }

            if (data.IsHit)
            {
                data.HitCounter += gameTime.ElapsedGameTime;
            }

            // When HitCounter reaches HitTimer, the hit state and counter reset, so another
            // projectile can cost health again.
            if (data.HitCounter >= data.HitTimer)
            {
                data.IsHit = false;
                data.HitCounter = TimeSpan.Zero;
            }

            if (data.IsDead)
            {
                data.DeadCounter += gameTime.ElapsedGameTime;
            }

            // Once DeadCounter reaches DeadTimer, IsFinallyDead is set; the counter restarts, but
            // nothing here clears the flag.
            if (data.DeadCounter >= data.DeadTimer)
            {
                data.DeadCounter = TimeSpan.Zero;
                data.IsFinallyDead = true;
            }
        }

        /// <summary>
        /// draw the bad guy
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="camera"></param>
        public override void Draw(GameTime gameTime, Camera camera)
        {
            // Matrices are rebuilt before drawing so that movement made in Update shows in the
            // same frame.
            SetTransform();
            DrawQuad(gameTime, camera);
        }

        public override void ApplyMovement(GameTime gameTime)
        {
            // The handler receives data and the dirty flag by reference, so it both moves the bad
            // guy and requests a matrix rebuild.
            actionHandler.PerformAction(ref data, ref m_bUpdateMatrices, gameTime);
        }
    }
}
