/*
 * Runs one shooting enemy drawn as a flat textured quad. InitializeData builds fresh state and
 * calls Initialize, which sizes the quad from the texture, places the map rectangle and picks a
 * movement handler from the platform move type. Each Update first turns the enemy toward the
 * player outside side view, then moves it through the handler and checks bullet hits and player
 * range, then advances the hit, death and shot timers. Draw rebuilds the world matrix only when a
 * step has marked it dirty, then draws the current animation frame. The score reward is granted
 * once, because the IsDead flag guards OnKilled.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;
using MysticMayhem.Objects;
using MysticMayhem.RenderTargetAnimation;

namespace MysticMayhem
{
    public class ShooterBadGuy : AGameObject
    {
        /// <summary>
        /// Stays null for any move type other than the two chosen in Initialize, and ApplyMovement
        /// then leaves the enemy still.
        /// </summary>
        public IBadGuyActionHandler actionHandler;

        /// <summary>
        /// Sets both CurrentState and SettingState, so drawing and the other code that reads state
        /// always see the same animation.
        /// </summary>
        public override void SetState(AniState newState)
        {
            data.CurrentState = data.SettingState = newState;
        }

        /// <summary>
        /// Kills the enemy from outside the bullet checks. OnKilled does nothing if IsDead is
        /// already set, so the 200-point reward is never counted twice.
        /// </summary>
        public void QueueDead()
        {
            data.Health = 0;
            data.IsExploding = true;
            OnKilled();
        }

        private Quad quad;
        private BoundingBox bounds;
        private IGameObject3D g;
        private Explode explode;
        private Projectile projectile;          
        private bool isShot;
        private float lerpValue;        
        private TextItem go; 

        #region Initialize
        public override void Initialize()
        {
            // Setting m_bUpdateMatrices here makes the SetTransform call below build the world
            // matrix and bounds right away.
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;
            this.m_bUpdateMatrices = true;
           
            _rect = new Rectangle(1, 1, 1, 1);
            // The map rectangle covers one 10x10 cell, so MapLocation (3,5) gives the rectangle
            // (30,50,10,10).
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;;

            _modelBounds = new BoundingBox();

            #region General Data            
            this.data.Health = DisplayManager.Models[data.Title].Health;
            this.data.PreviousBottom = this.ModelBounds.Min.Y;
            // Texture pixels are scaled by 0.01 into world units. A 100x50 texture gives a 1.0 by
            // 0.5 quad, with half extents 0.5 and 0.25 used for the bounds.
            this.data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X * 0.01f;
            this.data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y * 0.01f;
            // The first shot waits one full ShootTimer, because Update only sets CanShoot after
            // ShootCounter reaches it.
            this.data.CanShoot = false;
            this.data.HalfActualX = this.data.ActualX * 0.5f;
            this.data.HalfActualY = this.data.ActualY * 0.5f;
            #endregion

            #region Initialize Quad
            this.quad = new Quad();            
            this.quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, this.data.ActualX, this.data.ActualY);            
            #endregion

            data.SetFacingLocation = SpriteEffects.None;
            this.SetState(AniState.Idle);
            // Moves the quad slightly forward in Z. Since the offset is added, a second call to
            // Initialize would add it again.
            data.Position.Z += 0.02f;
            this.data.IsDead = false;
            this.data.QueueReset = false;

            if (data.Title == "N")
            {
                data.Position.Y += 0.05f;
            }

            // Only Idle info with exactly three entries is used. Index 2 becomes the display
            // override and index 0 becomes the Y display position. Index 1 is the frame count read
            // by DrawQuad.
            if (DisplayManager.TextureData[data.Title].TextureInfo != null &&
                DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(AniState.Idle) &&
                DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle].Count() == 3)
            {
                data.DisplayPositionOverride = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][2];
                data.DisplayPositionY = DisplayManager.TextureData[data.Title].TextureInfo[AniState.Idle][0];
            }
                        
            SetTransform();

            // Needs data.PlatformMoveType, which InitializeData fills in before it calls
            // Initialize.
            switch (data.PlatformMoveType)
            {
                case PlatformMoveType.MoveHorizontalShoot:
                    actionHandler = new BadGuyMoveHorizontalShootAction();                    
                    break;

                case PlatformMoveType.MoveVertical:
                    actionHandler = new BadGuyMoveVerticalAction();
                    break;
            }

        }

        /// <summary>
        /// Title must already be a key in DisplayManager.Models and TextureData. Initialize looks
        /// it up directly, so a missing title throws.
        /// </summary>
        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();

            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0.0f, 0.0f, 0.0f);

            data.IsVisible = true;

            data.ID = id;
            data.Title = displayName;
            data.Type = DisplayManager.Models[data.Title].Type;
            data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;           
            data.IsJumping = false;

            this.Initialize();

            this.SetState(AniState.Idle);
        }
        #endregion

        #region IGameObject

        public override void ApplyMovement(GameTime gameTime)
        {            
            if (actionHandler != null)
            {
                // The handler receives data and m_bUpdateMatrices by reference. It can move the
                // enemy and mark the matrices dirty for the next SetTransform.
                actionHandler.PerformAction(ref data, ref m_bUpdateMatrices, gameTime);
            }
        }

        private void HandleCollisions(GameTime gameTime)
        {
            #region Bullet Collisions
            bounds = this.ModelBounds;

            // IsFinallyDead is passed on, so the projectile list gets to decide how an enemy whose
            // death timer has run out is treated.
            isShot = DisplayManager.ProjectileItems.CheckCollisions(ModelBounds, data.ID, data.IsFinallyDead);

            // IsHit blocks further damage until HitTimer passes in Update. With 100 health, two
            // separate hits are needed, and the second one reaches 0 and calls OnKilled.
            if (isShot && !data.IsHit)
            {
                data.Health -= 50f;

                if (data.Health <= 0)
                {
                    data.IsExploding = true;                    
                    OnKilled();
                }
                else
                {
                    data.IsHit = true;
                    DisplayManager.AudioSystem.PlaySound("growl");
                }
            }

            #endregion

            #region Player Collisions

            // Within 4 units on X, a non-shooting mover turns toward the player. Facing right is
            // stored as FlipHorizontally.
            if (Util.WithinXPosition(data.Position, LevelController.Player.Position, 4) && data.PlatformMoveType != PlatformMoveType.MoveHorizontalShoot)
            {
                if (LevelController.Player.Position.X >= this.Position.X)
                {
                    data.SetFacingLocation = SpriteEffects.FlipHorizontally;
                }
                else
                {
                    data.SetFacingLocation = SpriteEffects.None;
                }
            }

            // Within 2 units on X, a loaded and living enemy fires. Clearing CanShoot restarts the
            // ShootCounter cycle in Update.
            if (Util.WithinXPosition(data.Position, LevelController.Player.Position, 2f) && data.CanShoot && !data.IsDead)
            {
                if (LevelController.Player.Position.X >= this.Position.X)
                {
                    data.SetFacingLocation = SpriteEffects.FlipHorizontally;
                }
                else
                {
                    data.SetFacingLocation = SpriteEffects.None;
                }

                data.CanShoot = false;
                this.SetState(AniState.GunShoot);                
                // Each new projectile takes the next MaxID, so IDs are drawn from the same counter
                // as the score text items.
                LevelController.MaxID += 1;                
                DisplayManager.AudioSystem.PlaySound("fireball");
                projectile = new Projectile();                
                // The speed sign follows the facing: +0.05 when flipped (facing right), otherwise
                // -0.05 with the other rotation vector.
                projectile.ProjectileInit(this.Position, LevelController.MaxID, "PF", this.data.ID, 
                    0,
                    0,
                    data.SetFacingLocation == SpriteEffects.FlipHorizontally ? 0.05f : -0.05f,
                    data.SetFacingLocation == SpriteEffects.FlipHorizontally ? new Vector3(0, 0, 0) : new Vector3(0, 120, 0));
                DisplayManager.ProjectileItems.AddItem(projectile);
            }

            #endregion

            // Saved from the bounds read at the start of this method, before any movement in a
            // later frame.
            data.PreviousBottom = bounds.Min.Y;
        }

        #region Drawing
        public void DrawQuad(GameTime gameTime, Camera camera)
        {
            DisplayManager.BasicEffect.View = camera.ViewMatrix;
            DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
            DisplayManager.BasicEffect.World = this.Transform;

            if (data.IsHit)
            {
                // The ratio of elapsed hit time to the limit drives a red glow. It rises as 0.2+2r
                // up to 1 (r=0.25 gives 0.7) and then falls as 1-r, floored at 0.2 (r=0.75 gives
                // 0.25).
                lerpValue = (float)(this.data.HitCounter.TotalMilliseconds / Settings.HitTimerLimit.TotalMilliseconds);
                if (lerpValue <= 0.5f)
                {
                    lerpValue = MathHelper.Clamp(0.2f + (lerpValue * 2), 0.2f, 1f);
                }
                else
                {
                    lerpValue = MathHelper.Clamp(1f - (lerpValue), 0.2f, 1f);
                }
            }

            DisplayManager.BasicEffect.DiffuseColor = this.data.IsHit ? new Vector3(0.3f, 0.3f, 0.3f) : new Vector3(1f, 1f, 1f);            
            DisplayManager.BasicEffect.EmissiveColor = this.data.IsHit ? new Vector3(lerpValue, 0, 0) : Vector3.Zero;
            
            // Frame index is the global counter modulo this state's frame count. With 4 frames and
            // counter 10, the index is 2.
            data.FrameNumber = DisplayManager.Counter.Counter % DisplayManager.TextureData[this.data.Title].TextureInfo[this.data.CurrentState][1];

            if (data.SetFacingLocation == SpriteEffects.FlipHorizontally)
            {
                // Flipped frames are read at index plus frame count, so the same example becomes
                // index 6. AniTextures must therefore hold twice the frame count per state.
                data.FrameNumber = data.FrameNumber +
                    DisplayManager.TextureData[this.data.Title].TextureInfo[this.data.CurrentState][1];
            }            

            DisplayManager.BasicEffect.Texture = DisplayManager.TextureData[this.data.Title].AniTextures[this.data.CurrentState][this.data.FrameNumber];

            for (int j = 0; j < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; j++)
            {
                DisplayManager.BasicEffect.CurrentTechnique.Passes[j].Apply();
            }
            // Draws the quad's 4 vertices as 2 indexed triangles. The effect passes are applied
            // first so they use the world matrix and texture set above.
            Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                            quad.Vertices, 0, 4, quad.Indexes, 0, 2);            
        }

        #endregion

        public void OnKilled()
        {
            if (!data.IsDead)
            {
                DisplayManager.AudioSystem.PlaySound("growl");

                LevelController.MaxID += 1;

                go = new TextItem();
                // Spawns a "200" text item at the enemy's position, with zero offsets and a slow
                // speed, that matches the score added below.
                go.InitializeData(this.data.Position, LevelController.MaxID, 1, "200");
                go.TempX = 0.0f;
                go.TempY = 0.0f;
                go.Speed = 0.005f;
                DisplayManager.TextItems.AddItem(go);

                DisplayManager.LevelScore += 200;

                data.IsJumping = false;
                data.IsDead = true;
                SetState(AniState.Dead);
            }
        }

        /// <summary>
        /// Work happens only while m_bUpdateMatrices is set. The world matrix is RotX*RotY*RotZ
        /// followed by the translation, so the quad rotates about its own center before it is
        /// placed.
        /// </summary>
        public void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                Matrix.CreateTranslation(ref data.Position, out this._transMatrixTemp);
                Matrix.CreateRotationX(data.Rotation.X, out this._rotXMatrixTemp);
                Matrix.CreateRotationY(data.Rotation.Y, out this._rotYMatrixTemp);
                Matrix.CreateRotationZ(data.Rotation.Z, out this._rotZMatrixTemp);

                Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _rotZMatrixTemp, out data.Transform);
                Matrix.Multiply(ref data.Transform, ref _transMatrixTemp, out data.Transform);
                                
                // The bounds are a flat box at the quad's Z. Position (2,1) with half extents 0.5
                // and 0.25 gives a box from (1.5,0.75) to (2.5,1.25).
                _modelBounds.Min = new Vector3(data.Position.X - data.HalfActualX, data.Position.Y - data.HalfActualY, data.Position.Z);
                _modelBounds.Max = new Vector3(data.Position.X + data.HalfActualX, data.Position.Y + data.HalfActualY, data.Position.Z);

                this.m_bUpdateMatrices = false;
            }
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            // Outside side view, the enemy turns 90 degrees toward the player once, only while
            // Rotation.Y is 0. Going back to side view resets it, and both changes mark the
            // matrices dirty.
            if (!DisplayManager.IsSideView && data.Rotation.Y == 0.0f)
            {
                data.Rotation.Y = MathHelper.ToRadians(LevelController.Player.Position.X > data.Position.X ? 90.0f : -90.0f);
                this.m_bUpdateMatrices = true;
            }
            else if (DisplayManager.IsSideView && data.Rotation.Y != 0.0f)
            {               
                data.Rotation.Y = 0;
                this.m_bUpdateMatrices = true;
            }

            // Movement runs before the collision checks, so hits and range tests use this frame's
            // position. The bounds still come from the last SetTransform.
            ApplyMovement(gameTime);
            HandleCollisions(gameTime);

            if (data.IsDead)
            {
                data.DeadCounter += gameTime.ElapsedGameTime;
            }

            if (data.IsHit)
            {
                data.HitCounter += gameTime.ElapsedGameTime;
            }

            if (!data.CanShoot)
            {
                data.ShootCounter += gameTime.ElapsedGameTime;
            }

            // Once the death timer runs out, IsFinallyDead is set and the counter restarts.
            if (data.DeadCounter >= data.DeadTimer)
            {
                data.DeadCounter = TimeSpan.Zero;                
                data.IsFinallyDead = true;
            }

            if (data.HitCounter >= data.HitTimer)
            {
                data.IsHit = false;
                data.HitCounter = TimeSpan.Zero;
            }

            // Reloading also sets the Walk animation, which ends the GunShoot state set when
            // firing.
            if (data.ShootCounter >= data.ShootTimer && !data.IsDead)
            {
                data.CanShoot = true;
                this.SetState(AniState.Walk);
                data.ShootCounter = TimeSpan.Zero;
            }
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
            SetTransform();
            DrawQuad(gameTime, camera);
        }
        #endregion
    }
}
