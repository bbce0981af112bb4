/*
 * Runs one survival level as a screen. The constructor resets the static state that this class
 * shares with the rest of the game, such as the quad trees, flags, counters and DisplayManager
 * dictionaries, and it loads the saved survival score. LoadContent then reads the level data,
 * builds the ready/set/go intro objects, and groups the items by title into instance managers for
 * normal, moving and power-up items. Each frame, HandleInput makes the hero run right and handles
 * jumping and pausing, Update moves the player and refreshes nearby items when the player's close
 * rectangle changes, and Draw renders the scene and the end-of-run HUD. LoadContent reads
 * Player.Position right after the level reader runs, so Player must be assigned by then.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using MysticMayhem.Objects;
using MysticMayhem.Input;
using MysticMayhem.Misc;
using MysticMayhem.ObjectDataStorage;
using Microsoft.Xna.Framework.Input;

#endregion

namespace MysticMayhem
{
    /// <summary>
    /// A class for managing the level.
    /// </summary>
    public class SurvivalLevelController : Screen
    {

        #region Fields

        /// <summary>
        /// The hero of the current run; it is static and is dereferenced without null checks in
        /// input, update and draw.
        /// </summary>
        public static SurvivalHero Player;

        /// <summary>
        /// Stays false until PlayIntro's go timer passes its duration; hero input is ignored until
        /// then, and the constructor clears it because it is static.
        /// </summary>
        public static bool HasIntroPlayed = false;

        /// <summary>
        /// Intro banners, built in LoadContent and drawn and updated only while HasIntroPlayed is
        /// false.
        /// </summary>
        private GameObject3D _readyDisplay;
        private GameObject3D _setDisplay;
        private GameObject3D _goDisplay;
        /// <summary>
        /// Time since Player.QueueReset became true, added to in Draw; the end-screen buttons react
        /// only once it reaches FinishTimer.
        /// </summary>
        public static TimeSpan FinishCounter = TimeSpan.Zero;
        /// <summary>
        /// Counts up while IsChangingGravity is set; Update clears both once it reaches one second.
        /// </summary>
        public static TimeSpan ChangeGravityCounter = TimeSpan.Zero;

        /// <summary>
        /// Set through ref by Hud.ShowSurvivalEnd; both it and _deathRemoved must be true before
        /// the end-screen buttons do anything.
        /// </summary>
        private bool _scoreAdded;
        private bool _deathRemoved;
        public static bool IsChangingGravity = false;
        public static bool IsRise = false;
        /// <summary>
        /// Marks that the end-of-run sound has already started, so Draw plays it once rather than
        /// every frame.
        /// </summary>
        private bool isPlayingBackgroundSound;
        private bool _isNew;
        public static int MaxID = 0;
        /// <summary>
        /// Toggled on each jump while the gravity mode is Flip.
        /// </summary>
        public static bool IsFlipped = false;


        /// <summary>
        /// Objects from CollisionTree that intersect Player.RectClose, refilled in Update only when
        /// that rectangle changes.
        /// </summary>
        public static List<IdObject> CloseByHero = new List<IdObject>();
        public Rectangle CurrentPlayerView { get; set; }
        /// <summary>
        /// Objects from CollisionTree that intersect the player's view rectangle, refilled together
        /// with CloseByHero.
        /// </summary>
        public static List<IdObject> CurrentDisplayItems = new List<IdObject>();
        public static HUD Hud;

        private int _level;

        /// <summary>
        /// One instance manager per distinct item title for each group; filled in LoadContent and
        /// walked in DrawItems, UpdateItems and UpdateMovingItems.
        /// </summary>
        private List<IInstanceManager> _instanceGroupManagerItems;
        private List<IInstanceManager> _instanceGroupManagerMovingItems;
        private List<IInstanceManager> _instanceGroupManagerPowerUpItems;

        /// <summary>
        /// Static trees that are rebuilt in the constructor, so a new controller starts with empty
        /// trees.
        /// </summary>
        public static QuadTree<IdObject> CollisionTree;
        public static QuadTree<IdObject> FrontCollisionTree;
        public static QuadTree<IdObject> TextItemsCollisionTree;
        public static QuadTree<Light> LightTree;

        public static Camera Camera3d;


        private bool _isRunning;

        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }
        private Dictionary<string, Vector2> _missionPlacement = new Dictionary<string, Vector2>();

        private AGameObject survivalBackground;

        /// <summary>
        /// Set by HandleInput when the hero's gamepad is missing; while it is true, Draw skips the
        /// scene.
        /// </summary>
        private bool _isControllerNotConnected;

        private bool disposed = false;

        /// <summary>
        /// cameraLookAtFirstPerson is nudged by the view up/down input; cameraPosition and
        /// lookPosition are the eased values that Update passes to the camera.
        /// </summary>
        Vector3 cameraLookAt = Vector3.Zero;
        Vector3 cameraLookAtFirstPerson = Vector3.Zero;
        Vector3 cameraPosition = Vector3.Zero;
        Vector3 cameraPositionPrev = Vector3.Zero;

        Vector3 heroMovementPrev = Vector3.Zero;

        /// <summary>
        /// Camera target, eased toward a point 1.4 units ahead of the hero at a fixed height of
        /// -0.7.
        /// </summary>
        Vector3 lookPosition = Vector3.Zero;

        /// <summary>
        /// Delay after the end of a run before restart, menu or purchase input is accepted.
        /// </summary>
        private TimeSpan FinishTimer = TimeSpan.FromSeconds(5);
        public TimeSpan RiseCounterFinish = TimeSpan.FromMilliseconds(400);

        private TimeSpan UpViewTimer;
        private TimeSpan ChangeCameraTimer = TimeSpan.Zero;
        private TimeSpan ChangeCameraFinish = TimeSpan.FromSeconds(1);
        /// <summary>
        /// The single button that FromInput reduces the pad and keyboard state to on each input
        /// frame.
        /// </summary>
        private ButtonMap buttonSmash;
        private Vector3 _heroMovement;

        /// <summary>
        /// Up vector handed to the camera in Update; GetControllerData resets it to Vector3.Up
        /// every frame.
        /// </summary>
        private Vector3 UpLook = Vector3.Up;
        private List<IdObject> CurrentFrontItems = new List<IdObject>();
        private List<IdObject> CurrentTextItems = new List<IdObject>();
        private List<IdObject> movingItems = new List<IdObject>();
        private List<IdObject> powerUpItems = new List<IdObject>();
        #endregion


        /// <summary>
        /// Elapsed time for each intro banner; all three advance by the same amount per frame, so
        /// their speeds differ only through their durations.
        /// </summary>
        private TimeSpan introDelayR = TimeSpan.Zero;
        private TimeSpan introDelayS = TimeSpan.Zero;
        private TimeSpan introDelayG = TimeSpan.Zero;

        private TimeSpan CurrentTimer = TimeSpan.Zero;
        /// <summary>
        /// Banner durations. The intro stops when the go timer passes 3 s, so the set banner
        /// reaches a lerp of only about 0.75: from x = -15 toward 40 that is -15 + 55 × 0.75 =
        /// 26.25.
        /// </summary>
        private TimeSpan introInR = TimeSpan.FromSeconds(3);
        private TimeSpan introInS = TimeSpan.FromSeconds(4);
        private TimeSpan introInG = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Start points of the banners; LoadContent replaces EndPosition with (40, -0.7, 3) before
        /// the intro runs.
        /// </summary>
        private Vector3 StartReady = new Vector3(-5.0f, -0.7f, 3f);
        private Vector3 StartSet = new Vector3(-15.0f, -0.7f, 3f);
        private Vector3 StartGo = new Vector3(-25.0f, -0.7f, 3f);
        private Vector3 EndPosition = new Vector3(20.0f, -0.7f, 3f);
        private int[] sd = new int[2];
        private int[] temp = new int[2];
        private float lerpAmount;
        private bool ToggledView = false;
        private bool ToggleFlip = false;
        private float lerpAmountUp;
        private Rectangle oldRect;
        private Vector3 startLook = Vector3.Zero;
        private Vector3 endLook = Vector3.Zero;
        private Vector3 startPosition = Vector3.Zero;
        private Vector3 endPosition = Vector3.Zero;
        private float endLookOffset = -0.5f;
        private float startLookOffset = 0.5f;
        #region Initialization

        /// <summary>
        /// Constructs a new level.
        /// </summary>
        public SurvivalLevelController(int level, bool isNew)
        {
           

            // Created here but positioned in LoadContent, which places it at the player's X.
            survivalBackground = new SurvivalBackgroundTextureTile();

            DisplayManager.NearbyLights = new List<Light>();

            // The light tree and the three item trees are all rebuilt here, so no objects carry
            // over from an earlier run.
            LightTree = new QuadTree<Light>(-10, -10, Int32.MaxValue-1, 1024);
            CollisionTree = new QuadTree<IdObject>(-20, -20, Int32.MaxValue-1, 1024);
            TextItemsCollisionTree = new QuadTree<IdObject>(-20, -20, Int32.MaxValue-1, 1024);
            FrontCollisionTree = new QuadTree<IdObject>(-20, -20, Int32.MaxValue-1, 1024);
            // These flags are static and outlive an instance, so a controller built by ResetLevel
            // would otherwise inherit the previous run's flip, rise and ID values.
            IsFlipped = false;
            MaxID = 0;
            IsRise = false;
            Input.InputSettingsSurvival.Initialize(0f);
            DisplayManager.IsSurvival = true;
            FinishCounter = TimeSpan.Zero;
            _isNew = isNew;
            _level = level;
            _scoreAdded = false;
            _deathRemoved = false;

            // The camera is built and given the current viewport before any level data is read.
            Camera3d = new Camera();
            Camera3d.CameraInit();
            DisplayManager.IsLevelComplete = false;
            Camera3d.setViewport(Game1.Graphics.GraphicsDevice.Viewport);

            // Model and effect caches are replaced so that entries from an earlier level are not
            // reused.
            DisplayManager.Models = new Dictionary<string, ModelSettings>();
            DisplayManager.EffectData = new Dictionary<string, Effect>();

            // The hero's previous key state starts as Right, which matches the constant run to the
            // right.
            DisplayManager.PreviousKeyStateMapping = new Dictionary<string, PreviousKeyState>();
            DisplayManager.PreviousKeyStateMapping.Add("hero", PreviousKeyState.Right);

            HasIntroPlayed = false;

            DisplayManager.CameraType = CameraType.Side;
            isPlayingBackgroundSound = false;

            // Resets the current run's score; the best score is loaded separately below.
            DisplayManager.CurrentSurvivalScore = 0;
            DisplayManager.Counter = new FrameCounter();

            // Every run starts with downward gravity.
            DisplayManager.GravityMode = GravityMode.Down;
            

            // Loads the best survival score from the save file if it exists. The first line is
            // parsed as a decimal with the settings culture; an empty or missing line leaves
            // SurvivalScore as it was, while a malformed number makes Decimal.Parse throw.
            if (Settings.SaveDevice.FileExists(Settings.containerName, Settings.fileName_survivaldata))
            {
                Settings.SaveDevice.Load(Settings.containerName, Settings.fileName_survivaldata,
                                delegate(Stream stream)
                                {
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        string currentScore = reader.ReadLine();
                                        if (!String.IsNullOrEmpty(currentScore))
                                        {
                                            DisplayManager.SurvivalScore = Decimal.Parse(currentScore, Settings.Culture.NumberFormat);
                                        }
                                    }
                                });
            }

            DisplayManager.IsChangingView = false;

            IsChangingGravity = false;

            ChangeGravityCounter = TimeSpan.Zero;

            // The shared result lists are replaced rather than cleared, so references held from a
            // previous run no longer change.
            CloseByHero = new List<IdObject>();
            CurrentDisplayItems = new List<IdObject>();
            CurrentFrontItems = new List<IdObject>();
            CurrentTextItems = new List<IdObject>();
             
        }

        #endregion

        #region Updates the menu.

        /// <summary>
        /// Updates the backgrounds/hud and input system.
        /// </summary>
        /// <param name="gameTime">Keeps track of game time.</param>
        public override void HandleInput(GameTime gameTime)
        {
            // Only the active screen reads input.
            if (IsActive)
            {
                // Keyboard mode skips the gamepad check; otherwise the pad mapped to "hero" must
                // be connected, or a ControllerUnplugged screen is pushed and Draw stops rendering
                // the scene.
                if (InputSettings.InputType == InputType.Keyboard || GamePad.GetState(Game1.ControllerMapping["hero"]).IsConnected)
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
        #endregion

        #region Sounds

        /// <summary>
        /// Play sounds that needs to be played at the beginning of play
        /// </summary>
        public override void PlaySounds()
        {
            //Disable start button to avoid shortcut skip start up
            InputSettings.keyDownState[ButtonMap.Start] = ButtonState.Pressed;

            // Only plays readySetGo while IsRunning is false, which LoadContent arranges by
            // clearing IsRunning around its call to this method.
            DisplayManager.IsFromMenu = false;
            //Play Sound
            DisplayManager.AudioSystem.PlayBackgroundSound("Audio\\Rising_Sun");

            if (!IsRunning)
            {
                DisplayManager.AudioSystem.PlaySound("readySetGo");
            }
        }

        #endregion

        #region Updates the controller

        /// <summary>
        /// Updates the controller that interacts with the game
        /// </summary>
        /// <param name="gameTime">Keeps track of game time.</param>
        public void GetControllerData(GameTime gameTime)
        {

            // CheckInput updates the survival input state first, and then FromInput turns the same
            // pad and keyboard state into one ButtonMap for this frame.
            InputSettingsSurvival.CheckInput(GamePad.GetState(Game1.ControllerMapping["hero"]),Keyboard.GetState(),gameTime);



            buttonSmash = Input.InputSettingsSurvival.FromInput(GamePad.GetState(Game1.ControllerMapping["hero"]), Keyboard.GetState());
            // The hero is steered only after the intro, while alive and while no view change is
            // running; otherwise the end-of-run branch below is checked, but only when
            // Settings.IsSaved is true.
            if (HasIntroPlayed && !Player.IsDead && !DisplayManager.IsChangingView)
            {
                _heroMovement = Vector3.Zero;

                if (!Player.IsDead && IsRunning && IsActive)
                {

                    // Forward movement is always 1, so the hero runs right on its own; the player
                    // only chooses when to jump and pause.
                    _heroMovement.X = 1;

                    // Start opens a pop-up resume menu owned by "hero"; trial mode picks the
                    // resume state that offers a purchase.
                    if (buttonSmash == ButtonMap.Start)
                    {
                        if (Guide.IsTrialMode)
                        {
                            Menu menu = new Menu();
                            menu.SetSurvivalResumeState();
                            this.DisplayManager.ManagingPause = "hero";
                            menu.SetIsPopUp();
                            DisplayManager.AddScreen(menu);
                        }
                        else
                        {
                            Menu menu = new Menu();
                            menu.SetSurvivalResumeStateWithoutPurchase();
                            this.DisplayManager.ManagingPause = "hero";
                            menu.SetIsPopUp();
                            DisplayManager.AddScreen(menu);
                        }
                    }

                    // A jump in Flip gravity mode also toggles IsFlipped and restarts UpViewTimer.
                    if (InputSettingsSurvival.IsJumping(buttonSmash))
                    {
                        Player.IsJumping = true;
                        Player.SetState(AniState.Jump);

                        if (DisplayManager.GravityMode == GravityMode.Flip)
                        {
                            IsFlipped = !IsFlipped;
                            ToggleFlip = true;
                            UpViewTimer = TimeSpan.Zero;

                        }
                    }


                    // With no button pressed, an idle and non-dead hero that is on frame 0 or
                    // walking, and not jumping, is set to Walk or SkyFall. Because && binds
                    // tighter than ||, a vertical speed of exactly zero alone is enough to pick
                    // Walk.
                    if (buttonSmash == ButtonMap.None)
                    {
                        if (!Settings.IsNonIdle(Player.CurrentState) && Player.CurrentState != AniState.Dead)
                        {
                            if (Player.FrameCount == 0 || Player.CurrentState == AniState.Walk)
                            {
                                if (!Player.IsJumping)
                                {
                                    if(Player.IsOnGround && !DisplayManager.IsChangingView || (Math.Abs(Player.Velocity.Y)==0))
                                        Player.SetState(AniState.Walk);
                                    else
                                        Player.SetState(AniState.SkyFall);
                                }
                            }
                        }
                    }

                    // Each frame the view button is held moves the first-person look height by
                    // 0.02.
                    if (InputSettingsSurvival.IsViewDown(buttonSmash))
                    {
                        cameraLookAtFirstPerson.Y -= 0.02f;
                    }
                    if (InputSettingsSurvival.IsViewUp(buttonSmash))
                    {
                        cameraLookAtFirstPerson.Y += 0.02f;
                    }

                    // This runs on every steering frame and sets the state the hero ends the call
                    // with: Walk on the ground, SkyFall while jumping with nonzero vertical speed,
                    // and otherwise Walk. It replaces the Jump state set above.
                    if (Player.IsOnGround)
                    {
                        Player.SetState(AniState.Walk);
                    }
                    else if (Player.IsJumping && ((Math.Abs(Player.Velocity.Y) != 0)))
                    {
                        Player.SetState(AniState.SkyFall);
                    }
                    else
                    {
                        Player.SetState(AniState.Walk);
                    }

                    // The camera eases with a factor of 10 × frame seconds; at 60 fps that is
                    // about 0.167, so it closes roughly a sixth of the gap each frame. The camera
                    // sits at Z = 8 and looks at the hero's Z.
                    if (!Player.IsFinallyDead)
                    {
                        Player.Movement = _heroMovement;
                        lookPosition = Vector3.Lerp(lookPosition, new Vector3(Player.Position.X + 1.4f, -0.7f, Player.Position.Z), 10 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                        cameraPosition = Vector3.Lerp(cameraPosition, new Vector3(Player.Position.X + 1.4f, -0.7f, 8f), 10 * (float)gameTime.ElapsedGameTime.TotalSeconds);

                        UpLook = Vector3.Up;
                        heroMovementPrev = _heroMovement;
                        cameraPositionPrev = cameraPosition;
                    }
                    else
                    {
                        // Once the hero is finally dead, it only plays the explode state, and
                        // movement and the camera stop updating.
                        if (Player.IsDead)
                        {
                            Player.SetState(AniState.Explode);
                        }
                    }


                }
            }
            else if (Settings.IsSaved)
            {
                // Jump restarts the level, but only after the 5 s finish delay and after the HUD
                // has reported both the score added and the death removed.
                if (InputSettingsSurvival.IsJumping(buttonSmash) && FinishCounter.TotalMilliseconds >= FinishTimer.TotalMilliseconds && _scoreAdded && _deathRemoved)
                {
                    DisplayManager.AudioSystem.StopAllSounds();

                   
                        ResetLevel();
                    
                    
                }
                
                // B, with the same gates, opens a pop-up menu that is not in its resume state.
                if (buttonSmash == ButtonMap.B && FinishCounter.TotalMilliseconds >= FinishTimer.TotalMilliseconds && _scoreAdded && _deathRemoved)
                {
                    DisplayManager.AudioSystem.StopAllSounds();
                    Menu menuResume = new Menu();
                    this.DisplayManager.ManagingPause = "hero";
                    menuResume.isResumeState = false;
                    menuResume.SetIsPopUp();
                    DisplayManager.AddScreen(menuResume);
                }

                // X in trial mode opens the marketplace when the hero's profile can buy and the
                // guide is not showing; otherwise it shows a permission error and removes this
                // screen. Outside trial mode X only stops the sounds.
                if (buttonSmash == ButtonMap.X && FinishCounter.TotalMilliseconds >= FinishTimer.TotalMilliseconds && _scoreAdded && _deathRemoved)
                {
                    DisplayManager.AudioSystem.StopAllSounds();
                    if (Guide.IsTrialMode)
                    {
                        // Show the user a dialog
                        if (Util.CanBuyGame(Game1.ControllerMapping["hero"]) && !Guide.IsVisible)
                        {
                            Guide.ShowMarketplace(Game1.ControllerMapping["hero"]);
                        }
                        else
                        {
                            Menu menuError = new Menu();
                            menuError.isResumeState = false;
                            menuError.SetShowPermissionErrorState();
                            this.DisplayManager.ManagingPause = "hero";
                            menuError.SetIsPopUp();
                            DisplayManager.AddScreen(menuError);
                            DisplayManager.RemoveScreen(this);
                        }
                    }
                }
            }

        }

        #endregion

        #region Content manager Load function

        /// <summary>
        /// Loads the basic content of the game.
        /// </summary>
        public override void LoadContent()
        {
            // The ContentManager lives on DisplayManager and is created only the first time.
            if (DisplayManager.Content == null)
            {
                DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");
            }
            Hud = new HUD();
            Hud.HUDInit(DisplayManager.Game.Services);

            // GetControllerData's end-of-run branch needs IsSaved, so after this the end-screen
            // buttons stay inactive until IsSaved is set to true.
            Settings.IsSaved = false;

            // The item dictionaries are replaced before the level data is read, so items from a
            // previous level do not remain.
            DisplayManager.GameItems = new Dictionary<int, IGameObject3D>();
            DisplayManager.BackgroundGameItems = new Dictionary<int, IGameObject3D>();
            DisplayManager.MovingGameItems = new Dictionary<int, IGameObject3D>();

            DisplayManager.ExplodeItems = new ExplodeManager();
            DisplayManager.TextItems = new TextManager();
            
            UpLook = Vector3.Up;


            _isRunning = false;

            // Reads the object table, the backgrounds and the survival map in that order; the
            // camera is passed by ref.
            SurvivalLevelReader levelReader = new SurvivalLevelReader();
            levelReader.ReadObjects(DisplayManager.Content.RootDirectory + "\\LevelData\\ModelData\\Objects.csv");
            levelReader.ReadBackgrounds();
            levelReader.ReadSurvivalMap(ref Camera3d, cameraLookAt);
            levelReader = null;
            _isRunning = true;


            introDelayR = TimeSpan.Zero;
            introDelayS = TimeSpan.Zero;
            introDelayG = TimeSpan.Zero;


            // Each banner is set up from a string array whose numbers are formatted with the
            // settings culture; the positions set just below replace the starting positions.
            _readyDisplay = new GameObject3D();
            _readyDisplay.SetGameObject3D(new string[] { ((-10).ToString()), ((-0.7).ToString(Settings.Culture.NumberFormat)), Player.Position.X.ToString(Settings.Culture.NumberFormat), ((-0.7).ToString(Settings.Culture.NumberFormat)), ((-40).ToString(Settings.Culture.NumberFormat)), "ScreenData\\ready", "", "ready" });

            _setDisplay = new GameObject3D();
            _setDisplay.SetGameObject3D(new string[] { ((-20).ToString()), ((-0.7).ToString(Settings.Culture.NumberFormat)), Player.Position.X.ToString(Settings.Culture.NumberFormat), ((-0.7).ToString()), ((-80).ToString(Settings.Culture.NumberFormat)), "ScreenData\\set", "", "set" });

            _goDisplay = new GameObject3D();
            _goDisplay.SetGameObject3D(new string[] { ((-30).ToString()), ((-0.7).ToString(Settings.Culture.NumberFormat)), Player.Position.X.ToString(Settings.Culture.NumberFormat), ((-0.7).ToString()), ((-120).ToString(Settings.Culture.NumberFormat)), "ScreenData\\go", "", "go" });

            _readyDisplay.Position = StartReady;
            _setDisplay.Position = StartSet;
            _goDisplay.Position = StartGo;

            // These effects are stored on DisplayManager for the instance managers to use.
            DisplayManager.RimEffect = DisplayManager.Content.Load<Effect>("Effects\\Instance\\RimEffect");
            DisplayManager.DisplayEffect = DisplayManager.Content.Load<Effect>("Effects\\Instance\\SurvivalInstanceEffect");
            DisplayManager.DisplayEffectNonLight = DisplayManager.Content.Load<Effect>("Effects\\Instance\\SurvivalNonLightInstanceEffect");

            _instanceGroupManagerItems = new List<IInstanceManager>();
            _instanceGroupManagerMovingItems = new List<IInstanceManager>();
            _instanceGroupManagerPowerUpItems = new List<IInstanceManager>();

            // One non-light manager per distinct title among the items not listed in
            // Settings.MovingItems. For example, seven "rock" items and three "tree" items give
            // two managers.
            var ItemTitles = DisplayManager.GameItems.Where(x => !Settings.MovingItems.Contains(x.Value.Title)).Select(x => x.Value.Title).Distinct().ToList();

            ItemTitles.ForEach(delegate(String mn)
            {
                IInstanceManager instanceGroupManager = new SurvivalInstanceGroupManagerNonLight();

                instanceGroupManager.Initialize(mn,GroupType.Normal);
                _instanceGroupManagerItems.Add(instanceGroupManager);
                instanceGroupManager = null;
            });

            var MovingItemTitles = DisplayManager.MovingGameItems.Select(x => x.Value.Title).Distinct().ToList();

            // A moving-item title whose model name contains "wind", in any letter case, gets the
            // lit SurvivalInstanceGroupManager; every other title gets the non-light one. The
            // title must have an entry in TextureData.
            MovingItemTitles.ForEach(delegate(String mmn)
            {
                
                    IInstanceManager instanceGroupManager = new SurvivalInstanceGroupManagerNonLight();
                    if (DisplayManager.TextureData[mmn].ModelName.ToLower().Contains("wind"))
                    {
                        instanceGroupManager = new SurvivalInstanceGroupManager();
                    }
                instanceGroupManager.Initialize(mmn, GroupType.Moving);
                _instanceGroupManagerMovingItems.Add(instanceGroupManager);
                instanceGroupManager = null;
                
                    
                
            });
            // Power-ups get one non-light manager per distinct title.
            var PowerUpItemTitles = DisplayManager.PowerUpItems.Select(x => x.Value.Title).Distinct().ToList();

            PowerUpItemTitles.ForEach(delegate(String pun)
            {

                IInstanceManager instanceGroupManager = new SurvivalInstanceGroupManagerNonLight();
                instanceGroupManager.Initialize(pun,GroupType.PowerUps);
                _instanceGroupManagerPowerUpItems.Add(instanceGroupManager);
                instanceGroupManager = null;
            });





            // The camera starts right at its targets, so the first eased frames do not sweep in
            // from the origin.
            lookPosition = new Vector3(Player.Position.X + 1.4f, -0.7f, Player.Position.Z);
            cameraPosition = new Vector3(Player.Position.X + 1.4f, -0.7f, 8f);

            PowerUpItemTitles = null;
            MovingItemTitles = null;
            ItemTitles = null;



            // IsRunning is cleared so that PlaySounds plays the ready-set-go sound, then set again
            // so that Update and Draw run.
            IsRunning = false;
            EndPosition = new Vector3(40.0f, -0.7f, 3f);
  

            PlaySounds();
            IsRunning = true;
            survivalBackground.InitializeData(new Vector3(Player.Position.X, -0.5f, -5f), 9000, 1.0f, "background");
            // Resets the game clock so the time spent loading is not counted as one long first
            // frame.
            DisplayManager.Game.ResetElapsedTime();
        }

        #region Intro

        /// <summary>
        /// Plays the intro.
        /// </summary>
        /// <param name="gameTime">Keeps track of game time.</param>
        private void PlayIntro(GameTime gameTime)
        {
            if (IsActive)
            {
                // While the go timer has not passed 3 s, all three timers advance and each banner
                // is placed by the fraction of its own duration. The check comes before the add,
                // so the last frame can push the go lerp slightly past 1.
                if (!HasIntroPlayed && introDelayG.TotalMilliseconds <= introInG.TotalMilliseconds)
                {
                    introDelayR += gameTime.ElapsedGameTime;
                    introDelayS += gameTime.ElapsedGameTime;
                    introDelayG += gameTime.ElapsedGameTime;


                    lerpAmount = (float)introDelayR.Ticks / (float)introInR.Ticks;
                    _readyDisplay.Position = Vector3.Lerp(StartReady, EndPosition, lerpAmount);
                    lerpAmount = (float)introDelayS.Ticks / (float)introInS.Ticks;
                    _setDisplay.Position = Vector3.Lerp(StartSet, EndPosition, lerpAmount);
                    lerpAmount = (float)introDelayG.Ticks / (float)introInG.Ticks;
                    // The go banner ends 5.4 units ahead of the player rather than at EndPosition.
                    _goDisplay.Position = Vector3.Lerp(StartGo, new Vector3(Player.Position.X + 5.4f, -0.7f, 3f), lerpAmount);
                }
                else
                {
                    // Ending the intro is what unlocks hero input in GetControllerData.
                    HasIntroPlayed = true;
                    introDelayR = TimeSpan.Zero;
                    introDelayS = TimeSpan.Zero;
                    introDelayG = TimeSpan.Zero;
                }
            }
        }

        #endregion

        #region Content manager UnLoad function

        /// <summary>
        /// Unloads your graphics content.
        /// </summary>
        public override void UnloadContent()
        {
        }
        #endregion

        #endregion

        #region Draw code

        /// <summary>
        /// Draws the complete scene.
        /// </summary>
        /// <param name="gameTime">Keeps track of game time.</param>
        public override void Draw(GameTime gameTime)
        {
            //making sure everything is loaded before running and no exceptions are thrown
            if (IsRunning && !disposed && !_isControllerNotConnected && IsActive)
            {
                // Any exception while drawing is caught and ignored, and the rest of that frame's
                // scene is skipped.
                try
                {
                    // Restores default depth testing before the 3D passes.
                    Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;



                   
                    // Draw order is background, then items, then the player, then the intro
                    // banners.
                    survivalBackground.Draw(gameTime, Camera3d);
                    //draw moving and stationary items
                    DrawItems(gameTime);

                    //draw Player
                    Player.Draw(gameTime, Camera3d);
                    if (!HasIntroPlayed)
                    {
                        // The intro is advanced from Draw, so its timing follows drawn frames.
                        PlayIntro(gameTime);
                        _readyDisplay.Draw(gameTime, Camera3d);
                        _setDisplay.Draw(gameTime, Camera3d);
                        _goDisplay.Draw(gameTime, Camera3d);
                    }
                    
                }
                catch (Exception)
                {
                }
            }
            // This runs outside the running guard. On the first end frame, background music stops,
            // and "evilLaugh" plays unless TempY is exactly 1, in which case "clapping" plays.
            // Each frame after that adds to FinishCounter and lets the HUD set the two end flags.
            if (Player.QueueReset)
            {
                if (!isPlayingBackgroundSound)
                {
                    DisplayManager.AudioSystem.StopBackgroundSounds();
                    if (Player.TempY != 1f)
                    {
                        DisplayManager.AudioSystem.PlaySound("evilLaugh");
                    }
                    else
                    {
                        DisplayManager.AudioSystem.PlaySound("clapping");
                    }
                    isPlayingBackgroundSound = true;
                }
                FinishCounter += gameTime.ElapsedGameTime;
                Hud.ShowSurvivalEnd(gameTime, FinishCounter, ref _scoreAdded, ref _deathRemoved);
                
            }
            else
            {
                // During a run, the HUD shows the normal survival display.
                Hud.SurvivalDisplay("Hero", "0");
            }
            
        }

       









        // Resets the level
         public void ResetLevel()
         {
                // Builds a fresh controller, whose constructor resets all static state, resets the
                // hero's deaths to Settings.StartDeath, hands the new level to Loading and then
                // removes this screen.
                IsRunning = false;

                Loading.Reset();
            this.DisplayManager.SurvivalLevel = new SurvivalLevelController(this.DisplayManager.level,true);
            DisplayManager.DeathMapping["hero"] = Settings.StartDeath;
            Loading.Load(this.DisplayManager, true, true, true, true, this.DisplayManager.SurvivalLevel);
            UnloadContent();
            this.DisplayManager.RemoveScreen(this);
         }

        #endregion

        /// <summary>
        /// Draws the normal groups except the one with model ID "CP", then the moving and power-up
        /// groups, then the text items.
        /// </summary>
        public void DrawItems(GameTime gameTime)
        {
         for (int i = 0; i < _instanceGroupManagerItems.Count; i++)
         {
             
                if (_instanceGroupManagerItems[i].ModelId != "CP")
                _instanceGroupManagerItems[i].DrawInstance(gameTime, Camera3d); 
         }
         for (int i = 0; i < _instanceGroupManagerMovingItems.Count; i++)
         { _instanceGroupManagerMovingItems[i].DrawInstance(gameTime,Camera3d); }

         for (int i = 0; i < _instanceGroupManagerPowerUpItems.Count; i++)
         { 
             _instanceGroupManagerPowerUpItems[i].DrawInstance(gameTime,Camera3d);
         }
         DisplayManager.TextItems.Draw(gameTime,Camera3d);
		
            
        }

        /// <summary>
        /// Moving and power-up groups, and the text items, are updated every frame against the
        /// player's view rectangle.
        /// </summary>
        public void UpdateMovingItems(GameTime gameTime,bool isNewSet)
        {
            
             for (int i = 0; i < _instanceGroupManagerMovingItems.Count; i++)
         {
             _instanceGroupManagerMovingItems[i].Update(gameTime, Player.RectView);
         }

         for (int i = 0; i < _instanceGroupManagerPowerUpItems.Count; i++)
         { 
             _instanceGroupManagerPowerUpItems[i].Update(gameTime,Player.RectView);
         }

         DisplayManager.TextItems.Update(gameTime,Camera3d);
        }


        /// <summary>
        /// The background and normal items are updated only when Update calls this, which is when
        /// the player's close rectangle has changed.
        /// </summary>
        public void UpdateItems(GameTime gameTime)
        {
            
            survivalBackground.Update(gameTime,Camera3d,true);
            for (int i = 0; i < _instanceGroupManagerItems.Count; i++)
            {
                _instanceGroupManagerItems[i].Update(gameTime,Player.RectView);
            }
        }

        #region Update code

        /// <summary>
        /// Updates the game.
        /// </summary>
        /// <param name="gameTime">Keeps track of game time.</param>
        /// <param name="otherScreenHasFocus">Checks if game is in focus.</param>
        /// <param name="coveredByOtherScreen">Checks covered screens.</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                             bool coveredByOtherScreen)
        {
            // Timers, the player and the camera advance only while this screen is active; the base
            // update always runs.
            if (IsActive)
            {
                DisplayManager.Counter.Update(gameTime);
                
                //update all event timers
                if (IsChangingGravity)
                {
                    ChangeGravityCounter += gameTime.ElapsedGameTime;

                    // A gravity change lasts one second from when IsChangingGravity was set.
                    if (ChangeGravityCounter >= TimeSpan.FromSeconds(1))
                    {
                        IsChangingGravity = false;
                        ChangeGravityCounter = TimeSpan.Zero;
                    }

                }

                // Items and the player update only while the player is visible and the level is
                // running; exceptions here are caught and ignored.
                if (Player.IsVisible)
                {
                    //if the game is running
                    if (IsRunning)
                    {

                        try
                        {

                            if (!HasIntroPlayed)
                            {
                                _readyDisplay.Update(gameTime, Camera3d, true);
                                _setDisplay.Update(gameTime, Camera3d, true);
                                _goDisplay.Update(gameTime, Camera3d, true);
                            }
                            Player.Update(gameTime, Camera3d, true);



                            bool isNewSet = false;
                            // The shared lists are cleared and refilled from CollisionTree only
                            // when the close rectangle moves, which saves querying the tree on
                            // frames where the player has not moved.
                            if (Player.RectClose != oldRect)
                            {
                                CurrentPlayerView = Player.RectView;
                                CloseByHero.Clear();
                                CurrentDisplayItems.Clear();
                                CollisionTree.GetObjects(Player.RectClose, ref CloseByHero);
                                CollisionTree.GetObjects(CurrentPlayerView, ref CurrentDisplayItems);
                                UpdateItems(gameTime);
                                oldRect = Player.RectClose;
                                isNewSet = true;
                            }
                            UpdateMovingItems(gameTime,isNewSet);


                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // The camera gets the eased position and target from GetControllerData on every
                // active frame, even while the player is hidden.
                Camera3d.set(cameraPosition, lookPosition, UpLook);
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion



    }
}
