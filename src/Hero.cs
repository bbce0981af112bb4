using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using MysticMayhem.Input;
using MysticMayhem.ObjectDataStorage;

namespace MysticMayhem
{
    //Our Player Class
    public class Hero
    {
        //Controls the associated movement
        private const float MoveAcceleration = 1520f;
        private const float MaxMoveSpeed = 250f;
        private const float GroundDragFactor = 0.068f;
        private const float AirDragFactor = 0.075f;

        //These are the two factors related to jumping (jump strength and gravity which will be used to represent a real wolrd like jump)
        private const float JumpLaunchVelocity = 1.8f;
        private const float GravityAcceleration = -13.5f;
        private const float JumpControlPower = 0.01f;

        //Related to turning the light on based on hero position
        private const int maxViewHeight = 160;
        private const int maxViewWidth = 255;
        private const int maxCloseHeight = 42;
        private const int maxCloseWidth = 42;

        //The following codes will beused to hold positions, dimensions and the quad related to the players UV texture maps
        private Vector2 m_mapLocation;

        public Vector2 MapLocation
        {
            get { return this.m_mapLocation; }
            set { this.m_mapLocation = value; }
        }

        //powerburst
        public Collection<int> PowerBurst { get; set; }

        //Rumbler Object
        private Rumble rumbleObject = new Rumble();

        //Provides a reference pointer to the internal data storage class
        private InternalData data;
        public InternalData Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        //Movement force requested by the input
        public Vector3 Movement;

        //related to hero killiness
        public bool IsFinallyDead
        {
            get { return this.data.IsFinallyDead; }
            set { this.data.IsFinallyDead = value; }
        }

        //queue reset
        public bool QueueReset
        {
            get { return this.data.QueueReset; }
            set { this.data.QueueReset = value; }
        }

        //is jumping
        public bool IsJumping
        {
            get { return this.data.IsJumping; }
            set { this.data.IsJumping = value; }
        }

        //level complete
        public bool IsComplete
        {
            get { return this.data.IsComplete; }
            set { this.data.IsComplete = value; }
        }

        //is hit
        public bool IsHit
        {
            get { return this.data.IsHit; }
            set { this.data.IsHit = value; }
        }

        //is long jumping
        public bool IsLongJumping
        {
            get { return this.data.IsLongJumping; }
            set { this.data.IsLongJumping = value; }
        }

        //hero dead
        public bool IsDead
        {
            get { return this.data.IsDead; }
            set { this.data.IsDead = value; }
        }

        //move direction
        public bool MoveState
        {
            get { return this.data.MoveState; }
            set { this.data.MoveState = value; }
        }

        //is flying
        public bool IsFlying
        {
            get { return this.data.IsFlying; }
            set { this.data.IsFlying = value; }
        }

        //On ground collision
        public bool IsOnGround
        {
            get { return this.data.IsOnGround; }
            set { this.data.IsOnGround = value; }
        }

        //visibility
        public bool IsVisible
        {
            get { return this.data.IsVisible; }
            set { this.data.IsVisible = value; }
        }

        //Is special attack
        public bool IsQueueSpecialMove
        {
            get { return this.data.IsQueueSpecialMove; }
            set { this.data.IsQueueSpecialMove = value; }
        }

        //is shooting
        public bool IsShooting
        {
            get { return this.data.IsShooting; }
            set { this.data.IsShooting = value; }
        }

        //is on ledder
        public bool IsOnLadder
        {
            get { return this.data.IsOnLadder; }
            set { this.data.IsOnLadder = value; }
        }

        //Output debug warning string for the hud related to key detection
        public string WarningOutput
        {
            get { return this.data.WarningOutput; }
            set { this.data.WarningOutput = value; }
        }

        //Health related to hits and explosions
        public float Health
        {
            get { return this.data.Health; }
            set { this.data.Health = value; }
        }

        //Temporary internal storage, related to calculation stuff
        public float TempX
        {
            get { return this.data.TempX; }
            set { this.data.TempX = value; }
        }

        //Temporary internal storage, related to calculation stuff
        public float TempY
        {
            get { return this.data.TempY; }
            set { this.data.TempY = value; }
        }

        // Fixed speed when a user is walking
        public float Speed
        {
            get { return this.data.Speed; }
            set { this.data.Speed = value; }
        }

        //ID Key
        public int ID
        {
            get { return this.data.ID; }
            set { this.data.ID = value; }
        }

        //Velocity in X,Y,Z reference
        public Vector3 Velocity
        {
            get { return this.data.Velocity; }
            set { this.data.Velocity = value; }
        }

        //Hero's light level
        public Light HeroLight;

        //The following public object will be used to organize the body parts of the arms foot head etc

        private AniState[] _states;

        private List<BodyParts> BodyParts;

        //Reset Counter
        public System.TimeSpan RiseTimer;
        public System.TimeSpan RiseCounterFinish;

        //Related to the compass being on
        public bool isCompassShown { get; set; }

        //Mission statements
        public MissionData MissionDataItems;

        //Queue redraw matrix item
        private bool _queueFlash = false;

        public bool QueueFlash
        {
            get { return this._queueFlash; }
            set { this._queueFlash = value; }
        }

        //Update Transform
        private bool m_bUpdateMatrices = false;

        //Jump timer
        public System.TimeSpan JumpTime
        {
            get { return this.data.JumpTime; }
            set { this.data.JumpTime = value; }
        }
        private float MaxJumpTime = 0.02f;

        #region Code for Management and Order of the data for display and output

        /// <summary>
        /// Holds the hero's model transform.
        /// </summary>
        public Matrix Transform
        {
            get
            {
                return data.Transform;
            }
            set
            {
                data.Transform = value;
            }
        }

        /// <summary>
        /// indicates if the model is facing right or left
        /// </summary>
        public SpriteEffects SetFacingLocation
        {
            get
            {
                return this.data.SetFacingLocation;
            }
            set
            {
                data.SetFacingLocation = value;
            }
        }

        #endregion

        #region Maintains the players position based upon Movement, Velocity and physics on the Screen

        //maximum low point a hero can fall
        public Vector3 FallPoint { get; set; }

        #endregion

        #region Gravity Related Gets and Sets

