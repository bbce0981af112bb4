/*
 * Starts the game. The constructor sets up a fullscreen 1280x720 back buffer with vsync, adds the
 * gamer services and display manager components, and starts the first load through Loading with a
 * TextureLoading target. Graphics and ControllerMapping are static, so other classes reach the
 * device manager and the controller assignments without a Game1 reference. Draw only clears the
 * frame and leaves the rest to the components.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace MysticMayhem
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public static GraphicsDeviceManager Graphics;
        private DisplayManager displayManager;

        /// <summary>
        /// Maps a role name to a controller. Movie reads the "hero" entry through the indexer, so
        /// that key must be present before a movie screen takes input.
        /// </summary>
        public static Dictionary<string, PlayerIndex> ControllerMapping = new Dictionary<string, PlayerIndex>();  

        public Game1()
        {
            try
            {
                Graphics = new GraphicsDeviceManager(this);
                Graphics.PreparingDeviceSettings += OnPreparingDeviceSettings;

                Content.RootDirectory = "Content";

                Input.InputSettings.Initialize(20f);

                Graphics.PreferMultiSampling = false;
                Graphics.PreferredBackBufferWidth = 1280;
                Graphics.PreferredBackBufferHeight = 720;
                Graphics.SynchronizeWithVerticalRetrace = true;
                Graphics.IsFullScreen = true;
                // ApplyChanges commits the preferred settings here, before the components and the
                // first load are created.
                Graphics.ApplyChanges();

                // Gamer services must be running for Gamer.SignedInGamers, which Util.CanBuyGame
                // reads.
                Components.Add(new GamerServicesComponent(this));

                this.displayManager = new DisplayManager(this);
                Components.Add(this.displayManager);

                Settings.HasSelectedDevice = false;

                Loading.Reset();
                Loading.Load(this.displayManager, true, true, false, true, new TextureLoading(false));               
            }
            catch (Exception)
            {
                // A failed start stops the game here, with its cause, rather than later.
                throw;
            }
        }

        private void OnPreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clearing first means the base call draws every registered component over a black
            // frame.
            Graphics.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
