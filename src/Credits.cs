/*
 * Shows a three-page credits screen over an animated backdrop of drifting sprites that grow and
 * fade. LoadContent loads fonts and textures into a new ContentManager and seeds twenty backdrop
 * entries. Update moves and ages those entries every frame. Draw paints them first, then the dark
 * panel, the header, the text for the current page and the button hints. HandleInput, only while
 * the screen is active, reads one mapped button per call: punch steps to the next page and wraps,
 * and going back hands input control to "hero" and removes the screen. HandleInput and Draw share
 * only the page field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MysticMayhem.Input;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class Credits : Screen
    {
        SpriteFont _sf;
        SpriteFont _sfLrg;
        SpriteFont _sfLargeBold;
        Texture2D _aButton;
        Texture2D _movingBackground;
        Texture2D _bButton;
        Texture2D _xButton;
        Texture2D _titleLogo;
        Texture2D _creditsBack;
        Texture2D _singlePixelTexture;
        Rectangle safeArea;
        TimeSpan fadeIn = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Current credits page, 0 to 2; HandleInput advances it and Draw picks both the text block
        /// and the "n/3" label from it.
        /// </summary>
        int page;
        float scale = 1.0f;
        Vector3 cameraLookAt = new Vector3(0.0f, 0.0f, 0.0f);
        bool _toggleFont;
        string message = String.Empty;
        bool _isMusicPlaying;
        /// <summary>
        /// Each entry is {x, y, fall speed, age}. Update moves y by the speed and adds one to the
        /// age each frame, and Draw uses age/1000 as the scale and 1 minus that as brightness and
        /// alpha.
        /// </summary>
        List<float[]> BackgroundDisplayPositions = new List<float[]>();
        /// <summary>
        /// When highlight is 0 and subhighlight is 4, the jump button also leaves the screen;
        /// SetStart resets highlight to 0.
        /// </summary>
        int highlight;
        int subhighlight;

        public override void HandleInput(GameTime gameTime)
        {
            if (IsActive)
            {
                // Only controller input checks the connection; keyboard input goes straight to
                // reading buttons.
                if (InputSettings.InputType == InputType.Controller)
                {
                    // The pad index comes from Game1.ControllerMapping, keyed by the name
                    // DisplayManager.ManagingPause currently holds.
                    GamePadState gamepadState = GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]);

                    if (!gamepadState.IsConnected)
                    {
                        // With the pad disconnected, a ControllerUnplugged screen is pushed and
                        // the rest of this frame's input is skipped, though the base handler still
                        // runs.
                        DisplayManager.AddScreen(new ControllerUnplugged());

                        base.HandleInput(gameTime);
                        return;
                    }
                }

                // Input manager
                InputSettings.CheckInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]), Keyboard.GetState(), gameTime);
                // Fresh pad and keyboard states are reduced to a single ButtonMap, and every check
                // below tests that one value.
                ButtonMap button = InputSettings.FromInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]), Keyboard.GetState());


                if (InputSettings.IsGoBack(button) || (highlight == 0 && subhighlight == 4 && InputSettings.IsJumping(button)))
                {
                    // ManagingPause is set to "hero" before removal, so any later
                    // ControllerMapping lookup keyed by ManagingPause, like the one above, uses
                    // the "hero" entry.
                    DisplayManager.ManagingPause = "hero";
                    DisplayManager.RemoveScreen(this);
                }

                if (InputSettings.IsPunch(button))
                {
                    // Pages cycle 0, 1, 2, 0: from page 2, (2 + 1) % 3 gives 0.
                    page = (page + 1) % 3;
                    // The stored key-press time for the current ManagingPause entry is cleared
                    // after every page change.
                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                }
            }

            base.HandleInput(gameTime);
        }

        public Credits()
        {
            highlight = 0;
            _toggleFont = false;
            InputSettings.Initialize(20);
        }


        public override void LoadContent()
        {
            // The title-safe area is captured once here, and every position in Draw is an offset
            // from it, so a viewport change after loading is not picked up.
            safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;
            // DisplayManager.Content is replaced rather than reused, so every load below, and any
            // later use of that shared property, goes through this new manager rooted at
            // "Content".
            DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");
            _sfLargeBold = DisplayManager.Content.Load<SpriteFont>(@"Fonts/MiramonteBold");
            _sfLrg = DisplayManager.Content.Load<SpriteFont>(@"Fonts/MiramonteLarge");
            _sf = DisplayManager.Content.Load<SpriteFont>(@"Fonts/ArcadeClassic");
            _aButton = DisplayManager.Content.Load<Texture2D>(@"Textures/aButton");
            _bButton = DisplayManager.Content.Load<Texture2D>(@"Textures/bButton");
            _singlePixelTexture = DisplayManager.Content.Load<Texture2D>(@"Textures/grey");
            _titleLogo = DisplayManager.Content.Load<Texture2D>(@"Menu/titleLogo");
            _xButton = DisplayManager.Content.Load<Texture2D>(@"Textures/xButton");
            _creditsBack = DisplayManager.Content.Load<Texture2D>(@"Menu/creditsBack");
            _movingBackground = DisplayManager.Content.Load<Texture2D>(@"Menu/loading_move_background");

            // The list is rebuilt so that a second LoadContent call does not add another twenty
            // entries on top of the old ones.
            BackgroundDisplayPositions = new List<float[]>();

            for (int i = 0; i < 20; i++)
            {
                // x is i times one random value plus another, so entries with a higher index tend
                // to lie further right. y is spread by 35 per index plus jitter and wrapped into
                // the backbuffer height; for example, i = 10 and jitter 50 give 400 on a 720-pixel
                // buffer. The third value is the fall speed, and the fourth is a random starting
                // age, so the sprites begin at different sizes.
                BackgroundDisplayPositions.Add(new float[] { (i * Util.RandomBetween(1, 120)) + (Util.RandomBetween(1, 120)),
            ((i * 35 + (Util.RandomBetween(1, 150))) 
            % Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight),
            Util.RandomBetween(1,5),
            Util.RandomBetween(1,300)});
            }

            // Resetting elapsed time keeps the time spent loading from arriving as one long frame
            // in the next Update.
            DisplayManager.Game.ResetElapsedTime();
        }

        public void SetStart()
        {
            highlight = 0;
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Each entry falls by its own speed and ages by one per frame; the speed is set only
            // at seeding and is kept through respawns.
            for (int i = 0; i < BackgroundDisplayPositions.Count(); i++)
            {
                BackgroundDisplayPositions[i][1] += BackgroundDisplayPositions[i][2];
                BackgroundDisplayPositions[i][3]++;

                // At age 1000 the sprite is at full scale but alpha 0, so it respawns at a new
                // random x and y with age 1, which makes it tiny and nearly opaque again.
                if (BackgroundDisplayPositions[i][3] >= 1000)
                {
                    BackgroundDisplayPositions[i][0] = (i * Util.RandomBetween(1, 120)) + (Util.RandomBetween(1, 120));
                    BackgroundDisplayPositions[i][1] = ((i * 35 + (Util.RandomBetween(1, 150))) % Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight);
                    BackgroundDisplayPositions[i][3] = 1;
                }

                // A sprite that falls past the bottom by more than one texture height wraps to one
                // texture height above the top and keeps its age.
                if (BackgroundDisplayPositions[i][1] > (Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight + _movingBackground.Height))
                {
                    BackgroundDisplayPositions[i][1] = -_movingBackground.Height;
                }
            }
        }


        public override void Draw(GameTime gameTime)
        {
            // Everything after the grey clear is drawn in one SpriteBatch pass, where later calls
            // draw over earlier ones.
            this.DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Gray, 0, 0);

            DisplayManager.SpriteBatch.Begin();

            BackgroundDisplayPositions.ForEach(bg =>
            {
                // Tint and alpha are both 1 - age/1000, and scale is age/1000 around the texture's
                // centre. At age 250 the sprite is quarter size with 0.75 tint and alpha; at age
                // 900 it is 90% size with 0.1.
                DisplayManager.SpriteBatch.Draw(_movingBackground, new Vector2(bg[0], bg[1]), null,
                    new Color(1f * (1f - (bg[3] / 1000f)), 1f * (1f - (bg[3] / 1000f)), 1f * (1f - (bg[3] / 1000f)), MathHelper.Clamp(1f - (bg[3] / 1000f), 0, 1)), 0,
                           new Vector2(_movingBackground.Width / 2, _movingBackground.Height / 2),
                            bg[3]/1000f,
                           SpriteEffects.None,
                           0.0f);
            }
            );

            // The _singlePixelTexture is stretched over the safe area, inset 20 pixels at the
            // sides and 100 at top and bottom, and tinted black at alpha 120 of 255 to darken the
            // backdrop behind the text.
            DisplayManager.SpriteBatch.Draw(
                _singlePixelTexture,
                new Rectangle(safeArea.Left + 20, safeArea.Top + 100, safeArea.Width - 40, safeArea.Height - 200),
                new Color(0, 0, 0, 120));

            // The header's x is the safe-area centre minus half the text width; half its size is
            // also passed as the origin, with scale 2.
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "CREDITS", new Vector2(safeArea.Center.X - (_sfLrg.MeasureString("CREDITS").X * 0.5f), safeArea.Top + 75), Color.Black, Color.White, 2f, new Vector2((_sfLrg.MeasureString("CREDITS").X * 0.5f), (_sfLrg.MeasureString("CREDITS").Y * 0.5f)));
            // The counter shows page + 1, so pages 0 to 2 read 1/3 to 3/3, placed near the safe
            // area's right edge.
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, (page + 1) + "/3", new Vector2(safeArea.Right - 60 - (_sfLrg.MeasureString((page + 1) + "/3").X * 0.5f), safeArea.Top + 75), Color.Black, Color.White, 2f, new Vector2((_sfLrg.MeasureString((page + 1) + "/2").X * 0.5f), (_sfLrg.MeasureString("INSTRUCTIONS").Y * 0.5f)));
            DisplayManager.SpriteBatch.Draw(_titleLogo, new Rectangle(safeArea.Left, safeArea.Top, 323, 139), Color.White);
            // The credits backing covers the same size as the dark panel but starts 5 pixels
            // lower.
            DisplayManager.SpriteBatch.Draw(_creditsBack, new Rectangle(safeArea.Left + 20,
                safeArea.Top + 105, safeArea.Width - 40, safeArea.Height - 200), Color.White);

            // Each page block lists headings and credit lines in a column 220 pixels in from the
            // safe area's left edge, about 30 pixels apart, and only the block matching page is
            // drawn.
            if (page == 0)
            {
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "Created, Programmed, And Designed", new Vector2(safeArea.Left + 220, safeArea.Top + 145), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Norvitra SydeVio", new Vector2(safeArea.Left + 220, safeArea.Top + 170), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "Music", new Vector2(safeArea.Left + 220, safeArea.Top + 210), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Menu Page ", new Vector2(safeArea.Left + 220, safeArea.Top + 240), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Ascending\" by Eric Skiff (glitchnyc.com/music)", new Vector2(safeArea.Left + 220, safeArea.Top + 270), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Level Select Page", new Vector2(safeArea.Left + 220, safeArea.Top + 300), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Cupids Revenge\" by Kevin MacLeod (incompetech.com)", new Vector2(safeArea.Left + 220, safeArea.Top + 330), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Level Music ", new Vector2(safeArea.Left + 220, safeArea.Top + 360), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Aggregator 1\" by Valeriy Trofimov (www.myxer.com/artist/51688219/)", new Vector2(safeArea.Left + 220, safeArea.Top + 390), Color.Black, Color.White, 1f, Vector2.Zero);
            }

            // Page 1 continues the level music list from page 0 in the same column.
            if (page == 1)
            {
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Level Music (continued)", new Vector2(safeArea.Left + 220, safeArea.Top + 140), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"We're the Resistors\" by Eric Skiff (glitchnyc.com/music)", new Vector2(safeArea.Left + 220, safeArea.Top + 170), Color.Black, Color.White, 1f, Vector2.Zero);

                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Come and Find Me - B mix\" by Eric Skiff (glitchnyc.com/music)", new Vector2(safeArea.Left + 220, safeArea.Top + 200), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"City of Iron\" by Ozzed (ozzed.net)", new Vector2(safeArea.Left + 220, safeArea.Top + 230), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Final Breath\" by Ozzed (ozzed.net)", new Vector2(safeArea.Left + 220, safeArea.Top + 260), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Human Factory Reset\" by Ozzed (ozzed.net)", new Vector2(safeArea.Left + 220, safeArea.Top + 290), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"The Day Time Ran Away\" by Ozzed (ozzed.net)", new Vector2(safeArea.Left + 220, safeArea.Top + 320), Color.Black, Color.White, 1f, Vector2.Zero);
            }

            if (page == 2)
            {
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Level Complete Page ", new Vector2(safeArea.Left + 220, safeArea.Top + 140), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Fast Track\" by www.pacdv.com/sounds/", new Vector2(safeArea.Left + 220, safeArea.Top + 170), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Survival Mode ", new Vector2(safeArea.Left + 220, safeArea.Top + 200), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Rising Sun\" by Matt McFarland (www.mattmcfarland.com)", new Vector2(safeArea.Left + 220, safeArea.Top + 230), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Intro ", new Vector2(safeArea.Left + 220, safeArea.Top + 260), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Home Base Groove\" by Kevin MacLeod (incompetech.com)", new Vector2(safeArea.Left + 220, safeArea.Top + 290), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "Ending ", new Vector2(safeArea.Left + 220, safeArea.Top + 320), Color.Black, Color.White, 1f, Vector2.Zero);
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "\"Alchemists Tower\" by  Kevin MacLeod (incompetech.com)", new Vector2(safeArea.Left + 220, safeArea.Top + 350), Color.Black, Color.White, 1f, Vector2.Zero);
            }

            // The footer starts at the safe area's bottom-left corner with a zero origin.
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "FOLLOW US ON TWITTER: @ALMEVEXSTUDIOS", new Vector2(safeArea.Left, safeArea.Bottom), Color.Black, Color.White, 1f, Vector2.Zero);

            // Button icons are drawn at half their texture size, 60 pixels above the safe-area
            // bottom; this one labels the BACK hint.
            DisplayManager.SpriteBatch.Draw(
                _bButton,
                new Rectangle(safeArea.Left + 20,
                safeArea.Bottom - 60, (_bButton.Width * 0.5).ToInt(), (_bButton.Height * 0.5).ToInt()),
                Color.White);
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "BACK", new Vector2(safeArea.Left + 30 + (_sfLrg.MeasureString("BACK").X * 0.5f), safeArea.Bottom - 60), Color.Black, Color.White, 1f, Vector2.Zero);

            // The X icon and its NEXT label repeat the BACK layout 130 pixels further right.
            DisplayManager.SpriteBatch.Draw(
                _xButton,
                new Rectangle(safeArea.Left + 150,
                safeArea.Bottom - 60, (_xButton.Width * 0.5).ToInt(), (_xButton.Height * 0.5).ToInt()),
                Color.White);
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "NEXT", new Vector2(safeArea.Left + 160 + (_sfLrg.MeasureString("NEXT").X * 0.5f), safeArea.Bottom - 60), Color.Black, Color.White, 1f, Vector2.Zero);

            // These two lines are placed from the viewport height, 80 and 60 pixels up, rather
            // than from the safe area, and are measured in from 60 pixels left of the safe area's
            // right edge.
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "AlmeVex Studios © 2012", new Vector2(safeArea.Right - 60 - _sf.MeasureString("AlmeVex Studios © 2012").X, Game1.Graphics.GraphicsDevice.Viewport.Height - 80), Color.Black, Color.White, 1.2f, new Vector2(_sf.MeasureString("almevexstudios.example").X * 0.5f, (_sf.MeasureString("almevexstudios.example").Y * 0.5f)));
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "almevexstudios.example", new Vector2(safeArea.Right - 60 - _sf.MeasureString("almevexstudios.example").X, Game1.Graphics.GraphicsDevice.Viewport.Height - 60), Color.Black, Color.White, 1.2f, new Vector2(_sf.MeasureString("almevexstudios.example").X * 0.5f, (_sf.MeasureString("almevexstudios.example").Y * 0.5f)));

            // The default Begin mode is deferred, so nothing reaches the screen until End flushes
            // the batch.
            DisplayManager.SpriteBatch.End();
        }

        public bool GetMusicState()
        {
            return _isMusicPlaying;
        }

        public void SetIsPopUp()
        {
            IsPopup = true;
        }
        public override void UnloadContent()
        { }
    }
}
