/*
 * Plays the intro or ending video as a screen, then hands off to what comes next. LoadContent
 * picks the video by VideoType, Update starts it on the first stopped frame and watches for it to
 * stop, and HandleInput lets the player skip; all three routes end in OnVideoComplete. That method
 * runs its hand-off once, guarded by checkLoaded, and removes this screen on every call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class Movie : Screen
    {
        private SpriteFont _sfBold;
        Video video;
        VideoPlayer player;
        Texture2D videoTexture;
        Texture2D _bButton;
        public TimeSpan _elapsedTime;
        private ContentManager content;
        public Rectangle safeArea { get; set; }

        /// <summary>
        /// Set once OnVideoComplete has set up the next step, so a repeat call only removes the
        /// screen.
        /// </summary>
        bool checkLoaded;
        private bool _isSurvival;
        private VideoType _vidType;
        private bool _loadAllContent = true;
        /// <summary>
        /// Separates "not started yet" from "finished", since the player reports Stopped in both
        /// cases.
        /// </summary>
        private bool hasPlayed;

        private MysticMayhem.Input.ButtonMap buttonSmash;

        public Movie(bool isSurvival, bool loadAllContent, VideoType vidType)
        {
            this._isSurvival = isSurvival;
            this._loadAllContent = loadAllContent;
            this._vidType = vidType;
        }

        public override void HandleInput(GameTime gameTime)
        {
            MysticMayhem.Input.InputSettings.CheckInput(GamePad.GetState(Game1.ControllerMapping["hero"]), Keyboard.GetState(), gameTime);
            buttonSmash = MysticMayhem.Input.InputSettings.FromInput(GamePad.GetState(Game1.ControllerMapping["hero"]), Keyboard.GetState());

            // Check for exit.
            if (MysticMayhem.Input.InputSettings.IsGoBack(buttonSmash))
            {
                // The video is stopped before the screen is handed off. With no player, as for
                // VideoType.None, the null-conditional skips the call.
                player?.Stop();
                OnVideoComplete();
            }
        }

        public override void LoadContent()
        {
            // The screen's own ContentManager is created once and reused if LoadContent runs
            // again. The skip button texture comes from the shared DisplayManager.Content instead.
            if (content == null)
                content = new ContentManager(DisplayManager.Game.Services, "Content");

            _sfBold = content.Load<SpriteFont>("Fonts\\ArcadeClassicHuge");

            _bButton = DisplayManager.Content.Load<Texture2D>(@"Textures\bButton");
            checkLoaded = false;
            _elapsedTime = TimeSpan.Zero;

            safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;

            switch (this._vidType)
            {
                case VideoType.Begin:
                    {
                        video = content.Load<Video>(@"Intro\MMIntroWithMusic");
                        player = new VideoPlayer();
                        break;
                    }
                case VideoType.End:
                    {
                        video = content.Load<Video>(@"Intro\MMEndWithMusic");
                        player = new VideoPlayer();
                        break;
                    }
                case VideoType.None:
                default:
                    {
                        // With no video, the hand-off runs straight from LoadContent and player
                        // stays null. Update then calls OnVideoComplete again, which only removes
                        // the screen.
                        OnVideoComplete();
                        break;
                    }
            }

            // Game.ResetElapsedTime keeps the time spent loading the video from counting as one
            // long frame in the next Update.
            DisplayManager.Game.ResetElapsedTime();
        }

        public override void UnloadContent()
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            try
            {
                // A stopped player that has not played yet starts once, unlooped. A stopped player
                // that has played, or no player at all, ends the screen, and any exception here
                // ends it too.
                if (player != null && player.State == MediaState.Stopped && !hasPlayed)
                {
                    hasPlayed = true;
                    player.IsLooped = false;
                    player.Play(video);
                }
                else if (player == null
                    || (player.State == MediaState.Stopped && hasPlayed))
                {
                    OnVideoComplete();
                }
            }
            catch (Exception)
            {
                OnVideoComplete();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

            if (player != null && player.State != MediaState.Stopped)
            {
                // The texture is fetched only while the video plays. Once it stops, the last
                // fetched frame keeps being drawn until the screen is removed.
                videoTexture = player.GetTexture();
            }

            Rectangle screenRect = new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth, Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight);

            // Draw the video, if we have one:
            if (videoTexture != null)
            {
                DisplayManager.SpriteBatch.Begin();
                DisplayManager.SpriteBatch.Draw(videoTexture, 
                    screenRect, 
                    Color.White);
      
                // The skip button is drawn at half its texture size and 40% opacity, left of the
                // SKIP text. With safeArea.Right 1216, a 100-wide texture and text 80 wide, X is
                // 1216 - 50 - 80 - 20 = 1066.
                DisplayManager.SpriteBatch.Draw(
                                        _bButton,
                                        new Rectangle(
                                        (safeArea.Right - (_bButton.Width * 0.5).ToInt() - _sfBold.MeasureString("SKIP").X - 20f).ToInt(),
                                            safeArea.Top + 10,
                                            (_bButton.Width * 0.5).ToInt(),
                                            (_bButton.Height * 0.5).ToInt()),
                                        new Color(1f, 1f, 1f, 0.4f));

                // The text starts at safeArea.Right - 50 - half its width, so 80-wide text starts
                // at 1126 for the same right edge.
                Misc.Util.DrawShadowText(DisplayManager.SpriteBatch, _sfBold, "SKIP", new Vector2(safeArea.Right - 50 - _sfBold.MeasureString("SKIP").X / 2, safeArea.Top + 10), new Color(0, 0, 0, .4f), new Color(1f, 1f, 1f, .4f), 1f,
                  Vector2.Zero);
                
                DisplayManager.SpriteBatch.End();
            }
        }

        void OnVideoComplete()
        {
            if (checkLoaded == false)
            {
                // Below MaxLevel, the current DisplayManager.level loads as a normal or survival
                // level with the hero's deaths reset. At MaxLevel, the score and level are reset
                // to 0 and 1 and a menu with queued credits is added instead.
                if (DisplayManager.level != Settings.MaxLevel)
                {
                    if (_isSurvival == false)
                    {
                        Loading.Reset();
                        DisplayManager.Level = new LevelController(DisplayManager.level, this._loadAllContent);
                        DisplayManager.DeathMapping["hero"] = Settings.StartDeath;
                        Loading.Load(DisplayManager, true, true, true, true, DisplayManager.Level);
                    }
                    else
                    {
                        Loading.Reset();
                        DisplayManager.SurvivalLevel = new SurvivalLevelController(DisplayManager.level, this._loadAllContent);
                        DisplayManager.DeathMapping["hero"] = Settings.StartDeath;
                        Loading.Load(DisplayManager, true, true, true, true, DisplayManager.SurvivalLevel);
                    }
                }
                else
                {
                    DisplayManager.OverallScore["hero"] = 0;

                    DisplayManager.level = 1;
                    DisplayManager.DeathMapping["hero"] = Settings.StartDeath;

                    Menu menu = new Menu();
                    menu.QueueCredits();

                    DisplayManager.AddScreen(menu);
                }
                checkLoaded = true;
            }

            // Reached in every branch once the next screen or loading has been set up; also on a
            // later call, for a screen that completed in its LoadContent before it was added.
            DisplayManager.RemoveScreen(this);
        }

    }
}
