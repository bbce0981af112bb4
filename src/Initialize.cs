/*
 * Shows a full-screen logo that fades in from black and back out over endtime milliseconds, then
 * starts loading the menu and removes itself. Update adds each frame's elapsed time to TimeWait
 * and copies it, in milliseconds, into snapshot, which Draw turns into a fade factor. Once
 * snapshot passes endtime, Update hands off to Loading with a new Menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MysticMayhem
{
    public class Initialize : Screen
    {
        SpriteFont _sfLargeBold;

        TimeSpan TimeWait = TimeSpan.Zero;
        Texture2D _loadingBackground;
        /// <summary>
        /// Length of the whole splash in milliseconds; the fade peaks at half of it.
        /// </summary>
        double endtime = 6000;
        SpriteBatch spriteBatchBack;
        GraphicsDevice graphicsDevice;
        double snapshot;

        public Initialize()
        {
            this._sfLargeBold = DisplayManager.Content.Load<SpriteFont>(@"Fonts/MiramonteBold");
        }

        public override void LoadContent()
        {
            // A new ContentManager replaces DisplayManager.Content, and the logo below is loaded
            // through it.
            DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");
            graphicsDevice = Game1.Graphics.GraphicsDevice;
            spriteBatchBack = new SpriteBatch(graphicsDevice);
            _loadingBackground = DisplayManager.Content.Load<Texture2D>(@"Menu/AlmeVexStudiosLogo");
            DisplayManager.Game.ResetElapsedTime();
        }

        public override void UnloadContent()
        {
            
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            TimeWait += gameTime.ElapsedGameTime;
            snapshot = TimeWait.TotalMilliseconds;

            if(snapshot > endtime)
            {
                Loading.Reset();
                Loading.Load(DisplayManager, true, true, false, false, new Menu());
                // TimeWait is zeroed after the hand-off so the timer starts over.
                TimeWait = TimeSpan.Zero;
                DisplayManager.RemoveScreen(this);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            this.DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            spriteBatchBack.Begin();
            // The factor rises as snapshot / 3000 to 1 at the midpoint, then falls as |6000 -
            // snapshot| / 3000, and all four channels use it; 1500 ms and 4500 ms both give 0.5.
            // Math.Abs keeps the factor non-negative once snapshot passes endtime.
            spriteBatchBack.Draw(_loadingBackground, new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight),

                snapshot <= endtime * 0.5 ? new Color((float)(snapshot / (endtime * 0.5)), (float)(snapshot / (endtime * 0.5)), (float)(snapshot / (endtime * 0.5)), (float)(snapshot / (endtime * 0.5))) :
                new Color((float)(Math.Abs(endtime - snapshot) / (endtime * 0.5)), (float)(Math.Abs(endtime - snapshot) / (endtime * 0.5)), (float)(Math.Abs(endtime - snapshot) / (endtime * 0.5)), (float)(Math.Abs(endtime - snapshot) / (endtime * 0.5))));
            
            spriteBatchBack.End();
        }
    }
}
