/*
 * Drives a level-select screen: a 3D island with one marker per level, a camera that glides
 * between markers, and a 2D panel showing whether the highlighted level can be played and, once it
 * is finished, its saved results. LoadContent reads finished levels from the save device into the
 * levels array, picks the first unfinished level as the highlight and builds the markers.
 * HandleInput moves the highlight or starts a level. A move sets originalHighlight and
 * isChangingLocation, which Update turns into a 500 ms camera glide. Until Settings.HasSeenIsland
 * is true, Update instead runs a one-time camera tour of the island, and the only thing input can
 * do then is skip it with A.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MysticMayhem.Input;
using System.IO;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    /// <summary>
    /// Keeps all level-select state in fields shared by HandleInput, Update and Draw. State outside
    /// the class lives in Settings (HasSeenIsland, the save device, the culture used for parsing)
    /// and in DisplayManager (the chosen level, the managing player, the screen list, audio and
    /// content).
    /// </summary>
    public class LevelSelect : Screen
    {
        /// <summary>
        /// _sf is used only for the "Level N" label on a playable, unfinished level; every other
        /// text on this screen uses _sfLrg.
        /// </summary>
        private SpriteFont _sf;
        private SpriteFont _sfLrg;
        /// <summary>
        /// _aButton is the prompt shown next to GO!, and _bButton is the prompt shown next to MENU
        /// in the bottom-left corner.
        /// </summary>
        private Texture2D _aButton;
	    /// <summary>
	    /// Drawn only after the tour, with its size pulsing through scale.
	    /// </summary>
	    private Texture2D _charFace; 
        private Texture2D _bButton;
        private Texture2D _titleLogo;
        private Texture2D _levelSelect;
        /// <summary>
        /// Loaded from Textures\grey and drawn tinted and scaled as the panel squares, so the
        /// texture's pixel size times the scale sets the panel's size on screen.
        /// </summary>
        private Texture2D _singlePixelTexture;

        /// <summary>
        /// Only its 2 s length is used: Update divides each frame's elapsed time by it to get the
        /// step of the scale pulse.
        /// </summary>
        private TimeSpan fadeIn = TimeSpan.FromSeconds(2);
	    /// <summary>
	    /// True while scale is shrinking; Update flips it when scale reaches the 2.3 or 1.5 limit.
	    /// </summary>
	    private bool _toggleFont;
	    private bool _isMusicPlaying;
	    /// <summary>
	    /// Scale of the face texture, bouncing between about 1.5 and 2.3.
	    /// </summary>
	    private float scale = 1.5f;
        /// <summary>
        /// Index into levels (levelNumber - 1) of the spot the camera is on or gliding to;
        /// HandleInput keeps it between 0 and levels.Length - 1 by checking before each move.
        /// </summary>
        private int highlight;
        /// <summary>
        /// Captured once in LoadContent; Draw uses it for some positions and reads the viewport's
        /// TitleSafeArea again for others.
        /// </summary>
        private Rectangle safeArea = new Rectangle();
        /// <summary>
        /// Used only as the look-at point of the first camera.set in LoadContent; Update replaces
        /// that pose every frame.
        /// </summary>
        private Vector3 cameraLookAt = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// One entry per level, in play order, with levelNumber equal to index + 1. LoadContent
        /// relies on this to turn a level number into an index, and HandleInput and Draw rely on it
        /// to find the previous level at index - 1. mapLocation places the marker and is what the
        /// camera looks at. eyeOffSet is added to mapLocation for the starting camera position, and
        /// GetOffsetDistance treats it as a point on its own. The completion fields start cleared
        /// and are filled from the save file.
        /// </summary>
        private LevelSelectData[] levels = new LevelSelectData[]
        {
            new LevelSelectData()
            {
                // rating holds text because LoadContent stores the raw rating string read from the
                // save file; Rating.N is kept as its name through ToString.
                isCompleted = false,
                levelNumber = 1,
                mapLocation = new Vector3(49.9f, -18.7f, 3.3f),
                eyeOffSet = new Vector3(79, -1.9f, -29),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 2,
                mapLocation = new Vector3(44.8f, -19.7f, 33.6f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 3,
                mapLocation = new Vector3(37.5f, -15f, 40.8f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 4,
                mapLocation = new Vector3(38.8f, -5.9f, 49.7f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 5,
                mapLocation = new Vector3(34.7f, -4.2f, 53.8f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false, 
                levelNumber = 6,
                mapLocation = new Vector3(32.3f, 1.8f, 56.9f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 7,
                mapLocation = new Vector3(27.1f, 1.8f, 62.3f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 8,
                mapLocation = new Vector3(27.2f, 2.7f, 64.4f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 9,
                mapLocation = new Vector3(30.7f, 3.7f, 70.2f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 10,
                mapLocation = new Vector3(40.7f, 4.5f, 75.5f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = true,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 11,
                mapLocation = new Vector3(46.1f, 4.4f, 78.2f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 12,
                mapLocation = new Vector3(48.6f, 5.9f, 78.7f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 13,
                mapLocation = new Vector3(54.3f, 8.4f, 78.8f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 14,
                mapLocation = new Vector3(59.5f, 11.1f, 75.8f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 15,
                mapLocation = new Vector3(64.5f, 8.5f, 67.2f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 16,
                mapLocation = new Vector3(62.9f, 10.2f, 58.5f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 17,
                mapLocation = new Vector3(60.6f, 13.7f, 56.4f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 18,
                mapLocation = new Vector3(52.8f, 18.6f, 57.8f),
                eyeOffSet = new Vector3(28.5f, -18.7f, 82f),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 19,
                mapLocation = new Vector3(48.5f, 18.9f, 61.1f),
                eyeOffSet = new Vector3(28.5f, -18.7f, 82f),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 20,
                mapLocation = new Vector3(41.7f, 19.7f, 61.5f),
                eyeOffSet = new Vector3(28.5f, -18.7f, 82f),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = true,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 21,
                mapLocation = new Vector3(36.6f, 19.8f, 61.3f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 22,
                mapLocation = new Vector3(34.4f, 19.5f, 67.5f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 23,
                mapLocation = new Vector3(40f, 24.1f, 69.3f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 24,
                mapLocation = new Vector3(46f, 24.5f, 71.5f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 25,
                mapLocation = new Vector3(53.5f, 24.5f, 74.1f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 26,
                mapLocation = new Vector3(60f, 24.5f, 65f),
                eyeOffSet = new Vector3(46, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 27,
                mapLocation = new Vector3(52.8f, 26.5f, 62.3f),
                eyeOffSet = new Vector3(76, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 28,
                mapLocation = new Vector3(50.2f, 27.9f, 64.5f),
                eyeOffSet = new Vector3(76, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 29,
                mapLocation = new Vector3(49.5f, 29.9f, 66.8f),
                eyeOffSet = new Vector3(76, 1.9f, 60),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = false,
                levelScore = 0
            },
            new LevelSelectData()
            {
                isCompleted = false,
                levelNumber = 30,
                mapLocation = new Vector3(53.5f, 36.7f, 65f),
                eyeOffSet = new Vector3(28.5f, -18.7f, 82f),
                rating = MysticMayhem.Rating.N.ToString(),
                scorePercent = 0f,
                isBoss = true,
                levelScore = 0
            }
        };
        private List<int[]> selectStates = new List<int[]>();
        /// <summary>
        /// Passed to camera.set as the point looked at. The tour holds it at the island centre, and
        /// glides move it straight from one mapLocation to the next.
        /// </summary>
        private Vector3 EyeLocation = Vector3.Zero;
        /// <summary>
        /// Camera position passed to camera.set each frame. Glides move it between points built
        /// from GetOffsetDistance, and the tour moves it along the descent and the orbit.
        /// </summary>
        private Vector3 CurrentPosition = Vector3.Zero;
        private Vector3 PreviewPosition = Vector3.Zero;
        /// <summary>
        /// Markers built in LoadContent in the same order as levels. Their LevelType is set once
        /// when they are built and doesn't change on later moves.
        /// </summary>
        private List<GameObject3D> LevelItems = new List<GameObject3D>();
        /// <summary>
        /// Time into the current 500 ms move glide. It is set back to zero when the glide ends, and
        /// Draw shows a finished level's results only while it is zero.
        /// </summary>
        private TimeSpan CurrentTimer = TimeSpan.Zero;
        /// <summary>
        /// Time into the glide that runs once HasSeenIsland is true; only LoadContent zeroes it.
        /// </summary>
        private TimeSpan StaticTimer = TimeSpan.Zero;
        /// <summary>
        /// Drives the panel's growth over 1 s; Draw shows the panel's text only once it has reached
        /// 0.5 s.
        /// </summary>
        private TimeSpan BoxTimer = TimeSpan.Zero;
        /// <summary>
        /// Time into the tour's 3 s descent; it is zeroed when the descent ends and again when the
        /// tour hands off.
        /// </summary>
        private TimeSpan PreviewTimer = TimeSpan.Zero;
    
        /// <summary>
        /// True from a left or right press until its 500 ms glide ends. While it is set, further
        /// moves are refused and the panel's text is hidden.
        /// </summary>
        private bool isChangingLocation;
        /// <summary>
        /// Index the glide starts from. It is set together with highlight, so after a move the two
        /// differ by one.
        /// </summary>
        private int originalHighlight;
        /// <summary>
        /// Stages of the island tour, passed in the order top, bottom, circumferenced. Each one is
        /// set once, and LoadContent clears all three.
        /// </summary>
        private bool hasSeenTop;
        private bool hasSeenBottom;
        private bool hasCircumferenced;

        /// <summary>
        /// Orbit angle in radians for the tour, growing by 1 every 1.5 s.
        /// </summary>
        private double rotationPosition;
        /// <summary>
        /// Extra scale added to both panel squares. It grows toward 210 while BoxTimer runs and
        /// drops to 0 when a new move restarts the growth.
        /// </summary>
        private float scaleBox;

        /// <summary>
        /// Squared distance used by GetOffsetDistance. Each result lies sqrt(5000), about 70.71
        /// units, from eyeOffSet in the X–Z plane.
        /// </summary>
        const double CameraDistance = 5000d;

        /// <summary>
        /// Background dome, updated and drawn before everything else in the 3D pass.
        /// </summary>
        private SkyDomeTile _skyDomeDisplay;

        private Camera camera;

        /// <summary>
        /// 3D logo object built in LoadContent from a string description.
        /// </summary>
        private GameObject3D _logoDisplay;

        /// <summary>
        /// Starts on the first level; LoadContent replaces highlight with the first unfinished
        /// level. InputSettings.Initialize is called with 100 before any input is read.
        /// </summary>
        public LevelSelect()
        {
            highlight = 0;
            _toggleFont = false;
            InputSettings.Initialize(100);
        }

        /// <summary>
        /// Acts only while the screen is active, reading one ButtonMap value per call for the pad
        /// that DisplayManager.ManagingPause maps to. Every path ends in base.HandleInput,
        /// including the early return for an unplugged pad.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            if (IsActive)
            {
                // With a controller in use, a pad that is no longer connected opens the
                // ControllerUnplugged screen and skips the rest of this frame's handling.
                if (InputSettings.InputType == InputType.Controller)
                {
                    if (!GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]).IsConnected)
                    {
                        DisplayManager.AddScreen(new ControllerUnplugged());
                        base.HandleInput(gameTime);
                        return;
                    }
                }

                // Update the keymaps and check for new input
                InputSettings.CheckInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]),
                                                      Keyboard.GetState(), gameTime);

                // Check input type
                ButtonMap button = InputSettings.FromInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]),
                                                           Keyboard.GetState());

                // Handle the player moving left
                if (InputSettings.IsMovingLeft(button) && Settings.HasSeenIsland && !isChangingLocation)
                {
                    // Moves are refused until the tour has been seen or skipped, and while a glide
                    // is running. At index 0 the highlight stays put, but the click still plays
                    // and the timer entry is still reset.
                    if (highlight > 0)
                    {
                        // MoveStateDown records the start index and sets isChangingLocation, which
                        // Update turns into a glide.
                        MoveStateDown();
                    }
                    DisplayManager.AudioSystem.PlaySound("click");
                    // The OldKeyPressMapping entry for the managing player is set to TimeSpan.Zero
                    // after every action this method handles.
                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                }

                // Handle the player moving right
                if (InputSettings.IsMovingRight(button) && Settings.HasSeenIsland && !isChangingLocation)
                {
                    // levels.Count() - 1 is 29, so index 29 (level 30) is the upper bound; at that
                    // bound the press only clicks.
                    if (highlight < levels.Count() - 1)
                    {
                        MoveStateUp();
                    }
                    DisplayManager.AudioSystem.PlaySound("click");
                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                }

                // Handle A key
                if (button == ButtonMap.A)
                {
                    // During the tour, A only ends it. Setting HasSeenIsland makes the next Update
                    // switch to the HasSeenIsland branch, where the StaticTimer glide takes the
                    // camera to the highlighted level, and left and right presses start working.
                    if (!Settings.HasSeenIsland)
                    {
                        Settings.HasSeenIsland = true;
                    }
                    else
                    {
                        // A level can start when it is the first one or its previous level is
                        // finished; otherwise the press only plays the coin sound. Example: with
                        // levels 1–4 finished and highlight 4 (level 5), levels[3] is finished, so
                        // level 5 starts.
                        if (highlight == 0 || levels[highlight - 1].isCompleted)
                        {
                            // In trial mode only levels numbered 1 to 3 can start; a higher level
                            // sets the side-view flags, opens ShowBuyGame and closes this screen.
                            if (!Guide.IsTrialMode || (Guide.IsTrialMode && levels[highlight].levelNumber <= 3))
                            {
                                // Starting a level stops the background music, stores the level
                                // number in DisplayManager.level and hands control to the player
                                // named "hero". The loading screen is then queued and this screen
                                // is removed.
                                StopMenuSounds();
                                DisplayManager.level = levels[highlight].levelNumber;
                                DisplayManager.ManagingPause = "hero";
                                DisplayManager.AudioSystem.PlaySound("chosen");
                                Loading.Reset();
                                // Level 1 passes Intro1 and every other level Intro2; Movie has no
                                // video for either. The loading screen queues the movie, and
                                // the level itself follows from DisplayManager.level, which is set
                                // above.
                                Loading.Load(DisplayManager, true, false, false, true, new Screen[] { new Movie(false, true, levels[highlight].levelNumber == 1 ? VideoType.Intro1 : VideoType.Intro2) });
                                DisplayManager.RemoveScreen(this);
                            }
                            else
                            {
                                // View flags are set before ShowBuyGame is added, so that screen
                                // sees them from the start.
                                DisplayManager.IsFirstPersonView = false;
                                DisplayManager.IsSideView = true;
                                DisplayManager.AddScreen(new ShowBuyGame());
                                DisplayManager.RemoveScreen(this);
                                DisplayManager.AudioSystem.PlaySound("coin");
                            }
                        }
                        else
                        {
                            DisplayManager.AudioSystem.PlaySound("coin");
                        }
                    }
                    // ManagingPause may have just changed to "hero", so this resets the entry
                    // under the new name.
                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                }

                // Handle press B
                if (button == ButtonMap.B)
                {
                    // B returns to the main menu in its two-player state, with "hero" as the
                    // managing player. The new menu is added before this screen is removed.
                    Menu menu = new Menu();
                    menu.SetTwoPlayerState();
                    DisplayManager.ManagingPause = "hero";

                    DisplayManager.AddScreen(menu);
                    DisplayManager.RemoveScreen(this);
                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                }
            }
            // Runs on every path, whether or not the screen is active.
            base.HandleInput(gameTime);
        }

        /// <summary>
        /// Called just before a level starts. It stops the background sound, which includes the
        /// level-select music started in LoadContent.
        /// </summary>
        public void StopMenuSounds()
        {
            DisplayManager.AudioSystem.StopBackgroundSounds();
        }

        /// <summary>
        /// Records the start index, moves highlight up by one and flags a glide. It doesn't check
        /// bounds, so callers must first make sure highlight is below levels.Length - 1, as
        /// HandleInput does. It plays its own click in addition to the one in HandleInput.
        /// </summary>
        public void MoveStateUp()
        {
            originalHighlight = highlight;
            highlight++;
            isChangingLocation = true;
            DisplayManager.AudioSystem.PlaySound("click");
        }

        /// <summary>
        /// Mirror of MoveStateUp: highlight moves down by one, so callers must first make sure
        /// highlight is above 0.
        /// </summary>
        public void MoveStateDown()
        {
            originalHighlight = highlight;
            highlight--;
            isChangingLocation = true;
            DisplayManager.AudioSystem.PlaySound("click");
        }

        /// <summary>
        /// Must run before Update and Draw, because it creates the camera, markers and timers they
        /// use. The save data is applied before the highlight is chosen, and the highlight is
        /// chosen before the markers take their LevelType, so each step depends on the one before
        /// it.
        /// </summary>
        public override void LoadContent()
        {
            // A new ContentManager rooted at Content replaces DisplayManager.Content, and every
            // asset below is loaded through it.
            DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");
            // The safe area is read once here; changes to the viewport afterwards aren't picked up
            // by the parts of Draw that use safeArea.
            safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;

            _sfLrg = DisplayManager.Content.Load<SpriteFont>("Fonts\\ArcadeClassicLarge");
            _sf = DisplayManager.Content.Load<SpriteFont>("Fonts\\ArcadeClassic");
            _aButton = DisplayManager.Content.Load<Texture2D>("Textures\\aButton");
            _bButton = DisplayManager.Content.Load<Texture2D>("Textures\\bButton");
            _singlePixelTexture = DisplayManager.Content.Load<Texture2D>("Textures\\grey");
            _titleLogo = DisplayManager.Content.Load<Texture2D>("Menu\\titleLogo");
            _levelSelect = DisplayManager.Content.Load<Texture2D>("Textures\\LevelSelect");
            _charFace = DisplayManager.Content.Load<Texture2D>("Textures\\face");

            _logoDisplay = new GameObject3D();
            // The logo and sky dome are built from string-array descriptions whose fields are read
            // by GameObject3D and SkyDomeTile.
            _logoDisplay.SetGameObject3D(new[] { "5", "5", "0", "0", "0", "Menu\\test", "", "test" });


            _skyDomeDisplay = new SkyDomeTile();
            _skyDomeDisplay.SetSkyDomeTile(new[] { "skydome", "10", "10", "0", "0.5", "0", "Backgrounds\\skydome", "", "skytest", "Rotate", "0", "360", "0", "0.0002" }, true);

            // set completed levels
            if (Settings.SaveDevice != null
                && Settings.SaveDevice.FileExists(Settings.containerName, Settings.fileName_leveldata))
            {
                // Each line of the save file describes one finished level as
                // date|level|rating|percent|score, with the date and numbers parsed using
                // Settings.Culture. Nothing here catches a bad field, so a malformed or short line
                // makes the parse or the index throw and stops the load.
                Settings.SaveDevice.Load(Settings.containerName, Settings.fileName_leveldata, stream =>
                {
                    using (var reader = new StreamReader(stream))
                    {
                        while (!reader.EndOfStream)
                        {
                            var parsedLevelInfo = reader.ReadLine().Split('|');

                            // A blank line splits into a single empty field and is skipped.
                            if (parsedLevelInfo.Count() > 0 && !String.IsNullOrEmpty(parsedLevelInfo[0]))
                            {
                                DateTime scoreDate = DateTime.Parse(parsedLevelInfo[0], Settings.Culture.DateTimeFormat);

                                int level = int.Parse(parsedLevelInfo[1]);
                                string rating = parsedLevelInfo[2];
                                float scorePercent = float.Parse(parsedLevelInfo[3], Settings.Culture.NumberFormat);
                                decimal score = Decimal.Parse(parsedLevelInfo[4], Settings.Culture.NumberFormat);

                                // Level numbers with no entry in levels are ignored. If a level
                                // appears twice, the later line wins, because it overwrites the
                                // same entry.
                                var gameLevel = levels.FirstOrDefault(x => x.levelNumber == level);

                                if (gameLevel != null)
                                {
                                    gameLevel.isCompleted = true;
                                    gameLevel.rating = rating;
                                    gameLevel.scorePercent = scorePercent;
                                    gameLevel.scoreDate = scoreDate;
                                    gameLevel.levelScore = score;
                                }
                            }
                        }
                    }
                });
            }

            if(levels.Count(x => !x.isCompleted) > 0)
            {
                // The lowest-numbered unfinished level becomes the highlight, converted to an
                // index: with levels 1–4 finished, level 5 gives highlight 4. If every level is
                // finished, the else branch picks the last index, 29.
                highlight = levels.Where(x => !x.isCompleted).OrderBy(x => x.levelNumber) == null ? 0 : levels.Where(x => !x.isCompleted).OrderBy(x => x.levelNumber).First().levelNumber - 1;
            }
            else
            {
                highlight = levels.Count() - 1;
            }
            // originalHighlight is where the first StaticTimer glide starts: the previous index,
            // or index 2 when highlight is 0, so the glide's two ends always differ. Example:
            // highlight 4 gives 3, and highlight 0 gives 2.
            originalHighlight = highlight > 0 ? highlight - 1 : 2;

            for (int i = 0; i < levels.Count(); i++)
            {
                GameObject3D item = new GameObject3D();
                item.isLevel = true;

                // Marker type follows state: unfinished and highlighted is InProgress, any other
                // unfinished marker is NotStarted, and finished but not highlighted is Finished. A
                // finished, highlighted marker, which happens only when every level is finished,
                // gets no assignment and keeps whatever LevelType a new GameObject3D has.
                if (!levels[i].isCompleted && i == highlight)
                {
                    item.LevelType = LevelType.InProgress;
                }
                else if (!levels[i].isCompleted && i != highlight)
                {
                    item.LevelType = LevelType.NotStarted;
                }
                else if (levels[i].isCompleted && i != highlight)
                {
                    item.LevelType = LevelType.Finished;
                }

                // The marker's coordinates are passed as text formatted with Settings.Culture, in
                // the third to fifth places, and each marker gets a distinct name built from its
                // index.
                item.SetGameObject3D(new[] { "0",
                                             "0",
                                             levels[i].mapLocation.X.ToString(Settings.Culture.NumberFormat) ?? "", 
                                             levels[i].mapLocation.Y.ToString(Settings.Culture.NumberFormat) ?? "", 
                                             levels[i].mapLocation.Z.ToString(Settings.Culture.NumberFormat) ?? "", 
                                             "Menu\\levelSpot", 
                                             "", 
                                             "levelSpot" + i });
                LevelItems.Add(item);
            }
            // Clears the move flag so the first Update starts from a still highlight.
            isChangingLocation = false;

            // The camera starts with a fixed pose and viewport; Update calls camera.set every
            // frame from CurrentPosition and EyeLocation.
            camera = new Camera();
            camera.CameraInit();
            camera.set(new Vector3(0f, 1f, 5f), cameraLookAt, Vector3.Up);
            CurrentTimer = TimeSpan.Zero;
            StaticTimer = TimeSpan.Zero;
            BoxTimer = TimeSpan.Zero;
            PreviewTimer = TimeSpan.Zero;
            // Starting pose until the first Update replaces it: the camera sits at mapLocation
            // plus eyeOffSet and looks at the marker.
            CurrentPosition = Vector3.Add(levels[highlight].mapLocation, levels[highlight].eyeOffSet);
            EyeLocation = levels[highlight].mapLocation;
            camera.setViewport(Game1.Graphics.GraphicsDevice.Viewport);
            // Clearing these restarts the tour from the top view if HasSeenIsland is still false.
            hasSeenTop = false;
            hasSeenBottom = false;
            hasCircumferenced = false;

            // ResetElapsedTime keeps the time spent loading out of the next frame's
            // ElapsedGameTime, so the glide, panel and tour timers don't jump ahead on the first
            // Update.
            DisplayManager.Game.ResetElapsedTime();

            // Level-select music starts here; StopMenuSounds stops it when a level is chosen.
            DisplayManager.AudioSystem.PlayBackgroundSound("Audio\\levelSelect");
        }

        /// <summary>
        /// Returns the X and Z of a point sqrt(CameraDistance), about 70.71 units, from eyeOffSet
        /// along the X–Z direction toward mapLocation; the caller supplies Y. At least one of X and
        /// Z must differ between mapLocation and eyeOffSet. If both match, the sum of squares is 0,
        /// the root is infinite and the product with the zero differences is NaN.
        /// </summary>
        public double[] GetOffsetDistance(LevelSelectData item)
        {
            float xDiff = 0;
            float zDiff = 0;
            double newX = 0;
            double newZ = 0;

            float distance = Vector3.Distance(item.mapLocation, item.eyeOffSet);

            if (distance >= 0f)
            {
                // Level 2: xDiff = 44.8 - 46 = -1.2 and zDiff = 33.6 - 60 = -26.4, so the sum of
                // squares is 698.4, a = 5000 / 698.4 ≈ 7.159 and its root ≈ 2.676. That gives newX
                // ≈ 46 - 3.21 = 42.79 and newZ ≈ 60 - 70.64 = -10.64, a point 70.71 from (46, 60).
                xDiff = item.mapLocation.X - item.eyeOffSet.X;
                zDiff = item.mapLocation.Z - item.eyeOffSet.Z;

                double a = Math.Pow(xDiff, 2) + Math.Pow(zDiff, 2); // Finding the sum of the squares of the two lengths.
                a = CameraDistance / a; // Finding the new length
                double sqrt = Math.Sqrt(a); // Finding the square root of the length
                newX = item.eyeOffSet.X + (xDiff * sqrt); // Using the square root with the original measurement to get the new length.
                newZ = item.eyeOffSet.Z + (zDiff * sqrt); // Using the square root with the original measurement to get the new length.
            }
            else
            {
                xDiff = item.mapLocation.X + item.eyeOffSet.X;
                zDiff = item.mapLocation.Z + item.eyeOffSet.Z;

                double a = Math.Pow(xDiff, 2) + Math.Pow(zDiff, 2); // Finding the sum of the squares of the two lengths.
                a = CameraDistance / a; // Finding the new length
                double sqrt = Math.Sqrt(a); // Finding the square root of the length
                newX = item.eyeOffSet.X - (xDiff * sqrt); // Using the square root with the original measurement to get the new length.
                newZ = item.eyeOffSet.Z - (zDiff * sqrt); // Using the square root with the original measurement to get the new length.
            }

            // Index 0 holds X and index 1 holds Z; Update builds the glide ends from these.
            return new[] { newX, newZ };
        }


        /// <summary>
        /// Runs each frame's animation: the face pulse, the 3D objects, then the camera. After the
        /// tour, a move glide, the one-time StaticTimer glide and the panel growth drive the camera
        /// and panel. Before it, one tour stage runs per frame. camera.set runs at the end even
        /// when the screen isn't active, keeping the last pose.
        /// </summary>
        public override void Update(GameTime gameTime, Boolean otherScreenHasFocus, Boolean coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // The pulse step is the fraction of the 2 s fadeIn that passed this frame. scale
                // bounces between 1.5 and 2.3: it turns down at the upper limit and up at the
                // lower one.
                float UPDATESPEED = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / fadeIn.TotalMilliseconds);
                // Example: with a 16.7 ms frame the step is about 0.0083, so one sweep of 0.8
                // between the limits takes about 1.6 s.
                if (Math.Abs(scale) >= 2.3)
                {
                    _toggleFont = true;
                }
                else if (Math.Abs(scale) <= 1.5)
                {
                    _toggleFont = false;
                }
                if (_toggleFont)
                {
                    scale -= UPDATESPEED;
                }
                else
                {
                    scale += UPDATESPEED;
                }

                // The sky dome, logo and markers update with the camera pose from the previous
                // frame, because camera.set runs at the end of this method.
                _skyDomeDisplay.Update(gameTime, camera, true);
               
                _logoDisplay.Update(gameTime, camera, true);

                for (int i = 0; i < LevelItems.Count(); i++)
                {
                    LevelItems[i].Update(gameTime, camera, true);
                }

                // Move glide after a left or right press.
                if (isChangingLocation)
                {
                    // A move that starts after the panel has fully grown sets scaleBox and
                    // BoxTimer back to zero, so the panel shrinks to scale 190/170 and grows again
                    // to 400/380 over the next second.
                    if (BoxTimer >= TimeSpan.FromSeconds(1))
                    {
                        scaleBox = 0;
                        BoxTimer = TimeSpan.Zero;
                    }

                    // The glide between two level spots lasts 500 ms. progress rises from 0 to 1 over
                    // that time and can go slightly above 1 on the last frame, because the elapsed
                    // time is added before the ratio is computed.
                    if (CurrentTimer < TimeSpan.FromMilliseconds(500))
                    {
                        CurrentTimer += gameTime.ElapsedGameTime;
                        float progress = (float)CurrentTimer.Ticks / (float)TimeSpan.FromMilliseconds(500).Ticks;
                        // dist decides which way the lerp runs below.
                        float dist = Vector3.Distance(levels[originalHighlight].mapLocation, levels[highlight].mapLocation);

                        double[] getOffset1 = GetOffsetDistance(levels[originalHighlight]);
                        double[] getOffset2 = GetOffsetDistance(levels[highlight]);
                        // X and Z of both ends come from GetOffsetDistance, but when the spots
                        // differ, each end takes its Y, minus 1, from the other level's
                        // mapLocation. The look-at point moves straight from one mapLocation to
                        // the other.
                        Vector3 moveTowards1 = new Vector3((float)getOffset1[0], (dist > 0 && originalHighlight != highlight ? levels[highlight].mapLocation.Y : levels[originalHighlight].mapLocation.Y) - 1, (float)getOffset1[1]);
                        Vector3 moveTowards2 = new Vector3((float)getOffset2[0], (dist > 0 && originalHighlight != highlight ? levels[originalHighlight].mapLocation.Y : levels[highlight].mapLocation.Y) - 1, (float)getOffset2[1]);

                        // dist is 0 when both ends share a mapLocation, for example when
                        // originalHighlight equals highlight; then the lerp runs in the opposite
                        // direction.
                        if (dist > 0)
                        {
                            CurrentPosition = Vector3.Lerp(moveTowards1, moveTowards2, progress);
                            EyeLocation = Vector3.Lerp(levels[originalHighlight].mapLocation, levels[highlight].mapLocation, progress);
                        }
                        else
                        {
                            CurrentPosition = Vector3.Lerp(moveTowards2, moveTowards1, progress);
                            EyeLocation = Vector3.Lerp(levels[highlight].mapLocation, levels[originalHighlight].mapLocation, progress);
                        }
                    }
                    // Ending clears the move flag and zeroes CurrentTimer, which lets Draw show
                    // text and results again.
                    if (CurrentTimer >= TimeSpan.FromMilliseconds(500))
                    {
                        isChangingLocation = false;
                        CurrentTimer = TimeSpan.Zero;
                    }
                }
                
                // After the tour, the panel grows and the StaticTimer glide runs.
                if (Settings.HasSeenIsland)
                {
                    // Each frame lerps scaleBox from its current value toward 210, so the growth
                    // is fastest at the start. With 16.7 ms frames the first step gives about 3.5,
                    // and the value reaches 210 once progress reaches 1.
                    if (BoxTimer < TimeSpan.FromSeconds(1))
                    {
                        BoxTimer += gameTime.ElapsedGameTime;
                        float progress = (float)BoxTimer.Ticks / (float)TimeSpan.FromSeconds(1).Ticks;

                        scaleBox = MathHelper.Lerp(scaleBox, 210, progress);
                    }

                    // StaticTimer is reset only in LoadContent, so this glide plays only once,
                    // for the first 500 ms after the tour ends or the screen loads. After that,
                    // moves are animated only by the isChangingLocation block.
                    if (StaticTimer <= TimeSpan.FromMilliseconds(500))
                    {
                        StaticTimer += gameTime.ElapsedGameTime;
                        float progress = (float)StaticTimer.Ticks / (float)TimeSpan.FromMilliseconds(500).Ticks;
                        // Same ends as the move glide. After loading, this glides from
                        // originalHighlight to highlight, for example from index 3 to index 4.
                        float dist = Vector3.Distance(levels[originalHighlight].mapLocation, levels[highlight].mapLocation);

                        double[] getOffset1 = GetOffsetDistance(levels[originalHighlight]);
                        double[] getOffset2 = GetOffsetDistance(levels[highlight]);

                        Vector3 moveTowards1 = new Vector3((float)getOffset1[0], (dist > 0 && originalHighlight != highlight ? levels[highlight].mapLocation.Y : levels[originalHighlight].mapLocation.Y) - 1, (float)getOffset1[1]);
                        Vector3 moveTowards2 = new Vector3((float)getOffset2[0], (dist > 0 && originalHighlight != highlight ? levels[originalHighlight].mapLocation.Y : levels[highlight].mapLocation.Y) - 1, (float)getOffset2[1]);
                        if (dist > 0)
                        {
                            CurrentPosition = Vector3.Lerp(moveTowards1, moveTowards2, progress);
                            EyeLocation = Vector3.Lerp(levels[originalHighlight].mapLocation, levels[highlight].mapLocation, progress);
                        }
                        else
                        {
                            CurrentPosition = Vector3.Lerp(moveTowards2, moveTowards1, progress);
                            EyeLocation = Vector3.Lerp(levels[highlight].mapLocation, levels[originalHighlight].mapLocation, progress);
                        }
                    }
                }
                else
                {
                    // Island tour, one stage at a time. First comes a single frame looking down
                    // from 170 units up, then a 3 s descent to the start of the orbit, then an
                    // orbit, then a hand-off to the level glide. Throughout, the camera looks at
                    // (30.6, -15.5, 19.5), 0.2 above the centre.
                    Vector3 center = new Vector3(30.6f, -15.7f, 19.5f);

                    if (!hasSeenTop)
                    {
                        CurrentPosition = new Vector3(30.6f, 170f, 19.5f);
                        EyeLocation = new Vector3(30.6f, -15.5f, 19.5f);
                        hasSeenTop = true;
                    }
                    else if (!hasSeenBottom)
                    {
                        Vector3 from = new Vector3(30.6f, 170f, 19.5f);
                        // The orbit starts at angle 0, which MoveCircle places at (30.6, -15.7,
                        // -100.5), 120 units from the centre on the -Z side.
                        Vector3 moveTo = MoveCircle(center, 120, 0);
                        PreviewTimer += gameTime.ElapsedGameTime;
                        // progress reaches 1 after 3 s, and the stage then ends with PreviewTimer
                        // zeroed.
                        float progress = (float)PreviewTimer.Ticks / (float)TimeSpan.FromSeconds(3).Ticks;

                        CurrentPosition = Vector3.Lerp(from, moveTo, progress);
                        float dist = Vector3.Distance(PreviewPosition, moveTo);
                        EyeLocation = new Vector3(30.6f, -15.5f, 19.5f);

                        if (PreviewTimer.Ticks >= TimeSpan.FromSeconds(3).Ticks)
                        {
                            hasSeenBottom = true;
                            PreviewTimer = TimeSpan.Zero;
                        }
                    }
                    else if (!hasCircumferenced)
                    {
                        // The angle grows by 1 radian every 1.5 s. The stage ends once it passes 6
                        // radians, after about 9 s and a little short of a full 2π turn.
                        rotationPosition += gameTime.ElapsedGameTime.TotalMilliseconds / 1500d;
                        CurrentPosition = MoveCircle(center, 120, rotationPosition);
                        EyeLocation = new Vector3(30.6f, -15.5f, 19.5f);

                        if (rotationPosition > 6)
                        {
                            hasCircumferenced = true;
                        }
                    }
                    else if (hasCircumferenced)
                    {
                        // This stage runs for one frame only. HasSeenIsland is set below, so the
                        // next Update takes the HasSeenIsland branch, where the StaticTimer glide
                        // carries on toward the highlighted level. CurrentTimer keeps the one
                        // frame added here.
                        if (CurrentTimer < TimeSpan.FromMilliseconds(500))
                        {
                            CurrentTimer += gameTime.ElapsedGameTime;
                            float progress = (float)CurrentTimer.Ticks / (float)TimeSpan.FromMilliseconds(500).Ticks;
                            float dist = Vector3.Distance(levels[originalHighlight].mapLocation, levels[highlight].mapLocation);

                            double[] getOffset1 = GetOffsetDistance(levels[originalHighlight]);
                            double[] getOffset2 = GetOffsetDistance(levels[highlight]);

                            Vector3 moveTowards1 = new Vector3((float)getOffset1[0], (dist > 0 && originalHighlight != highlight ? levels[highlight].mapLocation.Y : levels[originalHighlight].mapLocation.Y) - 1, (float)getOffset1[1]);
                            Vector3 moveTowards2 = new Vector3((float)getOffset2[0], (dist > 0 && originalHighlight != highlight ? levels[originalHighlight].mapLocation.Y : levels[highlight].mapLocation.Y) - 1, (float)getOffset2[1]);

                            if (dist > 0)
                            {
                                CurrentPosition = Vector3.Lerp(moveTowards1, moveTowards2, progress);
                                EyeLocation = Vector3.Lerp(levels[originalHighlight].mapLocation, levels[highlight].mapLocation, progress);
                            }
                            else
                            {
                                CurrentPosition = Vector3.Lerp(moveTowards2, moveTowards1, progress);
                                EyeLocation = Vector3.Lerp(levels[highlight].mapLocation, levels[originalHighlight].mapLocation, progress);
                            }
                        }

                        Settings.HasSeenIsland = true;
                        PreviewTimer = TimeSpan.Zero;
                    }
                }
            }
            // Applied after every branch, and also when the screen isn't active, so the last pose
            // stays in place.
            camera.set(CurrentPosition, EyeLocation, Vector3.Up);
        }

        /// <summary>
        /// Returns a point on a horizontal circle around center at the given angle in radians. X
        /// uses sine and Z minus cosine, so angle 0 lies on the -Z side and the angle turns toward
        /// +X. Y is center.Y, and X and Z are rounded to 3 decimals. Example: center (30.6, -15.7,
        /// 19.5), distance 120 and angle π/2 give (150.6, -15.7, 19.5).
        /// </summary>
        public Vector3 MoveCircle(Vector3 center, double distance, double angle)
        {
            var x = center.X + distance * Math.Sin(angle);
            var y = center.Z + distance * -Math.Cos(angle);

            var rotatedVector = new Vector2((float)Math.Round(x, 3), (float)Math.Round(y, 3));

            return new Vector3(rotatedVector.X, center.Y, rotatedVector.Y);
        }

        /// <summary>
        /// Clears to cornflower blue, draws the sky dome, logo and markers with the camera set in
        /// Update, then draws the 2D overlay on top in one SpriteBatch pass. The level panel and
        /// the face appear only after the tour; the menu prompt, title logo and banner always
        /// appear.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.CornflowerBlue, 0, 0);

            _skyDomeDisplay.Draw(gameTime, camera);
            
            _logoDisplay.Draw(gameTime, camera);

            for (int i = 0; i < LevelItems.Count(); i++)
            {
                LevelItems[i].Draw(gameTime, camera);
            }

            DisplayManager.SpriteBatch.Begin();

            // After the tour, the face is drawn with its origin at its full size, which puts its
            // bottom-right corner on the safe-area centre, and it grows and shrinks with scale.
            if (Settings.HasSeenIsland)
            {
	            // face texture
                DisplayManager.SpriteBatch.Draw(_charFace, new Vector2(safeArea.Center.X, safeArea.Center.Y), null, Color.White, 0f, new Vector2(_charFace.Width, _charFace.Height), scale, 0, 0);
                // The panel is two squares of the same texture centred on one point: a black
                // square 20 scale units larger sits behind a coloured one, leaving a dark rim.
                // Example: a safe-area right edge of 1200 and a viewport height of 720 put the
                // centre at (975, 335), and the scales rise from 190/170 to 400/380 as scaleBox
                // reaches 210.
                DisplayManager.SpriteBatch.Draw(_singlePixelTexture,
                    new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 400f + 175f, (Game1.Graphics.GraphicsDevice.Viewport.Height / 2f) + 125 - 150),
                    null, Color.Black, 0f, new Vector2(_singlePixelTexture.Width * 0.5f, _singlePixelTexture.Height * 0.5f), 190 + scaleBox, 0, 0);
                
                // Playable and unfinished means the first level, or a level whose previous level
                // is finished, which matches the test HandleInput uses before starting a level.
                // The gray panel's Level N, GO! and A prompt appear once the panel has grown for
                // 0.5 s, and never during a glide.
                if (highlight == 0 && !levels[highlight].isCompleted || (highlight - 1 >= 0 && !levels[highlight].isCompleted && levels[highlight - 1].isCompleted))
                {
                    DisplayManager.SpriteBatch.Draw(_singlePixelTexture,
                        new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 400f + 175f, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f + 125 - 150),
                        null, Color.Gray, 0f, new Vector2(_singlePixelTexture.Width * 0.5f, _singlePixelTexture.Height * 0.5f), 170 + scaleBox, 0, 0);

                    if (BoxTimer >= TimeSpan.FromSeconds(0.5) && !isChangingLocation)
                    {
                        Util.DrawShadowText(DisplayManager.SpriteBatch,
                            _sf,
                            "Level " + levels[highlight].levelNumber,
                            new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 260, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 110),
                            Color.Black,
                            Color.White,
                            2f,
                            _sfLrg.MeasureString("LEVEL !!") * 0.5f);

                        Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                    _sfLrg,
                                                    "GO!",
                                                    new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 225, (Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f) - 50),
                                                    Color.Black,
                                                    Color.White,
                                                    4f,
                                                    _sfLrg.MeasureString("GO!") * 0.5f);
                        DisplayManager.SpriteBatch.Draw(_aButton, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 245, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f + 20), null, Color.White, 0f, new Vector2(_aButton.Width * 0.5f, _aButton.Height * 0.5f), 1f, 0, 0);
                    }
                }
                else if (highlight - 1 >= 0 && !levels[highlight].isCompleted && !levels[highlight - 1].isCompleted)
                {
                    // Locked because the previous level isn't finished: the panel is red and reads
                    // NOT YET!.
                    DisplayManager.SpriteBatch.Draw(_singlePixelTexture,
                        new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 400f + 175f, (Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f) + 125 - 150),
                        null, Color.Red, 0f, new Vector2(_singlePixelTexture.Width * 0.5f, _singlePixelTexture.Height * 0.5f), 170 + scaleBox, 0, 0);

                    if (BoxTimer >= TimeSpan.FromSeconds(0.5) && !isChangingLocation)
                    {
                        Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "NOT YET! ",
                                                new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 225, (Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f) - 50),
                                                Color.Black,
                                                Color.White,
                                                3f,
                                                _sfLrg.MeasureString("NOT YET!") * 0.5f);
                    }
                }
                else if (!levels[highlight].isCompleted)
                {
                    DisplayManager.SpriteBatch.Draw(_singlePixelTexture,
                        new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 400f + 175f, (Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f) + 125 - 150),
                        null, Color.Red, 0f, new Vector2(_singlePixelTexture.Width * 0.5f, _singlePixelTexture.Height * 0.5f), 170 + scaleBox, 0, 0);

                    if (BoxTimer >= TimeSpan.FromSeconds(0.5) && !isChangingLocation)
                    {
                        Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "NOT YET! ",
                                                new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 225, (Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f) - 50),
                                                Color.Black,
                                                Color.White,
                                                3f,
                                                _sfLrg.MeasureString("NOT YET!") * 0.5f);
                    }
                }
                else
                {
                    // Finished level: gray panel, with its results drawn in the block below.
                    DisplayManager.SpriteBatch.Draw(_singlePixelTexture,
                        new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 400f + 175f, (Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f) + 125 - 150),
                        null, Color.Gray, 0f, new Vector2(_singlePixelTexture.Width * 0.5f, _singlePixelTexture.Height * 0.5f), 170 + scaleBox, 0, 0);
                }

                // Results for a finished level: number, score, percentage, rating and completion
                // date, in label and value rows 30 pixels apart, with white labels and light-blue
                // values, plus a small GO! and A prompt. They need CurrentTimer at zero, the panel
                // grown past 0.5 s and no glide running.
                if (levels[highlight].isCompleted && CurrentTimer == TimeSpan.Zero && BoxTimer >= TimeSpan.FromSeconds(0.5) && !isChangingLocation)
                {
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                        _sfLrg,
                        "GO!",
                        new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 190, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 110),
                        Color.Black,
                        Color.White,
                        2f,
                        _sfLrg.MeasureString("GO!") * 0.5f);
                    DisplayManager.SpriteBatch.Draw(_aButton, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 135, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 110), null, Color.White, 0f, new Vector2(_aButton.Width * 0.5f, _aButton.Height * 0.5f), 0.5f, 0, 0);
                    
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "Level ",
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 150),
                                                Color.Black,
                                                Color.White,
                                                1f,
                                                Vector2.Zero);
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "   " + levels[highlight].levelNumber,
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 120),
                                                Color.Black,
                                                Color.LightBlue,
                                                1f,
                                                Vector2.Zero);
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "Score ",
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 90),
                                                Color.Black,
                                                Color.White,
                                                1f,
                                                Vector2.Zero);
                     Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "   " + levels[highlight].levelScore,
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 60),
                                                Color.Black,
                                                Color.LightBlue,
                                                1f,
                                                Vector2.Zero);
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "Score Percentage ",
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f - 30),
                                                Color.Black,
                                                Color.White,
                                                1f,
                                                Vector2.Zero);
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "   " + levels[highlight].scorePercent + "%",
                                                new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f),
                                                Color.Black,
                                                Color.LightBlue,
                                                1f,
                                                Vector2.Zero);
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "Rating ",
                                                new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f + 30),
                                                Color.Black,
                                                Color.White,
                                                1f,
                                                Vector2.Zero);
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "   " + levels[highlight].rating,
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f + 60),
                                                Color.Black,
                                                Color.LightBlue,
                                                1f,
                                                Vector2.Zero);
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "Date Completed ",
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f + 90),
                                                Color.Black,
                                                Color.White,
                                                1f,
                                                Vector2.Zero);
                    // The completion date is shown as month-day-year with 24-hour time.
                    Util.DrawShadowText(DisplayManager.SpriteBatch,
                                                _sfLrg,
                                                "   " + String.Format("{0:MM-dd-yyyy HH:mm:ss}", levels[highlight].scoreDate),
                                                new Vector2(safeArea.Right - 350, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.5f + 120),
                                                Color.Black,
                                                Color.LightBlue,
                                                1f,
                                                Vector2.Zero);
                }
            }

            // Menu prompt in the bottom-left of the safe area: the B button at half its texture
            // size with MENU beside it. It is drawn in every state, including during the tour.
            DisplayManager.SpriteBatch.Draw(_bButton, new Rectangle(safeArea.Left + 20, safeArea.Bottom - 60, (_bButton.Width * .5).ToInt(), (_bButton.Height * .5).ToInt()), Color.White);
            Util.DrawShadowText(DisplayManager.SpriteBatch,
                                    _sfLrg,
                                    "MENU",
                                    new Vector2(safeArea.Left + 30 + (_sfLrg.MeasureString("MENU").X * .5f),
                                                    (safeArea.Bottom - 60)),
                                    Color.Black,
                                    Color.White,
                                    1f,
                                    Vector2.Zero);

            // The title logo and the level-select banner are drawn at fixed sizes, 323×139 and
            // 256×64, near the top right, with their X set from the texture widths. The banner's
            // top at 140 overlaps the logo's lower edge at 169.
            DisplayManager.SpriteBatch.Draw(_titleLogo,
                                            new Rectangle((Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - _titleLogo.Width) - 50,
                                                                    30, 323, 139), Color.White);
            DisplayManager.SpriteBatch.Draw(_levelSelect, new Rectangle((Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - _levelSelect.Width) - 50,
                                                                    140, 256, 64), Color.White);

            // Ends the single 2D pass that began after the 3D objects.
            DisplayManager.SpriteBatch.End();
        }

        public bool GetMusicState()
        {
            return _isMusicPlaying;
        }

        /// <summary>
        /// Sets the base-class IsPopup flag.
        /// </summary>
        public void SetIsPopUp()
        {
            IsPopup = true;
        }

        /// <summary>
        /// Returns without unloading anything; the ContentManager created in LoadContent stays on
        /// DisplayManager.
        /// </summary>
        public override void UnloadContent()
        {
            return;
        }
    }
}
