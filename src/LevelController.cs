/*
 * Runs one playable level as a screen. The constructor resets the shared level state. LoadContent
 * reads the object, map and background CSV files, then builds one instance manager for each
 * distinct model title in the normal, moving, power-up, background and flipped-background groups.
 * Each frame, HandleInput reads the pad or keyboard through InputSettings and turns it into hero
 * movement, animation states, view switches and camera targets. Update then runs a view-change
 * transition, the respawn freeze or normal play, and passes the camera eye and target to Camera3d.
 * Normal play queries the quad trees only when the hero's close rectangle changes, refilling the
 * static lists of nearby objects and visible items and bad guys that updating and drawing use.
 * Draw renders everything and the HUD and marks the level complete; after that, a jump press once
 * Settings.IsSaved is set moves on through SetLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.Input;
using MysticMayhem.Objects;

namespace MysticMayhem
{
    /// <summary>
    /// Static fields hold the hero, boss, camera, level number, quad trees and visible-object lists
    /// as single shared values. The constructor and LoadContent overwrite them for each new level.
    /// </summary>
    public class LevelController : Screen
    {
        #region variables
        /// <summary>
        /// True while the hero is frozen after a respawn. ResetLevel sets it, and Update clears it
        /// once Player.RiseTimer reaches RiseCounterFinish. GetControllerData ignores gameplay
        /// input while it is set.
        /// </summary>
        public static bool IsRise = false; 
        /// <summary>
        /// These two flags pick which turn branch Update runs during a view change. A first-person
        /// turn sets one of them, and it is cleared when ChangeCameraFinish has elapsed. When
        /// neither is set, a view change is the side/first-person toggle.
        /// </summary>
        public bool isRotatingLeft { get; set; }
        public bool isRotatingRight { get; set; }
        /// <summary>
        /// When true, LoadContent starts a new overall score table holding a zero entry for "hero".
        /// </summary>
        private bool IsNewLoad;
        public static Hero Player;
        public static Boss1 Boss;
        public static int Level;
        public static Camera Camera3d;
        public static int MaxID = 0;
        private HUD Hud;
        
        /// <summary>
        /// Set in LoadContent only when the level data left a Boss with non-null Data. It gates the
        /// boss update, the boss draw and the boss-defeat completion check.
        /// </summary>
        private bool hasBoss;
        public bool hasHeroBeenDrawn { get; set; }
        /// <summary>
        /// In first-person view, climbing moves the hero only while this is true. A sideways turn
        /// on a ladder sets it, and a turn off a ladder clears it. While it is set, the turn
        /// transition moves the look target one unit along -Z instead of along X.
        /// </summary>
        public bool seenLadder { get; set; }
        /// <summary>
        /// Spatial indexes created new in the constructor over one shared region. Update queries
        /// the static-object, bad-guy and light trees with the hero's rectangles.
        /// </summary>
        public static QuadTree<IdObject> CollisionTree;
        public static QuadTree<IdObject> BadGuyCollisionTree;
        public QuadTree<IdObject> FrontCollisionTree;
        public QuadTree<IdObject> TextItemsCollisionTree;
        public static QuadTree<Light> LightTree;
      
        /// <summary>
        /// One instance manager per distinct model title in each group, filled in LoadContent. The
        /// flip list holds a second manager for each background title except BGPRINCESS and BGBOSS,
        /// and is used only when the side view is off.
        /// </summary>
        private InstanceGroupManager InstanceGroupManagerProjectileItems;
        private List<IInstanceManager> _instanceGroupManagerItems;
        private List<IInstanceManager> _instanceGroupManagerMovingItems;
        private List<IInstanceManager> _instanceGroupManagerBackgroundItems;
        private List<IInstanceManager> _instanceGroupManagerBackgroundItemsFlip;
        private List<IInstanceManager> _instanceGroupManagerPowerUpItems;
        
        /// <summary>
        /// Wraps _isRunning, which LoadContent keeps false until the level files are read.
        /// GetControllerData, the normal branch of Update and Draw all check it.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }
         

        /// <summary>
        /// cameraPosition and lookPosition are the eye and target passed to Camera3d.set at the end
        /// of every active Update. Input and view transitions move them. cameraLookAtFirstPerson.Y
        /// holds the first-person pitch that is added to the look height.
        /// </summary>
        private Vector3 cameraLookAt = Vector3.Zero;
        private Vector3 cameraLookAtFirstPerson = Vector3.Zero;
        private Vector3 cameraPosition = Vector3.Zero;
        private Vector3 cameraPositionPrev = Vector3.Zero;
        private Vector3 lookPosition = Vector3.Zero;
        /// <summary>
        /// Elapsed time and total length of a view-change transition. lerpAmount is their tick
        /// ratio, so 250 ms into the 1 s transition gives 0.25.
        /// </summary>
        private TimeSpan ChangeCameraTimer = TimeSpan.Zero;
        private TimeSpan ChangeCameraFinish = TimeSpan.FromSeconds(1);
       
        private bool _isRunning;
        /// <summary>
        /// Set when keyboard input is not in use and the hero's pad is not connected. Draw skips
        /// the level while it is set.
        /// </summary>
        private bool _isControllerNotConnected;

        TimeSpan FinishTimer = TimeSpan.FromSeconds(32);
        TimeSpan FinishCounter = TimeSpan.Zero;
        /// <summary>
        /// Length of the respawn freeze: 200 ms of Player.RiseTimer.
        /// </summary>
        public TimeSpan RiseCounterFinish = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Set by Draw once Player.IsComplete is true. It shuts GetControllerData's gameplay
        /// branch, so only the continue press is read.
        /// </summary>
        private bool isLevelComplete;

        bool _scoreAdded;
        bool _deathRemoved;

        /// <summary>
        /// Makes the switch from the level music to the finish sound happen only once when the
        /// level completes.
        /// </summary>
        private bool isPlayingBackgroundSound;

        /// <summary>
        /// The single ButtonMap value read from pad and keyboard this frame. The first-person turn
        /// checks compare it for equality with one value, while the other checks go through
        /// InputSettings helpers.
        /// </summary>
        private ButtonMap buttonSmash;
        private bool ToggledView;
        private bool IsPressComplete;
        /// <summary>
        /// Facing sign along X in first-person view, +1 or -1. Walking forward moves the hero by
        /// it, each turn negates it, and a view toggle sets it from the last key pressed.
        /// </summary>
        private float direction;
        private float lerpAmount;
        private float zLookOffset;

        TimeSpan m_spawnTimer = TimeSpan.Zero;
        TimeSpan m_spawnTimerEnd = TimeSpan.FromSeconds(1.5);
        public static Vector2 sd = new Vector2(-100, -100);
        public static Vector2 temp = new Vector2(-100, -100);

        Vector3 _heroMovement = Vector3.Zero;

        Vector3 startLook = Vector3.Zero;
        Vector3 endLook = Vector3.Zero;

        Vector3 startPosition = Vector3.Zero;
        Vector3 endPosition = Vector3.Zero;
        
        private float endLookOffset = -0.5f;
        private float startLookOffset=0.5f;
        private bool disposed;
        /// <summary>
        /// Refilled in Update from the quad trees whenever the hero's close rectangle changes:
        /// objects near the hero, objects in view, and bad guys in view. Bad guys are updated and
        /// drawn only when they appear in CurrentBadGuys.
        /// </summary>
        public static List<IdObject> CloseByHero = new List<IdObject>();
        public static List<IdObject> CurrentDisplayItems = new List<IdObject>();
        public static List<IdObject> CurrentBadGuys = new List<IdObject>();

        List<IdObject> movingItems = new List<IdObject>();

        List<IdObject> powerUpItems = new List<IdObject>();
        /// <summary>
        /// The Player.RectClose used for the last quad-tree query. A different rectangle triggers a
        /// new query. It starts as an empty rectangle, so any non-empty RectClose queries on the
        /// first normal frame.
        /// </summary>
        Rectangle oldRect = new Rectangle();
        /// <summary>
        /// The hero's view rectangle from the last query, passed to every instance manager's
        /// Update.
        /// </summary>
        Rectangle CurrentPlayerView = new Rectangle();
        #endregion

        #region constructor
        /// <summary>
        /// Resets the shared statics and DisplayManager flags that carry over between screens: new
        /// quad trees, a new camera, empty lists, zero score and ID, and side view. Level content
        /// itself is loaded later in LoadContent.
        /// </summary>
        public LevelController(int level, bool isNewLoad)
        {
            IsPressComplete = false;
            DisplayManager.NearbyLights = new List<Light>();
            // New, empty trees replace any from a previous level, so queries never return the old
            // level's objects.
            LightTree = new QuadTree<Light>(-256, -256, 4096, 4096);
            CollisionTree = new QuadTree<IdObject>(-256, -256, 4096, 4096);
            BadGuyCollisionTree = new QuadTree<IdObject>(-256, -256, 4096, 4096);
            
            MaxID = 0;
            hasBoss = false;

            FinishCounter = TimeSpan.Zero;
            IsNewLoad = isNewLoad;
            Level = level;
            _scoreAdded = false;
            _deathRemoved = false;
            Camera3d = new Camera();
            Camera3d.CameraInit();
            Camera3d.setViewport(Game1.Graphics.GraphicsDevice.Viewport);
            IsRise = false;
            DisplayManager.LevelScore = 0;
            DisplayManager.Keys = new List<int> { };

            InputSettings.Initialize(20);

            isLevelComplete = false;
            isPlayingBackgroundSound = false;
            DisplayManager.IsSurvival = false;
            DisplayManager.IsLevelComplete = false;
            DisplayManager.IsFirstPersonView = false;
            // Every level starts in side view with the Side camera type, and the view toggle
            // cycles on from there.
            DisplayManager.IsSideView = true;
            DisplayManager.IsFromMenu = false;

            m_spawnTimer = TimeSpan.Zero;
            DisplayManager.Counter = new FrameCounter();
            temp = new Vector2(-100, -100);
            ChangeCameraTimer = TimeSpan.Zero;
            DisplayManager.IsChangingView = false;
            DisplayManager.CameraType = CameraType.Side;
            CloseByHero = new List<IdObject>();
            CurrentDisplayItems = new List<IdObject>();
            CurrentBadGuys = new List<IdObject>();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Input is read only when the screen is active and game items have been loaded. In
        /// keyboard mode the pad check is skipped. Otherwise a disconnected hero pad pushes a
        /// ControllerUnplugged screen instead of reading input.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            if (IsActive && DisplayManager.GameItems != null && DisplayManager.GameItems.Count() > 0)
            {
                if (InputSettings.InputType == InputType.Keyboard || Microsoft.Xna.Framework.Input.GamePad.GetState(Game1.ControllerMapping["hero"]).IsConnected)
                {
                    _isControllerNotConnected = false;
                    GetControllerData(gameTime);
                }
                else
                {
                    _isControllerNotConnected = true;
                    DisplayManager.AddScreen(new ControllerUnplugged());
                }
            }
        }

        /// <summary>
        /// Level 30 always plays the final track. Every other level advances SongCounter and plays
        /// the numbered level track it points to.
        /// </summary>
        public override void PlaySounds()
        {
            // Records Start as pressed in the key-down state that InputSettings keeps, before the
            // music starts.
            InputSettings.keyDownState[ButtonMap.Start] = ButtonState.Pressed;
            DisplayManager.IsFromMenu = false;
            if (Level == 30)
            {
                DisplayManager.AudioSystem.PlayBackgroundSound("Audio\\final");
            }
            else
            {
                DisplayManager.SongCounter.Change();
                DisplayManager.AudioSystem.PlayBackgroundSound("Audio\\level" + DisplayManager.SongCounter.Counter);
            }
        }

        /// <summary>
        /// Picks one of three modes in order. Normal play runs when nothing blocks control and no
        /// unviewed mission text is open. Mission text paging runs when Player.MissionLoc is 0 or
        /// more. Otherwise only the jump press that confirms level completion is read. CheckInput
        /// runs first every time so InputSettings is current for the checks that follow.
        /// </summary>
        public void GetControllerData(GameTime gameTime)
        {
            InputSettings.CheckInput(Microsoft.Xna.Framework.Input.GamePad.GetState(Game1.ControllerMapping["hero"]), Microsoft.Xna.Framework.Input.Keyboard.GetState(), gameTime);
            if (!isLevelComplete && !Player.Data.IsQueueSpecialMove && !IsRise && !Player.IsFinallyDead && !DisplayManager.IsChangingView && ((Player.MissionLoc < 0) || (Player.MissionDataItems != null && Player.MissionDataItems.IsViewed)))
            {
                // The movement vector is cleared every frame in this branch, so the hero stops
                // unless a direction is held this frame.
                _heroMovement = Vector3.Zero;
                if (!Player.IsDead && !Player.IsResurrect && IsRunning && IsActive)
                {
                    buttonSmash = InputSettings.FromInput(Microsoft.Xna.Framework.Input.GamePad.GetState(Game1.ControllerMapping["hero"]), Microsoft.Xna.Framework.Input.Keyboard.GetState());
                    // Start opens the pause menu as a pop-up. Trial mode uses SetResumeState and
                    // full mode uses SetResumeStateWithoutPurchase. ManagingPause records that the
                    // hero's controller paused the game.
                    if (InputSettings.IsStart(buttonSmash))
                    {
                        Menu menu = new Menu();
                        if (Guide.IsTrialMode)
                        {
                            menu.SetResumeState();
                        }
                        else
                        {
                            menu.SetResumeStateWithoutPurchase();
                        }
                        this.DisplayManager.ManagingPause = "hero";
                        menu.SetIsPopUp();
                        this.DisplayManager.AddScreen(menu);
                    }
                    // A new jump starts only on the ground, with no jump, long jump or ladder
                    // state active and JumpTime at zero. On a ladder, jump instead lets go,
                    // setting IsOffLadder and the fall animation.
                    if (InputSettings.IsJumping(buttonSmash))
                    {
                        if (!Player.IsJumping && !Player.IsOnLadder && Player.JumpTime == TimeSpan.Zero && Player.IsOnGround && !Player.IsOffLadder && !Player.IsLongJumping)
                        {
                            Player.IsJumping = true;

                            Player.SetState(AniState.Jump);
                            DisplayManager.AudioSystem.PlaySound("jump");
                        }
                        if (!Player.IsOffLadder && Player.IsOnLadder)
                        {
                            Player.IsOffLadder = true;

                            Player.SetState(AniState.SkyFall);
                        }

                    }
                    float cameraOffset;
                    float lookOffset;
                    // Side and Slow views: left and right walk along X, up and down climb only
                    // while Data.IsOnLadder is true, and then the camera eases toward the hero.
                    if (!DisplayManager.IsFirstPersonView)
                    {

                        // On a ladder the hero cannot move sideways while shooting. If right and
                        // left are both held, the left block runs second and leaves X at -1.
                        if (InputSettings.IsMovingRight(buttonSmash))
                        {
                            if (!Player.IsOnLadder || (Player.IsOnLadder && !Player.IsShooting))
                            {
                                _heroMovement.X = 1;
                            }
                            if (!Player.IsOnLadder)
                            {
                                Player.Data.SetIsOnLadder(false);
                            }

                            // Airborne test: flying, off the ground, or vertical speed above 1 in
                            // either direction shows SkyFall. Otherwise the hero walks, unless a
                            // jump is under way.
                            if (Player.Data.IsFlying || !Player.IsOnGround || (Math.Abs(Player.Data.Velocity.Y) > 1))
                            {
                                Player.SetState(AniState.SkyFall);
                            }
                            else if (!Player.IsJumping)
                            {
                                Player.SetState(AniState.Walk);
                            }

                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Right;
                        }
                        if (InputSettings.IsMovingLeft(buttonSmash))
                        {
                            if (!Player.IsOnLadder || (Player.IsOnLadder && !Player.IsShooting))
                            {
                                _heroMovement.X = -1;
                            }
                            if (!Player.IsOnLadder)
                            {
                                Player.Data.SetIsOnLadder(false);
                            }
                            if (Player.Data.IsFlying || !Player.IsOnGround || (Math.Abs(Player.Data.Velocity.Y) > 1))
                            {
                                Player.SetState(AniState.SkyFall);
                            }
                            else if (!Player.IsJumping)
                            {
                                Player.SetState(AniState.Walk);
                            }

                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Left;
                        }



                        // Climb input sets Y to -1 or 1 unless the hero is shooting, but the climb
                        // animation plays either way.
                        if (InputSettings.IsMovingDown(buttonSmash) && Player.Data.IsOnLadder)
                        {
                            if (!Player.IsShooting)
                            {
                                _heroMovement.Y = -1;
                            }

                            Player.SetState(AniState.Climb);

                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Down;
                        }
                        if (InputSettings.IsMovingUp(buttonSmash) && Player.Data.IsOnLadder)
                        {
                            if (!Player.IsShooting)
                            {
                                _heroMovement.Y = 1;
                            }

                            Player.SetState(AniState.Climb);

                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Up;
                        }

                        // Pressing up after letting go of a ladder clears IsOffLadder, which both
                        // the jump check and the idle check read.
                        if (InputSettings.IsMovingUp(buttonSmash) && Player.IsOffLadder)
                        {
                            Player.IsOffLadder = false;
                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Up;
                        }


                        // Each lerp uses its rate times the frame's seconds as its fraction. At 60
                        // fps (about 0.0167 s), a rate of 4 closes about 6.7% of the gap per
                        // frame, and Slow's 0.5 closes about 0.8%. The look height eases from the
                        // camera's height toward 0.3 below the hero, faster after 500 ms of
                        // falling.
                        lookPosition.X = Player.Position.X;
                        lookPosition.Y = MathHelper.Lerp(cameraPosition.Y, Player.Position.Y - 0.3f, ((Player.FallTimer > TimeSpan.FromMilliseconds(500)) ? 8 : 3) * (float)gameTime.ElapsedGameTime.TotalSeconds);
                        lookPosition.Z = Player.Position.Z;
                        cameraPosition.X = MathHelper.Lerp(cameraPosition.X, Player.Position.X, ((DisplayManager.CameraType == CameraType.Slow) ? 0.5f : 4) * (float)gameTime.ElapsedGameTime.TotalSeconds);
                        // After 550 ms of falling, the camera aims 0.5 below the hero, catches up
                        // at rate 8 instead of 3, and eases back toward Z 7.5 instead of 5.5.
                        cameraPosition.Y = MathHelper.Lerp(cameraPosition.Y, Player.Position.Y + (Player.FallTimer > TimeSpan.FromMilliseconds(550) ? -0.5f : 0), ((Player.FallTimer > TimeSpan.FromMilliseconds(550)) ? 8 : 3) * (float)gameTime.ElapsedGameTime.TotalSeconds);
                        cameraPosition.Z = MathHelper.Lerp(cameraPosition.Z, (Player.FallTimer > TimeSpan.FromMilliseconds(550)) ? 7.5f : 5.5f, 2 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                    }
                    else
                    {
                        // In first-person view, up walks forward along X by direction. Down, left
                        // and right are read as turns rather than steps.
                        if (InputSettings.IsMovingUp(buttonSmash) && !Player.Data.IsOnLadder)
                        {
                            if (!Player.IsOnLadder || (Player.IsOnLadder && !Player.IsShooting))
                            {
                                _heroMovement.X = direction;
                            }
                            if (!Player.IsOnLadder)
                            {
                                Player.Data.SetIsOnLadder(false);
                            }
                            if (Player.Data.IsFlying || !Player.IsOnGround || (Math.Abs(Player.Data.Velocity.Y) > 1))
                            {
                                Player.SetState(AniState.SkyFall);
                            }
                            else if (!Player.IsJumping)
                            {
                                Player.SetState(AniState.Walk);
                            }

                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Up;
                        }
                        // Off a ladder, Down, Left and Right each turn the hero around. direction
                        // flips, the turn branch matching the current sprite facing is armed,
                        // seenLadder is cleared and the transition timer restarts. No turn can
                        // start while a view change is already running.
                        if (buttonSmash == ButtonMap.Down && !Player.Data.IsOnLadder && !DisplayManager.IsChangingView)
                        {
                            direction *= -1;
                            if (Player.SetFacingLocation == SpriteEffects.None)
                            {
                                isRotatingLeft = true;
                            }
                            else
                            {
                                isRotatingRight = true;
                            }
                            seenLadder = false;
                            ChangeCameraTimer = TimeSpan.Zero;
                            ToggledView = false;
                            DisplayManager.IsChangingView = true;
                            DisplayManager.PreviousKeyStateMapping["hero"] = Player.SetFacingLocation == SpriteEffects.None ? PreviousKeyState.ViewLeft : PreviousKeyState.ViewRight;
                        }
                        if (buttonSmash == ButtonMap.Left && !Player.Data.IsOnLadder && !DisplayManager.IsChangingView)
                        {
                            direction *= -1;
                            if (Player.SetFacingLocation == SpriteEffects.None)
                            {
                                isRotatingLeft = true;
                            }
                            else
                            {
                                isRotatingRight = true;
                            }

                            ChangeCameraTimer = TimeSpan.Zero;
                            ToggledView = false;
                            seenLadder = false;
                            DisplayManager.IsChangingView = true;
                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Left;
                        }
                        if (buttonSmash == ButtonMap.Right && !Player.Data.IsOnLadder && !DisplayManager.IsChangingView)
                        {
                            direction *= -1;
                            
                            if (Player.SetFacingLocation == SpriteEffects.None)
                            {
                                isRotatingLeft = true;
                            }
                            else
                            {
                                isRotatingRight = true;
                            }
                            DisplayManager.IsChangingView = true;
                            ChangeCameraTimer = TimeSpan.Zero;
                            ToggledView = false;
                            seenLadder = false;
                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Right;
                        }
                        // On a ladder, Left always arms the left turn and Right the right turn,
                        // whatever the sprite facing. Both leave seenLadder true, which allows
                        // first-person climbing.
                        if (buttonSmash == ButtonMap.Left && Player.Data.IsOnLadder && !DisplayManager.IsChangingView)
                        {
                            direction *= -1;
                            isRotatingLeft = true;

                            ChangeCameraTimer = TimeSpan.Zero;
                            ToggledView = false;
                            if (!seenLadder)
                            {
                                seenLadder = !seenLadder;
                            }

                            DisplayManager.IsChangingView = true;
                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Left;
                        }
                        if (buttonSmash == ButtonMap.Right && Player.Data.IsOnLadder && !DisplayManager.IsChangingView)
                        {
                            direction *= -1;

                            isRotatingRight = true;


                            ChangeCameraTimer = TimeSpan.Zero;
                            ToggledView = false;
                            if (!seenLadder)
                            {
                                seenLadder = !seenLadder;
                            }
                            DisplayManager.IsChangingView = true;
                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Right;
                        }
                        // Climbing in first-person view moves the hero only after a ladder turn
                        // has set seenLadder. Without it the climb animation plays but the hero
                        // stays put.
                        if (InputSettings.IsMovingUp(buttonSmash) && Player.Data.IsOnLadder)
                        {
                            if (seenLadder && !Player.IsShooting)
                            {
                                _heroMovement.Y = 1;
                            }

                            Player.SetState(AniState.Climb);

                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Up;
                        }
                        if (InputSettings.IsMovingDown(buttonSmash) && Player.Data.IsOnLadder)
                        {
                            if (seenLadder && !Player.IsShooting)
                            {
                                _heroMovement.Y = -1;
                            }

                            Player.SetState(AniState.Climb);
                            DisplayManager.PreviousKeyStateMapping["hero"] = PreviousKeyState.Down;
                        }
                    

                        // View up and view down nudge the first-person look height by 0.02 per
                        // frame, with no bound here. A view toggle resets it to zero.
                        if (InputSettings.IsViewDown(buttonSmash))
                        {
                                    cameraLookAtFirstPerson.Y -= 0.02f;
                        }
                        if (InputSettings.IsViewUp(buttonSmash))
                        {
                            cameraLookAtFirstPerson.Y += 0.02f;
                        }
                        cameraOffset = -0.1f;
                        lookOffset = 0.1f;
                        // lookOffset places the look target ahead of the hero and cameraOffset
                        // places the camera behind, both along X in the facing direction.
                        if (direction < 0)
                        {
                            lookOffset = -0.1f;
                            cameraOffset = 0.1f;
                        }
                        // The look target sits 0.1 ahead of the hero, and the camera 0.1 behind,
                        // both 0.1 above the hero's height. The look target also carries the pitch
                        // offset.
                        lookPosition = new Vector3(Player.Position.X + lookOffset, Player.Position.Y + 0.1f + (cameraLookAtFirstPerson.Y), Player.Position.Z);
                        // The camera height bobs with the hero's X by sin(X·π)·2·0.002, which is
                        // at most 0.004. At X = 0.5 the camera sits 0.004 lower, and at X = 1 the
                        // offset is zero.
                        cameraPosition = new Vector3(Player.Position.X + cameraOffset, Player.Position.Y + 0.1f - (float)(Math.Sin(Player.Position.X * Math.PI) * 2) * 0.002f, Player.Position.Z);
                    }
                    // Chooses a resting animation in four cases: no button held while walking,
                    // during a jump, a frame-zero animation with no horizontal speed, or SkyFall
                    // with vertical speed stopped. None of the branches replace SleepIdle.
                    if ((buttonSmash == ButtonMap.None && !Settings.IsNonIdle(Player.Data.CurrentState) && Player.Data.CurrentState != AniState.Dead && Player.Data.CurrentState == AniState.Walk && !Player.IsJumping) || (Player.JumpTime > TimeSpan.Zero) || (Player.Data.FrameNumber == 0 && Player.Velocity.X == 0 && Player.Velocity.Y <= 1 && (!Player.IsJumping || !Player.IsLongJumping)) || (Player.Data.CurrentState == AniState.SkyFall && Player.Velocity.Y == 0))
                    {
                        // Grounded, with no horizontal movement, vertical speed at most 1.1 and
                        // not on a ladder, the hero goes Idle. Otherwise, off a ladder, flying or
                        // long jumping gives SkyFall, and on a ladder with no movement gives
                        // ClimbIdle.
                        if (Player.IsOnGround && Player.Movement.X == 0 && (Player.Velocity.Y <= 1.1f) && !Player.IsOnLadder && Player.Data.CurrentState != AniState.SleepIdle)
                        {
                          
                              Player.SetState(AniState.Idle);
                            
                            Player.IsOffLadder = false;
                        }
                        else if (((!Player.IsOnLadder || Player.IsFlying || Player.IsLongJumping) && Player.Data.CurrentState != AniState.SleepIdle))
                        {
                                Player.SetState(AniState.SkyFall);
                            
                            Player.IsOffLadder = false;
                        }
                        else if ((Player.IsOnLadder && Player.Movement.X == 0 && Player.Movement.Y == 0 && Player.Data.CurrentState != AniState.SleepIdle && !Player.IsOffLadder))
                        {
                                Player.SetState(AniState.ClimbIdle);
                            
                        }
                        else if (!Player.IsOnLadder && Player.IsLongJumping && !Player.IsJumping && Player.Data.CurrentState != AniState.SleepIdle)
                        {
                                Player.SetState(AniState.Idle);
                           
                            Player.IsOffLadder = false;
                        }
                    }

                    // The view toggle cycles Side → Slow → FPS → Side. Side to Slow only changes
                    // camera speed and needs no transition. The other two steps start the timed
                    // transition in Update. direction comes from the last key: Left or Down gives
                    // -1, and anything else or no entry gives +1.
                    if (InputSettings.IsToggleView(buttonSmash) && !DisplayManager.IsChangingView)
                    {
                        cameraLookAtFirstPerson = Vector3.Zero;
                        ChangeCameraTimer = TimeSpan.Zero;
                        ToggledView = false;
                        if (DisplayManager.PreviousKeyStateMapping.ContainsKey("hero"))
                        {
                            if (DisplayManager.PreviousKeyStateMapping["hero"] == PreviousKeyState.Left || DisplayManager.PreviousKeyStateMapping["hero"] == PreviousKeyState.Down)
                            {
                                direction = -1;
                            }
                            else
                            {
                                direction = 1;
                            }
                        }
                        else
                        {
                            direction = 1;
                        }
                        if (DisplayManager.CameraType == CameraType.Side)
                        {
                            DisplayManager.IsFirstPersonView = false;
                            DisplayManager.CameraType = CameraType.Slow;
                            DisplayManager.IsChangingView = false;
                        }
                        else if (DisplayManager.CameraType == CameraType.Slow)
                        {
                            DisplayManager.IsFirstPersonView = true;
                            DisplayManager.CameraType = CameraType.FPS;
                            DisplayManager.IsChangingView = true;
                        }
                        else if (DisplayManager.CameraType == CameraType.FPS)
                        {
                            DisplayManager.CameraType = CameraType.Side;
                            DisplayManager.IsFirstPersonView = false;

                            DisplayManager.IsChangingView = true;
                        }
                    }
                    // The punch input fires a projectile through the hero.
                    if (InputSettings.IsPunch(buttonSmash))
                    {
                        Player.ShootProjectile();
                    }

                    // Movement is handed to the hero only while it is visible, and
                    // cameraPositionPrev keeps this frame's camera position.
                    if (Player.Data.IsVisible)
                    {
                        Player.Movement = _heroMovement;
                        cameraPositionPrev = cameraPosition;
                    }
                }
            }
            else if (Player.MissionLoc >= 0)
            {
                // Each jump reading moves the mission text on by 4 entries. Once past the last
                // entry, the mission closes, the compass appears and music returns to
                // Settings.MusicVolume. With 10 entries the position goes 0, 4, 8, then 12 > 9
                // closes it.
                buttonSmash = InputSettings.FromInput(Microsoft.Xna.Framework.Input.GamePad.GetState(Game1.ControllerMapping["hero"]), Microsoft.Xna.Framework.Input.Keyboard.GetState());
                if (InputSettings.IsJumping(buttonSmash))
                {

                    Player.MissionDataItems.DisplayPosition += 4;
                    if (Player.MissionDataItems.DisplayPosition > Player.MissionDataItems.DisplayText.Count() - 1)
                    {
                        Player.MissionLoc = -1;
                        Player.MissionDataItems.IsViewed = true;
                        Player.isCompassShown = true;
                        DisplayManager.AudioSystem.SetMusicVolume(Settings.MusicVolume);
                    }
                }

                // The camera keeps following the hero while mission text is open, aiming 0.7 above
                // it at the side-view speeds.
                lookPosition.X = Player.Position.X;
                lookPosition.Y = MathHelper.Lerp(cameraPosition.Y, Player.Position.Y, 3 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                lookPosition.Z = Player.Position.Z;
                cameraPosition.X = MathHelper.Lerp(cameraPosition.X, Player.Position.X, ((DisplayManager.CameraType == CameraType.Slow) ? 0.5f : 4) * (float)gameTime.ElapsedGameTime.TotalSeconds);
                cameraPosition.Y = MathHelper.Lerp(cameraPosition.Y, Player.Position.Y+0.7f, 3 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                cameraPosition.Z = MathHelper.Lerp(cameraPosition.Z, 5.5f, 2 * (float)gameTime.ElapsedGameTime.TotalSeconds);
               

            }
            else
            {

                // Reached when the level is complete and in the other blocked states. The jump
                // counts only once Settings.IsSaved is set, and Update acts on IsPressComplete
                // only while Player.IsComplete is true.
                buttonSmash = InputSettings.FromInput(Microsoft.Xna.Framework.Input.GamePad.GetState(Game1.ControllerMapping["hero"]), Microsoft.Xna.Framework.Input.Keyboard.GetState());
                if (InputSettings.IsJumping(buttonSmash))
                {
                    if (Settings.IsSaved)
                    {
                        IsPressComplete = true;

                    }
                }
            }
        }

        /// <summary>
        /// Respawns the hero at DisplayManager.CheckPoint. It adds one to the hero's death count,
        /// forces the side camera, puts the camera at Z 5 and 0.3 above the hero, and starts the
        /// rise freeze that Update runs for RiseCounterFinish. Update calls it when
        /// Player.QueueReset is set.
        /// </summary>
        public void ResetLevel()
        {
            DisplayManager.CameraType = CameraType.Side;
             DisplayManager.IsSideView = true;
            DisplayManager.DeathMapping["hero"] = DisplayManager.DeathMapping["hero"] + 1;
            DisplayManager.IsFirstPersonView = false;
            cameraLookAtFirstPerson = Vector3.Zero;

            Player.Position = DisplayManager.CheckPoint;
            lookPosition = Player.Position;
            cameraPosition = new Vector3(Player.Position.X ,Player.Position.Y+0.3f, 5f);
            DisplayManager.AudioSystem.PlaySound("spawn");
            Player.ResetPlayerType2();
            Player.IsDead = false;
            Player.IsVisible = true;
            Player.SetState(AniState.Resurrect);
            Player.IsResurrect = true;
            IsRise = true;
            Player.RiseTimer = TimeSpan.Zero;
        }

        /// <summary>
        /// In trial mode only targets up to 3 load, and any higher target shows ShowBuyGame
        /// instead. Both paths return to side view and remove this screen. Level still holds the
        /// level being left, so leaving level 30 plays the end movie and every other level returns
        /// to LevelSelect.
        /// </summary>
        public void SetLevel(int to, int from)
        {
            if (Guide.IsTrialMode == false || (Guide.IsTrialMode == true && to <= 3))
            {
                DisplayManager.IsFirstPersonView = false;
                Player.SetState(AniState.Idle);
                cameraLookAtFirstPerson = Vector3.Zero;
                DisplayManager.IsSideView = true;
                this.DisplayManager.level = to;
                Loading.Reset();

                DisplayManager.AudioSystem.StopBackgroundSounds();

                if (Level == 30)
                {
                    Loading.Reset();
                    Loading.Load(this.DisplayManager, true, false,false, true, new Screen[] { new Movie(true,false, VideoType.End) });
                }
                else
                {
                    Loading.Load(this.DisplayManager, true, false, false, true, new Screen[] { new LevelSelect() });
                }
                DisplayManager.Keys = new List<int>();
                this.DisplayManager.RemoveScreen(this);
            }
            else
            {
                DisplayManager.IsFirstPersonView = false;
                cameraLookAtFirstPerson = Vector3.Zero;
                DisplayManager.IsSideView = true;
                this.DisplayManager.AddScreen(new ShowBuyGame());
                this.DisplayManager.RemoveScreen(this);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// The item dictionaries are created empty before the readers run, and the instance
        /// managers are built from their contents afterwards. Each manager covers one distinct
        /// Title within its group. Player is read after loading to place the camera, so the loading
        /// steps must have set it.
        /// </summary>
        public override void LoadContent()
        {
            if (DisplayManager.Content == null)
                DisplayManager.Content = new ContentManager(this.DisplayManager.Game.Services, "Content");

            Boss = null;
            Settings.IsSaved = false;
            LevelReader levelReader = new LevelReader();
            DisplayManager.GameItems = new Dictionary<int, IGameObject3D>();
            DisplayManager.MovingGameItems = new Dictionary<int, IGameObject3D>();
            DisplayManager.EffectData = new Dictionary<string, Effect>();
            DisplayManager.BackgroundGameItems = new Dictionary<int, IGameObject3D>();
            DisplayManager.ExplodeItems = new ExplodeManager();
            DisplayManager.TextItems = new TextManager();
            DisplayManager.ProjectileItems = new ProjectileManager();

            DisplayManager.RimEffect = DisplayManager.Content.Load<Effect>("Effects\\Instance\\RimEffect");
            DisplayManager.DisplayEffect = DisplayManager.Content.Load<Effect>("Effects\\Instance\\InstanceEffect");
            DisplayManager.DisplayEffectNonLight = DisplayManager.Content.Load<Effect>("Effects\\Instance\\NonLightInstanceEffect");
            Hud = new HUD();
            Hud.HUDInit(this.DisplayManager.Game.Services);
            _isRunning = false;


            

            // Model data is read before the map. The map and background files come from the folder
            // for the current Level; for example, Level 4 reads LevelData\Level4\Map.csv under the
            // content root.
            levelReader.ReadObjects(DisplayManager.Content.RootDirectory + "\\LevelData\\ModelData\\Objects.csv");

            // Only a new load resets the overall score. A continued run keeps the existing totals.
            if (IsNewLoad)
            {
                DisplayManager.OverallScore = new Dictionary<string, decimal>();
                DisplayManager.OverallScore.Add("hero", 0);
            }

            string mapfile = DisplayManager.Content.RootDirectory + "\\LevelData\\Level" + Level + "\\Map.csv";

            levelReader.ReadMap(ref Camera3d, cameraLookAt, mapfile);

            levelReader.ReadBackgrounds(DisplayManager.Content.RootDirectory + "\\LevelData\\Level" + Level + "\\BackgroundMap.csv", Level);

            mapfile = null;
            levelReader = null;

            _isRunning = true;
            _instanceGroupManagerItems = new List<IInstanceManager>();
            _instanceGroupManagerBackgroundItems = new List<IInstanceManager>();
            _instanceGroupManagerBackgroundItemsFlip = new List<IInstanceManager>();
            _instanceGroupManagerMovingItems = new List<IInstanceManager>();
            _instanceGroupManagerPowerUpItems = new List<IInstanceManager>();
            // Titles drawn with the non-lit instance manager. In the normal group, a model whose
            // name contains "face" in any letter case is handled the same way.
            string[] NonLightItems = new string[] { "LA", "LAD", "W", "WD", "JPL", "JPLD", "JPL2x2", "WF", "WFD", "WF2x2", "JT", "MPL", "MPR", "SPL", "SPR", "LB", "WI", "WID", "WI2x2", "BGL", "BGLD", "BGL2x2", "SSA", "SA", "SSO", "SSOL", "BGW", "BGWD", "BGW2x2", "WBG", "WBGD", "WBG2x2", "L", "L1", "L1D", "L12x2", "X", "*","HT" };
            // Titles listed in Settings.MovingItems are left out of the normal group.
            var distinctModelItemsList = DisplayManager.GameItems.Where(x => !Settings.MovingItems.Contains(x.Value.Title)).Select(x => x.Value.Title).Distinct().ToList();
            distinctModelItemsList.ForEach(mn =>
            {
                IInstanceManager instanceGroupManager = null;
                if (DisplayManager.TextureData[mn].ModelName.ToLower().Contains("face") || NonLightItems.Contains(mn))
                {
                     instanceGroupManager = new InstanceGroupManagerNonLight();
                }
                else
                {
                    instanceGroupManager = new InstanceGroupManager();
                }
                instanceGroupManager.Initialize(mn, GroupType.Normal);
                _instanceGroupManagerItems.Add(instanceGroupManager);
                instanceGroupManager = null;
            });
            // Every projectile shares one manager, initialised with the title "PF".
            InstanceGroupManagerProjectileItems = new InstanceGroupManager();
            InstanceGroupManagerProjectileItems.Initialize("PF", GroupType.Projectile);
           
            var distinctModelItemsMovingList = DisplayManager.MovingGameItems.Select(x => x.Value.Title).Distinct().ToList();
            distinctModelItemsMovingList.ForEach(mmn =>
            {
                IInstanceManager instanceGroupManager = null;
                if (NonLightItems.Contains(mmn))
                {
                    instanceGroupManager = new InstanceGroupManagerNonLight();
                }
                else
                {
                    instanceGroupManager = new InstanceGroupManager();
                }
                instanceGroupManager.Initialize(mmn, GroupType.Moving);
                _instanceGroupManagerMovingItems.Add(instanceGroupManager);
            });
            var distinctModelItemsPowerUpsList = DisplayManager.PowerUpItems.Select(x => x.Value.Title).Distinct().ToList();
            distinctModelItemsPowerUpsList.ForEach(pun =>
            {
                IInstanceManager instanceGroupManager = null;
                if (NonLightItems.Contains(pun))
                {
                    instanceGroupManager = new InstanceGroupManagerNonLight();
                }
                else
                {
                    instanceGroupManager = new InstanceGroupManager();
                }
                instanceGroupManager.Initialize(pun, GroupType.PowerUps);
                _instanceGroupManagerPowerUpItems.Add(instanceGroupManager);
            });
            var distinctModelItemsBackgroundList = DisplayManager.BackgroundGameItems.Select(x => x.Value.Title).Distinct().ToList();
            distinctModelItemsBackgroundList.ForEach(bmn =>
            {
                IInstanceManager instanceGroupManager = null;
                if (NonLightItems.Contains(bmn))
                {
                    instanceGroupManager = new InstanceGroupManagerNonLight();
                }
                else
                {
                    instanceGroupManager = new InstanceGroupManager();
                }
                instanceGroupManager.Initialize(bmn, GroupType.Background);
                _instanceGroupManagerBackgroundItems.Add(instanceGroupManager);
                // Each background title also gets a FlipBackground manager, except BGPRINCESS and
                // BGBOSS in any letter case. These extra managers are updated and drawn only when
                // the side view is off.
                if (bmn.ToUpper() != "BGPRINCESS" && bmn.ToUpper() != "BGBOSS")
                {
                    if (NonLightItems.Contains(bmn))
                    {
                        instanceGroupManager = new InstanceGroupManagerNonLight();
                    }
                    else
                    {
                        instanceGroupManager = new InstanceGroupManager();
                    }
                    instanceGroupManager.Initialize(bmn, GroupType.FlipBackground);
                    _instanceGroupManagerBackgroundItemsFlip.Add(instanceGroupManager);
                }
            });
            distinctModelItemsBackgroundList = null;
            distinctModelItemsPowerUpsList = null;
            distinctModelItemsMovingList = null;
            distinctModelItemsList = null;

            // The camera starts at Z 5, level with the hero, and looks straight at it.
            cameraPosition = new Vector3(Player.Position.X, Player.Position.Y, 5f);
            lookPosition = new Vector3(Player.Position.X, Player.Position.Y, Player.Position.Z);
            PlaySounds();

            // Resets XNA's elapsed-time tracking so the time spent loading is not fed to the first
            // update.
            this.DisplayManager.Game.ResetElapsedTime();
            // The boss logic is enabled only when loading left a Boss with its Data set.
            if (Boss != null && Boss.Data != null)
            {
                hasBoss = true;
            }

        }

        /// <summary>
        /// Empties the shared dictionaries of static items, backgrounds and bad guys. The other
        /// collections stay as they are until the next level replaces them.
        /// </summary>
        public override void UnloadContent()
        {
            DisplayManager.GameItems.Clear();
            DisplayManager.BackgroundGameItems.Clear();
            DisplayManager.BadGuys.Clear();
        }

        private bool IsNewSet;

        /// <summary>
        /// Runs on every normal frame. It updates the moving, power-up and projectile managers with
        /// the current view rectangle, then the bad guys in CurrentBadGuys that still exist in
        /// DisplayManager.BadGuys, then explosions and floating text.
        /// </summary>
        public void UpdateMovingItems(GameTime gameTime, bool isNewSet)
        {
            for (int i = 0; i < _instanceGroupManagerMovingItems.Count(); i++)
            {
                _instanceGroupManagerMovingItems[i].Update(gameTime, CurrentPlayerView);
            }
            for (int i = 0; i < _instanceGroupManagerPowerUpItems.Count(); i++)
            {
                _instanceGroupManagerPowerUpItems[i].Update(gameTime, CurrentPlayerView);
            }

            InstanceGroupManagerProjectileItems.Update(gameTime, CurrentPlayerView);
            for (int i = 0; i < CurrentBadGuys.Count; i++)
            {
                if (DisplayManager.BadGuys.ContainsKey(CurrentBadGuys[i].Id))
                {
                    DisplayManager.BadGuys[CurrentBadGuys[i].Id].Update(gameTime, Camera3d,true);
                }
            }
            
            DisplayManager.ExplodeItems.Update(gameTime, Camera3d);
            DisplayManager.TextItems.Update(gameTime, Camera3d);
        }

        /// <summary>
        /// Called only when the hero's close rectangle changes, so static items and backgrounds
        /// refresh once per new query rather than every frame. Flipped backgrounds are included
        /// only when the side view is off.
        /// </summary>
        public void UpdateItems(GameTime gameTime)
        {
            if (!DisplayManager.IsSideView)
            {

                for (int i = 0; i < _instanceGroupManagerBackgroundItemsFlip.Count(); i++)
                {
                    _instanceGroupManagerBackgroundItemsFlip[i].Update(gameTime, CurrentPlayerView);
                }
            }
            for (int i = 0; i < _instanceGroupManagerBackgroundItems.Count(); i++)
            {
                _instanceGroupManagerBackgroundItems[i].Update(gameTime, CurrentPlayerView);
            }
            for (int i = 0; i < _instanceGroupManagerItems.Count(); i++)
            {
                _instanceGroupManagerItems[i].Update(gameTime, CurrentPlayerView);
            }
        }

        /// <summary>
        /// One of three branches runs per active frame: a view-change transition, the respawn
        /// freeze, or normal play. Camera3d.set runs after whichever branch ran, so the eye and
        /// target set by input or a transition take effect that same frame.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (IsActive)
            {
                DisplayManager.Counter.Update(gameTime);
                if (DisplayManager.IsChangingView)
                {
                    // Turning: over ChangeCameraFinish the look target swings from the hero to an
                    // end point, while the camera stays where input left it. Off a ladder, the end
                    // point is X + (-0.5 + direction): with direction -1 that is 1.5 to the left,
                    // and with +1 it is 0.5 to the right. On a ladder it is 1 unit along -Z.
                    if (isRotatingLeft)
                    {
                        ChangeCameraTimer += gameTime.ElapsedGameTime;
                        lerpAmount = (float)ChangeCameraTimer.Ticks / (float)ChangeCameraFinish.Ticks;
                        startLookOffset = seenLadder ? 0 : -0.5f + direction;
                        zLookOffset = seenLadder ? -1 : 0;
                        
                        endLook = new Vector3(Player.Position.X + startLookOffset, Player.Position.Y, Player.Position.Z + zLookOffset);
                        lookPosition = Vector3.Lerp(Player.Position, endLook, lerpAmount);
                        
                        if (ChangeCameraTimer.TotalMilliseconds >= ChangeCameraFinish.TotalMilliseconds)
                        {
                            DisplayManager.IsChangingView = false;
                            isRotatingLeft = false;
                        }
                    }
                    else if (isRotatingRight)
                    {
                        ChangeCameraTimer += gameTime.ElapsedGameTime;
                        lerpAmount = (float)ChangeCameraTimer.Ticks / (float)ChangeCameraFinish.Ticks;
                        // Mirror of the left turn. Off a ladder the end point is X + 0.5 +
                        // direction, so +1.5 or -0.5.
                        startLookOffset = seenLadder ? 0 : 0.5f + direction;
                        zLookOffset = seenLadder ? -1 : 0;
                        endLook = new Vector3(Player.Position.X + startLookOffset, Player.Position.Y, Player.Position.Z + zLookOffset);
                        lookPosition = Vector3.Lerp(Player.Position, endLook, lerpAmount);
                        if (ChangeCameraTimer.TotalMilliseconds >= ChangeCameraFinish.TotalMilliseconds)
                        {
                            DisplayManager.IsChangingView = false;
                            isRotatingRight = false;
                        }
                    }
                    else
                    {

                        // Side/first-person toggle. Entering first person, the camera slides from
                        // Z 5 onto the hero while the look target moves 0.5 ahead. Leaving, both
                        // move the opposite way. A last key of Left or Down puts that 0.5 on the
                        // -X side.
                        ChangeCameraTimer += gameTime.ElapsedGameTime;
                        lerpAmount = (float)ChangeCameraTimer.Ticks / (float)ChangeCameraFinish.Ticks;
                        startLookOffset = 0.5f;
                        endLookOffset = -0.5f;
                        if (DisplayManager.PreviousKeyStateMapping["hero"] == PreviousKeyState.Left || DisplayManager.PreviousKeyStateMapping["hero"] == PreviousKeyState.Down)
                        {
                            startLookOffset = -0.5f;
                            endLookOffset = 0.5f;
                        }
                        startPosition = new Vector3(Player.Position.X, Player.Position.Y, 5f);

                        if (DisplayManager.IsFirstPersonView) { 
                            endLook = new Vector3(Player.Position.X + startLookOffset, Player.Position.Y + 0.1f + (cameraLookAtFirstPerson.Y), Player.Position.Z);
                            lookPosition = Vector3.Lerp(Player.Position, endLook, lerpAmount);
                            cameraPosition = Vector3.Lerp(startPosition, Player.Position, lerpAmount);
                        }
                        else
                        {
                            lookPosition =  Vector3.Lerp(new Vector3(Player.Position.X + startLookOffset, Player.Position.Y + 0.1f + (cameraLookAtFirstPerson.Y), Player.Position.Z), Player.Position, lerpAmount );
                            cameraPosition = Vector3.Lerp(Player.Position, startPosition, lerpAmount);
                        }

                        // IsSideView flips once, when less than 600 ms remain. With the 1 s
                        // transition that happens about 400 ms in, so flipped backgrounds switch
                        // while the camera is still moving.
                        if ((ChangeCameraFinish.TotalMilliseconds - ChangeCameraTimer.TotalMilliseconds) < 600 && !ToggledView)
                        {
                            DisplayManager.IsSideView = !DisplayManager.IsSideView;
                            ToggledView = true;
                        }
                        else if (ChangeCameraTimer.TotalMilliseconds >= ChangeCameraFinish.TotalMilliseconds)
                        {
                            DisplayManager.IsChangingView = false;
                        }
                    }
                }
                else if (IsRise)
                {
                    // Respawn freeze: velocity and movement are zeroed every frame until RiseTimer
                    // reaches 200 ms.
                    Player.RiseTimer += gameTime.ElapsedGameTime;
                    Player.Velocity = Vector3.Zero;
                    Player.Movement = Vector3.Zero;

                    if (Player.RiseTimer.TotalMilliseconds >= RiseCounterFinish.TotalMilliseconds)
                    {
                        IsRise = false;
                        Player.RiseTimer = TimeSpan.Zero;
                        
                    }
                }
                else
                {
                    // The hero updates first so its rectangles are current for the tree queries
                    // that follow.
                    if (Player.Data.IsVisible  && IsRunning)
                    {
                        // Any exception from the hero, item, bad-guy or boss updates is caught and
                        // discarded, and the rest of Update still runs.
                        try
                        {
                            Player.Update(gameTime, Camera3d, true);
                            IsNewSet = false;
                            // The trees are queried only when RectClose changes: objects near the
                            // hero, objects and bad guys in the view rectangle, and lights in
                            // view. Static items update only on these frames.
                            if (Player.RectClose != oldRect)
                            {
                                CurrentPlayerView = Player.RectView;
                                CloseByHero.Clear();
                                CurrentDisplayItems.Clear();
                                CurrentBadGuys.Clear();
                                CollisionTree.GetObjects(Player.RectClose, ref CloseByHero);
                                CollisionTree.GetObjects(CurrentPlayerView, ref CurrentDisplayItems);
                                BadGuyCollisionTree.GetObjects(CurrentPlayerView, ref CurrentBadGuys);
                                DisplayManager.NearbyLights = LightTree.GetObjects(CurrentPlayerView);
                                UpdateItems(gameTime);
                                oldRect = Player.RectClose;
                                IsNewSet = true;


                            }
                            UpdateMovingItems(gameTime, IsNewSet);
                            if (hasBoss)
                            {
                                Boss.Update(gameTime, Camera3d,true);
                            }
                        }

                        catch (Exception)
                        {

                        }
                    }

                    // A reset the hero queued during its update is carried out here, and the flag
                    // is then cleared.
                    if (Player.QueueReset)
                    {
                        ResetLevel();
                        Player.QueueReset = false;
                    }


                    // Completion waits for the continue press, copying the HUD's score and death
                    // flags each frame meanwhile. SetLevel receives the next level number.
                    if (Player.IsComplete)
                    {
                        _scoreAdded = Hud.ScoreAdded;
                        _deathRemoved = Hud.DeathRemoved;
                        if (IsPressComplete)
                        {
                            SetLevel(Level + 1, Level);
                            isLevelComplete = false;
                            DisplayManager.IsFirstPersonView = false;
                            DisplayManager.IsSideView = true;

                        }
                    }
                }
                // Up is always world up, so the camera never rolls.
                Camera3d.set(cameraPosition, lookPosition, Vector3.Up);

                
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Skipped while the pad is unplugged, before loading finishes, or while the screen is
        /// inactive.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (IsRunning && !disposed && !_isControllerNotConnected  && IsActive)
            {
                try
                {
                    // Resets blending to opaque and depth to default testing before the 3D
                    // drawing.
                    Game1.Graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                    Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                    DrawItems(gameTime);
                    if (hasBoss)
                    {
                        Boss.Draw(gameTime, Camera3d);
                    }


                    // On the first completed frame the hero goes Idle, the music stops and the
                    // finish sound plays. After that, FinishCounter adds up draw time for the
                    // HUD's end display. Setting isLevelComplete here switches GetControllerData
                    // to waiting for the continue press.
                    if (Player.IsComplete)
                    {

                        DisplayManager.IsLevelComplete = true;

                        if (!isPlayingBackgroundSound)
                        {
                            Player.SetState(AniState.Idle);

                            DisplayManager.AudioSystem.StopBackgroundSounds();

                            DisplayManager.AudioSystem.PlaySound("finish");
                            isPlayingBackgroundSound = true;
                        }
                        isLevelComplete = true;
                        FinishCounter += gameTime.ElapsedGameTime;
                        Hud.ShowEnd(gameTime, FinishCounter);
                    }
                    else
                    {

                        Hud.Display(gameTime);
                        // A defeated boss completes the level, and the completion path starts on
                        // the next Draw.
                        if (hasBoss && Boss.Health <= 0)
                        {
                            Player.IsComplete = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Draw order: flipped backgrounds (not in side view), backgrounds, static items, moving
        /// items, power-ups, projectiles, the hero, bad guys in view, explosions, then floating
        /// text.
        /// </summary>
        public void DrawItems(GameTime gameTime)
        {
            if(!DisplayManager.IsSideView){

            for (int i = 0; i < _instanceGroupManagerBackgroundItemsFlip.Count(); i++)
            {
                _instanceGroupManagerBackgroundItemsFlip[i].DrawInstance(gameTime, Camera3d);
            }
            }
            for (int i = 0; i < _instanceGroupManagerBackgroundItems.Count(); i++)
            {
                _instanceGroupManagerBackgroundItems[i].DrawInstance(gameTime, Camera3d);
            }
            
            for (int i = 0; i < _instanceGroupManagerItems.Count(); i++)
            {
                if (_instanceGroupManagerItems[i].ModelId != "CP" && _instanceGroupManagerItems[i].ModelId != "I")
                {
                    _instanceGroupManagerItems[i].DrawInstance(gameTime, Camera3d);
                }
            }
            for (int i = 0; i < _instanceGroupManagerMovingItems.Count(); i++)
            {
                _instanceGroupManagerMovingItems[i].DrawInstance(gameTime, Camera3d);
            }
            for (int i = 0; i < _instanceGroupManagerPowerUpItems.Count(); i++)
            {
                _instanceGroupManagerPowerUpItems[i].DrawInstance(gameTime, Camera3d);
            }


            InstanceGroupManagerProjectileItems.DrawInstance(gameTime, Camera3d);
            Player.Draw(gameTime, Camera3d);
            // Bad guys are drawn only when the last query listed them and they are still in
            // DisplayManager.BadGuys, the same rule UpdateMovingItems uses.
            for (int i = 0; i < CurrentBadGuys.Count; i++)
            {
                if (DisplayManager.BadGuys.ContainsKey(CurrentBadGuys[i].Id))
                {
                    DisplayManager.BadGuys[CurrentBadGuys[i].Id].Draw(gameTime, Camera3d);
                }
            }
            DisplayManager.ExplodeItems.Draw(gameTime, Camera3d);
            DisplayManager.TextItems.Draw(gameTime, Camera3d);
        }
        #endregion
    }
}
