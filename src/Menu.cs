/*
 * Runs the title and pause menu screen: it draws a stretched background, a burst of drifting
 * sprites, a logo and a vertical list of text entries, and turns pad or keyboard presses into
 * screen changes. The list is a two-level lookup: highlight picks one of the index arrays in
 * selectStates, subhighlight picks a position in that array, and the number found there indexes
 * the states table for a label and a MenuStates value. HandleInput acts on the entry returned by
 * GetCurrentState, and both it and the public Set methods change highlight to swap whole lists,
 * while previousState remembers which list a confirmation or sign-in list returns to. Update
 * pulses the selected entry and moves the sprites, Draw renders from the same highlight and
 * subhighlight, and a per-player timer in DisplayManager.OldKeyPressMapping throttles repeated
 * moves.
 */
#region Using Statements

using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MysticMayhem.Objects;
using EasyStorage;
using MysticMayhem.Misc;
using MysticMayhem.Input;

#endregion

namespace MysticMayhem
{
    /// <summary>
    /// Title and pause menu screen.
    /// </summary>
    public class Menu : Screen
    {
        #region Private Data

        #region Public State Variables

        /// <summary>
        /// Kept from the storage device built on the first Start press; the DeviceSelected handler
        /// separately stores the event's sender in Settings.
        /// </summary>
        private EasyStorage.IAsyncSaveDevice saveDevice;

        
        #endregion

        #region Private State Variables

        /// <summary>
        /// Set once the sign-in guide has been requested from the sign-in list; the A-press check
        /// for list 8 only acts while it is true.
        /// </summary>
        private bool _isSigningIn;
        private SpriteFont _sf;
        private SpriteFont _sfLrg;
        private Texture2D _aButton;
        /// <summary>
        /// List index to return to when B is pressed on the confirmation list (4) or the sign-in
        /// list (5), or when list 8 finds the game no longer in trial; written by the Set methods
        /// that open a main or resume list.
        /// </summary>
        private int previousState = 0;
        private Texture2D _movingBackground;
        private Texture2D _bButton;
        private Texture2D _fadeIn;
        private Texture2D _mohogany;
        private Texture2D _titleLogo;
        private Texture2D _titleBackground;
        private Texture2D _singlePixelTexture;
        private bool _toggleFont;
        private bool _isMusicPlaying = false;
        /// <summary>
        /// Index into selectStates choosing which entry list is shown and how HandleInput treats
        /// presses; subhighlight is the selected position inside that list and must stay below its
        /// length, because GetCurrentState and Draw index with it.
        /// </summary>
        private int highlight = 0;
        private int subhighlight = 0;
        /// <summary>
        /// Set by QueueCredits and cleared by the next Draw, which then renders nothing for that
        /// one frame.
        /// </summary>
        private bool queueCredits = false;

        #endregion

        #region Timers and Animation Data

        /// <summary>
        /// Minimum time since the last menu move before up, down or Start act again; at about 16.7
        /// ms per frame a held direction steps roughly every sixth frame.
        /// </summary>
        private TimeSpan _timeDiffSize = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Copy of this player's entry in DisplayManager.OldKeyPressMapping, taken at the start of
        /// each active HandleInput call.
        /// </summary>
        private TimeSpan timeCheck;
        /// <summary>
        /// Period that turns frame time into a lerp fraction for the pulsing entry scale: a 16.7 ms
        /// frame gives delta of about 0.042.
        /// </summary>
        private TimeSpan fadeIn = TimeSpan.FromSeconds(0.4f);
        private float delta;
        /// <summary>
        /// Scale of the selected entry's text, moved by Update between roughly 1 and 1.3.
        /// </summary>
        private float scale = 1f;

        private Vector3 cameraLookAt = new Vector3(0f, 0f, 0f);

        /// <summary>
        /// Every menu entry: a label plus the MenuStates value HandleInput switches on. The int
        /// arrays below hold positions in this table, so reordering it changes every list. Labels
        /// and states do not match by name: position 7 reads Quit Current Game but carries
        /// AreYouSure, and position 8, the confirmation text, carries QuitCurrentGame.
        /// </summary>
        private MenuData[] states =
            {
                new MenuData("Press Start",MenuStates.Start),
                new MenuData("Resume Game", MenuStates.Resume),
                new MenuData("Adventure Mode", MenuStates.OnePlayerGame),
                new MenuData("Two Player Game", MenuStates.TwoPlayerGame),
                new MenuData("Instructions", MenuStates.Instructions),
                new MenuData("Credits",MenuStates.Credits),
                new MenuData("Exit",MenuStates.Exit),
                new MenuData("Quit Current Game",MenuStates.AreYouSure),
                new MenuData("Are You Sure?\nAll Data Will Be Lost.",MenuStates.QuitCurrentGame),
                new MenuData("Unlock Full Game",MenuStates.Purchase),
                new MenuData("Please sign in with valid Xbox Live Account\nthen you can unlock game.",MenuStates.Sorry),
                new MenuData("Survival Mode",MenuStates.SurvivalMode),
                new MenuData("Options",MenuStates.Options),
                new MenuData("Restart Level",MenuStates.RestartLevel)
            };

