using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game proper. It is also responsible for loading screens
    /// </summary>
    class Loading : Screen
    {
        #region Fields

        ContentManager content;
        Texture2D _loadingScreen;
        Texture2D _loadingBackground;
        Texture2D _mainLoadback;
        bool loadingIsSlow;
        bool otherScreensAreGone;
        bool _loadLevel;
        bool _isLoadingTextures;
        bool _isShowingLoadingImage;
        Screen[] screensToLoad;
        public static bool hasCollect = false;

        static GraphicsDevice graphicsDevice;

        // Needed for drawing the background
        Thread backgroundThread;
        ManualResetEvent backgroundThreadExit;
        GameTime loadStartTime;

        TimeSpan loadAnimationTimer;
        AnimationPlayer aniPlayer = new AnimationPlayer();
        Animation heroAnimation;
        float RunPositionX = 0;
        SpriteBatch spriteBatch;
        SpriteBatch spriteBatchBack;
        List<int[]> BackgroundDisplayPositions = new List<int[]>();
        Rectangle safeArea;
        #endregion Fields
        #region Initalization
        #region Initialization
        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated through the static Load method instead.
        /// </summary>
        private Loading(DisplayManager displayManager, bool loadingIsSlow, bool loadLevel, bool showLoadingImage, Screen[] screensToLoad, bool isLoadingTextures)
        {
            // Stored in a static field so the loader thread can check for disposal before it
            // draws.
            graphicsDevice = Game1.Graphics.GraphicsDevice;
            _isShowingLoadingImage = showLoadingImage;
            // The thread is created here but only started once the earlier screens have gone.
            backgroundThread = new Thread(BackgroundWorkerThread);
            backgroundThreadExit = new ManualResetEvent(false);
            
            this.loadingIsSlow = loadingIsSlow;

            this.screensToLoad = screensToLoad;
            _loadLevel = loadLevel;
            _isLoadingTextures = isLoadingTextures;
            spriteBatch = new SpriteBatch(graphicsDevice);
            spriteBatchBack = new SpriteBatch(graphicsDevice);


        }

        /// <summary>
        /// Loads the load background and sets the start position for the load animation
        /// </summary>
        public override void LoadContent()
        {
            safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;
            // Cleared so that Update forces one GC.Collect after this screen loads its content.
            Loading.hasCollect = false;
            if (content == null)
                content = new ContentManager(DisplayManager.Game.Services,"Content");

            _mainLoadback = content.Load<Texture2D>("Textures\\LoadingBack");
            _loadingBackground = content.Load<Texture2D>("Menu\\loading_move_background");
            _loadingScreen = content.Load<Texture2D>("Menu\\LoadingScreen");
            heroAnimation = new Animation(content.Load<Texture2D>("CharacterAnimations\\heroTestTexture"), 0.1f, true,40,60,2,8);
            aniPlayer = new AnimationPlayer();
            aniPlayer.PlayAnimation(heroAnimation);
            BackgroundDisplayPositions = new List<int[]>();
            // Each entry holds X, Y and speed. For example, if i is 3 and both random draws give
            // 50, the X is 3 * 50 + 50 = 200 and Y is (105 + a random draw) modulo the back-buffer
            // height. Speed is a whole number from 1 to 5.
            for(int i=0;i<20;i++)
            {
                //X,Y,Speed
                BackgroundDisplayPositions.Add(new int[] { i * (Util.RandomBetween(1f, 120f).ToInt()) + Util.RandomBetween(1f, 120f).ToInt(), ((i*35) + Util.RandomBetween(1f, 150f).ToInt()) % Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight, Util.RandomBetween(1f, 5f).ToInt() });
            }
            RunPositionX = 0;
            // Loading the content above can take long enough that the game loop would otherwise
            // try to catch up on the lost frames.
            DisplayManager.Game.ResetElapsedTime();
        }



        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(DisplayManager displayManager, bool loadingIsSlow, bool loadLevel, bool isLoadingTextures, bool showLoadingImage, params Screen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (Screen screen in displayManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            Loading loadingScreen = new Loading(displayManager, loadingIsSlow,loadLevel, showLoadingImage, screensToLoad, isLoadingTextures);
            // The new screen starts hidden until the exiting screens are removed, which Draw
            // detects.
            displayManager.AddScreen(loadingScreen);
        }
        public static void Reset()
        {
            Loading.hasCollect = false;
        }

        /// <summary>
        /// Unloads the content.
        /// </summary>
        public override void UnloadContent()
        {
        }

        #endregion Initialization
        #endregion Initalization


        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            if (otherScreensAreGone)
            {
                // The loader thread only draws while the constructors of screensToLoad and their
                // AddScreen calls run on this thread. So the thread must be started before those
                // calls and joined after them.
                if (backgroundThread != null)
                {
                    loadStartTime = gameTime;
                    backgroundThread.Start();
                }
                // This screen is removed before the target screens are added, so they never share
                // the stack with it.
                DisplayManager.RemoveScreen(this);

                foreach (Screen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        DisplayManager.AddScreen(screen);
                    }
                }
                if (backgroundThread != null)
                {
                    // The exit event ends the WaitOne loop in the thread, and Join blocks until
                    // its last frame has drawn. This keeps this thread and the loader thread from
                    // using the device at the same moment.
                    backgroundThreadExit.Set();
                    backgroundThread.Join();
                }

                // Once the load has finished, we use ResetElapsedTime to tell
                // the  game timing mechanism that we have just finished a very
                // long frame, and that it should not try to catch up.
                DisplayManager.Game.ResetElapsedTime();
            }
            if (hasCollect == false)
            {
                // This runs once per LoadContent or Reset call, to free the earlier screens'
                // memory while loading.
                GC.Collect();
                hasCollect = true;
            }



        }

        /// <summary>
        /// Draws the loading background, the loading image and the running hero animation.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Game1.Graphics.GraphicsDevice.Clear(Color.Black);
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.

            if ((ScreenState == ScreenState.Active) && (DisplayManager.GetScreens().Length == 1))
            {
                // This is only set after a frame has been drawn with nothing else on the stack.
                otherScreensAreGone = true;
            }

            // The gameplay screen takes a while to load, so we display a loading
            // message while that is going on, but the menus load very quickly,
            // and it looks silly if we flash this up for just a fraction of a
            // second while returning from the game to the menus. This parameter
            // tells us how long the loading is going to take, so we know whether
            // to bother drawing the message.
            if (loadingIsSlow && _isLoadingTextures==true)
            {
                // This Draw is also called from the loader thread, so these fields are written
                // from two threads.
                loadAnimationTimer += gameTime.ElapsedGameTime;
                try {
                    if (BackgroundDisplayPositions.Count > 0)
                    {
                        spriteBatchBack.Begin();
                        spriteBatchBack.Draw(_mainLoadback,
                                             new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                                   Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight),
                                             Color.White);
                        BackgroundDisplayPositions.ForEach(bg =>
                        {
                            // The layers are drawn at fixed 200x100 size with alpha 96, over a
                            // background stretched to fill the whole back buffer.
                            spriteBatchBack.Draw(_loadingBackground, new Rectangle(bg[0], bg[1], 200, 100), new Color(255, 255, 255, 96));
                        });
                        if (_isShowingLoadingImage == true)
                        {
                            spriteBatchBack.Draw(_loadingScreen,
                                                 new Rectangle(100, 100, 362, 42),
                                                 Color.White);
                        }
                        aniPlayer.Draw(gameTime, spriteBatchBack, new Vector2(RunPositionX, 500), SpriteEffects.None, 0, 5);
                        spriteBatchBack.End();
                     }
                }
                catch (Exception) { }
            }
            else
            {
                try
                {
                    if (_isShowingLoadingImage == true)
                    {
                        DisplayManager.SpriteBatch.Begin();
                        DisplayManager.SpriteBatch.Draw(_loadingScreen,
                                            new Rectangle(100, 100 + (int)RunPositionX, 362, 42),
                                                     Color.White);

                        DisplayManager.SpriteBatch.End();
                    }
                }
                catch (Exception) { }
            }

        }

        #region Public Methods
        #endregion
        #region Private Methods
       
        private void BackgroundWorkerThread()
        {
            long timestamp = Stopwatch.GetTimestamp();

            // This loop draws a frame roughly every 33 ms, about 30 per second, until the exit
            // event is set.
            while (!backgroundThreadExit.WaitOne(33))
            {
                GameTime gameTime = GetGameTime(ref timestamp);

                DrawLoadAnimation(gameTime);
            }
        }

        GameTime GetGameTime(ref long lastTime)
        {
            long currentTime = Stopwatch.GetTimestamp();
            long timeDelta = currentTime - lastTime;
            lastTime = currentTime;

            // Stopwatch ticks are converted to TimeSpan ticks. For example, with a Frequency of
            // 3,000,000 and a delta of 100,000, the result is 100,000 * 10,000,000 / 3,000,000 =
            // 333,333 ticks, or about 33 ms.
            TimeSpan delta = TimeSpan.FromTicks(timeDelta * TimeSpan.TicksPerSecond / Stopwatch.Frequency);

            // loadStartTime is set just before the thread starts, so it is never null here.
            return new GameTime(loadStartTime.TotalGameTime + delta, delta);
        }

        void DrawLoadAnimation(GameTime gameTime)
        {
            // This stops drawing on a disposed device if the game is closing.
            if (graphicsDevice == null || graphicsDevice.IsDisposed)
                return;

            try
            {

                if (loadingIsSlow && _isLoadingTextures == true)
                {
                    Draw(gameTime);
                    // The hero moves 5 pixels a frame and wraps back to -1 after passing the right
                    // edge of the back buffer.
                    RunPositionX += 5;
                    m_Timer += gameTime.ElapsedGameTime.Milliseconds * 0.002f;
                    if (RunPositionX > Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth)
                        RunPositionX = -1;

                    for (int i = 0; i < BackgroundDisplayPositions.Count(); i++)
                    {
                        BackgroundDisplayPositions[i][0] -= BackgroundDisplayPositions[i][2];
                        // A layer that has fully scrolled off the left edge wraps to one texture
                        // width past the right edge.
                        if (BackgroundDisplayPositions[i][0] < -_loadingBackground.Width)
                            BackgroundDisplayPositions[i][0] = Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth + _loadingBackground.Width;
                    }

                    // The frame is presented here because the game loop is blocked while screens
                    // load.
                    DisplayManager.GraphicsDevice.Present();
                }
            }
            catch (Exception) { }
        }

        private float m_Timer = 0f;


        #endregion
    }
}
