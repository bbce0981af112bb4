/*
 * Controls the player figure in survival mode: it moves the hero, resolves collisions with nearby
 * level objects, and draws the sprite, a ring of coloured particles and, after death, an exploding
 * set of body pieces. HeroInit builds a fresh InternalData and calls Initialize, and most
 * properties then read and write that record. Each frame Update advances the particles and calls
 * ApplyPhysics. ApplyPhysics moves Position and calls HandleCollisions, which passes each entry of
 * SurvivalLevelController.CloseByHero to CheckNormal, CheckMoving or CheckPowerUp by group type.
 * Draw then calls SetTransform, which rebuilds the matrix only when the Position or Rotation
 * setter marked it dirty, and then DrawQuad. Gravity mode, textures, effects and the object tables
 * are static state shared through DisplayManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.Objects;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    /// <summary>
    /// Almost every public property forwards to the InternalData in data, so nothing but HeroInit
    /// may be called first. A few values, such as rotateOffset, Movement and the scratch matrices,
    /// live on the class itself.
    /// </summary>
    public class SurvivalHero
    {
        #region Consts

        /// <summary>
        /// Initialize builds the particle ring from this list. It creates twice as many particles
        /// as there are entries, 20 for these ten, and particle i takes states[i % 10], so each
        /// state appears twice. DrawQuad looks each state up in the "SURP" texture set, so every
        /// entry needs a texture there.
        /// </summary>
        private readonly AniState[] states = new AniState[]
                                  {
                                      AniState.armSide, AniState.armFPS, AniState.star,AniState.star2,AniState.star3, AniState.Explode,AniState.Intro,
                                      AniState.Jump,AniState.Smoke,AniState.OnFire
                                  };


        /// <summary>
        /// ApplyPhysics adds Movement.X times this times the frame seconds to horizontal velocity,
        /// then multiplies by a drag factor. At 60 fps with Movement.X = 1 on the ground that is (v
        /// + 36.67) × 0.058 each frame, which settles near 2.26. The speed cap below is therefore
        /// far out of reach at normal frame times.
        /// </summary>
        const float MoveAcceleration = 2200.0f;
        const float MaxMoveSpeed = 2000.0f;
        /// <summary>
        /// The drag factors multiply velocity once per frame without scaling by elapsed time, so
        /// how fast speed decays depends on the frame rate.
        /// </summary>
        const float GroundDragFactor = 0.58f / 10.0f;
        const float AirDragFactor = 0.65f / 10.0f;
        /// <summary>
        /// Used as a fixed per-frame distance: each explosion piece i moves 0.01 × (i + 1) per
        /// frame. When the level is flipped, 0.01 is also taken off the landing push.
        /// </summary>
        const float MaxJumpTime = 10.0f / 1000.0f;
        const float JumpLaunchVelocity = 12.0f;
        /// <summary>
        /// Being zero, the gravity term in ApplyPhysics adds nothing. Vertical motion comes only
        /// from the fixed amounts DoJump returns.
        /// </summary>
        const float GravityAcceleration = 0;
        /// <summary>
        /// The clamp runs before DoJump adds its ±1 or ±2, so the velocity actually used settles at
        /// ±1.5 rather than ±0.5.
        /// </summary>
        const float MaxFallSpeed = 0.5f;
        const float JumpControlPower = 0.044f;

        /// <summary>
        /// Pixel-style sizes of the two rectangles SetTransform places around the hero. The wide
        /// view rectangle is 340 × 240 and the close one, also given to the light, is 40 × 50.
        /// </summary>
        const int maxViewHeight = 240;
        const int maxViewWidth = 340;

        const int maxCloseHeight = 50;
        const int maxCloseWidth = 40;

        public Vector2 MapLocation
        {
            get { return m_mapLocation; }
            set { m_mapLocation = value; }
        }
        private Vector2 m_mapLocation = Vector2.Zero;

        #endregion

        #region Input

        /// <summary>
        /// Created in Initialize. Update ticks it every frame, even after death, and kills and
        /// pickups trigger effects on it for the "hero" controller mapping.
        /// </summary>
        MysticMayhem.Input.Rumble rumbleObject;

        #endregion

        #region Variables

        /// <summary>
        /// Created in Initialize only when the hero has a non-empty Title, so it stays null
        /// otherwise.
        /// </summary>
        public Collection<int> PowerBurst { get; set; }

        /// <summary>
        /// Null until HeroInit runs. Every forwarding property dereferences it, so any earlier
        /// access throws.
        /// </summary>
        private InternalData data = null;
        public InternalData Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Only X is read here, as the horizontal input scale in ApplyPhysics. Initialize resets
        /// the whole vector to zero.
        /// </summary>
        public Vector3 Movement;
        private bool disposed = false;
        /// <summary>
        /// Set by the spike and lava deaths in CheckNormal and exposed through QueueFlash. This
        /// class never clears it once set.
        /// </summary>
        private bool _queueFlash = false;

        public bool IsFinallyDead
        {
            get { return data.IsFinallyDead; }
            set { data.IsFinallyDead = value; }
        }

        public int FrameCount
        {
            get { return data.FrameCount; }
            set { data.FrameCount = value; }
        }

        /// <summary>
        /// Dirty flag for SetTransform. The Position and Rotation setters and Initialize set it,
        /// and SetTransform clears it after rebuilding. Writes that go straight to data.Position or
        /// data.Rotation, as HandleCollisions does for rotation, do not set it.
        /// </summary>
        private bool m_bUpdateMatrices;

        public AniState CurrentState
        {
            get { return data.CurrentState; }
            set { data.CurrentState = value; }
        }

        public bool QueueReset
        {
            get { return data.QueueReset; }
            set { data.QueueReset = value; }
        }

        private PlatformMoveType _platformMoveType;

        /// <summary>
        /// Twelve entries that alternate star kinds. Initialize makes one body piece per entry, and
        /// Explode picks a flight direction from each piece's index modulo 6.
        /// </summary>
        AniState[] _states;
        List<BodyParts> BodyParts;


        /// <summary>
        /// Tilt in radians added to the Z rotation in SetTransform. ApplyPhysics ramps it by 4 per
        /// second toward the sign of vertical velocity, clamps it to ±0.5 and zeroes it when
        /// vertical velocity is exactly zero.
        /// </summary>
        public float rotateOffset = 0.0f;

        public TimeSpan RiseTimer;
        public TimeSpan RiseCounterFinish;

        public bool IsJumping
        {
            get { return data.IsJumping; }
            set { data.IsJumping = value; }
        }

        public bool IsComplete
        {
            get { return data.IsComplete; }
            set { data.IsComplete = value; }
        }

        public bool IsHit
        {
            get { return data.IsHit; }
            set { data.IsHit = value; }
        }

        public bool IsLongJumping
        {
            get { return data.IsLongJumping; }
            set { data.IsLongJumping = value; }
        }

        public bool IsDead
        {
            get { return data.IsDead; }
            set { data.IsDead = value; }
        }

        public bool MoveState
        {
            get { return data.MoveState; }
            set { data.MoveState = value; }
        }

        public bool IsFlying
        {
            get { return data.IsFlying; }
            set { data.IsFlying = value; }
        }

        public bool IsOnGround
        {
            get { return data.IsOnGround; }
            set { data.IsOnGround = value; }
        }

        public bool IsVisible
        {
            get { return data.IsVisible; }
            set { data.IsVisible = value; }
        }

        public bool IsQueueSpecialMove
        {
            get { return data.IsQueueSpecialMove; }
            set { data.IsQueueSpecialMove = value; }
        }

        public bool IsShooting
        {
            get { return data.IsShooting; }
            set { data.IsShooting = value; }
        }

        public bool IsOnLadder
        {
            get { return data.IsOnLadder; }
            set { data.IsOnLadder = value; }
        }

        public string WarningOutput
        {
            get { return data.WarningOutput; }
            set { data.WarningOutput = value; }
        }

        public float Health
        {
            get { return data.Health; }
            set { data.Health = value; }
        }

        public float TempX
        {
            get { return data.TempX; }
            set { data.TempX = value; }
        }

        public float TempY
        {
            get { return data.TempY; }
            set { data.TempY = value; }
        }

        public float Speed
        {
            get { return data.Speed; }
            set { data.Speed = value; }
        }

        public int ID
        {
            get { return data.ID; }
            set { data.ID = value; }
        }

        private Color displayColor;
        private bool _isHighlight;
        

        public Vector3 Velocity
        {
            get { return data.Velocity; }
            set { data.Velocity = value; }
        }

        public bool QueueFlash
        {
            get { return _queueFlash; }
            set { _queueFlash = value; }
        }

        public TimeSpan JumpTime
        {
            get { return data.JumpTime; }
            set { data.JumpTime = value; }
        }

        public Matrix Transform
        {
            get { return data.Transform; }
            set { data.Transform = value; }
        }

        /// <summary>
        /// Setting Position marks the matrices dirty, so the next Draw rebuilds Transform, the
        /// rectangles and the light position. ApplyPhysics sets it every frame while the hero
        /// lives.
        /// </summary>
        public Vector3 Position
        {
            get { return data.Position; }
            set
            {
                data.Position = value;
                m_bUpdateMatrices = true;
            }
        }

        /// <summary>
        /// Also marks the matrices dirty, but SetTransform only reads the Z component.
        /// </summary>
        public Vector3 Rotation
        {
            get { return data.Rotation; }
            set
            {
                data.Rotation = value;
                m_bUpdateMatrices = true;
            }
        }

        public PlatformMoveType PlatformMoveType
        {
            get
            {
                return _platformMoveType;
            }
            set
            {
                _platformMoveType = value;
            }
        }

        /// <summary>
        /// Exists only after Initialize has run with a non-empty Title. SetTransform writes its
        /// Position and Rect whenever the dirty flag is set, so it must exist before then.
        /// </summary>
        public Light HeroLight;

        #region IgnoreKey Variables

        /// <summary>
        /// Seconds covered by the current frame, set at the start of ApplyPhysics.
        /// </summary>
        private float elapsed;
        /// <summary>
        /// Offsets from Position to the corners of ModelBounds. Initialize sets one shape to size
        /// the highlight quad, and SetTransform replaces it with a box symmetric in X and Y.
        /// </summary>
        private Vector3 bound1, bound2;
        Matrix world;

        #endregion

        #region Rectangles


        private BoundingBox _modelBounds;
        /// <summary>
        /// Built afresh on every read from the current Position, so it follows moves at once
        /// without waiting for SetTransform. With ActualX = ActualY = 0.64 after SetTransform and
        /// Position (1, 2), X runs from 0.776 to 1.224 and Y from 1.7248 to 2.2752.
        /// </summary>
        public BoundingBox ModelBounds { get { _modelBounds.Min = Vector3.Add(Position, bound1); _modelBounds.Max = Vector3.Add(Position, bound2); return _modelBounds; } }

        /// <summary>
        /// Set to 1×1 placeholders in Initialize. SetTransform then places them around the hero at
        /// about 23.81 units per world unit.
        /// </summary>
        private Rectangle _rectClose;
        private Rectangle _rectView;

        public Rectangle RectClose { get { return _rectClose; } }
        public Rectangle RectView { get { return _rectView; } }

        #endregion

        /// <summary>
        /// Scratch values overwritten for each particle inside DrawQuad's loop.
        /// </summary>
        Vector3 tempDisPos;
        Matrix backTrans;

        Matrix backScale;

        float lerpValue;
        int particleIndex;
        Matrix tempRotation;
        /// <summary>
        /// Overlap between the hero box and an object box, filled by Util.GetIntersectionDepth in
        /// the collision checks. Whichever axis has the smaller magnitude decides whether a contact
        /// counts as vertical or sideways.
        /// </summary>
        Vector2 depth;

        float moveOffsetX;

        #endregion

        #region Destructors/Consturctors/Initialize

        /// <summary>
        /// Resets the counters, positions and health held in data to zero and suppresses
        /// finalization. Because it goes through the Position setter it also marks the matrices
        /// dirty, and data must not be null.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    data.MaxFrameCount = 10;
                    data.ID = 0;
                    Position = Vector3.Zero;
                    data.StartPosition = Vector3.Zero;
                    data.ActualX = 0;
                    data.ActualY = 0;
                    data.JumpTime = TimeSpan.Zero;
                    data.FrameNumber = 0;
                    data.Health = 0;
                    data.DisplayPositionY = 0;
                    data.DisplayPositionOverride = 0;
                }
            }
        }

        string TextureNameBodyParts;

        /// <summary>
        /// TextureInfo[state] is read as at least three ints: the display row, the frame count and
        /// an override value. A state missing there falls back to one frame at row 0. DrawQuad
        /// indexes TextureInfo without that check, so a state that has no entry will fail when
        /// drawn.
        /// </summary>
        public void SetState(AniState newState)
        {
            state = Enum.GetName(typeof(AniState), newState);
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
            data.CurrentState = newState;
        }

        /// <summary>
        /// Kills the hero at once through the same path as a fall or trap. OnKilled ignores the
        /// call if the hero is already dead.
        /// </summary>
        public void QueueDead()
        {
            data.Health = 0;
            data.IsExploding = true;
            OnKilled("explode");
        }

        /// <summary>
        /// Needs data already created, which HeroInit does before calling this. Everything outside
        /// the Title check, including the "bodyParts" texture lookup, runs on every call.
        /// </summary>
        public void Initialize()
        {
            #region Initialize Hero
            TempY = 0.0f;
            rotateOffset = 0.0f;
            data.SetFacingLocation = SpriteEffects.None;

            m_bUpdateMatrices = true;
            

            _rectClose = new Rectangle(1, 1, 1, 1);
            _rectView = new Rectangle(1, 1, 1, 1);
            _modelBounds = new BoundingBox();

            TextureNameBodyParts = DisplayManager.TextureData["bodyParts"].Texture;


            _isHighlight = true;
            displayColor = Color.White;
            rumbleObject = new MysticMayhem.Input.Rumble() { };


            Movement = Vector3.Zero;
            disposed = false;
            _queueFlash = false;
            // Twelve star pieces for the explosion. This is a different list from the ten-entry
            // states array used for the particles.
            _states = new AniState[] { 
                                AniState.star2,AniState.star,
                                AniState.star3,AniState.star,
                                AniState.star2,AniState.star,
                                AniState.star3,AniState.star,
                                AniState.star2,AniState.star,
                                AniState.star3,AniState.star};
            BodyParts = new List<BodyParts>();

            RiseTimer = TimeSpan.Zero;
            RiseCounterFinish = TimeSpan.FromMilliseconds(100);


            // With an empty Title this whole block is skipped, leaving the quads, light, particles
            // and first transform unset, and Draw needs all of them.
            if (!string.IsNullOrEmpty(data.Title))
            {
                #region set Properties

                data.IsShooting = false;
                data.ShootTimer = TimeSpan.Zero;
                // Texture size in pixels times 0.01 gives world units, so a 32 × 32 piece becomes
                // a 0.32 × 0.32 quad.
                float pieceX = DisplayManager.TextureData["bodyParts"].Dimensions.X * 0.01f;
                float pieceY = DisplayManager.TextureData["bodyParts"].Dimensions.Y * 0.01f;

                PowerBurst = new Collection<int>();
                // Read before bound1 and bound2 are set below, so on the first call the box has no
                // size yet and this equals Position.Y.
                data.PreviousBottom = ModelBounds.Min.Y;
                data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X * 0.01f;
                data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y * 0.01f;
                    data.Quad = new Quad();
                    data.Quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, data.ActualX, data.ActualY);
                

                data.SetFacingLocation = SpriteEffects.None;
                data.IsDead = false;
                data.QueueReset = false;
                
                #endregion



                // One textured BasicEffect and quad per entry of _states, each starting at the
                // origin. The random Z value is used as radians by CreateRotationZ, which simply
                // spreads the starting angles. Explode draws a piece until its ten-second
                // EndCounter runs out.
                foreach (AniState state in _states)
                {
                    BasicEffect partEffect = new BasicEffect(Game1.Graphics.GraphicsDevice);
                    partEffect.TextureEnabled = true;

                    Quad q = new Quad();
                    q.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, pieceX, pieceY);
                    BodyParts.Add(new BodyParts()
                    {
                        Quad = q,
                        Name = state,
                        Position = Vector3.Zero,
                        Rotation =
                           new Vector3(0, 0, Misc.Util.random.Next(0, 360)),
                        EndCounter = TimeSpan.FromSeconds(10),
                        Scale = Vector3.One,
                        Effect = partEffect
                    });
                }


                // player heroLight
                HeroLight = new Light()
                {
                    Color = new Vector4(0.5f, 0.5f, 1, 1),
                    HasMoved = true,
                    Id = data.ID,
                    LightType = LightType.Hero,
                    Radius = 4.0f,
                    Rect = _rectClose,
                    Type = GroupType.Normal
                };

                // highlight
                data.SourceRectangleHighlight = new Rectangle(0, 0,
                                             Extension.ToInt(DisplayManager.TextureData["TEST"].Dimensions.X),
                                              Extension.ToInt(DisplayManager.TextureData["TEST"].Dimensions.Y));
                // The highlight box spans 70% of the sprite width and from half its height below
                // Position to 5% above. With ActualX = ActualY = 0.64 the highlight quad is 0.448
                // × 0.352.
                bound1 = new Vector3(-(data.ActualX * 0.35f), -(data.ActualY * 0.50f), 0.01f);
                bound2 = new Vector3(data.ActualX * 0.35f, data.ActualY * 0.05f, -0.01f);

                data.QuadHighlight = new Quad();
                data.QuadHighlight.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up,
                    ModelBounds.Max.X - ModelBounds.Min.X, ModelBounds.Max.Y - ModelBounds.Min.Y);


                // randomly generate X amount of particles
                BackgroundDisplayPositions = new List<Particle>();
                // 20 particles all start at the hero's current X and Y.
                for (int i = 0; i < states.Count() * 2; i++)
                {
                    BackgroundDisplayPositions.Add(GenerateRandomMenuParticle(states[i % states.Count()], new Vector2(Position.X,Position.Y)));
                }

                
                #endregion
               

                #region Set Transform

                // The dirty flag was set above, so this computes the first Transform, the
                // rectangles and the light position.
                SetTransform();

                #endregion
            }

        }

        /// <summary>
        /// The particle ring drawn around the hero. Update moves each particle and restarts it at
        /// the hero once its time runs out.
        /// </summary>
        private List<Particle> BackgroundDisplayPositions = new List<Particle>();

        /// <summary>
        /// The angle is 2π times a value between 100° and 110° expressed in radians, so 10.97 to
        /// 12.06 radians. That is about 268° to 331° once a full turn is removed. With the
        /// direction taken as (sin, −cos), particles head from straight left to down-left, 0.5 to
        /// 1.2 units away.
        /// </summary>
        private Particle GenerateRandomMenuParticle(AniState state, Vector2 position)
        {
            // generate the angle at which the particle will be moving from the center of the menu
            double angle = 2 * Math.PI * Util.RandomBetween(MathHelper.ToRadians(100), MathHelper.ToRadians(110));

            // generate the length based on the current menu's radius
            double length = Util.RandomBetween(0.5f, 1.2f);

            // Rounding snaps the end point to whole world units. From (3.3, 1.2) at 300° and
            // length 1 the end is (2.43, 0.70), stored as (2, 1).
            Vector2 endPosition = new Vector2((int)Math.Round(position.X + length * Math.Sin(angle)), (int)Math.Round(position.Y + length * -Math.Cos(angle)));
            Quad q = new Quad();
            q.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, 0.016f,0.016f);
            Particle p = new Particle
            {
                Type = state,
                CurrentPosition = position,
                StartPosition = position,
                Color = 1.0f,
                Scale = 1.0f,
                Rotation = 0.0f,
                RotationIncrement = Util.RandomBetween(0f, 10f) > 5.0f,
                EndPosition = endPosition,
                MoveTimer = TimeSpan.FromMilliseconds(Util.RandomBetween(700f, 1100f)),
                CurrentTimer = TimeSpan.Zero,
                Quad = q
            };
            // Clears only the local variable; the particle keeps its reference to the quad.
            q = null;
            // EndTimer counts down from the full move time. DrawQuad fades with EndTimer /
            // MoveTimer and Update restarts the particle once it drops below zero.
            p.EndTimer = p.MoveTimer;
            return p;
        }

        /// <summary>
        /// Replaces any earlier data with a fresh record, so all previous state is lost. The
        /// displayName must be a key in DisplayManager.Models, and TextureData must hold it for the
        /// sprite, frames and sizes.
        /// </summary>
        public void HeroInit(Vector3 position, int id, string displayName)
        {

            data = new InternalData();
            data.InitializeData();

            data.Position = data.StartPosition = position;
            data.Rotation = new Vector3(0, 0, 0);
            data.IsVisible = true;
            ID = id;
            data.Title = displayName;


            data.IsJumping = false;

            data.Type = DisplayManager.Models[data.Title].Type;

            data.CurrentState = AniState.Idle;

            // Runs with CurrentState already Idle and Title set, so the Title-dependent setup
            // happens.
            Initialize();
        }

        #endregion

        #region Explode 

        Rectangle sourceQuad;

        /// <summary>
        /// Moves and draws each body piece while its EndCounter is above zero. The step is fixed
        /// per frame rather than scaled by time, so the spread depends on frame rate. Piece 3, for
        /// example, rises 0.04 per frame.
        /// </summary>
        private void Explode(Camera camera, GameTime gameTime)
        {

            sourceQuad = new Rectangle();
            for (int i = 0; i < BodyParts.Count(); i++)
            {
                if (BodyParts[i] != null)
                {

                    if (BodyParts[i].EndCounter.TotalMilliseconds > 0)
                    {
                        try
                        {
                            // Index modulo 6 picks one of six directions, so pieces 0 and 6 share
                            // a direction but 6 moves 0.07 per frame against 0.01 for piece 0.
                            switch (i % 6)
                            {
                                case 0:
                                    BodyParts[i].Position = new Vector3(BodyParts[i].Position.X + MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Y + MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Z);
                                    break;
                                case 1:
                                    BodyParts[i].Position = new Vector3(BodyParts[i].Position.X + MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Y - MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Z);
                                    break;
                                case 2:
                                    BodyParts[i].Position = new Vector3(BodyParts[i].Position.X - MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Y + MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Z);
                                    break;
                                case 3:
                                    BodyParts[i].Position = new Vector3(BodyParts[i].Position.X,
                                        BodyParts[i].Position.Y + MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Z);
                                    break;
                                case 4:
                                    BodyParts[i].Position = new Vector3(BodyParts[i].Position.X - MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Y,
                                        BodyParts[i].Position.Z);
                                    break;
                                case 5:
                                    BodyParts[i].Position = new Vector3(BodyParts[i].Position.X + MaxJumpTime * (1 + i),
                                        BodyParts[i].Position.Y,
                                        BodyParts[i].Position.Z);
                                    break;
                                default:
                                    BodyParts[i].Position =
                                        new Vector3(BodyParts[i].Position.X - MaxJumpTime * (1 + i),
                                                     BodyParts[i].Position.Y - MaxJumpTime * (1 + i),
                                                     BodyParts[i].Position.Z);
                                    break;

                            }

                            // Each piece's rotation is fixed at creation and never changed here,
                            // so pieces fly without spinning.
                            Matrix.CreateRotationX(BodyParts[i].Rotation.X, out _tempExplodeRotX);
                            Matrix.CreateRotationY(BodyParts[i].Rotation.Y, out _tempExplodeRotY);
                            Matrix.CreateRotationZ(BodyParts[i].Rotation.Z, out _tempExplodeRotZ);
                            Matrix.CreateTranslation(BodyParts[i].Position.X,
                                BodyParts[i].Position.Y, BodyParts[i].Position.Z,
                                out _tempExplodeTranslation);
                            Matrix.Multiply(ref _tempExplodeRotX, ref _tempExplodeRotY, out _tempExplodeRot); // X * Y
                            Matrix.Multiply(ref _tempExplodeRot, ref _tempExplodeRotZ, out _tempExplodeRot); // y * Z
                            Matrix.Multiply(ref _tempExplodeRot, ref _tempExplodeTranslation, out _tempExplodeTransform); // z * Trans
                            DisplayManager.BasicEffect.View = camera.ViewMatrix;
                            DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
                            DisplayManager.BasicEffect.World = _tempExplodeTransform;
                            DisplayManager.BasicEffect.DiffuseColor = new Vector3(1, 1, 1);
                            DisplayManager.BasicEffect.EmissiveColor = new Vector3(0, 0, 0);
                            // Shares DisplayManager.BasicEffect with the hero sprite, overwriting
                            // its World and Texture. Each piece uses frame 0 of its star texture.
                            DisplayManager.BasicEffect.Texture = DisplayManager.TextureData["bodyParts"].AniTextures[BodyParts[i].Name][0];
                            for (int j = 0; j < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; j++)
                            {
                                DisplayManager.BasicEffect.CurrentTechnique.Passes[j].Apply();
                            }
                            Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                                PrimitiveType.TriangleList,
                                BodyParts[i].Quad.Vertices, 0, 4,
                                BodyParts[i].Quad.Indexes, 0, 2);

                            // The countdown sits inside the try, so a piece whose draw throws
                            // keeps its counter and is tried again next frame. Update refills all
                            // counters to ten seconds when the death timer expires.
                            BodyParts[i].EndCounter -= gameTime.ElapsedGameTime;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        #endregion

        #region Transformation Matrix Explode Variables

        Matrix _tempExplodeTransform;
        Matrix _tempExplodeTranslation;
        Matrix _tempExplodeRotX;
        Matrix _tempExplodeRotY;
        Matrix _tempExplodeRotZ;
        Matrix _tempExplodeRot;

        #endregion

        #region Change of Center of Rotation explode Variables

        public Vector3 Origin;

        #endregion

        #region Change of Center of Rotation Matrix Variables (IgnoreKey)

        /// <summary>
        /// Scratch values shared by OrginRotationSet and SetTransform, so calling one overwrites
        /// what the other left here.
        /// </summary>
        public Vector3 Center;
        public Vector3 RotationPoint;
        public Vector3 AdjustedPoint;
        public Matrix RotationMatrix;
        public Vector3 FinalPoint;
        public Matrix _tempOriginRotX, _tempOriginRotY, _tempOriginRotZ, _tempOriginTrans;
        public Matrix _tempFinal;

        /// <summary>
        /// Note:
        /// This uses a change of Center of Rotation
        /// </summary>
        public Matrix OrginRotationSet()
        {
            Center = data.Position;
            // The pivot is the top centre of the bounding box. With Position (0, 0), Max.Y 0.275
            // and a Z rotation of π, the offset (0, −0.275) becomes (0, 0.275). The final
            // translation is then (0, 0.55), so the sprite hangs flipped above the pivot.
            RotationPoint = new Vector3(data.Position.X, ModelBounds.Max.Y, data.Position.Z);
            AdjustedPoint = Center - RotationPoint;

            Matrix.CreateRotationX(data.Rotation.X, out _tempOriginRotX);
            Matrix.CreateRotationY(data.Rotation.Y, out _tempOriginRotY);
            Matrix.CreateRotationZ(data.Rotation.Z, out _tempOriginRotZ);
            Matrix.Multiply(ref _tempOriginRotX, ref _tempOriginRotY, out RotationMatrix);// X * Y
            Matrix.Multiply(ref RotationMatrix, ref _tempOriginRotZ, out RotationMatrix); // Y * Z

            AdjustedPoint = Vector3.Transform(AdjustedPoint, RotationMatrix);
            FinalPoint = AdjustedPoint + RotationPoint;

            Matrix.CreateTranslation(ref FinalPoint, out _tempOriginTrans);
            // Rotation first, then translation: the sprite turns about its own centre and is then
            // moved to the rotated pivot position.
            Matrix.Multiply(ref RotationMatrix, ref _tempOriginTrans, out _tempFinal); // z * Trans
            return _tempFinal;
        }

        #endregion

        /// <summary>
        /// Name of the last state given to SetState.
        /// </summary>
        string state;

        /// <summary>
        /// Ignores both arguments and returns a fixed per-frame amount, not scaled by time. The
        /// sign depends on whether a jump is flagged and on whether gravity is Up. Update clears
        /// IsJumping at the end of every frame, so a jump must be flagged again before each
        /// ApplyPhysics to count.
        /// </summary>
        private float DoJump(float velocityY, GameTime gameTime)
        {
            if (data.IsJumping)
            {
                if (DisplayManager.GravityMode != GravityMode.Up)
                {
                    return 1;
                }
                return -2;
            }
            else
            {
                if (DisplayManager.GravityMode != GravityMode.Up)
                {
                    return -1;

                }
                return 2;
            }
        }

        #region Apply Physics / Gravity


        public void ApplyPhysics(GameTime gameTime)
        {
            elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Kept so the checks after HandleCollisions can tell which axes actually moved this
            // frame.
            data.PreviousPosition = data.Position;

            #region Velocity Handling Acceleration / Drag etc etc


            data.Velocity.X += Movement.X * MoveAcceleration * elapsed;
            // In Up mode vertical velocity is negated before clamping, and DoJump then adds +2 or
            // −2. From 0, falling "up" goes 2, then clamp(−2) + 2 = 1.5, and holds at 1.5.
            switch (DisplayManager.GravityMode)
            {
                case GravityMode.Down:
                case GravityMode.Flip:
                default:
                    data.Velocity.Y = MathHelper.Clamp(data.Velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);
                    break;
                case GravityMode.Up:
                    data.Velocity.Y = MathHelper.Clamp(-(data.Velocity.Y + GravityAcceleration * elapsed), -MaxFallSpeed, MaxFallSpeed);
                    break;
            }

            // At 60 fps the tilt changes by about 0.067 per frame, so it reaches its ±0.5 limit in
            // eight frames.
            if (data.Velocity.Y > 0)
            {
                rotateOffset = MathHelper.Clamp(rotateOffset + (float)gameTime.ElapsedGameTime.TotalSeconds * 4.0f, -0.5f, 0.5f);
            }
            else if (data.Velocity.Y < 0)
            {
                rotateOffset = MathHelper.Clamp(rotateOffset - (float)gameTime.ElapsedGameTime.TotalSeconds * 4.0f, -0.5f, 0.5f);
            }
            else
            {
                rotateOffset = 0;
            }


            // Added after the clamp, so the velocity used for the move can exceed MaxFallSpeed. In
            // Down mode a resting hero settles at −0.5 − 1 = −1.5.
            data.Velocity.Y += DoJump(data.Velocity.Y, gameTime);


            // Drag is applied after acceleration, so the speed a held input reaches depends on
            // both factors.
            if (data.IsOnGround)
            {
                data.Velocity.X *= GroundDragFactor;
            }
            else
            {
                data.Velocity.X *= AirDragFactor;
            }

            data.Velocity.X = MathHelper.Clamp(data.Velocity.X, -MaxMoveSpeed, MaxMoveSpeed);
            #endregion

            // Goes through the setter, so the matrices are marked for rebuilding.
            Position += data.Velocity * elapsed;

            // May kill the hero or push Position again, as when CheckNormal lifts the hero out of
            // a platform.
            HandleCollisions(gameTime);

            //// If the collision stopped us from moving, reset the velocity to zero.
            if (data.Position.X == data.PreviousPosition.X)
            {
                data.Velocity.X = 0;
            }

            if (data.Position.Y == data.PreviousPosition.Y)
            {
                data.Velocity.Y = 0;
            }
        }





        /// <summary>
        /// Does nothing; contacts are found and handled in HandleCollisions.
        /// </summary>
        public void OnCollision(IGameObject3D collisionObject, GameTime gameTime)
        {
        }

        /// <summary>
        /// Detect and resolve any collision between the Hero and the level.
        /// </summary>
        private void HandleCollisions(GameTime gameTime)
        {
            // Get the player's bounding rectangle and find neighboring tiles.
            data.IsOnGround = false;
            // These flags are cleared each frame so only this frame's contacts can set them again.
            // IsOnGround is set back only by a landing in CheckNormal.
            data.IsOnLadder = false;
            data.IsFlying = false;

            // Writes data directly, so the dirty flag is not set. The next Position change in
            // ApplyPhysics sets it anyway.
            if (CurrentState != AniState.Idle)
            {
                data.Rotation = Vector3.Zero;
            }


            // Falling below Y = −8 counts as death. Later checks still run this frame, but
            // OnKilled acts only once.
            if (data.Position.Y < -8.0f)
            {
                data.Health = 0;
                data.IsExploding = true;
                OnKilled("explode");
            }


            // The scratch field item takes each nearby object's id. Front and Map groups are
            // ignored.
            for (int i = 0; i < SurvivalLevelController.CloseByHero.Count(); i++)
            {
                item = SurvivalLevelController.CloseByHero[i].Id;
                switch (SurvivalLevelController.CloseByHero[i].Type)
                {
                    case GroupType.Normal:
                        CheckNormal(gameTime, item);
                        break;
                    case GroupType.Moving:
                        CheckMoving(gameTime, item);
                        break;
                    case GroupType.Front:
                        break;
                    case GroupType.PowerUps:
                        CheckPowerUp(gameTime, item);
                        break;
                    case GroupType.Map:
                        break;
                }
            }

            // Saved after all checks so next frame's landing tests compare against where the
            // bottom was before the move.
            data.PreviousBottom = ModelBounds.Min.Y;
        }


        /// <summary>
        /// Even values give red, then multiples of 3 blue, anything else white. Index 0 is red, 3
        /// blue, 5 white and 9 blue.
        /// </summary>
        private Color SwapColor(int value)
        {
            if (value % 2 == 0)
            {
                return Color.Red;
            }
            if (value % 3 == 0)
            {
                return Color.Blue;
            }
            if (value % 4 == 0)
            {
                return Color.Green;
            }
            return Color.White;
        }

        /// <summary>
        /// Draws the particles only while the hero lives, then always draws the sprite. Once dead
        /// it also draws the explosion over it.
        /// </summary>
        public void DrawQuad(GameTime gameTime, Camera camera)
        {
            if (!data.IsFinallyDead && !data.IsDead)
            {
                particleIndex = 0;

                BackgroundDisplayPositions.ForEach(bg =>
                {
                    // Each particle is scaled, rotated about Z and moved to its current X, Y at
                    // depth 0.
                    tempDisPos = new Vector3(bg.CurrentPosition, 0);
                    Matrix.CreateScale(bg.Scale, out backScale);

                    Matrix.CreateRotationZ(bg.Rotation, out tempRotation);
                    Matrix.Multiply(ref backScale, ref tempRotation, out tempRotation);

                    Matrix.CreateTranslation(ref tempDisPos, out backTrans);

                    Matrix.Multiply(ref tempRotation, ref backTrans, out backTrans);

                    DisplayManager.RimEffect.Parameters["World"].SetValue(backTrans);
                    DisplayManager.RimEffect.Parameters["View"].SetValue(camera.ViewMatrix);
                    DisplayManager.RimEffect.Parameters["ViewI"].SetValue(Matrix.Invert(camera.ViewMatrix));
                    DisplayManager.RimEffect.Parameters["Projection"].SetValue(camera.ProjectionMatrix);
                    // The part of its life the particle has left: 1 when it starts, falling toward
                    // 0 as it ages.
                    lerpValue = (float)(bg.EndTimer.TotalMilliseconds / bg.MoveTimer.TotalMilliseconds);

                    // When Update has not yet restarted a particle, EndTimer can be just below
                    // zero. With MoveTimer 800 ms and EndTimer −10 ms the value is −0.0125 for
                    // that frame.
                    DisplayManager.RimEffect.Parameters["Rim_Start"].SetValue(1.0f - lerpValue);
                    DisplayManager.RimEffect.Parameters["Rim_End"].SetValue(lerpValue);
                    DisplayManager.RimEffect.Parameters["Rim_Multiplier"].SetValue(lerpValue);
                    DisplayManager.RimEffect.Parameters["Alpha"].SetValue(lerpValue);
                    DisplayManager.RimEffect.Parameters["Rim_Color"].SetValue(SwapColor(particleIndex).ToVector4());

                    // The particle's state picks frame 0 of its texture from the "SURP" set.
                    DisplayManager.RimEffect.Parameters["Texture"].SetValue(DisplayManager.TextureData["SURP"].AniTextures[bg.Type][0]);

                    for (int j = 0; j < DisplayManager.RimEffect.CurrentTechnique.Passes.Count; j++)
                    {
                        DisplayManager.RimEffect.CurrentTechnique.Passes[j].Apply();
                    }
                    Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                        PrimitiveType.TriangleList,
                        bg.Quad.Vertices, 0, 4,
                        bg.Quad.Indexes, 0, 2);
                    particleIndex++;
                }
                    );

            }



            // Set the world transform to our draw position and our view / projection transform

            DisplayManager.BasicEffect.View = camera.ViewMatrix;
            DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
            DisplayManager.BasicEffect.World = data.Transform;
            DisplayManager.BasicEffect.Alpha = 1;
            // The shared frame counter is wrapped into this state's frame count: counter 17 with 6
            // frames gives frame 5.
            data.FrameNumber = DisplayManager.Counter.Counter % DisplayManager.TextureData[data.Title].TextureInfo[data.CurrentState][1];

            if (data.SetFacingLocation == SpriteEffects.FlipHorizontally ||
                DisplayManager.GravityMode == GravityMode.Up)
            {
                // Facing left or Up gravity uses the second half of the frames, so frame 5 becomes
                // 11. AniTextures for each state therefore needs twice its frame count of
                // textures.
                data.FrameNumber = data.FrameNumber + DisplayManager.TextureData[data.Title].TextureInfo[data.CurrentState][1];
            }


            DisplayManager.BasicEffect.Texture = DisplayManager.TextureData[data.Title].AniTextures[data.CurrentState][data.FrameNumber];
            for (int i = 0; i < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; i++)
            {
                DisplayManager.BasicEffect.CurrentTechnique.Passes[i].Apply();
            }

            // Draws the sprite quad with the Transform built by SetTransform, so Draw must call
            // SetTransform first.
            Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
            PrimitiveType.TriangleList,
            data.Quad.Vertices, 0, 4,
            data.Quad.Indexes, 0, 2);

            // Drawn after the sprite with the same BasicEffect, so the pieces appear over it.
            if (IsDead)
            {
                Explode(camera, gameTime);
            }
        }

        /// <summary>
        /// The type argument is not used. Only the first call per life acts: the pieces gather 0.1
        /// in front of the hero, jump flags clear, a sound plays and the state becomes Explode.
        /// </summary>
        public void OnKilled(string type)
        {
            if (!data.IsDead)
            {
                rumbleObject.Rumble_Killed(Game1.ControllerMapping["hero"]);
                for (int i = 0; i < BodyParts.Count(); i++)
                {
                    BodyParts[i].Position = new Vector3(data.Position.X, data.Position.Y, data.Position.Z + 0.1f);
                }
                data.IsJumping = false;
                data.IsLongJumping = false;
                data.IsDead = true;
                DisplayManager.AudioSystem.PlaySound("saw");
                SetState(AniState.Explode);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds only when the dirty flag is set. After death ApplyPhysics no longer moves the
        /// hero, so the last matrix stays in use.
        /// </summary>
        private void SetTransform()
        {
            if (m_bUpdateMatrices)
            {
                #region ModelBounds

                // Symmetric in X and Y, so the centre of ModelBounds is Position itself.
                bound1 = new Vector3(
                    -(data.ActualX * 0.35f),
                    -(data.ActualY * 0.43f),
                    0.01f);

                bound2 = new Vector3(
                    (data.ActualX * 0.35f),
                    (data.ActualY * 0.43f),
                    -0.01f);


                #endregion

                #region transformMatrix

                // With the symmetric box the pivot equals Position in X and Y, so AdjustedPoint is
                // zero and the sprite turns about its own centre.
                Center = data.Position;
                RotationPoint = new Vector3(
                    (ModelBounds.Max.X + ModelBounds.Min.X) * 0.5f,
                    (ModelBounds.Max.Y + ModelBounds.Min.Y) * 0.5f,
                    data.Position.Z);
                AdjustedPoint = Center - RotationPoint;
                // Up gravity turns the sprite upside down and mirrors the tilt. With rotateOffset
                // 0.5 the angle is −3.1416 − 0.5 = −3.6416 radians.
                Matrix.CreateRotationZ(
                    DisplayManager.GravityMode == GravityMode.Up ?
                        MathHelper.ToRadians(-180) - rotateOffset : Rotation.Z + rotateOffset,
                        out _tempOriginRotZ);
                AdjustedPoint = Vector3.Transform(AdjustedPoint, _tempOriginRotZ);
                FinalPoint = AdjustedPoint + RotationPoint;
                Matrix.CreateTranslation(ref FinalPoint, out data.Transform);
                // Rotation then translation to FinalPoint, the same order as OrginRotationSet.
                Matrix.Multiply(ref _tempOriginRotZ, ref data.Transform, out data.Transform);
                #endregion

                #region Rectangles

                // 250 / 10.5 ≈ 23.81 units per world unit. At Position (10, 2) the view rectangle
                // starts near X = 71 and Y = −119 and is 340 × 240.
                _rectView.X = Extension.ToInt((data.Position.X - 7) * (250.0f / 10.5f));
                _rectView.Y = Extension.ToInt(-(data.Position.Y + 5 - 2) * (250.0f / 10.5f));
                _rectView.Width = maxViewWidth;
                _rectView.Height = maxViewHeight;

                // At Position (10, 2) the close rectangle starts near X = 214 and Y = −24.
                _rectClose.X = Extension.ToInt((data.Position.X - 1) * (250.0f / 10.5f));
                _rectClose.Y = Extension.ToInt(-(data.Position.Y + 1 - 2) * (250.0f / 10.5f));
                _rectClose.Width = maxCloseWidth;
                _rectClose.Height = maxCloseHeight;

                #endregion

                #region Light Position Update
                // Rectangle is a struct, so the light gets a copy that is refreshed only here.
                HeroLight.Position = data.Position;
                HeroLight.Rect = _rectClose;

                #endregion

                m_bUpdateMatrices = false;
            }
        }
       
        #region CheckCollisions

        /// <summary>
        /// Scratch fields shared by the collision checks. The item parameter of each check hides
        /// the field inside that method.
        /// </summary>
        int item;
        ObjectType CollisionType;
        TextItem goT;
        /// <summary>
        /// Handles pickups. Only items not yet finally dead are tested, and collecting one marks it
        /// finally dead so it counts once.
        /// </summary>
        private void CheckPowerUp(GameTime gameTime, int item)
        {
            #region Whole Coins and Extra Objects...(Access Object)

            if (DisplayManager.PowerUpItems.ContainsKey(item))
            {
                if (!DisplayManager.PowerUpItems[item].IsFinallyDead)
                {
                    CollisionType = DisplayManager.PowerUpItems[item].Type;

                    if (ModelBounds.Intersects(DisplayManager.PowerUpItems[item].ModelBounds))
                    {
                        switch (CollisionType)
                        {
                            case ObjectType.PowerUp:
                                // A PowerUp is collected only when it spins about Y; otherwise
                                // touching it does nothing.
                                if (DisplayManager.PowerUpItems[item].PlatformMoveType == PlatformMoveType.RotateY)
                                {
                                    DisplayManager.AudioSystem.PlaySound("coin");
                                    DisplayManager.PowerUpItems[item].IsFinallyDead = true;
                                    // Bumping MaxID gives the floating text its own id.
                                    SurvivalLevelController.MaxID ++;
                                    // The score added comes from the item's Health, while the
                                    // popup text is a fixed label.
                                    DisplayManager.CurrentSurvivalScore += DisplayManager.PowerUpItems[item].Health.ToInt();
                                    goT = new TextItem();
                                    goT.SetTextItem(DisplayManager.PowerUpItems[item].Position, SurvivalLevelController.MaxID, "200", 0.0f, 0.0f, 0.005f);
                                    DisplayManager.TextItems.AddItem(goT);
                                    rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);
                                }
                                break;
                            case ObjectType.RotateYPoints:
                                DisplayManager.CurrentSurvivalScore += DisplayManager.PowerUpItems[item].Health.ToInt();
                                DisplayManager.AudioSystem.PlaySound("coin");
                                DisplayManager.PowerUpItems[item].IsFinallyDead = true;
                                SurvivalLevelController.MaxID ++;
                                goT = new TextItem();
                                goT.SetTextItem(DisplayManager.PowerUpItems[item].Position, SurvivalLevelController.MaxID, "100", 0.0f, 0.0f, 0.005f);
                                DisplayManager.TextItems.AddItem(goT);
                                rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Handles moving objects. Touching a RotateKill object kills the hero, Wind objects flip
        /// gravity or finish the level, and jump platforms are counted toward moving.
        /// </summary>
        private void CheckMoving(GameTime gameTime, int item)
        {
            if (DisplayManager.MovingGameItems.ContainsKey(item))
            {
                if (!DisplayManager.MovingGameItems[item].IsFinallyDead)
                {

                    if (ModelBounds.Intersects(DisplayManager.MovingGameItems[item].ModelBounds))
                    {
                        CollisionType = DisplayManager.MovingGameItems[item].Type;

                        switch (CollisionType)
                        {
                            case ObjectType.RotateKill:
                                data.Health = 0;
                                data.IsExploding = true;
                                OnKilled("sawed");
                                break;
                            case ObjectType.Wind:
                                // IsChangingGravity blocks further flips and this class never
                                // clears it. Going from Up to Down also clears IsFlipped, while
                                // the other direction leaves it alone.
                                if (!DisplayManager.MovingGameItems[item].Title.StartsWith("FIN") && !SurvivalLevelController.IsChangingGravity)
                                {
                                    SurvivalLevelController.IsChangingGravity = true;
                                    DisplayManager.AudioSystem.PlaySound("changeGravity");
                                    if (DisplayManager.GravityMode == GravityMode.Up)
                                    {
                                        DisplayManager.GravityMode = GravityMode.Down;
                                        SurvivalLevelController.IsFlipped = false;
                                    }
                                    else
                                    {
                                        DisplayManager.GravityMode = GravityMode.Up;
                                    }
                                }
                                else if (DisplayManager.MovingGameItems[item].Title.StartsWith("FIN") && !data.IsComplete)
                                {
                                    // A Wind object whose title starts with "FIN" ends the run:
                                    // 50000 points once, guarded by IsComplete. Setting IsDead and
                                    // IsFinallyDead stops physics and particle updates.
                                    DisplayManager.CurrentSurvivalScore += 50000;
                                    data.IsComplete = true;
                                    data.IsDead = true;
                                    data.TempY = 1f;
                                    data.IsFinallyDead = true;
                                }
                                // Wind never pushes the hero, so the platform logic below is
                                // skipped.
                                return;
                            default:
                                break;
                        }
                        if (Settings.IsAlterHeroPosoitionItem(CollisionType))
                        {
                            depth = Util.GetIntersectionDepth(ModelBounds, DisplayManager.MovingGameItems[item].ModelBounds);
                            if (depth != Vector2.Zero)
                            {
                                // Counts only a top landing: the vertical overlap is the smaller
                                // one, the hero is not flying and its previous bottom was at or
                                // below the platform top.
                                if (Math.Abs(depth.Y) < Math.Abs(depth.X) && !IsFlying && data.PreviousBottom <= DisplayManager.MovingGameItems[item].ModelBounds.Max.Y
                                    && DisplayManager.MovingGameItems[item].PlatformMoveType == PlatformMoveType.Jump)
                                {
                                    // TempX on the platform grows by 0.05 for each frame of
                                    // contact. Once it passes 0.4, after about eight frames, the
                                    // next frame sets MoveState and starts the count again.
                                    if (DisplayManager.MovingGameItems[item].TempX > 0.4f)
                                    {
                                        DisplayManager.MovingGameItems[item].MoveState = true;
                                        DisplayManager.MovingGameItems[item].TempX = 0;
                                    }
                                    else
                                    {
                                        DisplayManager.MovingGameItems[item].TempX += 0.05f;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles static objects: doors, checkpoints, traps and walkable platforms. It kills the
        /// hero on spikes or lava and lifts it onto platforms it lands on.
        /// </summary>
        private void CheckNormal(GameTime gameTime, int item)
        {
            if (DisplayManager.GameItems.ContainsKey(item))
            {
                if (!DisplayManager.GameItems[item].IsFinallyDead && !DisplayManager.GameItems[item].IsDead)
                {
                    CollisionType = DisplayManager.GameItems[item].Type;

                    if (ModelBounds.Intersects(DisplayManager.GameItems[item].ModelBounds))
                    {
                        switch (CollisionType)
                        {
                            case ObjectType.Door:
                                if (DisplayManager.Keys.Count > 0)
                                {
                                    DisplayManager.Keys.RemoveAt(0);
                                    data.IsComplete = true;

                                    // TempX is set from the door model's Min value.
                                    data.TempX = DisplayManager.Models[DisplayManager.GameItems[item].Title].Min;
                                }
                                else
                                {
                                    data.WarningOutput = "You Need a Key to Continue";
                                }
                                // A door returns before the platform push, so the hero is never
                                // pushed out of it. Only one key, the first in the list, is used
                                // per door.
                                return;
                            case ObjectType.CheckPoint:
                                // Saves the position, and the checkpoint is excluded from the push
                                // below.
                                DisplayManager.CheckPoint =DisplayManager.GameItems[item].Position;
                                break;
                            default:
                                break;
                        }

                        if (Settings.IsAlterHeroPosoitionItem(CollisionType) && 
                            CollisionType != ObjectType.CheckPoint)
                        {
                            depth = Util.GetIntersectionDepth(ModelBounds, DisplayManager.GameItems[item].ModelBounds);
                            if (depth != Vector2.Zero)
                            {
                                // Vertical contact. Sideways contact goes to the else branch,
                                // which only checks for side spikes and never pushes in X.
                                if (Math.Abs(depth.Y) < Math.Abs(depth.X) && !IsFlying)
                                {
                                    #region Is on Ground and Can Jump again
                                    // Resets the jump state only when the hero came from above,
                                    // judged by last frame's bottom against the object's top.
                                    if (data.PreviousBottom <= DisplayManager.GameItems[item].ModelBounds.Max.Y)
                                    {
                                        data.IsOnGround = true;
                                        data.IsJumping = false;
                                        data.IsLongJumping = false;
                                        data.JumpTime = TimeSpan.Zero;
                                    }
                                    #endregion

                                    switch (CollisionType)
                                    {
                                        case ObjectType.PlatformSpikes:
                                            // Top contact with spikes or lava kills the hero,
                                            // queues a flash and returns before any push.
                                            if (!_queueFlash)
                                            {
                                                _queueFlash = true;
                                            }
                                            data.Health = 0;
                                            data.IsExploding = true;
                                            OnKilled("impale");

                                            return;
                                        case ObjectType.Lava:
                                        case ObjectType.InvisibleLava:
                                            if (!_queueFlash)
                                            {
                                                _queueFlash = true;
                                            }
                                            data.Health = 0;
                                            data.IsExploding = true;
                                            OnKilled("onfire");
                                            return;
                                        default:
                                            break;
                                    }

                                    // Lifts the hero by the vertical overlap. A depth.Y of 0.05
                                    // moves it up 0.05, or 0.04 when the level is flipped.
                                    if ((Settings.IsWalkablePlatform(CollisionType)
                                        || CollisionType == ObjectType.PlatformSpikes) && !data.IsFlying)
                                    {
                                        Position = new Vector3(data.Position.X,
                                            data.Position.Y + (SurvivalLevelController.IsFlipped ? (depth.Y - MaxJumpTime) : depth.Y),
                                            data.Position.Z);
                                        IsOnGround = true;
                                    }
                                }
                                else
                                {
                                    // A side hit kills only on spikes facing left or right; other
                                    // side contacts are ignored.
                                    if
                                        (

                                        CollisionType == ObjectType.PlatformSpikesRight
                                        || CollisionType == ObjectType.PlatformSpikesLeft
                                        )
                                    {
                                        data.Health = 0;
                                        data.IsExploding = true;
                                        OnKilled("impale");
                                    }
                                }


                            }
                        }

                    }


                }

            }

        }

        #endregion

        #region Update / Draw
        #region Update Variables


        #endregion
        /// <summary>
        /// Particles and physics advance only while the hero lives, the level is still running and
        /// the intro has played. The rumble update, death and hit timers and the clearing of the
        /// jump flags run every frame.
        /// </summary>
        public void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            if (!data.IsFinallyDead && !data.IsDead && !DisplayManager.IsLevelComplete && SurvivalLevelController.HasIntroPlayed)
            {
            for (int i = 0; i < BackgroundDisplayPositions.Count(); i++)
            {
           
                // A particle runs while its EndTimer is zero or more, and restarts on the first
                // frame it goes negative.
                if (BackgroundDisplayPositions[i].EndTimer >= TimeSpan.Zero)
                {
                    BackgroundDisplayPositions[i].CurrentTimer = BackgroundDisplayPositions[i].CurrentTimer + gameTime.ElapsedGameTime;
                    BackgroundDisplayPositions[i].EndTimer = BackgroundDisplayPositions[i].EndTimer - gameTime.ElapsedGameTime;


                    // calculate the lerp value using the new position and when the move is going to finish
                    float lerpVal = (float)(BackgroundDisplayPositions[i].CurrentTimer.TotalMilliseconds / BackgroundDisplayPositions[i].MoveTimer.TotalMilliseconds);

                    // lerp the scale so that the scale becomes bigger to the end position of the particle
                    BackgroundDisplayPositions[i].Scale = BackgroundDisplayPositions[i].Scale + lerpVal;

                    // Each particle turns 0.05 per frame in its own direction. The wrap to 0
                    // happens only above 2, so a particle turning the other way keeps decreasing.
                    BackgroundDisplayPositions[i].Rotation = (BackgroundDisplayPositions[i].RotationIncrement ? 
                        BackgroundDisplayPositions[i].Rotation + 0.05f : BackgroundDisplayPositions[i].Rotation - 0.05f);

                    if (BackgroundDisplayPositions[i].Rotation > 2)
                    {
                        BackgroundDisplayPositions[i].Rotation = 0;
                    }

                    // lerp the menu position
                    BackgroundDisplayPositions[i].CurrentPosition = Vector2.Lerp(
                        BackgroundDisplayPositions[i].StartPosition,
                        BackgroundDisplayPositions[i].EndPosition, lerpVal);
                }
                else
                {
                    // The restart point is 0.2 left of and below the hero's current position.
                    BackgroundDisplayPositions[i].Reset(new Vector2(Position.X - 0.2f, Position.Y - 0.2f));
                }
            }

                // Runs after the particles, so they move with last frame's hero position.
                ApplyPhysics(gameTime);
            }

            rumbleObject.Update(gameTime.ElapsedGameTime, Game1.ControllerMapping["hero"]);



            if (data.IsDead)
            {
                data.DeadCounter += gameTime.ElapsedGameTime;
            }
            if (data.IsHit)
            {
                data.HitCounter += gameTime.ElapsedGameTime;
            }
            // After the dead time limit the reset is queued and the pieces are refilled to ten
            // seconds, so the explosion can play again next time.
            if (data.DeadCounter >= Settings.DeadTimeLimit)
            {
                data.SetQueueReset(true);
                data.DeadCounter = TimeSpan.Zero;
                for (int i = 0; i < BodyParts.Count; i++)
                {
                    BodyParts[i].EndCounter = TimeSpan.FromSeconds(10);
                }
            }

            if (data.HitCounter >= Settings.HitTimerLimit)
            {
                data.HitCounter = TimeSpan.Zero;
                data.IsHit = false;
            }

            // Cleared every frame, so whatever sets a jump must do it again before the next Update
            // for DoJump to see it.
            IsJumping = false;
            IsLongJumping = false;
        }


        public void Draw(GameTime gameTime, Camera camera)
        {
            // Must come before DrawQuad so the sprite, rectangles and light use this frame's
            // position.
            SetTransform();

            DrawQuad(gameTime, camera);

        }
        #endregion
    }
}