        /// <summary>
        /// Each array is one displayed list, top to bottom, as positions in states; e.g.
        /// OnePlayerState {2, 11, 12, 4, 5, 6} shows Adventure Mode, Survival Mode, Options,
        /// Instructions, Credits, Exit. Each WithoutPurchase variant is its partner list with
        /// position 9, Unlock Full Game, left out.
        /// </summary>
        private int[] startState = {0};
        private int[] sorryState = {10};
        private int[] areYourSureState = {8};
        private int[] ResumeState = {1,13,7, 12,9,4,5,6 };
        private int[] ResumeStateWithoutPurchase = { 1, 13, 7, 12, 4, 5, 6 };
        private int[] SurvivalResumeState = { 1, 7, 12, 9, 4, 5, 6 };
        private int[] SurvivalResumeStateWithoutPurchase = { 1, 7, 12, 4, 5, 6 };
        private int[] OnePlayerState = { 2, 11, 12, 4, 5, 6 };
        private int[] TwoPlayerState = { 2, 11, 12, 9, 4, 5, 6 };
        private int[] TwoPlayerStateWithoutPurchase = { 2, 11, 12, 4, 5, 6};

        /// <summary>
        /// Indexed by highlight; the constructor's Add order fixes which number means which list.
        /// </summary>
        private List<int[]> selectStates = new List<int[]>();
        /// <summary>
        /// Background sprites animated in Update and drawn in Draw; replaced by 40 new ones in
        /// LoadContent.
        /// </summary>
        private List<MenuParticle> BackgroundDisplayPositions = new List<MenuParticle>();
        /// <summary>
        /// Title-safe rectangle; the sprites' spawn and end points, the logo and the entry list are
        /// laid out from its centre.
        /// </summary>
        private Rectangle safeArea = new Rectangle();


        #endregion

        #endregion

        #region Constructor

        public Menu()
        {

            isResumeState = false;


            // Rectangle is a struct, so this is a snapshot: a later viewport change does not move
            // the layout of this Menu.
            safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;
            _isSigningIn = false;
            highlight = 0;
            _toggleFont = false;
            _isMusicPlaying = false;
            previousState = 0;
            // Add order gives the highlight numbers: 0 Press Start, 1 one-player, 2 two-player, 3
            // resume, 4 confirm quit, 5 sign-in, 6 two-player without Unlock, 7 resume without
            // Unlock, 8 sign-in again, 9 survival resume, 10 survival resume without Unlock. The
            // sign-in array sits at both 5 and 8, so they show the same text while HandleInput
            // treats presses on them differently.
            selectStates.Add(startState);
            selectStates.Add(OnePlayerState);
            selectStates.Add(TwoPlayerState);
            selectStates.Add(ResumeState);
            selectStates.Add(areYourSureState);
            selectStates.Add(sorryState);
            selectStates.Add(TwoPlayerStateWithoutPurchase);
            selectStates.Add(ResumeStateWithoutPurchase);
            selectStates.Add(sorryState);
            selectStates.Add(SurvivalResumeState);
            selectStates.Add(SurvivalResumeStateWithoutPurchase);
            queueCredits = false;
           
            InputSettings.Initialize(20f);


        }

        /// <summary>
        /// Makes the next Draw call skip rendering entirely for one frame.
        /// </summary>
        public void QueueCredits()
        {
            queueCredits = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// On Press Start this scans the pads for Start; otherwise it reduces pad and keyboard to
        /// one ButtonMap, handles Start, runs the A-press switch on the selected entry, checks A
        /// and B on the confirmation and sign-in lists, then moves the cursor. These checks run in
        /// sequence on the same press, so a list set earlier in the call can be acted on again
        /// later in it.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {



            if (IsActive)
            {
                // Time since this player's last menu move; the end of this method adds frame time
                // to the stored value and each move resets it to zero.
                timeCheck = DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause];

                bool isControllerUnplugged = false;

                // Off the Press Start list, a disconnected pad for the player managing the pause
                // opens ControllerUnplugged and suppresses the rest of this call's input handling.
                if (GetCurrentState() != MenuStates.Start  && InputSettings.InputType == InputType.Controller)
                {
                    GamePadState gamepadPress = GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]);
                    if (!gamepadPress.IsConnected)
                    {
                        DisplayManager.AddScreen(new ControllerUnplugged());
                        isControllerUnplugged = true;
                    }
                }


