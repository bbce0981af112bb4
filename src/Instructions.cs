using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MysticMayhem.Input;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    /// <summary>
    /// Displays the instruction pages
    /// </summary>
    public class Instructions : Screen
    {
        /// <summary>
        /// half font
        /// </summary>
        SpriteFont _sf;

        /// <summary>
        /// larg font
        /// </summary>
        SpriteFont _sfLrg;
        /// <summary>
        /// image button A start game
        /// </summary>
        Texture2D _aButton;

        /// <summary>
        /// image button X to change
        /// </summary>
        Texture2D _xButton;

        /// <summary>
        /// bakground
        /// </summary>
        Texture2D _movingBackground;

        /// <summary>
        /// image button B back
        /// </summary>
        Texture2D _bButton;
        /// <summary>
        /// image of the front of the controller
        /// </summary>
        Texture2D _controllerFront;
        
        /// <summary>
        /// logo for the game
        /// </summary>
        Texture2D _titleLogo;

        /// <summary>
        /// instruction for boss
        /// </summary>
        Texture2D _objectives;

        /// <summary>
        /// Survival instructions
        /// </summary>
        Texture2D _survival_objectives;

        /// <summary>
        /// Give false color for pause
        /// </summary>
        Texture2D _singlePixelTexture;

        /// <summary>
        /// safe area in the game that shows on all tvs
        /// </summary>
        Rectangle safeArea;

        /// <summary>
        /// used to create the scale for the animation
        /// </summary>
        float scale = 1f;

        /// <summary>
        /// length of fade in
        /// </summary>
        TimeSpan fadeIn = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Camera look at for the perspective for the controller images
        /// </summary>
        Vector3 cameraLookAt = new Vector3(0, 0, 0);


        bool _toggleFont;
        
        

        /// <summary>
        /// message String for the images
        /// </summary>
        string message = string.Empty;

        /// <summary>
        /// is music playing in the pause menu
        /// </summary>
        bool _isMusicPlaying;

        /// <summary>
        /// moving backgroud position on the display
        /// </summary>
        List<float[]> BackgroundDisplayPositions = new List<float[]>();
        
        /// <summary>
        /// which of the three pages is shown
        /// </summary>
        int page;

         /// <summary>
        /// intilaztion fucntion for the Instructions screen
        /// </summary>
        public Instructions()
        {
            // Paging always starts on the controls page.
            page = 0;
            _toggleFont = false;
            // Sets the input threshold to 50 ms for this screen.
            InputSettings.Initialize(50);
        }

          /// <summary>
        /// Loads graphics,song font content for the screen
        /// </summary>
        public override void LoadContent()
        {
            // All layout below is placed relative to the title-safe area, so it stays visible on
            // every display.
            safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;

            // A new ContentManager is created on every load, so the assets below are loaded into
            // it fresh each time.
            DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");
            _sfLrg = DisplayManager.Content.Load<SpriteFont>(@"Fonts\ArcadeClassicLarge");
            _sf = DisplayManager.Content.Load<SpriteFont>(@"Fonts\ArcadeClassic");
            _aButton = DisplayManager.Content.Load<Texture2D>(@"Textures\aButton");
            _bButton = DisplayManager.Content.Load<Texture2D>(@"Textures\bButton");
            _xButton = DisplayManager.Content.Load<Texture2D>(@"Textures\xButton");

            _singlePixelTexture = DisplayManager.Content.Load<Texture2D>(@"Textures\grey");
            
            _titleLogo = DisplayManager.Content.Load<Texture2D>(@"Menu\titleLogo");
            
            _objectives = DisplayManager.Content.Load<Texture2D>(@"Menu\objectives");

            _survival_objectives = DisplayManager.Content.Load<Texture2D>(@"Menu\SurvivalInstructions");

            _controllerFront = DisplayManager.Content.Load<Texture2D>(@"Menu\con_top_persp1_settings");

            _movingBackground = DisplayManager.Content.Load<Texture2D>(@"Menu\loading_move_background");

            // Each entry is {x, y, speed, age}. For example, with i = 3 and random values 60 and
            // 10, x = 3*60+10 = 190. y wraps modulo the back buffer height, so it stays on screen.
            BackgroundDisplayPositions = new List<float[]>();
            //set up the inial background moving images
            for (var i = 0; i < 20; i++)
            {
                BackgroundDisplayPositions.Add(
                    new[] { i * Misc.Util.RandomBetween(1, 120) + Misc.Util.RandomBetween(1, 120), 
                        (i * 35 + Misc.Util.RandomBetween(1, 150)) % Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight, Misc.Util.RandomBetween(1,5),Misc.Util.RandomBetween(1,300)});
            }

            // Resets the elapsed time so the time spent loading is not reported as one long first
            // frame.
            DisplayManager.Game.ResetElapsedTime();
        }

        public void SetStart()
        {
      
                
        }

        /// <summary>
        /// Updates the state of the screen
        /// </summary>
        /// <param name="gameTime">Timing values</param>
        /// <param name="otherScreenHasFocus">Focus state</param>
        /// <param name="coveredByOtherScreen">Overlap state</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // This is the fraction of the 2 s fade this frame covers; at 60 fps it is about
                // 16.7/2000 ≈ 0.0083. The scale therefore swings between roughly 1 and 1.3, taking
                // about 0.6 s for each leg.
                var percentage = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / fadeIn.TotalMilliseconds);
                // The direction flips whenever scale leaves the 1 to 1.3 band, which keeps it
                // oscillating inside that band.
                if (Math.Abs(scale) >= 1.3 || Math.Abs(scale) <= 1)
                {
                    _toggleFont = !_toggleFont;
                }
                if (_toggleFont)
                {
                    scale -= percentage;
                }
                else
                {
                    scale += percentage;
                }
            }

            for (var i = 0; i < BackgroundDisplayPositions.Count(); i++)
            {
                // Each image drifts left by its own speed of 1 to 5 pixels per frame.
                BackgroundDisplayPositions[i][0] -= BackgroundDisplayPositions[i][2];
                BackgroundDisplayPositions[i][3]++;

                // When the age reaches 1000, the image respawns at a new position and the age
                // restarts at 1. Its speed is kept.
                if (BackgroundDisplayPositions[i][3] >= 1000)
                {
                    BackgroundDisplayPositions[i][0] = i * Misc.Util.RandomBetween(1, 120) +
                                                       Misc.Util.RandomBetween(1, 120);
                    BackgroundDisplayPositions[i][1] = (i * 35 + Misc.Util.RandomBetween(1, 150))%
                                                       Game1.Graphics.GraphicsDevice.PresentationParameters
                                                           .BackBufferHeight;
                    BackgroundDisplayPositions[i][3] = 1;
                }

                // Once an image is fully past the left edge, it reenters beyond the right edge.
                if (BackgroundDisplayPositions[i][0] < -_movingBackground.Width )
                {
                    BackgroundDisplayPositions[i][0] = Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth + _movingBackground.Width;
                }
            }
        }

        /// <summary>
        /// checks pressing on the controller
        /// </summary>
        /// <param name="gameTime">time of the game</param>
        public override void HandleInput(GameTime gameTime)
        {
            if (IsActive)
            {
                //incase conroller is unplugged
            

                if (InputSettings.InputType == InputType.Controller)
                {
                    // If the controller is disconnected, a ControllerUnplugged screen is pushed
                    // and paging is skipped for this frame.
                    if (!GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]).IsConnected)
                    {
                        DisplayManager.AddScreen(new ControllerUnplugged());
                        base.HandleInput(gameTime);
                        return;
                    }
                }

                // CheckInput must run before FromInput in the same frame so that hold timers and
                // re-arming are current.
                InputSettings.CheckInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]), Keyboard.GetState(), gameTime);

                

                ButtonMap buttonState = InputSettings.FromInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]), Keyboard.GetState());
              

            
                // B closes this screen, hands control back to "hero", and zeroes that entry's
                // stored press time.
                if (InputSettings.IsGoBack(buttonState))
                {
                    DisplayManager.ManagingPause = "hero";
                    DisplayManager.RemoveScreen(this);
                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                }
                
                  
                if (InputSettings.IsPunch(buttonState))
                {
                    // X cycles through the pages 0, 1, 2 and back to 0.
                    page = (page + 1) % 3;
                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                }
            }
            
            base.HandleInput(gameTime);
        }

        /// <summary>
        /// Creates the animation playing in the background
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Gray, 0, 0);

            DisplayManager.SpriteBatch.Begin();


            BackgroundDisplayPositions.ForEach(bg =>
            {
                // The age drives both fade and size. At age 250, the color and alpha are 0.75 and
                // the scale is 0.25. The origin is the texture centre, so the image grows around
                // its position.
                DisplayManager.SpriteBatch.Draw(_movingBackground,
                                                    new Vector2(bg[0], bg[1]), null,
                                                    new Color(1f * (1f - (bg[3] / 1000)),
                                                              1f * (1f - (bg[3] / 1000)),
                                                              1f * (1f - (bg[3] / 1000)),
                                                              MathHelper.Clamp(1f - (bg[3] / 1000), 0f,
                                                                               1f)), 0f,
                                                    new Vector2(_movingBackground.Width / 2,
                                                                _movingBackground.Height / 2), bg[3] / 1000,
                                                    SpriteEffects.None, 0f);
            });

            //creates the layer around the controller
            DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Rectangle(safeArea.Left + 20, safeArea.Top + 100, safeArea.Width - 40, safeArea.Height - 200), new Color(0, 0, 0, 120));
            Misc.Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "INSTRUCTIONS", new Vector2(safeArea.Center.X +45- _sfLrg.MeasureString("INSTRUCTIONS").X*0.5f, safeArea.Top + 75),Color.Black, Color.White, 1.6f, new Vector2(_sfLrg.MeasureString("INSTRUCTIONS").X * 0.5f, _sfLrg.MeasureString("INSTRUCTIONS").Y * 0.5f));
            // Shows the page counter as (page + 1)/3.
            Misc.Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, (page+1)+"/3", new Vector2(safeArea.Right-60 - _sfLrg.MeasureString((page + 1) + "/2").X * 0.5f, safeArea.Top + 75), Color.Black, Color.White, 2, new Vector2(_sfLrg.MeasureString((page + 1) + "/2").X * 0.5f, _sfLrg.MeasureString("INSTRUCTIONS").Y * 0.5f));
           
            DisplayManager.SpriteBatch.Draw(_titleLogo, new Rectangle(safeArea.Left, safeArea.Top, 323, 139), Color.White);

           
           
            // Page 0 shows the controller, page 1 the survival goals, and page 2 the main goals.
            // Page 0 fills the dark backdrop's rectangle; pages 1 and 2 sit 5 px lower.
            if (page == 0)
            {
                DisplayManager.SpriteBatch.Draw(_controllerFront, new Rectangle(safeArea.Left + 20, safeArea.Top + 100, safeArea.Width - 40, safeArea.Height - 200), Color.White);
            }
            else if (page == 1)
            {


                DisplayManager.SpriteBatch.Draw(_survival_objectives, new Rectangle(safeArea.Left + 20, safeArea.Top + 105, safeArea.Width - 40, safeArea.Height - 200), Color.White);
            }else if (page == 2)
            {
                DisplayManager.SpriteBatch.Draw(_objectives, new Rectangle(safeArea.Left + 20, safeArea.Top + 105, safeArea.Width - 40, safeArea.Height - 200), Color.White);
            }
            // The button icons are drawn at half their texture size next to their labels.
            DisplayManager.SpriteBatch.Draw(_bButton, new Rectangle(safeArea.Left+20, safeArea.Bottom - 60, (_bButton.Width*0.5).ToInt(), (_bButton.Height * 0.5).ToInt()), Color.White);
            Misc.Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "BACK", new Vector2(safeArea.Left + 30 + _sfLrg.MeasureString("BACK").X * 0.5f, safeArea.Bottom - 60),Color.Black, Color.White, 1f, new Vector2(0, 0));
            DisplayManager.SpriteBatch.Draw(_xButton, new Rectangle(safeArea.Left + 150, safeArea.Bottom - 60, (_xButton.Width * 0.5).ToInt(), (_xButton.Height * 0.5).ToInt()), Color.White);
            Misc.Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "NEXT", new Vector2(safeArea.Left + 160 + _sfLrg.MeasureString("NEXT").X * 0.5f, safeArea.Bottom - 60), Color.Black, Color.White,1f, new Vector2(0, 0));
            

            Misc.Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "Example Games © 2012", new Vector2(safeArea.Right - _sf.MeasureString("Example Games © 2012").X - 60, Game1.Graphics.GraphicsDevice.Viewport.Height - 80),Color.Black, Color.White, 1.2f, new Vector2(_sf.MeasureString("games.example").X*0.5f, _sf.MeasureString("games.example").Y*0.5f));
            
            Misc.Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "games.example", new Vector2(safeArea.Right - _sf.MeasureString("games.example").X - 60, Game1.Graphics.GraphicsDevice.Viewport.Height - 60), Color.Black, Color.White, 1.2f, new Vector2(_sf.MeasureString("games.example").X * 0.5f, _sf.MeasureString("games.example").Y * 0.5f));

            DisplayManager.SpriteBatch.End();
        }

        /// <summary>
        /// Gets the state of the music
        /// </summary>
        /// <returns>true if music is playing</returns>
        public bool GetMusicState()
        {
            return _isMusicPlaying;
        }

        /// <summary>
        /// Makes this screen a pop-up screen
        /// </summary>
        public void SetIsPopUp()
        {
            IsPopup = true;
        }

        /// <summary>
        /// Disposes contents loaded
        /// </summary>
        public override void UnloadContent()
        {
        }
    }
}