        /// <summary>
        /// Hero's Position
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return this.data.Position;
            }
            set
            {
                data.Position = value;
                m_bUpdateMatrices = true;
            }
        }

        /// <summary>
        /// Hero's Rotation
        /// </summary>
        public Vector3 Rotation
        {
            get
            {
                return this.data.Rotation;
            }
            set
            {
                data.Rotation = value;
                m_bUpdateMatrices = true;
            }
        }

        #endregion

        #region Reset Hero

        //Used where we need to reset the players model state from within the level class, such as on death or dual new level. This will assist in making it easier to move code from one location to specific objects.
        public void ResetPlayer()
        {
            // Marks the hero as landed so a dust puff does not start from a reset.
            _hasLanded = true;
            _isLand = false;
            this.DustTimer = TimeSpan.Zero;
            this.IdleTimer = TimeSpan.Zero;

            this.IsOnGround = true;
            this.IsFlying = false;

            IsHit = false;
            IsJumping = false;
            data.IsOnLadder = false;
            IsQueueSpecialMove = false;
            IsShooting = false;
            IsVisible = true;

        }

        /// <summary>
        /// Unlike ResetPlayer, this also clears rotation, movement and velocity and restores 100
        /// health. It does not change visibility.
        /// </summary>
        public void ResetPlayerType2()
        {
            _hasLanded = true;
            _isLand = false;
            this.DustTimer = TimeSpan.Zero;
            this.IdleTimer = TimeSpan.Zero;

            this.IsOnGround = true;
            this.IsFlying = false;

            IsHit = false;
            IsJumping = false;
            IsOnLadder = false;
            IsQueueSpecialMove = false;
            IsShooting = false;
            Rotation = Vector3.Zero;
            Health = 100f;
            Movement = Vector3.Zero;
            data.Velocity = Vector3.Zero;

        }
        #endregion

        #region method for completing a level

        public void SetComplete(bool isComplete)
        {
            this.data.IsComplete = isComplete;

        }

        #endregion

        #region method for setting hero is on ledder

        public void SetIsOnLadder(bool isOnLadder)
        {
            data.IsOnLadder = isOnLadder;
        }

        #endregion

        /// <summary>
        /// isOffLadder
        /// </summary>
        public bool IsOffLadder { get; set; }

        public bool isJumpReleased { get; set; }

        public System.TimeSpan FallTimer { get; set; }




        #region Dispose model when no longer needed

        private bool disposed = false;

        /// <summary>
        /// Resets the data values. The object itself is not released and stays usable after
        /// Initialize.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                Dispose(true);
            }


            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    //Reset data values
                    data.MaxFrameCount = 10;
                    data.ID = 0;
                    Position = Vector3.Zero;
                    data.StartPosition = Vector3.Zero;
                    data.ActualX = 0;
                    data.ActualY = 0;
                    data.JumpTime = TimeSpan.Zero;
                    data.FrameNumber = 0;

                    //Set the health back to zero
                    data.Health = 0;

                    //related to display rendering
                    data.DisplayPositionY = 0;
                    data.DisplayPositionOverride = 0;
                }

                // If disposing is false it means the call comes from the finalizer
                // It's not necessary to dispose unmanaged resources here
            }

        }


        #endregion



        #region Matrix Related

        #region Bounding Box Collisions

        /// <summary>
        /// Gets the hero's model Bounding Box, will be used for collision detection
        /// </summary>
        public BoundingBox FallModelBounds
        {
            // The same box as ModelBounds, placed at the recorded landing point and used to
            // position the dust.
            get
            {
                _fallModelBounds.Min = Vector3.Add(FallPoint, bound1);
                _fallModelBounds.Max = Vector3.Add(FallPoint, bound2);
                return _fallModelBounds;
            }
        }


        /// <summary>
        /// Gets the hero's model Bounding Box, will be used for collision detection
        /// </summary>
        public BoundingBox ModelBounds
        {
            get
            {
                _modelBounds.Min = Vector3.Add(Position, bound1);
                _modelBounds.Max = Vector3.Add(Position, bound2);
                return _modelBounds;
            }
        }

        /// <summary>
        /// Gets a rectangle around the hero based upon the x,y,z positions and rotations
        /// </summary>
        public Rectangle RectClose { get { return this._rectClose; } }

        public Rectangle RectSuperClose { get { return this._rectLightClose; } }

        /// <summary>
        /// Gets a rectangle around the hero based upon the x,y,z positions and rotations, this is the partial view
        /// </summary>
        public Rectangle RectView { get { return this._rectView; } }

        #endregion

        #endregion

        #region Various Matrix Declarations

        //These rectangles will contain the bounding area around a hero
            private Rectangle _rectClose;
            private Rectangle _rectLightClose;
            private Rectangle _rectView;

        //temporarily containing values of the rotated matrix's 
        private Matrix _tempRoatationY;

        //temporary variable which assists in rotating the hero model
        private Matrix _handMatrixTemp;

        //temporary variable which assists in scaling the hero model
        private Matrix _handScaleMatrixTemp;

        //final version of the hand matrix
        private Matrix _handTransform;

        //Temporary vector for displaying the hands
        private Vector3 _tempLoc;

        #endregion

        #region Constructor

        /// <summary>
        /// create a Hero object
        /// </summary>
        public Hero()
        {

        }

        private bool _hasLanded;

        //Initibalizes the class
        public void Initialize()
        {
            fallCounter = 0;
            _hasLanded = true;
            this.DustTimer = TimeSpan.Zero;
            _isLand = false;

            m_bUpdateMatrices = true;

            _rectClose = new Rectangle(1, 1, 1, 1);
            _rectView = new Rectangle(1, 1, 1, 1);
            _modelBounds = new BoundingBox();
            this.TextureNameBodyParts = DisplayManager.TextureData["bodyParts"].Texture;
            this._isHighlight = false;
            displayColor = Color.White;
            //Initialize Rumble
            this.rumbleObject = new Rumble();

            //Initialize Movement
            this.Movement = Vector3.Zero;

            this.disposed = false;

            //flash screen white
            this._queueFlash = false;

            //Particle explode body parts
            _states = new AniState[] { AniState.star2, 
                                       AniState.star3, 
                                       AniState.star2, 
                                       AniState.star3, 
                                       AniState.star2, 
                                       AniState.star3 
                                     };

            //Set Temporary Data
            BodyParts = new List<BodyParts>();

            //interior door for treasure rooms
            doorCount = 0;
            ladderCount = 0;

            //Hero was rising
            RiseTimer = TimeSpan.Zero;
            RiseCounterFinish = TimeSpan.FromMilliseconds(100);

            //Initialize and setup graphic related code
            if (!string.IsNullOrEmpty(data.Title))
            {
                //Setup the reload timer and flags
                data.IsShooting = false;
                data.ShootTimer = TimeSpan.Zero;

                //Hero's Hand set
                float handX = DisplayManager.TextureData["bodyParts"].Dimensions.X * JumpControlPower;
                float handY = DisplayManager.TextureData["bodyParts"].Dimensions.Y * JumpControlPower;

                //Take the models texture dimensions and use its width divided by 2 and height divided by 2 which is the default texture map dimensions, there could be a size different based upon character and states based on animation
                this.PowerBurst = new Collection<int>();
                // This reads ModelBounds before bound1 and bound2 are set below. That starting
                // bottom is Position plus whatever bounds were there before.
                data.PreviousBottom = this.ModelBounds.Min.Y;
                // JumpControlPower (0.01) doubles as the pixel-to-world scale. A 64 px texture
                // becomes a 0.64 unit quad.
                data.ActualX = DisplayManager.TextureData[data.Title].Dimensions.X * JumpControlPower;
                data.ActualY = DisplayManager.TextureData[data.Title].Dimensions.Y * JumpControlPower;



                //Quad Initialize
                data.Quad = new Quad();
                data.Quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, data.ActualX, data.ActualY);

                //Initialize for player hand
                data.QuadHand = new Quad();
                data.QuadHand.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, handX, handY);

                //Set default change direction to none so the picture isn't rotated
                data.SetFacingLocation = SpriteEffects.None;

                //Set false and for later reset of game
                data.IsDead = false;
                data.QueueReset = false;

                #region Paritcle Explode Initialize

                foreach (AniState state in _states)
                {
                    Quad objQuad = new Quad();
                    objQuad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, handX, handY);

                    BodyParts.Add(new BodyParts
                    {
                        Quad = objQuad,
                        Name = state,
                        Position = Vector3.Zero,
                        Rotation = new Vector3(0, 0, Misc.Util.random.Next((int)MathHelper.ToRadians(0), (int)MathHelper.ToRadians(360))),
                        EndCounter = TimeSpan.FromSeconds(5),
                        Scale = Vector3.One
                    });
                }
                #endregion

                // The box is 70% of the sprite's width and runs from half its height below
                // Position to 5% above. Example: ActualX 0.64, ActualY 0.64 gives X ±0.224 and Y
                // from -0.32 to +0.032.
                bound1 = new Vector3(-(data.ActualX * 0.35f), -(data.ActualY * 0.5f), 0.01f);
                bound2 = new Vector3(data.ActualX * 0.35f, data.ActualY * 0.05f, -0.01f);

                //Object which contains the drawn out yellow quad when hero is on the bottom of the board
                data.QuadHighlight = new Quad();
                data.QuadHighlight.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, (data.ActualX - 0.01f), data.ActualY);

                //Object which will help generate when a hero has been restored
                data.QuadSpawn = new Quad();
                data.QuadSpawn.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, 0.64f, 0.64f);

                //Create light for character with close radius
                HeroLight = new Light()
                {
                    Color = new Vector4(0.5f, 0.5f, 1, 1),
                    HasMoved = true,
                    Id = data.ID,
                    LightType = LightType.Hero,
                    Radius = 4f,
                    Rect = _rectClose,
                    Type = GroupType.Normal
                };

                //Set the transform matricies
                SetTransform();

                //It is level 1 so the compass, which displays progress and direction, pops up once the mission text is read
                if (LevelController.Level == 1)
                {
                    isCompassShown = false;

                    MissionDataItems = new MysticMayhem.ObjectDataStorage.MissionData();
                    MissionDataItems.DisplayText = new string[] { "KING:", "HEY!", "Please save my daughter, Princess Parsley,",
                            "from the evil sorcerer Malwarp the Warlock.", "KING:", "The Staff of Wisdom has chosen you. It has granted",
                            "you the power to fight back against Malwarp's army", "of minions.", "KING:", "Here, take this magical compass to help you",
                            "find keys and doorways on your journey to ", "reach the top of the mountain.", "KING:", "Please, please, save my daughter...",
                            "the future of the island...", "DEPENDS ON YOU!"};

                    MissionDataItems.IsViewed = false;
                    MissionDataItems.DisplayPosition = 0;
                }
                else
                {
                    //show compass
                    isCompassShown = true;

                    //Mission Statement
                    MissionDataItems = new MysticMayhem.ObjectDataStorage.MissionData();
                    MissionDataItems.DisplayText = new string[] { };
                    MissionDataItems.IsViewed = true;
                    MissionDataItems.DisplayPosition = 0;
                }

            }//Initialize Model

            //Setup various counters
            MaxInputTime = 1f;

        }//Initialize()

        /// <summary>
        /// Used when a level is completed and need to re-intialize the hero
        /// Based on the prior heros character 
        /// </summary>
        /// <param name="position"></param>
        /// <param name="id"></param>
        /// <param name="modelName"></param>
        public void HeroInit(Vector3 position, int id, string modelName)
        {
            data = new InternalData();
            data.InitializeData();

            // The Position setter flags the matrices, so Initialize's SetTransform builds them.
            Position = data.StartPosition = position;
            data.Rotation = Vector3.Zero;
            data.IsVisible = true;
            data.ID = id;
            data.Title = modelName;
            data.Type = DisplayManager.Models[data.Title].Type;


            data.IsJumping = false;
            data.IsLongJumping = false;

            Initialize();
            SetState(AniState.Idle);

        }//Init

        #endregion

        private float strength;

        #region DoJump
        /// <summary>
        /// Called when the player has jumped.
        /// </summary>
        /// <param name="velocityY"></param>
        /// <returns></returns>
        /// //This code is for physics, and is related to how hard you can jump the hero
        private float DoJump(float velocityY, GameTime gameTime)
        {

            if (data.IsJumping || data.IsLongJumping)
            {
                // If this is the first frame that the player has tried to jump, 
                // they are allowed to jump, but they started in the air, so
                // figure out how long they've been jumping.
                if (!data.WasJumping && IsOnGround || data.JumpTime.Seconds <= MaxJumpTime)
                {
                    data.JumpTime += gameTime.ElapsedGameTime;
                }

                //Return to ground,p pressed a short period of time 
                if (data.JumpTime.TotalSeconds <= MaxJumpTime)
                {
                    //figure out the jumping strength (low or high)
                    strength = 1f;
                    if (data.IsLongJumping)
                        strength = 8.5f; //similar to the long jump height of mario

                    // JumpTime.Seconds is 0 here, so the Pow term is 0 and the factor is 1. The
                    // launch is therefore 1.8 for a short jump and 1.8 * 8.5 = 15.3 for a long
                    // jump.
                    velocityY = JumpLaunchVelocity * strength * (1.0f - (float)Math.Pow(data.JumpTime.Seconds / MaxJumpTime, 0.01f));
                }
                else
                {
                    //player has riched the peak of the jump, reset the jump timer
                    data.JumpTime = TimeSpan.Zero;
                }

            }
            else
            {
                data.JumpTime = TimeSpan.Zero;
            }

            // Only IsJumping is recorded here, not IsLongJumping. A long jump on its own leaves
            // WasJumping false for the next frame.
            data.WasJumping = data.IsJumping;
            return velocityY;
        }

        #endregion //private void DoJump(float velocityY)

        #region apply physics flying, jumping, ladder & movement

        public float MaxFallSpeed = 4f;

        /// <summary>
        /// Runs once per frame from Update, and again from OnHit. The order matters: horizontal
        /// force, then vertical rules, then drag and clamp, then moving the position, then
        /// resolving collisions. Collisions run last so they correct the position this frame just
        /// produced.
        /// </summary>
        public void ApplyPhysics(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Saved before moving so the end of this method can tell whether the hero actually
            // moved this frame.
            data.PreviousPosition = Position;

            //the code snippet says:
            //if the player moves in one direction then velocity is equal to the starting velocity time frames + movebacceleration * elapsed
            //whcih mean make small time delays per frame at move a sped at movAccel.  Remember this is used to mimize shakes and to control balance
            //Based upon a right and left arrow key we applpy a force of movement, otherwise if we don't have a state set to none then zero out the value
            data.Velocity.X += Movement.X * MoveAcceleration * elapsed;


            //Added Flying effect, to power bursts
            if (IsFlying)
            {
                // Flying fixes the upward speed at 1 and skips gravity, the ladder rules and
                // DoJump for this frame.
                data.Velocity.Y = 1f;
            }
            else
            {
                //Added Ladder Behavior
                if (IsOnLadder && Movement.Y == 1f && !IsOffLadder)
                    data.Velocity.Y = 0.7f;
                else if (IsOnLadder && Movement.Y == -1f && !IsOffLadder)
                    data.Velocity.Y = -0.9f;
                else if (IsOnLadder && Movement.Y == 0f && !IsOffLadder)
                    data.Velocity.Y = 0f;
                //This manages the jumping cofiguration where the player has to let go else jump back down, similar to pressing and holding the a button
                else if (MissionLoc == -1)
                {
                    // Gravity applies once A is released, or once it has been held longer than ten
                    // times the button-smash limit. So holding A only lifts the hero for a limited
                    // time.
                    if (InputSettings.keyDownState[MysticMayhem.Input.ButtonMap.A] == ButtonState.Released ||
                        (InputSettings.keyDownState[MysticMayhem.Input.ButtonMap.A] == ButtonState.Pressed &&
                        InputSettings.TimerKeyPressMapping[MysticMayhem.Input.ButtonMap.A].TotalMilliseconds >= InputSettings._buttonSmashTimeLimit.TotalMilliseconds * 10))
                    {
                        isJumpReleased = true;
                        // Per frame at 60 fps this adds -13.5/60 ≈ -0.225. The speed is kept
                        // within ±4 (MaxFallSpeed) in both directions.
                        data.Velocity.Y = MathHelper.Clamp(data.Velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);
                    }
                    else if (isJumpReleased == false)
                        data.Velocity.Y = MathHelper.Clamp(data.Velocity.Y + -GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);
                }



                //Apply pseudo-gravity as long as the player is not currently on the ground and long with ladder check
                if (!IsFlying && !IsOnLadder)
                    data.Velocity.Y = DoJump(data.Velocity.Y, gameTime);
            }

            //Queue fatal fall
            if (data.Velocity.Y < -1f)
            {
                this.FallTimer += gameTime.ElapsedGameTime;
            }
            else this.FallTimer = TimeSpan.Zero;


            //When the player is on the ground, apply friction, this will cause faster or slower stop times, settings based upon 
            //the test before in a blank board.  Tested low value and high value
            if (IsOnGround)
            {
                // Landing re-arms the held-A lift for the next jump.
                isJumpReleased = false;
                //Will return the players speed back to the object, giving a slower on ground moves = GroundDragFactor
                data.Velocity.X *= GroundDragFactor;
            }
            else
            {
                //Will return the players speed back to the object, giving a slower in air moves = AirDragFactor
                data.Velocity.X *= AirDragFactor;
            }

            //Sets the maximum speed to pull max speed, or set max speed
            data.Velocity.X = MathHelper.Clamp(data.Velocity.X, -MaxMoveSpeed, MaxMoveSpeed);


            //Adds the elased game time of velocity to a variable
            Position += data.Velocity * elapsed;

            //Check for Collisions
            HandleCollisions(gameTime);


            //If no movement, set velocity to zero to minimize hero jitter
            if (Position.X == data.PreviousPosition.X) data.Velocity.X = 0;
            if (Position.Y == data.PreviousPosition.Y) data.Velocity.Y = 0;

        }//ApplyPhysics

        #endregion

        #region Collisions (Objects)

        /// <summary>
        /// Estimates how far two boxes overlap on X and Y, ignoring Z. It returns (0, 0) when they
        /// don't overlap. Otherwise the sign of each component says which way to push box A out of
        /// box B. Callers resolve along the axis with the smaller absolute depth.
        /// </summary>
        private Vector2 GetIntersectionDepth(BoundingBox rectA, BoundingBox rectB)
        {
            float halfWidthA = (rectA.Max.X - rectA.Min.X) * 0.5f;
            float halfHeightA = (rectA.Max.Y - rectA.Min.Y) * 0.5f;

            float halfWidthB = (rectB.Max.X - rectB.Min.X) * 0.5f;
            float halfHeightB = (rectB.Max.Y - rectB.Min.Y) * 0.5f;

            // Use the max corners as reference points.
            Vector3 centerA = rectA.Max;
            Vector3 centerB = rectB.Max;

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceX = centerA.X - centerB.X;
            float distanceY = centerA.Y - centerB.Y;
            float minDistanceX = halfWidthA + halfWidthB;
            float minDistanceY = halfHeightA + halfHeightB;

            // If we are not intersecting at all, return (0, 0).
            if (Math.Abs(distanceX) >= minDistanceX || Math.Abs(distanceY) >= minDistanceY)
                return Vector2.Zero;

            // Calculate and return intersection depths.
            float depthX = distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
            float depthY = distanceY > 0 ? minDistanceY - distanceY : -minDistanceY - distanceY;
            return new Vector2(depthX, depthY);
        }


        /// <summary>
        /// This event is triggered when a power is collided with.
        /// Player either receives power or points.
        /// So we assess the powerup and call various events
        /// </summary>
        /// <param name="data">Reference to the environment data being manipulated</param>
        private void CheckPowerUp(GameTime gameTime, int item)
        {
            ObjectType theType;

            if (DisplayManager.PowerUpItems.ContainsKey(item))
            {
                theType = CollisionType = DisplayManager.PowerUpItems[item].Type;

                //Display the object if the counter hasn't elapsed
                if (!DisplayManager.PowerUpItems[item].IsFinallyDead)
                {
                    //if it intersects we add to the score
                    if (this.ModelBounds.Intersects(DisplayManager.PowerUpItems[item].ModelBounds))
                    {
                        switch (theType)
                        {
                            //Heart Icons
                            case ObjectType.PowerUp:
                                switch (DisplayManager.PowerUpItems[item].PlatformMoveType)
                                {
                                    case PlatformMoveType.Heart:
                                        // A heart adds 10 health with no upper cap here, although
                                        // its text says "+1 Health".
                                        data.Health += 10f;
                                        DisplayManager.AudioSystem.PlaySound("heartPickup");

                                        DisplayManager.PowerUpItems[item].IsFinallyDead = true;
                                        LevelController.MaxID++;

                                        this.goT = new TextItem();
                                        goT.SetTextItem(DisplayManager.PowerUpItems[item].Position, LevelController.MaxID, "+1 Health", 0f, 0f, 0.005f);

                                        DisplayManager.TextItems.AddItem(goT);

                                        rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);
                                        break;
                                    //Add normal score
                                    case PlatformMoveType.RotateY:
                                        DisplayManager.AudioSystem.PlaySound("coin");

                                        DisplayManager.PowerUpItems[item].IsFinallyDead = true;
                                        LevelController.MaxID++;

                                        // The coin's score comes from the item's Health value. The
                                        // "200" shown is fixed text and may differ from the amount
                                        // added.
                                        DisplayManager.LevelScore += Misc.Extension.ToInt(DisplayManager.PowerUpItems[item].Health);

                                        goT = new TextItem();
                                        goT.SetTextItem(DisplayManager.PowerUpItems[item].Position, LevelController.MaxID, "200", 0f, 0f, 0.005f);

                                        DisplayManager.TextItems.AddItem(goT);

                                        rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);
                                        break;
                                }
                                break;

                            //Add key
                            case ObjectType.RotateYKey:
                                // The key list stores the pickup's id.
                                DisplayManager.Keys.Add(item);
                                DisplayManager.AudioSystem.PlaySound("coin");

                                DisplayManager.PowerUpItems[item].IsFinallyDead = true;
                                LevelController.MaxID++;

                                goT = new TextItem();
                                goT.SetTextItem(DisplayManager.PowerUpItems[item].Position, LevelController.MaxID, "KEY FOUND", 0f, 0f, 0.005f);

                                DisplayManager.TextItems.AddItem(goT);

                                rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);
                                break;

                            //Add normal score
                            case ObjectType.RotateYPoints:
                                DisplayManager.LevelScore += Misc.Extension.ToInt(DisplayManager.PowerUpItems[item].Health);
                                DisplayManager.AudioSystem.PlaySound("coin");

                                DisplayManager.PowerUpItems[item].IsFinallyDead = true;
                                LevelController.MaxID++;

                                goT = new TextItem();
                                goT.SetTextItem(DisplayManager.PowerUpItems[item].Position, LevelController.MaxID, "100", 0f, 0f, 0.005f);

                                DisplayManager.TextItems.AddItem(goT);

                                rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);
                                break;
                        }

                    }//if
                }
            }//if

        }//CheckPowerUp()

        /// <summary>
        /// This function manages a moving platforms collision
        /// </summary>
        /// <param name="data">Reference to the environment data being manipulated</param>
        private void CheckMoving(GameTime gameTime, int item)
        {
            if (DisplayManager.MovingGameItems.ContainsKey(item))
            {
                //See if the object's alive
                if ((!DisplayManager.MovingGameItems[item].IsFinallyDead) && (!DisplayManager.MovingGameItems[item].IsFinallyDead))
                {
                    //If it intersects then we need to handle collisionss
                    if (this.ModelBounds.Intersects(DisplayManager.MovingGameItems[item].ModelBounds))
                    {
                        //reset the flying flag
                        data.IsFlying = false;

                        //Cache the type
                        this.CollisionType = DisplayManager.MovingGameItems[item].Type;

                        switch (CollisionType)
                        {
                            // Wind sets flying and returns before the overlap is resolved, so the
                            // hero passes through the wind volume.
                            case ObjectType.Wind:
                                data.IsFlying = true;
                                if (!data.IsFlying)
                                    isCollidingWind = true;
                                return;

                            case ObjectType.RotateKill:
                                //Particle explosion queued
                                data.Health = 0f;
                                data.IsExploding = true;
                                this.OnKilled();
                                break;

                            //When crossing an active lava ball
                            case ObjectType.MoveableLavaBall:
                                if (!data.IsHit)
                                {
                                    data.Health -= DisplayManager.Models[DisplayManager.MovingGameItems[item].Title].HitPoints;
                                    data.IsHit = true;
                                    this.OnHit(gameTime);
                                    if (data.Health <= 0)
                                        this.OnKilled();
                                }
                                // This return skips the push-out below, so a lava ball never acts
                                // as solid ground.
                                return;


                            //Added Events to test object performance

                            //spin to set an object to kill if it rotates under the pendulum
                            case ObjectType.RotatePendKill:

                                // The pendulum only hurts while its X rotation is between -60
                                // degrees and about 0.6 degrees, which is near the bottom of its
                                // swing. Outside that range the overlap does nothing.
                                if ((DisplayManager.MovingGameItems[item].Rotation.X > MathHelper.ToRadians(-60)) &&
                                    (DisplayManager.MovingGameItems[item].Rotation.X < MathHelper.ToRadians(0.6f)))
                                {
                                    //Particle explosion queued
                                    if (((!data.IsHit)))
                                    {
                                        data.Health -= 20f;
                                        data.IsHit = true;

                                        this.OnHit(gameTime);

                                        if (data.Health <= 0)
                                        {
                                            data.IsExploding = true;
                                            this.OnKilled();
                                        }
                                    }
                                }

                                break;

                        }//switch

                        //If the object is walking, flying, or on a moving  etc cube
                        if ((Settings.IsAlterHeroPosoitionItem(CollisionType)) && (DisplayManager.MovingGameItems[item].IsVisible))
                        {
                            #region detect doors

                            if (CollisionType.Equals(ObjectType.Ladder))
                                ladderCount++;

                            if (CollisionType.Equals(ObjectType.Door))
                                doorCount++;

                            #endregion

                            //Check for intersection
                            depth = GetIntersectionDepth(this.bounds, DisplayManager.MovingGameItems[item].ModelBounds);


                            //The smallest intersection headed in the direction of the cube & when player is not flying
                            if (depth != Vector2.Zero && (Math.Abs(depth.Y) < Math.Abs(depth.X) && IsFlying.Equals(false)))
                            {
                                //Check To see if the object is rotating
                                if (CollisionType == ObjectType.Rotate && data.CurrentState == AniState.Idle && DisplayManager.Models[DisplayManager.MovingGameItems[item].Title].PlatformMoveType == PlatformMoveType.RotateY)
                                    Rotation = new Vector3(data.Rotation.X, this.Rotation.Y + DisplayManager.Models[DisplayManager.MovingGameItems[item].Title].Speed, data.Rotation.Z);

                                //If the bottom of the player is equal to or greater than the max bounds of the cube
                                if (data.PreviousBottom <= DisplayManager.MovingGameItems[item].ModelBounds.Max.Y)
                                {
                                    //The player has found a height where he can stand (like the ground)
                                    this.IsOnGround = true;

                                    //Contact with the ground, resets the jump settings
                                    data.IsJumping = false;
                                    data.IsLongJumping = false;
                                    data.JumpTime = TimeSpan.Zero;

                                    switch (CollisionType)
                                    {
                                        //Fall Direction
                                        case ObjectType.MovePlatformY:
                                            switch (DisplayManager.Models[DisplayManager.MovingGameItems[item].Title].PlatformMoveType)
                                            {
                                                case PlatformMoveType.Fall:
                                                    // Standing on a Fall or Jump platform adds 0.05 per
                                                    // frame. On the frame after the value passes 0.4
                                                    // (nine additions, about 0.45), MoveState trips and
                                                    // the counter restarts. That is roughly ten frames
                                                    // of contact.
                                                    if (DisplayManager.MovingGameItems[item].TempX > 0.4f)
                                                    {
                                                        DisplayManager.MovingGameItems[item].MoveState = true;
                                                        DisplayManager.MovingGameItems[item].TempX = 0f;
                                                    }
                                                    else
                                                        DisplayManager.MovingGameItems[item].TempX += 5.00e-02f;

                                                    break;

                                                //Used for jumping platform for the useless label
                                                case PlatformMoveType.Jump:
                                                    if (DisplayManager.MovingGameItems[item].TempX > 0.4f)
                                                    {
                                                        DisplayManager.MovingGameItems[item].MoveState = true;
                                                        DisplayManager.MovingGameItems[item].TempX = 0f;
                                                    }
                                                    else
                                                        DisplayManager.MovingGameItems[item].TempX += 5.00e-02f;

                                                    break;
                                            }
                                            break;
                                    }
                                }//if


                                //If the object is walkable or a spiked platform then the player or enemy has to walk across
                                if ((Settings.IsWalkablePlatform(CollisionType)) || (CollisionType == ObjectType.PlatformSpikes))
                                {

                                    //provide logic to make sure a player cannot climb a
                                    if (data.IsOnLadder.Equals(false))
                                    {

                                        float horizontalOffset = 0f;
                                        switch (CollisionType)
                                        {
                                            //User controlled platform, move down
                                            case ObjectType.UserMovePlatformLeft:
                                                // User-moved platforms carry the hero 0.02 per frame
                                                // toward their side. MovePlatformX carries it 0.005
                                                // per frame in the direction of its MoveState.
                                                horizontalOffset -= 0.02f;
                                                break;

                                            //User controlled platform, move up
                                            case ObjectType.UserMovePlatformRight:
                                                horizontalOffset += 0.02f;
                                                break;

                                            //Non user controlledplatform, move horizontal, very slow speed, trying to reduce user feedback
                                            case ObjectType.MovePlatformX:
                                                if (DisplayManager.MovingGameItems[item].MoveState)
                                                    horizontalOffset += .005f;
                                                else horizontalOffset -= .005f;
                                                break;

                                        }//switch

                                        //The collison response is to roughly set the player on top of the cube depending on the jump
                                        this.Position = new Vector3(data.Position.X + horizontalOffset, data.Position.Y + depth.Y, data.Position.Z);

                                        //Resets the hero position
                                        bounds = this.ModelBounds;

                                    }//ladder
                                }//walkable


                                //Check for fall type 
                                switch (CollisionType)
                                {
                                    case ObjectType.MovePlatformY:
                                        // A Smash platform that is not in its MoveState kills on
                                        // contact from above, and queues the flash first.
                                        if ((DisplayManager.MovingGameItems[item].PlatformMoveType == PlatformMoveType.Smash) && !DisplayManager.MovingGameItems[item].MoveState)
                                        {
                                            if (!_queueFlash)
                                                _queueFlash = true;

                                            data.Health = 0f;
                                            data.IsExploding = true;
                                            OnKilled();
                                        }
                                        break;

                                    case ObjectType.MoveableLavaBall:
                                        // This second lava check also needs the ball to be alive.
                                        // Unlike the first case, it queues the flash even in side
                                        // view.
                                        if (!data.IsHit && !DisplayManager.MovingGameItems[item].IsDead && !DisplayManager.MovingGameItems[item].IsFinallyDead)
                                        {
                                            data.Health -= (DisplayManager.Models[DisplayManager.MovingGameItems[item].Title].HitPoints);
                                            data.IsHit = true;
                                            this.QueueFlash = true;
                                            this.OnHit(gameTime);

                                            if (data.Health <= 0)
                                                this.OnKilled();

                                        }
                                        break;
                                }


                            }//no collision on height
                            else if (depth != Vector2.Zero)
                            {
                                //pretend the object is a wall, this will help for edge colllision detection in areas where it isn't wanted
                                if ((CollisionType != ObjectType.RotatePendKill) &&
                                     ((Settings.IsColliablePlatform(CollisionType))
                                     || //Added this object check too which means a collision when the platform is set to smash (like a side crusher)
                                     ((CollisionType == ObjectType.MovePlatformY) && DisplayManager.MovingGameItems[item].PlatformMoveType == PlatformMoveType.Smash)))
                                {
                                    float horizontalOffset = 0f;

                                    switch (CollisionType)
                                    {
                                        //User controlled platform, move down
                                        case ObjectType.UserMovePlatformLeft:
                                            horizontalOffset -= 0.02f;
                                            break;

                                        //User controlled platform, move up
                                        case ObjectType.UserMovePlatformRight:
                                            horizontalOffset += 0.02f;
                                            break;
                                    }

                                    // The hero is moved by the full depth.X, plus the
                                    // user-platform carry. Compare CheckNormal, which scales the
                                    // push depending on facing.
                                    this.Position = new Vector3(data.Position.X + depth.X + horizontalOffset, data.Position.Y, data.Position.Z);
                                    bounds = this.ModelBounds;


                                }
                            }

                        }

                    }//if
                }
            }//if

        }//CheckMoving()

        /// <summary>
        /// This function manages a traditional static platforms on the board collision event
        /// </summary>
        /// <param name="data">Reference to the environment data being manipulated</param>
        private void CheckNormal(GameTime gameTime, int item)
        {
            ObjectType theType;

            if (DisplayManager.GameItems.ContainsKey(item))
            {
                //See if the object's alive
                if (DisplayManager.GameItems[item].IsFinallyDead.Equals(false))
                {

                    //If it intersects then we need to handle intersections
                    if (this.ModelBounds.Intersects(DisplayManager.GameItems[item].ModelBounds))
                    {

                        theType = CollisionType = DisplayManager.GameItems[item].Type;

                        //Sorting out the difference between the collision for the endgame keys and the other items uses for collision detection on the board
                        switch (theType)
                        {
                            //Ladder usage
                            case ObjectType.Ladder:
                                depth = GetIntersectionDepth(this.bounds, DisplayManager.GameItems[item].ModelBounds);

                                //Specific to ladders, since the Slimeys don't play nice with ladders and they would crash them into their tops and such
                                if (depth.X > 0 && depth.X >= 5.00e-02f || depth.X < 0 && depth.X <= -5.00e-02f)
                                {
                                    data.IsOnLadder = true;
                                }

                                //reset the depth so we don't react to the wall
                                depth = Vector2.Zero;
                                break;

                            //Save the checkpoint
                            case ObjectType.CheckPoint:
                                // A checkpoint records its position and returns, so it never
                                // blocks or carries the hero.
                                DisplayManager.CheckPoint = DisplayManager.GameItems[item].Position;
                                return;

                            //Special Greeting for Levels
                            case ObjectType.Trigger:
                                if (!(this.MissionDataItems.IsViewed))
                                {
                                    // Music drops by 1 while the mission text shows. MissionLoc 0
                                    // stops vertical physics until this is cleared.
                                    DisplayManager.AudioSystem.SetMusicVolume(Settings.MusicVolume - 1f);
                                    MissionLoc = 0;

                                    if (data.CurrentState != AniState.Recieve)
                                        SetState(AniState.Idle);
                                }

                                return;


                            case ObjectType.Door:
                                // With any key held, a door consumes a key and completes the
                                // level. TempX takes the door model's Min value for whoever
                                // handles completion.
                                if (DisplayManager.Keys.Count > 0)
                                {
                                    DisplayManager.Keys.RemoveAt(0);
                                    data.IsComplete = true;
                                    data.TempX = DisplayManager.Models[DisplayManager.GameItems[item].Title].Min;

                                }
                                else
                                {
                                    doorCount++;
                                    WarningOutput = "You Need a Key to Continue";
                                }
                                return;

                        }

                        //some objects (like teleports) don't need the other effects
                        if (Settings.IsAlterHeroPosoitionItem(CollisionType) &&
                            (CollisionType != ObjectType.CheckPoint) &&
                            ((DisplayManager.GameItems[item].IsVisible)))
                        {
                            #region detect doors
                            if (CollisionType.Equals(ObjectType.Ladder))
                                ladderCount++;

                            if (CollisionType.Equals(ObjectType.Door))
                                doorCount++;

                            #endregion

                            //Check for intersection
                            depth = GetIntersectionDepth(this.bounds, DisplayManager.GameItems[item].ModelBounds);

                            //The smallest intersection headed in the direction of the cube & when player is not flying
                            if (depth != Vector2.Zero && (Math.Abs(depth.Y) < Math.Abs(depth.X) && IsFlying.Equals(false)))
                            {
                                //If the bottom of the player is equal to or greater than the max bounds of the cube
                                if (data.PreviousBottom <= DisplayManager.GameItems[item].ModelBounds.Max.Y)
                                {
                                    //The player has found a height where he can stand (like the ground)
                                    if (data.IsOnLadder.Equals(false))
                                        IsOffLadder = false;

                                    if (data.IsOnLadder.Equals(true) && IsOffLadder.Equals(true))
                                    {
                                        data.IsOnLadder = false;
                                        IsOffLadder = true;
                                    }

                                    this.IsOnGround = true;

                                    //Contact with the ground, resets the jump settings
                                    data.IsJumping = false;
                                    data.IsLongJumping = false;
                                    data.JumpTime = TimeSpan.Zero;

                                    switch (CollisionType)
                                    {
                                        //Fall Direction
                                        case ObjectType.MovePlatformY:
                                            switch (DisplayManager.Models[DisplayManager.GameItems[item].Title].PlatformMoveType)
                                            {
                                                case PlatformMoveType.Fall:
                                                    if (DisplayManager.GameItems[item].TempX > 0.4f)
                                                    {
                                                        DisplayManager.GameItems[item].MoveState = true;
                                                        DisplayManager.GameItems[item].TempX = 0f;
                                                    }
                                                    else
                                                        DisplayManager.GameItems[item].TempX += 5.00e-02f;

                                                    break;

                                                //Used for jumping platform for the useless label
                                                case PlatformMoveType.Jump:
                                                    if (DisplayManager.GameItems[item].TempX > 0.4f)
                                                    {
                                                        DisplayManager.GameItems[item].MoveState = true;
                                                        DisplayManager.GameItems[item].TempX = 0f;
                                                    }
                                                    else
                                                        DisplayManager.GameItems[item].TempX += 5.00e-02f;

                                                    break;
                                            }
                                            break;

                                        case ObjectType.Ladder:
                                            //Specific to ladders, since the Slimeys don't play nice with ladders and they would crash them into their tops and such
                                            if (depth.X > 0 && depth.X >= 5.00e-02f || depth.X < 0 && depth.X <= -5.00e-02f)
                                            {
                                                data.IsOnLadder = true;
                                            }
                                            return;
                                    }
                                }//if

                                switch (CollisionType)
                                {
                                    // Left-facing spikes hurt from above, 20 per hit, guarded by
                                    // IsHit. They return without landing the hero on top.
                                    case ObjectType.PlatformSpikesLeft:
                                        if (data.IsHit.Equals(false))
                                        {
                                            data.IsHit = true;

                                            if (!_queueFlash)
                                                _queueFlash = true;

                                            data.Health -= 20f;
                                            if (data.Health <= 0)
                                            {
                                                //Particle explosion queued
                                                data.IsExploding = true;
                                                this.OnKilled();
                                            }

                                        }
                                        return;

                                    case ObjectType.PlatformSpikes:

                                        if (!_queueFlash)
                                            _queueFlash = true;

                                        // Plain spikes and both lava types kill outright, with no
                                        // regard to health or IsHit.
                                        data.Health = 0f;
                                        data.IsExploding = true;
                                        this.OnKilled();
                                        break;

                                    case ObjectType.Lava:
                                    case ObjectType.InvisibleLava:

                                        if (!_queueFlash)
                                            _queueFlash = true;

                                        data.Health = 0f;
                                        data.IsExploding = true;
                                        this.OnKilled();
                                        return;
                                }


                                //If the object is walkable or a spiked platform then the player or enemy has to walk across
                                if ((Settings.IsWalkablePlatform(CollisionType) || (CollisionType == ObjectType.PlatformSpikes)) && (CollisionType != ObjectType.PlatformSpikesLeft))
                                {
                                    //Manage the type of movement in the x (horizontal direction)
                                    float horizontalOffset = 0f;

                                    switch (CollisionType)
                                    {

                                        //User controlled platform, move down
                                        case ObjectType.UserMovePlatformLeft:
                                            horizontalOffset -= 0.02f;
                                            break;

                                        //User controlled platform, move up
                                        case ObjectType.UserMovePlatformRight:
                                            horizontalOffset += 0.02f;
                                            break;

                                        //Moving platform, very slow speed
                                        case ObjectType.MovePlatformX:
                                            // This reads MovingGameItems with a static item's id.
                                            // It only works if that key exists there too.
                                            if (DisplayManager.MovingGameItems[item].MoveState)
                                                horizontalOffset += .005f;
                                            else horizontalOffset -= .005f;
                                            break;
                                    }

                                    // _hasLanded is cleared by SetState when a jump or skyfall
                                    // begins. The first upward push after that starts the dust
                                    // effect at the landing spot.
                                    if (!_hasLanded && depth.Y > 0)
                                    {
                                        //Hero Has Landed
                                        _isLand = true;
                                        _hasLanded = true;

                                        //get the point of the fall to set the location of the image for display, similar to mega man dust when landing
                                        FallPoint = Position;
                                    }
                                    //Adjust by using this mehtod all the time has caused a sharp decrease in jittering
                                    this.Position = new Vector3(data.Position.X + horizontalOffset, data.Position.Y + depth.Y, data.Position.Z);

                                    //Resets the hero position
                                    bounds = this.ModelBounds;

                                }//walkable
                            }//no collision on height
                            else if (depth != Vector2.Zero)
                            {
                                //When spikes platform coming from the left or right move the player back 
                                if ((CollisionType == ObjectType.PlatformSpikesRight) || (CollisionType == ObjectType.PlatformSpikesLeft
))
                                {

                                    if (data.IsHit.Equals(false))
                                    {
                                        data.IsHit = true;
                                        data.Health -= 20f;

                                        if (data.Health <= 0)
                                        {
                                            //Particle explosion queued
                                            data.IsExploding = true;
                                            this.OnKilled();
                                        }

                                    }

                                }
                                else
                                {
                                    if (Settings.IsColliablePlatform(CollisionType) && !CollisionType.Equals(ObjectType.Ladder))
                                    {
                                        float horizontalOffset = 0f;

                                        switch (CollisionType)
                                        {
                                            //User controlled platform, move down
                                            case ObjectType.UserMovePlatformLeft:
                                                horizontalOffset -= 0.02f;
                                                break;

                                            //User controlled platform, move up
                                            case ObjectType.UserMovePlatformRight:
                                                horizontalOffset += 0.02f;
                                                break;
                                        }

                                        //The bounding offsets will cause the player to fall off the ends of the blocks
                                        this.Position = new Vector3(data.Position.X + ((data.SetFacingLocation.Equals(SpriteEffects.None)) ? (depth.X - (0.01f)) : (depth.X * 0.34f)) + horizontalOffset, data.Position.Y, data.Position.Z);
                                        bounds = this.ModelBounds;

                                    }
                                }
                            }

                        }

                    }//if
                }
            }//if

        }//CheckNormal

        private int doorCount;
        private int ladderCount;

        //Collision working values
        private Vector2 depth;
        private ObjectType CollisionType;
        private BoundingBox bounds;
        private TextItem goT;
        private bool isShot;

        /// <summary>
        /// This function manages a cubes collision events on the board
        /// </summary>
        /// <param name="data">Reference to the environment data being manipulated</param>
        private void HandleCollisions(GameTime gameTime)
        {
            //Set the start position for collisions
            bounds = this.ModelBounds;

            //Assume that the player is not on the ground until confirmed
            this.IsOnGround = false;

            //Assume the hero is not using the ladder until confirmed otherwise
            data.IsOnLadder = false;

            //Assume the player is not flying until confirmed not
            data.IsFlying = false;

            //Used for searching for a door and a ladder to show the mouse cursor
            doorCount = 0;
            ladderCount = 0;

            //used to set missionloc (teleport)
            missionLoc = -1;

            //if the player is climbing up then navigates to the top of the ladder the idle graphic should be the final graphic
            if (((data.IsOnLadder == false && IsOffLadder == false)
                && (data.IsOnGround == true) && (data.CurrentState == AniState.Climb)))
            {
                //reuse the idle graphic
                SetState(AniState.Idle);
            }

            //if the player is on the ladder change the graphic once hits the ground, not the extra top graphic
            if (((data.IsOnLadder == true && IsOffLadder == false)
                && (data.IsOnGround == false) && (data.CurrentState == AniState.Idle)))
            {
                //trigger climb ani
                SetState(AniState.Climb);
            }

            #region Force set the rotation to zero when wasn't idle

            //If it is idle reset the rotation, bikes for example rotate so this is a situation where a character changes this rotation and if so, this code corects situation
            if (data.CurrentState != AniState.Idle)
                data.Rotation = Vector3.Zero;

            #endregion

            #region Environment Manager

            //This loop manages thecolision detection for the environment items around the rectangle
            for (int i = 0; i < LevelController.CloseByHero.Count; i++)
            {
                switch (LevelController.CloseByHero[i].Type)
                {
                    //Process each close by object id
                    case GroupType.Front:
                        break;

                    case GroupType.Normal:
                        CheckNormal(gameTime, LevelController.CloseByHero[i].Id);
                        break;

                    case GroupType.Moving:
                        CheckMoving(gameTime, LevelController.CloseByHero[i].Id);
                        break;

                    case GroupType.PowerUps:
                        CheckPowerUp(gameTime, LevelController.CloseByHero[i].Id);
                        break;

                }//switch
            }//for

            #endregion

            #region Check the Badguy Near by Regions

            for (int i = 0; i < LevelController.CurrentBadGuys.Count; i++)
            {
                // This reads the cached _modelBounds. That field was last filled by a ModelBounds
                // read during this pass, so it reflects the hero after platform pushes. Contact is
                // ignored while the hero or the enemy is already hit, or the enemy is dead.
                if (this._modelBounds.Intersects(DisplayManager.BadGuys[LevelController.CurrentBadGuys[i].Id].ModelBounds) && (!data.IsHit && !DisplayManager.BadGuys[LevelController.CurrentBadGuys[i].Id].IsHit && !DisplayManager.BadGuys[LevelController.CurrentBadGuys[i].Id].IsDead))
                {
                    // Damage equals the enemy model's HitPoints. Setting IsHit before OnHit means
                    // the nested physics pass inside OnHit does not apply this damage again.
                    data.Health -= DisplayManager.Models[DisplayManager.BadGuys[LevelController.CurrentBadGuys[i].Id].Title].HitPoints;
                    data.IsHit = true;

                    this.OnHit(gameTime);

                    if (data.Health <= 0)
                        this.OnKilled();

                }//if hold IsHit true

            }//for each enemy

            #endregion

            #region Check Projectile is hero 

            //This will manage the collisions between the bad guys and the hero
            this.isShot = DisplayManager.ProjectileItems.CheckCollisions(this.ModelBounds, data.ID, IsFinallyDead);

            if (this.isShot && data.IsHit.Equals(false))
            {
                // A projectile hit costs a flat 10 health, whatever fired it.
                data.Health -= 10f;
                data.IsHit = true;

                if (!DisplayManager.IsSideView && !this.QueueFlash)
                {
                    this.QueueFlash = true;
                }//if

                this.OnHit(gameTime);

                if (data.Health <= 0)
                    this.OnKilled();

            }//if hold IsHit true

            #endregion

            if (doorCount == 0) data.WarningOutput = string.Empty;
            // If no ladder piece was counted this pass, the ladder flag is cleared even if a check
            // set it. This stops climbing past the ladder's end.
            if (ladderCount == 0) data.IsOnLadder = false;

            //Used for various wind, placeholders for now
            isCollidingWind = false;

            //Store the previous bottom for future player jumping flags
            data.PreviousBottom = this.ModelBounds.Min.Y;

        }//HandleCollisions()

        #endregion

        #region isShooting, flashQueued, isCollidingWith Weapon, Wind or Smasher

        public int MissionLoc
        {
            get { return this.missionLoc; }
            set { this.missionLoc = value; }
        }
        private int missionLoc = -1; //0 is mission, 1 is key

        /// <summary>
        /// This function manages the fire event
        /// </summary>
        public void ShootProjectile()
        {
            data.IsShooting = true;
            data.ShootTimer = TimeSpan.Zero;
            DisplayManager.AudioSystem.PlaySound("fireball");

            rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);

            LevelController.MaxID++;

            // This edits the shared "PF" model settings entry, so every projectile built from it
            // sees the facing just set.
            this.modelSettings = DisplayManager.Models["PF"];
            this.modelSettings.Facing = (data.SetFacingLocation.Equals(SpriteEffects.None)) ? "R" : "L";

            this.isFacingLeft = (data.SetFacingLocation.Equals(SpriteEffects.FlipHorizontally));

            go = new Projectile();

            // The projectile spawns 0.25 units ahead of the hero. Its height is the average of
            // Position.Y and the box bottom; for example, Y 2.0 with a bottom of 1.7 gives 1.85.
            go.ProjectileInit(data.SetFacingLocation.Equals(SpriteEffects.None) ? new Vector3(data.Position.X + 0.25f, (data.Position.Y + ModelBounds.Min.Y) * 0.5f, data.Position.Z) : new Vector3(data.Position.X - 0.25f, (data.Position.Y + ModelBounds.Min.Y) * 0.5f, data.Position.Z),
                                    LevelController.MaxID, "PF",
                                    data.ID, 0f, 0f, (this.isFacingLeft) ? -0.07f : 0.07f, (this.isFacingLeft) ? new Vector3(0f, MathHelper.ToRadians(180), 0f) : new Vector3());

            DisplayManager.ProjectileItems.AddItem(go);

        }//ShootProjectile()

        private Projectile go;
        private ModelSettings modelSettings;
        private bool isFacingLeft;



        //3d Extras

        #region Explode Effect

        private void Explode(Camera camera, GameTime gameTime)
        {
            sourceQuad = new Rectangle();

            // Update the Particles
            for (int i = 0; i < BodyParts.Count(); i++)
            {
                if (BodyParts[i] != null)
                {
                    if (BodyParts[i].EndCounter.TotalMilliseconds > 0)
                    {
                        try
                        {
                            //Manage breakdown directions
                            switch (i % 6)
                            {
                                case 0:
                                    BodyParts[i].SetPositionX(BodyParts[i].Position.X + JumpControlPower * (i + 1));
                                    BodyParts[i].SetPositionY(BodyParts[i].Position.Y + JumpControlPower * (i + 1));
                                    break;

                                case 1:
                                    BodyParts[i].SetPositionX(BodyParts[i].Position.X + JumpControlPower * (i + 1));
                                    BodyParts[i].SetPositionY(BodyParts[i].Position.Y - JumpControlPower * (i + 1));
                                    break;

                                case 2:
                                    BodyParts[i].SetPositionX(BodyParts[i].Position.X - JumpControlPower * (i + 1));
                                    BodyParts[i].SetPositionY(BodyParts[i].Position.Y + JumpControlPower * (i + 1));
                                    break;

                                case 3:
                                    BodyParts[i].SetPositionY(BodyParts[i].Position.Y + JumpControlPower * (i + 1));
                                    break;

                                case 4:
                                    BodyParts[i].SetPositionX(BodyParts[i].Position.X - JumpControlPower * (i + 1));
                                    break;

                                case 5:
                                    BodyParts[i].SetPositionX(BodyParts[i].Position.X + JumpControlPower * (i + 1));
                                    break;

                                default:
                                    BodyParts[i].SetPositionX(BodyParts[i].Position.X - JumpControlPower * (i + 1));
                                    BodyParts[i].SetPositionY(BodyParts[i].Position.Y - JumpControlPower * (i + 1));
                                    break;
                            }

                            //Rotation
                            Matrix.CreateRotationX(BodyParts[i].Rotation.X, out _tempExplodeRotX);
                            Matrix.CreateRotationY(BodyParts[i].Rotation.Y, out _tempExplodeRotY);
                            Matrix.CreateRotationZ(BodyParts[i].Rotation.Z, out _tempExplodeRotZ);
                            Matrix.CreateTranslation(BodyParts[i].Position.X, BodyParts[i].Position.Y, BodyParts[i].Position.Z, out this._tempExplodeTranslation);

                            //Rotation
                            Matrix.Multiply(ref _tempExplodeRotX, ref _tempExplodeRotY, out _tempExplodeRot);
                            Matrix.Multiply(ref _tempExplodeRot, ref _tempExplodeRotZ, out _tempExplodeRot);

                            //Moving, rotating, etc matrix
                            Matrix.Multiply(ref _tempExplodeRot, ref _tempExplodeTranslation, out _tempExplodeTransform);

                            DisplayManager.BasicEffect.View = camera.ViewMatrix;
                            DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
                            DisplayManager.BasicEffect.World = _tempExplodeTransform;
                            DisplayManager.BasicEffect.Texture = DisplayManager.TextureData["bodyParts"].AniTextures[BodyParts[i].Name][0];

                            //draw the quad
                            for (int a = 0; a < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; ++a)
                            {
                                DisplayManager.BasicEffect.CurrentTechnique.Passes[a].Apply();
                            }

                            Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                                             PrimitiveType.TriangleList,
                                             BodyParts[i].Quad.Vertices, 0, 4,
                                             BodyParts[i].Quad.Indexes, 0, 2);

                            // A part stops drawing once its counter runs out. It starts at 5 s and
                            // is refilled to DeadTimeLimit when the reset is queued.
                            BodyParts[i].EndCounter -= gameTime.ElapsedGameTime;

                        }
                        catch (Exception)
                        {
                        }

                    }//if( Explode[i].EndCounter = 0)


                }//if( Explode[i] != null )                      

            }
        }

        #endregion

        private Rectangle sourceQuad;

        #region temporary transform

        //Temporary matrcies for each layer for the matrix transform (being cleaned up via stucts to reduce memory fragmentation)
        Matrix _tempExplodeTransform;
        Matrix _tempExplodeTranslation;
        Matrix _tempExplodeRotX;
        Matrix _tempExplodeRotY;
        Matrix _tempExplodeRotZ;
        Matrix _tempExplodeRot;

        #endregion

        public void ShowSpecialMove()
        {
            data.IsQueueSpecialMove = true;
            data.StartPosition = Position;

            SetState(AniState.Fall);

        }

        #endregion

        #region Hero's Texture

        //Assign color to tint an object :: update when we learn how to tint a texture 2d yellow
        private Color displayColor;

        //Name of default spritesheet
        private string TextureNameBodyParts;

        //Texture Map
        private bool _isHighlight;

        #endregion

        #region Graphics 2D Matricies
        public bool _isLand;

        //Temporary Matrix's for each part of the Hero draw method
        private Matrix world, spawnWorld, scaleSpawnWorld;

        /// <summary>
        /// Displays the instructional text when the hero is collecting their power (HUD)
        /// </summary>
        private string shootText;

        /// <summary>
        /// Adds a lerped value to add a flashing red to the character when shot
        /// </summary>
        private float lerpValue = 0;

        //Contains the current state of the animation state, sets the movement of the hero
        private AniState showState;

        //For the fall animation there is a different layout, there are only 3 folders (down, straight & up) based upon the coint of the fall, 
        private int fallCounter = 0;

        #endregion

        #region Matrix Related

        /// <summary>
        /// Used for when a user falls off a ledge and is falling the dist equals the time they fall above that point
        /// </summary>
        private BoundingBox _fallModelBounds;

        /// <summary>
        /// this is the upperLeft bound around the characters model set in the intialize method and offset by the model state
        /// </summary>
        private Vector3 bound1;

        /// <summary>
        /// this is the lowerRight bound around the characters model set in the intialize method and offset by the model state
        /// </summary>
        private Vector3 bound2;

        /// <summary>
        /// Holds the Bounding box for collision detection
        /// </summary>
        private BoundingBox _modelBounds;

        #endregion


        #region Dust Effect

        private FallFrameCounter _fallFrameCounter = new FallFrameCounter();

        /// <summary>
        /// Queues the dust effect if a hero makes a high or long jump off a cube
        /// </summary>
        private TimeSpan DustTimer = System.TimeSpan.Zero;

        #endregion

        private TimeSpan ressurectTimer = TimeSpan.Zero;

        #region Idle Counter

        /// <summary>
        /// Character reached the max when to display a different Sprite, ie Sleeping
        /// </summary>
        private TimeSpan IdleTimer = System.TimeSpan.Zero;

        #endregion

        /// <summary>
        /// Temporary HUD Depth Stuff
        /// </summary>
        public float DepthHud { get; set; }
        public float DepthHudBad { get; set; }

        #region bool isResurect 

        /// <summary>
        /// Flag will assist in queuing if a character is resurrecting (dot that follows the character around
        /// </summary>
        public bool IsResurrect { get; set; }
        public bool isCollidingWind { get; set; }



        #endregion

        #region Draw Method

        /// <summary>
        /// Draws the Hero
        /// </summary>
        public void Draw(GameTime gameTime, Camera camera)
        {
            DrawQuad(gameTime, camera);
        }

        /// <summary>
        /// Draw the Hero into the Game World with a 3d rounded quad, with our texture win in the same DIRTY way.
        /// </summary>

        public void DrawQuad(GameTime gameTime, Camera camera)
        {

            // While hit, the tint flips between red and white with the parity of the previous
            // frame number.
            if (Data.IsHit && Data.FrameNumber % 2 == 0)
                displayColor = Color.Red;
            else displayColor = Color.White;

            //Check if the user should be facing another direction when letting go of the left or right keys 
            if (DisplayManager.PreviousKeyStateMapping["hero"].Equals(PreviousKeyState.Left))
                data.SetFacingLocation = SpriteEffects.FlipHorizontally;
            else
                if (DisplayManager.PreviousKeyStateMapping["hero"].Equals(PreviousKeyState.Right)) 
                                            data.SetFacingLocation = SpriteEffects.None;

            //To obtain the next frame you use counter which is holding the elapsed time + the max frame count and then divide by the max frame count
            data.FrameNumber = (DisplayManager.Counter.Counter % DisplayManager.TextureData[data.Title].TextureInfo[Misc.Util.SetGunState(data.CurrentState, data.IsShooting)][1]);

            #region Draw Effect

            if (IsResurrect)
            {
                DisplayManager.BasicEffect.View = camera.ViewMatrix;
                DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;

                DisplayManager.BasicEffect.DiffuseColor = new Vector3(1, 1, 1);
                DisplayManager.BasicEffect.EmissiveColor = new Vector3();

                DisplayManager.BasicEffect.Alpha = 1f;

                spawnWorld = Data.Transform;

                // The resurrect dot grows, then shrinks. For the first half, the scale is
                // lerp(0.5, 1.5, t), reaching 1.0 at t 0.5. After that it is lerp(1.5, 0, t): 0.75
                // at t 0.5 and 0 at t 1.
                if ((ressurectTimer >= TimeSpan.Zero) && ressurectTimer.Ticks <= Settings.DeadTimeLimit.Ticks * .5f)
                {
                    scaleSpawnWorld = Matrix.CreateScale(MathHelper.Lerp(.5f, 1.5f, (float)(ressurectTimer.TotalMilliseconds / Settings.DeadTimeLimit.TotalMilliseconds)));
                    Matrix.Multiply(ref scaleSpawnWorld, ref spawnWorld, out spawnWorld);
                }

                if (ressurectTimer.Ticks > Settings.DeadTimeLimit.Ticks * .5f)
                {
                    scaleSpawnWorld = Matrix.CreateScale(MathHelper.Lerp(1.5f, 0f, (float)(ressurectTimer.TotalMilliseconds / Settings.DeadTimeLimit.TotalMilliseconds)));
                    Matrix.Multiply(ref scaleSpawnWorld, ref spawnWorld, out spawnWorld);
                }

                DisplayManager.BasicEffect.World = spawnWorld;
                DisplayManager.BasicEffect.Texture = DisplayManager.TextureData["RB"].AniTextures[AniState.Idle][DisplayManager.Counter.Counter % DisplayManager.TextureData["RB"].TextureInfo[AniState.Idle][1]];

                // DepthRead tests depth without writing it, so these overlay quads do not hide
                // what is drawn after them.
                Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

                for (int i = 0; i < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; ++i)
                {
                    DisplayManager.BasicEffect.CurrentTechnique.Passes[i].Apply();
                }

                Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                                PrimitiveType.TriangleList,
                                Data.QuadSpawn.Vertices, 0, 4,
                                Data.QuadSpawn.Indexes, 0, 2);

            }

            #endregion

            //Check for potential shooting graphic and animation
            try
            {
                if ((data.IsShooting) && !(data.IsDead) && !(data.IsFinallyDead) && (data.CurrentState != AniState.Explode) && (data.CurrentState != AniState.ExplodeGun))
                {
                    DisplayManager.BasicEffect.Alpha = 1f;

                    //Flag
                    DisplayManager.BasicEffect.DiffuseColor = new Vector3((data.IsHit) ? .3f : 1f, (data.IsHit) ? .3f : 1f, (data.IsHit) ? .3f : 1f);
                    DisplayManager.BasicEffect.EmissiveColor = new Vector3((data.IsHit) ? lerpValue : 0, 0, 0);

                    //Camera View and Projection
                    DisplayManager.BasicEffect.View = camera.ViewMatrix;
                    DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;

                    //mult matrix for player, matrixt order, scale + translation

                    //Removing the rotation for the arm, files are uploaded with a relative placements at correct degree
                    this._tempLoc = new Vector3((this.data.SetFacingLocation.Equals(SpriteEffects.None)) ? ((ModelBounds.Max.X + ModelBounds.Min.X) * 0.5f + 0.1f) : ((ModelBounds.Max.X + ModelBounds.Min.X) * 0.5f - 0.1f),
                                                   (data.CurrentState == AniState.SkyFall) || (data.CurrentState == AniState.Fall) || (data.CurrentState == AniState.Jump) ? (ModelBounds.Max.Y + ModelBounds.Min.Y) * 0.5f + 0.1f : (data.CurrentState == AniState.Walk) ? (ModelBounds.Max.Y + ModelBounds.Min.Y) * 0.5f - 0.05f : (ModelBounds.Max.Y + ModelBounds.Min.Y) * 0.5f,
                                                   Position.Z);

                    //Translate the location
                    Matrix.CreateTranslation(ref this._tempLoc, out _handMatrixTemp);
                    Matrix.CreateScale(.62f, out _handScaleMatrixTemp);

                    Matrix.Multiply(ref _handScaleMatrixTemp, ref _handMatrixTemp, out _handTransform);

                    //Assign hand's model transform
                    DisplayManager.BasicEffect.World = _handTransform;

                    //Assign Texture
                    DisplayManager.BasicEffect.Texture = DisplayManager.TextureData["bodyParts"].AniTextures[AniState.armSide][(data.SetFacingLocation.Equals(SpriteEffects.FlipHorizontally)) ? 1 : 0];


                    //Have drawn 2d objects, use depth static for
                    Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

                    for (int i = 0; i < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; ++i)
                    {
                        DisplayManager.BasicEffect.CurrentTechnique.Passes[i].Apply();
                    }

                    Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                                    PrimitiveType.TriangleList,
                                    data.QuadHand.Vertices, 0, 4,
                                    data.QuadHand.Indexes, 0, 2);

                }//IsSHooting


                showState = Misc.Util.SetGunState(data.CurrentState, data.IsShooting);


                //if facing the left side
                if ((data.SetFacingLocation.Equals(SpriteEffects.FlipHorizontally)))
                {
                    // Left-facing frames are stored after the right-facing ones. With 6 frames,
                    // right uses 0-5 and left uses 6-11.
                    data.FrameNumber += DisplayManager.TextureData[data.Title].TextureInfo[showState][1];
                }

                //Camera View and Projection
                DisplayManager.BasicEffect.View = camera.ViewMatrix;
                DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;

                //Assign model's transform

                DisplayManager.BasicEffect.World = data.Transform;
                DisplayManager.BasicEffect.Alpha = 1f;

                //Check for flag
                if (data.IsHit)
                {
                    // The red glow rises, then falls, over the hit time. With t as the fraction
                    // elapsed, the glow is 0.2 + 2t up to halfway, then 1 - t, kept within 0.2 to
                    // 1. Example: t 0.25 gives 0.7, and t 0.75 gives 0.25.
                    lerpValue = (float)(data.HitCounter.TotalMilliseconds / Settings.HitTimerLimit.TotalMilliseconds);

                    if (lerpValue <= .5f)
                        lerpValue = MathHelper.Clamp(.2f + (lerpValue * 2), .2f, 1);
                    else lerpValue = MathHelper.Clamp(1 - lerpValue, .2f, 1);

                }

                DisplayManager.BasicEffect.DiffuseColor = new Vector3((data.IsHit) ? .3f : 1f, (data.IsHit) ? .3f : 1f, (data.IsHit) ? .3f : 1f);
                DisplayManager.BasicEffect.EmissiveColor = new Vector3((data.IsHit) ? lerpValue : 0, 0, 0);
                DisplayManager.BasicEffect.Texture = DisplayManager.TextureData[data.Title].AniTextures[showState][data.FrameNumber];

                for (int i = 0; i < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; ++i)
                {
                    DisplayManager.BasicEffect.CurrentTechnique.Passes[i].Apply();
                }

                Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                                PrimitiveType.TriangleList,
                                data.Quad.Vertices, 0, 4,
                                data.Quad.Indexes, 0, 2);

                //If dead, explode
                if (data.IsDead)
                    this.Explode(camera, gameTime);

                //if the player has landed after a long jump
                if ((this.DustTimer > TimeSpan.Zero) && (this.fallCounter <= DisplayManager.TextureData["DUST"].TextureInfo[AniState.Idle][1]))
                {
                    data.FrameNumber = (this._fallFrameCounter.Counter % DisplayManager.TextureData["DUST"].TextureInfo[AniState.Idle][1]);

                    //if facing the left side
                    if ((data.SetFacingLocation.Equals(SpriteEffects.FlipHorizontally)))
                        data.FrameNumber += DisplayManager.TextureData["DUST"].TextureInfo[AniState.Idle][1];

                    // The dust is drawn at the box centre where the hero landed, offset 0.05
                    // against the facing and 0.02 forward on Z.
                    world = Matrix.CreateTranslation((FallModelBounds.Max.X + FallModelBounds.Min.X) * 0.5f + ((this.data.SetFacingLocation.Equals(SpriteEffects.None)) ? -.05f : .05f), (FallModelBounds.Max.Y + FallModelBounds.Min.Y) * 0.5f, FallPoint.Z + .02f);

                    DisplayManager.BasicEffect.View = camera.ViewMatrix;
                    DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
                    DisplayManager.BasicEffect.World = world;

                    //Create the color for the highlighted box
                    DisplayManager.BasicEffect.DiffuseColor = new Vector3(1, 1, 1);
                    DisplayManager.BasicEffect.EmissiveColor = new Vector3();

                    DisplayManager.BasicEffect.Texture = DisplayManager.TextureData["DUST"].AniTextures[AniState.Idle][data.FrameNumber];

                    Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

                    for (int i = 0; i < DisplayManager.BasicEffect.CurrentTechnique.Passes.Count; ++i)
                    {
                        DisplayManager.BasicEffect.CurrentTechnique.Passes[i].Apply();
                    }

                    Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                                PrimitiveType.TriangleList,
                                data.QuadHighlight.Vertices, 0, 4,
                                data.QuadHighlight.Indexes, 0, 2);

                }//landed dusT    

            }
            catch (Exception)
            {
            }


        }//draw

        #endregion

        #region Update Section, Timers & Misc Updates

        /// <summary>
        /// Per-frame update. It runs physics unless dead or the level is over, then advances the
        /// hit, death, shoot, resurrect and dust timers, rebuilds the transform and clears
        /// per-frame input.
        /// </summary>
        public void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {

            //Apply physics to the image, this manages the players movement (gravity is managed in here too) as well as collisions in the environment
            if ((!data.IsFinallyDead && !data.IsDead) && !DisplayManager.IsLevelComplete)
            {
                this.ApplyPhysics(gameTime);
            }

            //Update the rumble counters
            rumbleObject.Update(gameTime.ElapsedGameTime, Game1.ControllerMapping["hero"]);

            //Check for idle counter, needs refinement
            if ((data.CurrentState.Equals(AniState.Idle))
                && (this.MissionLoc == -1))
            {
                this.IdleTimer += gameTime.ElapsedGameTime;

                // Thirty seconds of idle with no mission text switches to the sleep animation. Any
                // non-idle SetState clears the timer.
                if ((IdleTimer >= TimeSpan.FromSeconds(30)) && (!data.CurrentState.Equals(AniState.SleepIdle)))
                    this.SetState(AniState.SleepIdle);

            }

            //Queue death graphics update
            if (data.IsDead)
            {
                data.DeadCounter += gameTime.ElapsedGameTime;
            }

            if (data.IsHit)
            {
                data.HitCounter += gameTime.ElapsedGameTime;
            }//is hit

            #region Dot 

            if (IsResurrect)
                this.ressurectTimer += gameTime.ElapsedGameTime;

            if (ressurectTimer >= Settings.DeadTimeLimit)
            {
                this.ressurectTimer = TimeSpan.Zero;
                IsResurrect = false;
                this.SetState(AniState.Idle);
            }

            #endregion

            if (data.IsShooting)
            {
                data.ShootTimer += gameTime.ElapsedGameTime;
            }//is shooting

            if (data.ShootTimer >= Settings.ShootTimeLimit)
            {
                data.IsShooting = false;
                data.ShootTimer = TimeSpan.Zero;
            }//timer has exceeded limit

            //Queue Reset
            if (data.DeadCounter >= Settings.DeadTimeLimit)
            {
                data.SetQueueReset(true);
                data.DeadCounter = System.TimeSpan.Zero;
                BodyParts.ForEach(bp => { bp.EndCounter = Settings.DeadTimeLimit; });
            }

            // The hit lasts HitTimerLimit. Until then IsHit blocks further damage from sources
            // that check it.
            if (data.HitCounter >= Settings.HitTimerLimit)
            {
                data.HitCounter = TimeSpan.Zero;
                data.IsHit = false;
            }

            #region Fall Animation


            //Set when the hero has landed
            if (_isLand.Equals(true))
            {
                this.DustTimer += gameTime.ElapsedGameTime;

                //Mimick the code next to the actual grapics
                _fallFrameCounter.Update(gameTime);
            }

            //Reset the dust effect if needed
            if (this.DustTimer >= Settings.DustTimerLimit)
            {
                _isLand = false;

                this.DustTimer = System.TimeSpan.Zero;
                fallCounter = 0;
                _fallFrameCounter.Reset();
            }
            #endregion

            SetTransform();

            //Reset forces to zero if nothing happens
            Movement.X = 0;
            IsJumping = false;
            IsLongJumping = false;

        }//Update()

        /// <summary>
        /// Update matricies to their proper values
        /// </summary>
        private void SetTransform()
        {
            if (m_bUpdateMatrices == true)
            {
                // The translation is the box centre, not Position. With the box above, the
                // sprite's centre sits about 0.14 units below Position.
                Matrix.CreateTranslation((ModelBounds.Max.X + ModelBounds.Min.X) * .5f, (ModelBounds.Max.Y + ModelBounds.Min.Y) * .5f, data.Position.Z, out data.Transform);
                Matrix.CreateRotationY(data.Rotation.Y, out _tempRoatationY);
                Matrix.Multiply(ref _tempRoatationY, ref data.Transform, out data.Transform);

                //set rectangle locator, constrains the number of hero's being iteratered, instead of each in game for each name.

                //was fixed with setting the IsSideView = true entering if statements
                _rectView.X = Misc.Extension.ToInt((data.Position.X - ((DisplayManager.IsSideView) ? 5 : ((SetFacingLocation.Equals(SpriteEffects.None)) ? 3 : 7))) * 23.809523f);
                // Y is negated because world Y points up while screen rectangles grow downward.
                _rectView.Y = Misc.Extension.ToInt(-(data.Position.Y + 3f - 2f) * 23.809523f);
                // Side view uses 255x160 for the view area; otherwise 335x130. The X start also
                // shifts by 5, 3 or 7 units depending on view and facing.
                _rectView.Width = (DisplayManager.IsSideView) ? maxViewWidth : 335;
                _rectView.Height = (DisplayManager.IsSideView) ? maxViewHeight : 130;

                _rectClose.X = Misc.Extension.ToInt((data.Position.X - 1f) * 23.809523f);
                _rectClose.Y = Misc.Extension.ToInt(-(data.Position.Y + 1f - 2f) * 23.809523f);
                _rectClose.Width = maxCloseWidth;
                _rectClose.Height = maxCloseHeight;

                // The light follows the hero's position and rectangle, but only on frames that
                // rebuild the matrices.
                HeroLight.Position = data.Position;
                HeroLight.Rect = _rectClose;

                m_bUpdateMatrices = false;

            }//If needed

        }//SetTransform()


        /// <summary>
        /// Manages the animation state change and positioning of the animation Dictionary is in the class that created the object
        /// </summary>
        /// <param name="newState">Triggers the hero to go to idle, run, jump, fall, hurt etc state</param>
        public void SetState(AniState newState)
        {
            //Update the various positions and frame numbers based on Texture Map
            if (DisplayManager.TextureData[data.Title].TextureInfo.ContainsKey(newState))
            {
                data.DisplayPositionY = DisplayManager.TextureData[data.Title].TextureInfo[newState][0];
                data.MaxFrameCount = DisplayManager.TextureData[data.Title].TextureInfo[newState][1];
                data.DisplayPositionOverride = DisplayManager.TextureData[data.Title].TextureInfo[newState][2];
            }
            else
            {
                //reset values
                data.DisplayPositionY = 0;
                data.DisplayPositionOverride = 0;
                data.MaxFrameCount = 1;

            }

            //If the state is climbing or walking setup countinue state else
            if (((newState != AniState.Idle) && (newState != AniState.SleepIdle)))
            {
                IdleTimer = TimeSpan.Zero;
            }

            // Starting a jump or skyfall clears _hasLanded so the next landing in CheckNormal
            // triggers dust.
            if (((newState == AniState.JumpGun) || (newState == AniState.Jump) || (newState == AniState.SkyFallGun) || (newState == AniState.SkyFall)))
            {
                if (_hasLanded == true)
                    _hasLanded = false;
            }

            data.CurrentState = data.SettingState = newState;

        }//SetState

        #endregion

        #region Timer Related to Input

        //Maximum time hero can press and release key
        float MaxInputTime;

        #endregion

        #region Death

        /// <summary>
        /// When hero's health gets extracted particaly or fully by power of weapons
        /// </summary>
        public void OnHit(GameTime gameTime)
        {
            if (!DisplayManager.IsSideView && !this._queueFlash)
            {
                this._queueFlash = true;
            }

            DisplayManager.AudioSystem.PlaySound("heartbeat");
            data.Velocity.Y = 1.5f;
            // The knockback always points toward -X, whatever the facing. After ground drag it is
            // only about 0.034 units/s.
            data.Velocity.X = -0.5f;
            ApplyPhysics(gameTime);
            rumbleObject.Rumble_GunShot(Game1.ControllerMapping["hero"]);
        }

        public void QueueDead()
        {
            data.Health = 0;
            data.IsExploding = true;
            OnKilled();
        }

        /// <summary>
        /// Set visible parts' volecity's and rotation etc for display, when heroo hits by projectiles or explosive items, and manages summoning the hero to the reset queue
        /// </summary>
        public void OnKilled()
        {
            if (!data.IsDead)
            {
                rumbleObject.Rumble_Killed(Game1.ControllerMapping["hero"]);

                //Reset's the vecteis values so they move like particles
                for (int i = 0; i < BodyParts.Count(); i++)
                {
                    // The parts start 0.1 units in front of the hero on Z so they draw over the
                    // level.
                    BodyParts[i].Position = new Vector3(data.Position.X, data.Position.Y, data.Position.Z + .1f);
                }

                data.IsJumping = false;
                data.IsLongJumping = false;
                data.IsDead = true;

                DisplayManager.AudioSystem.PlaySound("saw");
                SetState(AniState.Explode);
            }

        }//OnKilled()

        #endregion
    }
}