                if (GetCurrentState() == MenuStates.Start)
                {
                    // Press Start forces controller input and binds whichever pad, One through
                    // Four, shows Start first to the ManagingPause key; the break stops at that
                    // pad so later pads in the same frame are ignored.
                    InputSettings.InputType = InputType.Controller;
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    {
                        if (GamePad.GetState(i).Buttons.Start == ButtonState.Pressed)
                        {
                            if (Game1.ControllerMapping.ContainsKey(DisplayManager.ManagingPause))
                                Game1.ControllerMapping[DisplayManager.ManagingPause] = i;
                            else
                                Game1.ControllerMapping.Add(DisplayManager.ManagingPause, i);

                            // In trial mode the main list with Unlock Full Game (2) is shown,
                            // otherwise the one without it (6).
                            if (Guide.IsTrialMode)
                                SetTwoPlayerState();
                            else
                                SetTwoPlayerWithoutPurchase();


                            // The storage prompt is set up only while no device has been selected;
                            // a cancelled prompt leaves HasSelectedDevice false, so the next Start
                            // press here builds and registers another device component.
                            if (!Settings.HasSelectedDevice)
                            {
                                EasyStorageSettings.SetSupportedLanguages(Language.Chinese, Language.French, Language.German, Language.English, Language.Italian, Language.Spanish);

                                //--create the device--//
                                SharedSaveDevice sharedSaveDevice = new SharedSaveDevice();
                                DisplayManager.Game.Components.Add(sharedSaveDevice);

                                saveDevice = sharedSaveDevice;

                                // Handle selection cancelling manually
                                sharedSaveDevice.DeviceSelectorCanceled += new EventHandler<SaveDeviceEventArgs>(sharedSaveDevice_DeviceSelectorCanceled);

                                // Respond to extraordinary circumstances
                                sharedSaveDevice.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e)
                                {
                                    e.Response = SaveDeviceEventResponse.Force;
                                };

                                // Prompt for a device
                                sharedSaveDevice.PromptForDevice();
                                // The handler stores the chosen device in Settings and sets
                                // HasSelectedDevice, which keeps this block from running again.
                                sharedSaveDevice.DeviceSelected += new EventHandler<EventArgs>(sharedSaveDevice_DeviceSelected);

                            }

                            break;
                        }
                    }
                }
                else if (GetCurrentState() != MenuStates.Start && !isControllerUnplugged)
                {



                    // Input is read from the pad mapped to "hero", not to ManagingPause;
                    // CheckInput gets pad, keyboard and game time before FromInput reduces both
                    // devices to one ButtonMap.
                    InputSettings.CheckInput(GamePad.GetState(Game1.ControllerMapping["hero"]), Keyboard.GetState(), gameTime);

                    ButtonMap currentPress = InputSettings.FromInput(GamePad.GetState(Game1.ControllerMapping["hero"]), Keyboard.GetState());

                    // Start closes the menu only when it was opened as a pause (isResumeState) and
                    // at least 100 ms have passed since the last move; it does what the Resume
                    // entry does and also sets IsFromMenu.
                    if (InputSettings.IsStart(currentPress))
                    {
                        if (timeCheck >= _timeDiffSize)
                        {
                            if (isResumeState)
                            {
                                StopMenuSounds();
                                DisplayManager.IsFromMenu = true;
                                DisplayManager.ResumeSounds("LevelController");
                                DisplayManager.ManagingPause = "hero";
                                DisplayManager.RemoveScreen(this);
                            }
                        }
                    }


                   
                    // A acts on the entry under the cursor; entries with no case here, such as the
                    // sign-in text, fall through to the checks below.
                    if ( currentPress == ButtonMap.A)
                    {
                        MenuStates menuState = GetCurrentState();
                        switch(menuState)
                        {
                            case MenuStates.Exit:
                                DisplayManager.Game.Exit();
                                break;
                            case MenuStates.OnePlayerGame:
                                // Each game-starting case calls Loading.Reset before Loading.Load;
                                // Adventure mode goes to LevelSelect.
                                InputSettings.Initialize(20f);
                                DisplayManager.AudioSystem.PlaySound("chosen");
                                Loading.Reset();
                                Loading.Load(DisplayManager, true, true, true, true, new LevelSelect());
                                break;
                           
                            case MenuStates.SurvivalMode:
                                InputSettings.Initialize(20f);
                                StopMenuSounds();
                                DisplayManager.AudioSystem.PlaySound("chosen");
                                Loading.Reset();
                                // Survival builds its level controller from the current
                                // DisplayManager.level, keeps it on DisplayManager, resets the
                                // hero's deaths to Settings.StartDeath, then loads it.
                                DisplayManager.SurvivalLevel = new SurvivalLevelController(DisplayManager.level, true);
                                DisplayManager.DeathMapping["hero"] = Settings.StartDeath;
                                Loading.Load(DisplayManager, true, true, true, true, DisplayManager.SurvivalLevel);
                                break;
                            // Only swaps to the one-entry confirmation list; the reset happens
                            // when A is pressed on that list's QuitCurrentGame entry.
                            case MenuStates.AreYouSure:
                                SetAreYourSureState();
                                break;
                            case MenuStates.QuitCurrentGame:
                                // Confirmed quit resets score, level and deaths before removing
                                // the level screens; SetStart also clears isResumeState so Start
                                // no longer closes the menu.
                                DisplayManager.OverallScore["hero"] = 0;
                                DisplayManager.level = 1;
                                DisplayManager.DeathMapping["hero"] = Settings.StartDeath;
                                DisplayManager.RemoveAllScreens("LevelController");
                                DisplayManager.ManagingPause = "hero";
                                SetStart();
                                break;
                            case MenuStates.Resume:

                                // Menu music stops before the level's sounds resume, and
                                // ManagingPause goes back to "hero" before this screen is removed.
                                StopMenuSounds();
                                DisplayManager.ResumeSounds("LevelController");
                                DisplayManager.ManagingPause = "hero";
                                DisplayManager.RemoveScreen(this);
                                break;
                            case MenuStates.Options:
                                // Options, Credits and Instructions each open as a pop-up over
                                // this screen, with ManagingPause set to "hero".
                                OptionsMenu optionsMenu = new OptionsMenu();
                                DisplayManager.ManagingPause = "hero";
                                optionsMenu.SetIsPopUp();
                                DisplayManager.AddScreen(optionsMenu);
                                break;
                            case MenuStates.Credits:
                                Credits creditsMenu = new Credits();
                                DisplayManager.ManagingPause = "hero";
                                creditsMenu.SetIsPopUp();
                                DisplayManager.AddScreen(creditsMenu);
                                break;
                            case MenuStates.Instructions:
                                Instructions instructionsMenu = new Instructions();
                                DisplayManager.ManagingPause = "hero";
                                instructionsMenu.SetIsPopUp();
                                DisplayManager.AddScreen(instructionsMenu);
                                break;
                            case MenuStates.RestartLevel:
                                // Survival restarts through Movie with no video. Adventure passes
                                // Kip for level 1 and Karma for other levels, which have none either.
                                if (DisplayManager.IsSurvival)
                                {
                                    StopMenuSounds();
                                                DisplayManager.AudioSystem.PlaySound("chosen");
                                                Loading.Reset();
                                                Loading.Load(DisplayManager, true, false, false, true, new Movie(true, true, VideoType.None));
                                
                                }
                                else
                                {
                                    DisplayManager.ManagingPause = "hero";
                                    DisplayManager.AudioSystem.PlaySound("chosen");
                                    Loading.Reset();
                                    Loading.Load(DisplayManager, true, false, false, true, new Movie(false, true,DisplayManager.level == 1 ?VideoType.Kip: VideoType.Karma));
                                }
                                // Both restart paths remove the menu after queuing the load.
                                DisplayManager.RemoveScreen(this);
                                break;
                            case MenuStates.Purchase:


                                // The marketplace opens only if Util.CanBuyGame accepts this
                                // player's pad and no guide is showing; otherwise the sign-in list
                                // opens, returning to list 2 when coming from the two-player list
                                // and to list 3 in every other case. Because currentPress is still
                                // A, the highlight 5 check below then runs in this same call.
                                if (Util.CanBuyGame(Game1.ControllerMapping[DisplayManager.ManagingPause]) && !Guide.IsVisible)
                                {
                                    Guide.ShowMarketplace(Game1.ControllerMapping[DisplayManager.ManagingPause]);
                                }
                                else
                                {
                                    if(highlight == 2)
                                        SetShowPermissionErrorStateFromShowBuyGame();
                                    else
                                        SetShowPermissionErrorStateWithResume();
                                }
                                break;
                        }
                        
                    }

                    // B on "Are You Sure?" goes back to the resume list that led there.
                    if (highlight == 4 && currentPress == ButtonMap.B)
                    {
                        highlight = previousState;
                        subhighlight = 0;
                    }


                    // A on the sign-in list asks for the sign-in guide unless one is visible and
                    // moves to list 8, which has the same text; the list 8 check below can act on
                    // this same press if Guide.IsVisible is false by then.
                    if (highlight == 5 && currentPress == ButtonMap.A)
                    {
                        if (!Guide.IsVisible)
                            Guide.ShowSignIn(1, false);
                        _isSigningIn = true;
                        highlight = 8;
                        subhighlight = 0;
                    }

                    // B returns to the remembered list with the cursor at the top.
                    if (highlight == 5 && currentPress == ButtonMap.B)
                    {


                        highlight = previousState;
                        subhighlight = 0;

                    }



                    // On list 8 after sign-in was requested, A resets the move timer and retries:
                    // marketplace if the player can now buy, otherwise back to list 5.
                    if (highlight == 8 && currentPress == ButtonMap.A && _isSigningIn && !Guide.IsVisible)
                    {
                        DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;

                        if (Util.CanBuyGame(Game1.ControllerMapping[DisplayManager.ManagingPause]))
                        {


                            Guide.ShowMarketplace(Game1.ControllerMapping[DisplayManager.ManagingPause]);
                        }
                        else
                        {
                            highlight = 5;
                            subhighlight = 0;
                        }
                    }

                    // Leaving trial mode while on list 8 returns to the remembered list without
                    // any press.
                    if (highlight == 8 && !Guide.IsTrialMode)
                    {
                        highlight = previousState;
                        subhighlight = 0;

                    }

                    // B on list 8 goes to Press Start rather than previousState, and only while no
                    // guide is visible.
                    if (highlight == 8 && currentPress == ButtonMap.B)
                    {
                        if (!Guide.IsVisible)
                        {
                            highlight = 0;
                            subhighlight = 0;
                        }


                    }


                    // B on either main list, with or without Unlock, returns to Press Start.
                    if (highlight == 2 || highlight == 6)
                    {
                        if (currentPress == ButtonMap.B)
                        {
                            highlight = 0;
                            subhighlight = 0;
                        }
                    }


                    // Moves are throttled by timeCheck and reset the shared timer, so a held
                    // direction steps once per 100 ms instead of once per frame.
                    if (InputSettings.IsMovingUp(currentPress))
                    {
                        if (timeCheck >= _timeDiffSize)
                        {
                            MoveStateUp();
                            DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                        }
                    }

                    if (InputSettings.IsMovingDown(currentPress))
                    {
                        if (timeCheck >= _timeDiffSize)
                        {

                            MoveStateDown();
                            DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                        }
                    }
                }

              
                
               

            }

             // Runs on every call, active or not: the stored time grows by frame time until it
             // passes one second, which clears the 100 ms threshold while keeping the value
             // bounded.
             if(DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] <= TimeSpan.FromSeconds(1)) DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] += gameTime.ElapsedGameTime;
                
                base.HandleInput(gameTime);

        }

        /// <summary>
        /// Cancelling the device prompt puts the menu back on the Press Start list with the cursor
        /// at the top, so another Start press prompts again.
        /// </summary>
        void sharedSaveDevice_DeviceSelectorCanceled(object sender, SaveDeviceEventArgs e)
        {
            e.Response = SaveDeviceEventResponse.Nothing;
            highlight = 0;
            subhighlight = 0;
        }

        /// <summary>
        /// sender is cast to SaveDevice and kept as the game's save device; HasSelectedDevice then
        /// stops HandleInput from building another device.
        /// </summary>
        void sharedSaveDevice_DeviceSelected(object sender, EventArgs e)
        {
            Settings.SaveDevice = (SaveDevice)sender;
            Settings.HasSelectedDevice = true;
        }

        /// <summary>
        /// A new ContentManager is assigned to DisplayManager.Content before loading, so every
        /// asset here comes from it. The 40 sprites are 20 Intro and 20 Jump, which Draw gives
        /// different textures.
        /// </summary>
        public override void LoadContent()
        {
            DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");

            _movingBackground = DisplayManager.Content.Load<Texture2D>("Menu\\loading_move_background");
            _sfLrg = DisplayManager.Content.Load<SpriteFont>("Fonts\\ArcadeClassicLarge");
            _sf = DisplayManager.Content.Load<SpriteFont>("Fonts\\ArcadeClassic");
            _aButton = DisplayManager.Content.Load<Texture2D>("Textures\\aButton");
            _bButton = DisplayManager.Content.Load<Texture2D>("Textures\\bButton");
            _singlePixelTexture = DisplayManager.Content.Load<Texture2D>("Textures\\spiral2");
            _fadeIn = DisplayManager.Content.Load<Texture2D>("ScreenData\\black");
            _titleLogo = DisplayManager.Content.Load<Texture2D>("Menu\\titleLogo");
            _mohogany = DisplayManager.Content.Load<Texture2D>("Textures\\spiral1");
            _titleBackground = DisplayManager.Content.Load<Texture2D>("Menu\\mm_titleScreen_back");

            BackgroundDisplayPositions = new List<MenuParticle>();

            for (int i = 0; i < 20; i++)
            {
                BackgroundDisplayPositions.Add(GenerateRandomMenuParticle(AniState.Intro));
            }

            for (int i = 0; i < 20; i++)
            {
                BackgroundDisplayPositions.Add(GenerateRandomMenuParticle(AniState.Jump));
            }

            // Keeps the time spent loading from arriving as one long frame, which would jump the
            // sprite timers and the pulse.
            DisplayManager.Game.ResetElapsedTime();
            PlaySounds();
        }

        /// <summary>
        /// The sprite starts 200 pixels above the safe-area centre and moves to a random point 350
        /// to 500 pixels from the centre over 1 to 2 seconds. y uses -cos, so an angle of 0 points
        /// straight up; an angle of pi/2 at distance 400 ends at (centre.X + 400, centre.Y).
        /// RotationIncrement is true when the random value in 0..10 exceeds 5.
        /// </summary>
        private MenuParticle GenerateRandomMenuParticle(AniState type)
        {
            double angle = Math.PI * 2 * Util.RandomBetween(0f, 360f);
            double distance = Util.RandomBetween(350f, 500f);

            Vector2 endPosition = new Vector2(
                Extension.ToInt(Math.Round(safeArea.Center.X + distance * Math.Sin(angle))),
                Extension.ToInt(Math.Round(safeArea.Center.Y + distance * -Math.Cos(angle))));

            MenuParticle particle = new MenuParticle
            {
                Type = type,
                CurrentPosition = new Vector2(safeArea.Center.X, safeArea.Center.Y - 200f),
                StartPosition = new Vector2(safeArea.Center.X, safeArea.Center.Y - 200f),
                Color = 1f,
                Scale = 1f,
                Rotation = 0f,
                RotationIncrement = Util.RandomBetween(0f, 10f) > 5f,
                EndPosition = endPosition,
                MoveTimer = TimeSpan.FromMilliseconds(Util.RandomBetween(1000f, 2000f)),
                CurrentTimer = TimeSpan.Zero
            };

            // EndTimer counts down from MoveTimer while Update counts CurrentTimer up from zero;
            // the ratio of CurrentTimer to MoveTimer drives the movement.
            particle.EndTimer = particle.MoveTimer;

            return particle;
        }

        public void SetIsPopUp()
        {
            IsPopup = true;
        }

        /// <summary>
        /// Shows list 1 without touching previousState or subhighlight.
        /// </summary>
        public void SetOnePlayerState()
        {
            highlight = 1;
        }

        /// <summary>
        /// Trial-mode main list; previousState 2 lets B on the sign-in list come back here.
        /// </summary>
        public void SetTwoPlayerState()
        {
            highlight = 2;
            previousState = 2;
        }

        /// <summary>
        /// Main list without Unlock (6), used when the game is not in trial.
        /// </summary>
        public void SetTwoPlayerWithoutPurchase()
        {
            highlight = 6;
            previousState = 5;
        }

        /// <summary>
        /// The resume setters also set isResumeState so Start can close the menu, and make the
        /// chosen list the return target; subhighlight is left as it was.
        /// </summary>
        public void SetResumeState()
        {
            isResumeState = true;
            highlight = 3;
            previousState = 3;
        }

        public void SetSurvivalResumeState()
        {
            isResumeState = true;
            highlight = 9;
            previousState = 9;
        }

        public void SetSurvivalResumeStateWithoutPurchase()
        {
            isResumeState = true;
            highlight = 10;
            previousState = 10;
        }

        public void SetResumeStateWithoutPurchase()
        {
            isResumeState = true;
            highlight = 7;
            previousState = 7;
        }

        /// <summary>
        /// Sign-in list variants: this one keeps previousState, while the two below make B return
        /// to list 2 or list 3.
        /// </summary>
        public void SetShowPermissionErrorState()
        {
            highlight = 5;
            subhighlight = 0;
        }

        public void SetShowPermissionErrorStateFromShowBuyGame()
        {
            highlight = 5;
            subhighlight = 0;
            previousState = 2;
        }

        public void SetShowPermissionErrorStateWithResume()
        {
            highlight = 5;
            subhighlight = 0;
            previousState = 3;
        }

        /// <summary>
        /// Confirmation list; previousState is left as the resume setter set it, and B on this list
        /// returns there.
        /// </summary>
        public void SetAreYourSureState()
        {
            highlight = 4;
            subhighlight = 0;
        }


        /// <summary>
        /// _isMusicPlaying makes stop and play no-ops when repeated: the audio system is only
        /// called when the state changes, and GetMusicState reports the same flag.
        /// </summary>
        public void StopMenuSounds()
        {
            if (_isMusicPlaying)
            {
                
                DisplayManager.AudioSystem.StopBackgroundSounds();
                
                _isMusicPlaying = false;
            }
        }

        public override void PlaySounds()
        {
            if (!_isMusicPlaying)
            {
                

                DisplayManager.AudioSystem.PlayBackgroundSound("Audio\\menu");
                

                _isMusicPlaying = true;
            }

        }

        /// <summary>
        /// Back to Press Start; clearing isResumeState stops Start from resuming a game.
        /// </summary>
        public void SetStart()
        {
            isResumeState = false;
            highlight = 0;
        }

        /// <summary>
        /// Wraps: on a 7-entry list, up from 0 goes to 6, and on a one-entry list both moves stay
        /// at 0. Plays a click either way.
        /// </summary>
        public void MoveStateUp()
        {
            subhighlight--;

            if (subhighlight < 0)
            {
                subhighlight = selectStates[highlight].Count() - 1;
            }

            DisplayManager.AudioSystem.PlaySound("click");
        }

        public void MoveStateDown()
        {
            subhighlight++;

            if (subhighlight > selectStates[highlight].Count() - 1)
            {
                subhighlight = 0;
            }
            DisplayManager.AudioSystem.PlaySound("click");
        }



        /// <summary>
        /// Pulses the selected entry while active, swaps lists 2 and 3 once trial ends, and
        /// animates the sprites even when not active.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {

                // Fraction of fadeIn that this frame covers; the scale lerps that far toward its
                // target.
                delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / fadeIn.TotalMilliseconds);
                // Direction flips whenever scale leaves the 1 to 1.3 band. Targets 1.4 and 0.9 lie
                // beyond the band, so the lerp crosses each edge instead of easing to a stop. From
                // 1.0 at delta 0.042: 1.0, 1.017, 1.033 and on up to 1.3, then down until 1.0.
                if (Math.Abs(scale) >= 1.3 || Math.Abs(scale) <= 1)
                {
                    _toggleFont = !_toggleFont;

                }

                if (_toggleFont)
                {
                    scale = MathHelper.Lerp(scale, 1.4f, delta);
                }
                else
                {

                    scale = MathHelper.Lerp(scale, .9f, delta);
                }

                

            }

            // Once the game leaves trial mode, lists 2 and 3 are replaced by their variants
            // without Unlock Full Game.
            if (highlight == 2 && !Guide.IsTrialMode) SetTwoPlayerWithoutPurchase();

            if (highlight == 3 && !Guide.IsTrialMode) SetResumeStateWithoutPurchase();

            for (int i = 0; i < BackgroundDisplayPositions.Count(); i++)
            {


                // A sprite advances while EndTimer's millisecond part is non-negative; after
                // EndTimer counts down below zero that part turns negative and MenuReset is called
                // with the spawn point 200 pixels above the safe-area centre.
                if (BackgroundDisplayPositions[i].EndTimer.Milliseconds >= 0)
                {
                    BackgroundDisplayPositions[i].CurrentTimer += gameTime.ElapsedGameTime;
                    BackgroundDisplayPositions[i].EndTimer -= gameTime.ElapsedGameTime;

                    // pos is the elapsed fraction of the move, 0 at spawn and 1 once MoveTimer has
                    // passed. Fade and shrink subtract pos-scaled amounts every frame, so they
                    // speed up along the path; at pos 0.5 a sprite loses 0.005 brightness and
                    // 0.033 scale that frame.
                    float pos = (float)(BackgroundDisplayPositions[i].CurrentTimer.TotalMilliseconds / BackgroundDisplayPositions[i].MoveTimer.TotalMilliseconds);

                    BackgroundDisplayPositions[i].Color -= pos * 0.01f;
                    BackgroundDisplayPositions[i].Scale -= pos * 0.066f;
                    // Spin is 0.05 radians per frame in either direction; only forward spin wraps,
                    // back to 0 above 2.
                    BackgroundDisplayPositions[i].Rotation = BackgroundDisplayPositions[i].RotationIncrement ? BackgroundDisplayPositions[i].Rotation + 0.05f : BackgroundDisplayPositions[i].Rotation - 0.05f;

                    if (BackgroundDisplayPositions[i].Rotation > 2) BackgroundDisplayPositions[i].Rotation = 0;


                    // Linear between start and end by pos, so each sprite reaches its end point
                    // when pos reaches 1.
                    BackgroundDisplayPositions[i].CurrentPosition = Vector2.Lerp(BackgroundDisplayPositions[i].StartPosition, BackgroundDisplayPositions[i].EndPosition, pos);

                }
                else
                {
                    BackgroundDisplayPositions[i].MenuReset(new Vector2(safeArea.Center.X, safeArea.Center.Y - 200));
                }
            }

            
        }

        /// <summary>
        /// Draws back to front in one SpriteBatch pass: clear, full-screen background, sprites,
        /// logo, optional dim box, list entries, button prompts, footer text.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            // A queued credits frame is consumed here: nothing is cleared or drawn for this one
            // call.
            if (queueCredits)
            {
                queueCredits = false;
                return;
            }
            this.DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            DisplayManager.SpriteBatch.Begin();


           
            // Stretched to the back buffer size, not the safe area.
            DisplayManager.SpriteBatch.Draw(_titleBackground, new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth, Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight), Color.White);

            // Intro and Jump sprites use different textures; Color fills all four channels, so a
            // fading sprite darkens and turns transparent together.
            BackgroundDisplayPositions.ForEach(bg => 
                DisplayManager.SpriteBatch.Draw(
                 bg.Type == AniState.Intro ? _mohogany : _singlePixelTexture,
                 bg.CurrentPosition,
                 null,
                 new Color(bg.Color,bg.Color,bg.Color,bg.Color),
                 bg.Rotation,
                 new Vector2(_mohogany.Width / 2, _mohogany.Height / 2),
                 bg.Scale,
                 SpriteEffects.None,
                 0.0f
                 ) 
                );
                
                
            // 423 by 300, centred horizontally on the safe area with its bottom edge at the
            // safe-area centre.
            DisplayManager.SpriteBatch.Draw(_titleLogo, new Rectangle(safeArea.Center.X - 211, safeArea.Center.Y - 300, 423, 300), Color.White);

            // Lists 4, 5 and 8 get a translucent black box behind their message and button
            // prompts.
            if (highlight == 4 || highlight == 5 || highlight ==8)
            {
                DisplayManager.SpriteBatch.Draw(
                _singlePixelTexture,
                new Rectangle(150, 330, 650, 300),
                new Color(0, 0, 0, 120));
            }

            // Each entry is centred on the safe-area centre X at y = 420 + 30 * i, so the third
            // entry sits at 480. Only the selected entry is yellow and drawn at the pulsing scale;
            // the rest use scale 1.
            for (int i = 0; i < selectStates[highlight].Count(); i++)
            {
                Vector2 origin = new Vector2(_sfLrg.MeasureString(states[selectStates[highlight][i]].StateText).X / 2,
                                           _sfLrg.MeasureString(states[selectStates[highlight][i]].StateText).Y / 2);
                if (subhighlight == i)
                {


                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, states[selectStates[highlight][i]].StateText, new Vector2(safeArea.Center.X, 420 + 30 * i), Color.Black, Color.Yellow, scale, origin);

                }
                else
                {

                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, states[selectStates[highlight][i]].StateText, new Vector2(safeArea.Center.X, 420+ 30 * i), Color.Black, Color.White, 1f, origin);

                }

            }

            // The confirmation list adds A for OK and B for GO BACK at fixed screen positions.
            if (highlight == 4)
            {
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "OK", new Vector2(345, 435), Color.Black, Color.LightYellow, 2f, Vector2.Zero);
                DisplayManager.SpriteBatch.Draw(_aButton,new Rectangle(280,430,_aButton.Width,_aButton.Width) ,Color.White);
                DisplayManager.SpriteBatch.Draw(_bButton, new Rectangle(325,490,_bButton.Width,_bButton.Height), Color.White);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "GO BACK", new Vector2(395, 490), Color.Black, Color.LightYellow, 2f, Vector2.Zero);
            }

            // Both sign-in lists add the continue and cancel prompts.
            if (highlight == 5 || highlight == 8)
            {
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "I Have Signed In, Continue Unlock", new Vector2(345,445), Color.Black, Color.LightYellow, 1f, Vector2.Zero);
                DisplayManager.SpriteBatch.Draw(_aButton, new Rectangle(280, 430, 60, 60), Color.White);
                DisplayManager.SpriteBatch.Draw(_bButton, new Rectangle(325,490,_bButton.Width,_bButton.Height), Color.White);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "CANCEL", new Vector2(405, 500), Color.Black, Color.White, 1f, Vector2.Zero);
            }



            // Footer lines are placed from the safe area's right edge, 80 and 60 pixels above the
            // viewport bottom.
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "AlmeVex Studios © 2012", new Vector2(safeArea.Right - _sf.MeasureString("AlmeVex Studios © 2012").X - 60, (float)(Game1.Graphics.GraphicsDevice.Viewport.Height - 80)), Color.Black, Color.White, 1.2f, new Vector2(_sf.MeasureString("almevexstudios.com").X * .5f, _sf.MeasureString("almevexstudios.com").Y * .5f));
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "almevexstudios.com", new Vector2(safeArea.Right - _sf.MeasureString("almevexstudios.com").X - 60, (float)(Game1.Graphics.GraphicsDevice.Viewport.Height - 60)), Color.Black, Color.White, 1.2f, new Vector2(_sf.MeasureString("almevexstudios.com").X * .5f, _sf.MeasureString("almevexstudios.com").Y * .5f));
            
           
            DisplayManager.SpriteBatch.End();
        }

        /// <summary>
        /// E.g. highlight 3 and subhighlight 2 give ResumeState[2] = 7, and states[7] carries
        /// AreYouSure. subhighlight must be within the current list.
        /// </summary>
        public MenuStates GetCurrentState()
        {
            return states[selectStates[highlight][subhighlight]].State;
        }

        public bool GetMusicState()
        {
            return _isMusicPlaying;
        }

        /// <summary>
        /// Unloading only stops the menu music.
        /// </summary>
        public override void UnloadContent()
        {
            StopMenuSounds();
        }

        #endregion



        #region Properties
        /// <summary>
        /// True while the menu pauses a running game, which lets Start close it; set by the resume
        /// setters, cleared by SetStart and the constructor.
        /// </summary>
        public bool isResumeState
        {
            get;
            set;
        }


        #endregion
    }
}
