/*
 * Shows a full-screen offer to buy the game, with a background image and two button prompts placed
 * inside the title-safe area. HandleInput reads the hero's gamepad and the keyboard. The punch
 * input opens the marketplace when the hero's controller may buy and the Guide is closed;
 * otherwise it swaps this screen for a permission-error pop-up menu. The go-back input exits the
 * game. Update polls Guide.IsTrialMode and, once the game is no longer a trial, advances the level
 * and loads the level select screen, only once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MysticMayhem.Misc;
using MysticMayhem.Input;

namespace MysticMayhem
{
    public class ShowBuyGame : Screen
    { 
        Texture2D _buyGame;
        SpriteFont _sf;
        SpriteFont _sfLrg;
        Texture2D _aButton;
        Texture2D _bButton;
        Texture2D _xButton;
        /// <summary>
        /// A private content manager holding only the buy-game texture, so UnloadContent releases
        /// it without touching the fonts and button textures loaded through DisplayManager.Content.
        /// </summary>
        ContentManager content;
        Rectangle safeArea;
        ButtonMap buttonSmash;
        /// <summary>
        /// Guards Update so the level increment and the loading start only once, even though Update
        /// keeps running until the screen is removed.
        /// </summary>
        bool isTransistioning;

        public ShowBuyGame()
        {
            InputSettings.Initialize(200);
        }

        public override void LoadContent()
        {
            // The safe area is captured once here, and Draw places the prompts relative to it.
            this.safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;
            if (content == null)
            {
                content = new ContentManager(DisplayManager.Game.Services, "Content");
            }
            _buyGame = content.Load<Texture2D>("Textures\\buygame");
            _sfLrg = DisplayManager.Content.Load<SpriteFont>("Fonts\\ArcadeClassicLarge");
            _sf = DisplayManager.Content.Load<SpriteFont>("Fonts\\ArcadeClassic");
            _aButton = DisplayManager.Content.Load<Texture2D>("Textures\\aButton");
            _bButton = DisplayManager.Content.Load<Texture2D>("Textures\\bButton");
            _xButton = DisplayManager.Content.Load<Texture2D>("Textures\\xButton");
            // Resets XNA's elapsed time so that the time spent loading is not reported to the next
            // update as one long frame.
            DisplayManager.Game.ResetElapsedTime();
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void HandleInput(GameTime gameTime)
        {
            GamePadState controllerState = GamePad.GetState(Game1.ControllerMapping["hero"]);
            KeyboardState newState = Keyboard.GetState();
            InputSettings.CheckInput(controllerState, newState, gameTime);
            buttonSmash = InputSettings.FromInput(controllerState, newState);
            if (InputSettings.IsPunch(buttonSmash))
            {
                // The error pop-up also appears when purchase is allowed but the Guide is already
                // showing.
                if (Util.CanBuyGame(Game1.ControllerMapping["hero"]) && !Guide.IsVisible)
                {
                    Guide.ShowMarketplace(Game1.ControllerMapping["hero"]);
                }
                else
                {
                    Menu p = new Menu();
                    p.SetShowPermissionErrorState();
                    DisplayManager.ManagingPause = "hero";
                    p.SetIsPopUp();
                    DisplayManager.AddScreen(p);
                    DisplayManager.RemoveScreen(this);
                    DisplayManager.OldKeyPressMapping["hero"] = TimeSpan.Zero;
                }

            }
            if (InputSettings.IsGoBack(buttonSmash))
            {
                DisplayManager.Game.Exit();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!Guide.IsTrialMode && !isTransistioning)
            {
                isTransistioning = true;
                // On the first frame that IsTrialMode is false, this raises DisplayManager.level
                // and hands off to Loading with a new LevelSelect as the next screen.
                DisplayManager.level++;
                Loading.Reset();
                Loading.Load(DisplayManager, true, false, false, false, new LevelSelect());
                DisplayManager.RemoveScreen(this);

            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            DisplayManager.SpriteBatch.Begin();
            // The background is stretched over the whole viewport, while the prompts use safe-area
            // offsets: B sits 120 right of the left edge and 160 above the bottom, X sits 250
            // right and 260 above, both at native size.
            DisplayManager.SpriteBatch.Draw(_buyGame, new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.Viewport.Width, Game1.Graphics.GraphicsDevice.Viewport.Height), Color.White);

            DisplayManager.SpriteBatch.Draw(_bButton, new Rectangle(safeArea.Left + 120, safeArea.Bottom - 160, (_bButton.Width * 1.0f).ToInt(), (_bButton.Height * 1.0f).ToInt()), Color.White);
            // The label's X is a fixed offset plus half its measured width; for example, a
            // 60-pixel-wide EXIT starts at Left + 190.
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "EXIT", new Vector2(safeArea.Left + 160 + _sfLrg.MeasureString("EXIT").X * 0.5f, safeArea.Bottom - 160), Color.Black, Color.White, 2.5f, Vector2.Zero);

            DisplayManager.SpriteBatch.Draw(_xButton, new Rectangle(safeArea.Left + 250, safeArea.Bottom - 260, (_xButton.Width * 1.0f).ToInt(), (_xButton.Height * 1.0f).ToInt()), Color.White);
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "BUY", new Vector2(safeArea.Left + 320 + _sfLrg.MeasureString("BUY").X * 0.5f, safeArea.Bottom - 260), Color.Black, Color.White, 2.5f, Vector2.Zero);
            
            DisplayManager.SpriteBatch.End();

        }
    }
}
