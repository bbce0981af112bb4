using System;
using MysticMayhem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem
{
    /// <summary>
    /// Enum describes the screen transition state.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which
    /// can be combined with other layers to build up a complex menu system.
    /// </summary>
    public abstract class Screen
    {
        #region Properties

        /// <summary>
        /// Normally when one screen is brought up over the top of another,
        /// the first screen will transition off to make room for the new
        /// one. This property indicates whether the screen is only a small
        /// popup, in which case screens underneath it do not need to bother
        /// transitioning off.
        /// </summary>
        private bool isPopup;
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }

        /// <summary>
        /// Indicates how the screen is currently transitioning on, off, or executing.
        /// </summary>
        public ScreenState ScreenState
        {
            get { return screenState; }
            set { screenState = value; }
        }
        /// <summary>
        /// A new screen starts Hidden and becomes Active on its first Update.
        /// </summary>
        ScreenState screenState = ScreenState.Hidden;

        /// <summary>
        /// Indicates whether the screen is exiting because it has called ExitScreen().
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }
        bool isExiting = false;

        /// <summary>
        /// Checks whether this screen is active and can respond to user input.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // A screen is active only when it is in the Active state and no other screen has
                // focus.
                return (!otherScreenHasFocus &&
                       (screenState == ScreenState.Active));
            }
        }
        bool otherScreenHasFocus;

        /// <summary>
        /// Gets the DisplayManager in which this screen is held.
        /// </summary>
        public DisplayManager DisplayManager
        {
            get { return displayManager; }
            internal set { displayManager = value; }
        }
        DisplayManager displayManager;

        #endregion

        #region Initialization

        /// <summary>
        /// Load unchanging graphics content for this screen. Override to provide
        /// loading logic.
        /// </summary>
        public virtual void LoadContent() { }

        /// <summary>
        /// Unload all (non-managed) content for this screen.
        /// </summary>
        public virtual void UnloadContent() { }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Update logic for this screen. Overriding methods should invoke
        /// Screen's Update() method first.
        /// </summary>
        /// <param name="gameTime">Gametime snapshot.</param>
        /// <param name="otherScreenHasFocus">Parameter indicates if
        /// another screen has the focus.</param>
        /// <param name="coveredByOtherScreen">Parameter indicates if
        /// another screen is covering the one this is possessed by.</param>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            // If we are meant to be closing, do so now.
            if (isExiting)
            {
                DisplayManager.RemoveScreen(this);
            }
            else
            {
                // assume we don't have multiple screens at once in gameplay
                screenState = ScreenState.Active;
            }
        }

        /// <summary>
        /// Logic for reacting to input with the current screen. Override to add logic.
        /// </summary>
        public virtual void HandleInput(GameTime gameTime) { }

        /// <summary>
        /// Draws the screen.
        /// </summary>
        /// <param name="gameTime">Gametime snapshot.</param>
        public virtual void Draw(GameTime gameTime)
        {
            // The base draw clears only the colour target to black, leaving depth and stencil as
            // they are.
            DisplayManager.GraphicsDevice.Clear(ClearOptions.Target,
                                 Color.Black, 0, 0);
        }

        #endregion

        #region Sound

        public virtual void PlaySounds() { }
        public virtual void StopSounds() { }

        #endregion

        /// <summary>
        /// Tells the screen to go away by removing it from the DisplayManager.
        /// </summary>
        public void ExitScreen()
        {
            DisplayManager.RemoveScreen(this);
        }
    }
}
