/*
 * Runs the game's screen stack as an XNA drawable component and holds static state that other game
 * code reads and writes directly, such as the object dictionaries, scores, effects, audio and
 * per-player key mappings keyed by "hero". Initialize resets that state, and the base Initialize
 * call then triggers LoadContent, which loads every screen already added. Screens added later load
 * themselves in AddScreen. Each Update walks the screens from the top of the list down, so only
 * the topmost active screen gets input. Draw then renders them from the bottom up, so later
 * screens paint over earlier ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Linq;
using MysticMayhem.Misc;
using MysticMayhem.Objects;
using MysticMayhem.ObjectDataStorage;

namespace MysticMayhem
{
    #region public enums

    public enum CameraType
    {
        Slow,
        Fast,
        Side,
        FPS
    };

    public enum GravityMode
    {
        Up,
        SlowUp,
        Down,
        SlowDown,
        Flip
    };

    public enum LevelType
    {
        InProgress,
        Finished,
        NotStarted
    };

    public enum PreviousKeyState
    {
        Y,
        N,
        Left,
        Right,
        Up,
        Down,
        ViewLeft,
        ViewRight
    }

    #endregion

    public class DisplayManager : DrawableGameComponent
    {
        #region Variables

        public static Vector3 KeyLocation { get; set; }
        public static Vector3 DoorLocation { get; set; }

        public static bool IsFromMenu { get; set; }
        public static Dictionary<string, Texture2D> TextureItems = new Dictionary<string, Texture2D>();
        public static bool IsFirstPersonView = false;
        public static GravityMode GravityMode = GravityMode.Down;
        public static CameraType CameraType = CameraType.Slow;

        /// <summary>
        /// Per-player records keyed by a player name. Initialize adds the "hero" entry with Add, so
        /// a second Initialize on the same process throws because these static dictionaries are
        /// never recreated.
        /// </summary>
        public static Dictionary<string, PreviousKeyState> PreviousKeyStateMapping = new Dictionary<string, PreviousKeyState>();

        public static Dictionary<string, TimeSpan> OldKeyPressMapping = new Dictionary<string, TimeSpan>();
        public static bool IsChangingView = false;

        private bool isInitialized;

        public static ExplodeManager ExplodeItems;
        public static ProjectileManager ProjectileItems;
        public static Dictionary<string, decimal> OverallScore;
        public static List<int> Keys;
        public static Decimal SurvivalScore = 0;
        public static Decimal CurrentSurvivalScore = 0;
        public static Decimal LevelScore = 0;
        public static Dictionary<string, Model> CollisionMeshes = new Dictionary<string, Model>();
        public static Dictionary<string, int> DeathMapping = new Dictionary<string, int>();
        public static Dictionary<string, ModelSettings> Models = new Dictionary<string, ModelSettings>();
        public static Dictionary<string, Effect> EffectData = new Dictionary<string, Effect>();
        public static Dictionary<string, ObjectTextureData> TextureData = new Dictionary<string, ObjectTextureData>();
        public static ContentManager Content;
        public static TextManager TextItems;
        public static Dictionary<int, IGameObject3D> GameItems = new Dictionary<int, IGameObject3D>();
        public static Dictionary<int, IGameObject3D> MovingGameItems = new Dictionary<int, IGameObject3D>();
        public static Dictionary<int, IGameObject3D> BadGuys = new Dictionary<int, IGameObject3D>();
        public static Dictionary<int, IGameObject3D> BackgroundGameItems = new Dictionary<int, IGameObject3D>();
        public static Dictionary<int, IGameObject3D> PowerUpItems = new Dictionary<int, IGameObject3D>();

        public static bool IsSurvival;
        public static SoundManager AudioSystem;

        public static Effect RimEffect;
        public static Effect DisplayEffect;
        public static Effect DisplayEffectNonLight;

        public static bool IsSideView = true;
        public static bool IsLevelComplete = false;
        public static int TotalPossiblePoints = 0;
        public static Vector3 CheckPoint = Vector3.Zero;

        /// <summary>
        /// Per-instance state, unlike the static fields above, so each DisplayManager keeps its own
        /// copy.
        /// </summary>
        public int _continues;
        public string ManagingPause;
        public LevelController Level;
        public SurvivalLevelController SurvivalLevel;
        public static SpriteBatch SpriteBatch;
        public static BasicEffect BasicEffect;
        public static FrameCounter Counter = new FrameCounter();
        public static SongCounter SongCounter = new SongCounter();
        public static List<Light> NearbyLights;
        /// <summary>
        /// Order matters: index 0 is the bottom screen and the last entry is the topmost, both for
        /// input priority in Update and for paint order in Draw.
        /// </summary>
        readonly List<Screen> screens = new List<Screen>();
        /// <summary>
        /// Working copy rebuilt each Update so screens can be added or removed while the pass runs
        /// without disturbing the iteration.
        /// </summary>
        readonly List<Screen> screensToUpdate = new List<Screen>();
        readonly List<Screen> screensToDisplay = new List<Screen>();

        #endregion

        public int level = 1;

        public DisplayManager(Game game) : base(game) { }

        /// <summary>
        /// Sets up the managers and collections used by the game loop.
        /// </summary>
        public override void Initialize()
        {
            IsFromMenu = false;
            IsSurvival = false;
            NearbyLights = new List<Light>();
            TextItems = new TextManager();
            ExplodeItems = new ExplodeManager();
            ProjectileItems = new ProjectileManager();
            GameItems = new Dictionary<int, IGameObject3D>();
            BackgroundGameItems = new Dictionary<int, IGameObject3D>();
            TextureItems = new Dictionary<string, Texture2D>();
            CollisionMeshes = new Dictionary<string, Model>();
            OverallScore = new Dictionary<string, decimal>();
            OverallScore.Add("hero", 0);
            IsSideView = true;
            Keys = new List<int>();
            PreviousKeyStateMapping.Add("hero", PreviousKeyState.Y);
            OldKeyPressMapping.Add("hero", TimeSpan.Zero);
            // Settings.StartDeath seeds the hero's entry, and the same Add rule applies here as
            // for the key mappings.
            DeathMapping.Add("hero", Settings.StartDeath);

            AudioSystem = new SoundManager(Game.Services);

            // The base DrawableGameComponent.Initialize calls LoadContent, so isInitialized is
            // still false here. Any screen added before this point is loaded by the LoadContent
            // loop, not by AddScreen.
            base.Initialize();
            isInitialized = true;

            ManagingPause = "hero";
            CheckPoint = Vector3.Zero;

            // Created after base.Initialize so the graphics device is ready. Any caller that reads
            // BasicEffect before Initialize finds it null.
            BasicEffect = new BasicEffect(Game1.Graphics.GraphicsDevice);
            BasicEffect.TextureEnabled = true;
        }

        /// <summary>
        /// Loads once the initalize phase is finished.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            foreach (Screen screen in screens)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            foreach (Screen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Snapshot the stack and then consume it from the end, so the topmost screen is
            // updated first.
            screensToUpdate.Clear();

            foreach (Screen screen in screens)
            {
                screensToUpdate.Add(screen);
            }

            // If the game window is inactive, no screen receives input during this pass.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                Screen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Example with screens [game, pausePopup], both active. pausePopup comes off
                // first, takes input and sets the focus flag. Being a popup, it leaves covered
                // false. game is then updated with focus taken but not covered, so it still draws
                // and animates without handling input.
                if (screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(gameTime);
                        otherScreenHasFocus = true;
                    }
                    // A full-screen active screen marks every screen below it as covered, while
                    // popups let those screens stay uncovered.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        /// <summary>
        /// Things that get drawn.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Only the colour target is cleared to black, and depth and stencil are left as they
            // were.
            base.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            screensToDisplay.Clear();
            // Draws from a copy in bottom-to-top order, so later screens overlay earlier ones, and
            // Hidden screens are skipped.
            for (int i = 0; i < screens.Count; i++)
            {
                screensToDisplay.Add(screens[i]);
            }

            for (int index = 0; index < screensToDisplay.Count; index++)
            {
                if (screensToDisplay[index].ScreenState != ScreenState.Hidden && screensToDisplay[index] != null) screensToDisplay[index].Draw(gameTime);
            }
        }

        public void AddScreen(Screen screen)
        {
            // Wires the back-reference before any loading so the screen can reach the manager from
            // its own LoadContent.
            screen.DisplayManager = this;
            screen.IsExiting = false;

            // Before Initialize has run, loading is deferred to LoadContent, which loads every
            // screen in the list at that time.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
        }

        public void RemoveScreen(Screen screen)
        {
            // Content is unloaded only when it was loaded, which mirrors the rule in AddScreen.
            if (isInitialized)
            {
                screen.UnloadContent();
            }
            
            screens.Remove(screen);
            // Also dropping the screen from the pending update copy keeps a screen removed
            // mid-pass from being updated later in that same pass.
            screensToUpdate.Remove(screen);
        }

        public Screen[] GetScreens()
        {
            // A copy, so callers can add or remove screens while they enumerate the result.
            return screens.ToArray();
        }

        public void RemoveAllScreens(string className)
        {
            // This is a substring match on the short type name. Every screen whose name contains
            // the text is removed, and no UnloadContent is called for them. As in RemoveScreen,
            // they are not updated later in the same pass.
            Func<Screen, bool> named = x => x != null && x.GetType().Name.Contains(className);
            ListTExtension.RemoveAll(screens, named);
            ListTExtension.RemoveAll(screensToUpdate, named);
        }

        public void ResumeSounds(string className)
        {
            // First throws when no screen's type name contains the text, and only the first match
            // has its sounds resumed.
            if (screens != null && screens.Count > 0)
            {
                screens.First(x => x != null && x.GetType().Name.Contains(className)).PlaySounds();
            }
        }

        /// <summary>
        /// Matches on the exact ToString() result rather than a substring of the type name. Exactly
        /// the matching screens become Active and every other screen becomes Hidden, so this also
        /// hides popups and the screens below them.
        /// </summary>
        public void MakeScreenVisible(string className)
        {
            for (int index = 0; index < screens.Count; index++)
            {
                if (screens[index].ToString() == className)
                {
                    screens[index].ScreenState = ScreenState.Active;
                }
                else
                {
                    screens[index].ScreenState = ScreenState.Hidden;
                }
            }
        }
    }
}
