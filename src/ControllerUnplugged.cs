using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using MysticMayhem.Input;

namespace MysticMayhem
{
    /// <summary>
    /// Screen shown while the game controller is unplugged.
    /// It goes away once a controller is connected or
    /// mouse and keyboard input is in use.
    /// </summary>
    public class ControllerUnplugged : Screen
    {
        #region Declarations
        Texture2D _display;
        
        ContentManager content;
        #endregion

        public ControllerUnplugged()
        {

        }
        
        /// <summary>
        /// Loads the image for the unplugged controller screen.
        /// </summary>
        public override void LoadContent()
        {
            // Creates its own content manager so UnloadContent frees only this screen's assets.
            if (content == null)
                content = new ContentManager(DisplayManager.Game.Services,
                    "Content");

            _display = content.Load<Texture2D>("Menu\\Unplugged");

            // Resets elapsed time so the load pause is not counted as one long frame.
            DisplayManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// LoadContent must have run first, or content is null here.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Removes the screen once input is available again.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            // Either switching to mouse and keyboard or reconnecting the gamepad mapped to the
            // hero dismisses the screen.
            if (InputSettings.InputType == InputType.Keyboard || GamePad.GetState(Game1.ControllerMapping["hero"]).IsConnected)
            {
                DisplayManager.RemoveScreen(this);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the unplugged controller image over the whole screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            DisplayManager.GraphicsDevice.Clear(ClearOptions.Target,
                                 Color.Black, 0, 0);

            DisplayManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // The image is stretched to fill the whole viewport whatever its own size.
            DisplayManager.SpriteBatch.Draw(_display, new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.Viewport.Width,
                Game1.Graphics.GraphicsDevice.Viewport.Height), Color.White);

            DisplayManager.SpriteBatch.End();
        }
    }
}
