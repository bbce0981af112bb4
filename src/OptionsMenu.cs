/*
 * Runs the options screen, a Screen that overrides HandleInput, Update and Draw. Input sets music
 * and effect volume within 0 to 10, flips controller vibration, asks before clearing save data, or
 * closes the screen. The menu rows come from states, ordered by the index array in
 * selectStates[highlight], and subhighlight picks the row. Repeated input is throttled by a
 * per-owner timer in DisplayManager.OldKeyPressMapping: each accepted action sets it to zero, and
 * every frame adds elapsed time to it. Update pulses the selected row's text size and drifts a
 * field of fading background sprites, which Draw renders beneath the menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MysticMayhem.Misc;
using MysticMayhem.Input;

namespace MysticMayhem
{
    public class OptionsMenu : Screen
    {
        /// <summary>
        /// Minimum wait between accepted repeats of a held direction. Once an action has zeroed the
        /// timer, about nine frames at 60 frames a second must pass.
        /// </summary>
        private TimeSpan _timeDiffSize = TimeSpan.FromMilliseconds(150);
        private SpriteFont _sf, _sfLrg;
        private Texture2D _aButton, _movingBackground;
        private Texture2D _bButton, _optionsBack, _titleLogo, _singlePixelTexture;
        private bool _toggleFont;
        /// <summary>
        /// Update divides the frame time by this to get the lerp weight for the pulse. At 16.7 ms
        /// per frame that weight is about 0.033.
        /// </summary>
        private TimeSpan fadeIn = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Size factor for the highlighted row's text, swung between bounds in Update.
        /// </summary>
        private float scale = 1;
        private Rectangle safeArea;
        private Vector3 cameraLookAt = new Vector3(0, 0, 0);
        /// <summary>
        /// Result text from the confirmation box, drawn below the rows; an empty string hides it.
        /// </summary>
        private String message = "";
        private bool _isMusicPlaying;
        /// <summary>
        /// Row labels paired with their MenuStates. The array positions are what optionsState
        /// refers to.
        /// </summary>
        private MenuData[] states = {
                                        new MenuData("Music Volume", MenuStates.MusicVolume),
                                        new MenuData("Effects Volume", MenuStates.EffectVolume),
                                        new MenuData("Controller Vibration", MenuStates.ControllerVibrate),
                                        new MenuData("Clear All Save Games", MenuStates.ClearMem),
                                        new MenuData("Go Back", MenuStates.Resume) };
        /// <summary>
        /// Each entry lists indexes into states that give the rows shown for one highlight value.
        /// Only optionsState is added, in the constructor, so highlight stays 0.
        /// </summary>
        private List<int[]> selectStates = new List<int[]>();
        /// <summary>
        /// For each sprite: [0] x, [1] y, [2] x speed per update, [3] an age that counts up to 1000
        /// and drives both fade and size.
        /// </summary>
        private List<float[]> BackgroundDisplayPositions = new List<float[]>();
        /// <summary>
        /// Shows all five rows in the same order as states.
        /// </summary>
        private int[] optionsState = { 0, 1, 2, 3, 4 };
        private int highlight;
        /// <summary>
        /// Selected row within the current index list, from 0 to its length minus one.
        /// </summary>
        private int subhighlight;
        /// <summary>
        /// Snapshot of the repeat timer taken at the start of HandleInput. Every throttle check in
        /// one call sees the same value, even after an earlier action has zeroed the stored timer,
        /// so left and up pressed in the same frame can both be accepted.
        /// </summary>
        private TimeSpan timeCheck;
        private float delta;

        public OptionsMenu()
        {
            highlight = 0;
            _toggleFont = false;
            selectStates.Add(optionsState);

            InputSettings.Initialize(20);
        }

        public override void HandleInput(GameTime gameTime)
        {
            if (IsActive)
            {
                timeCheck = DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause];

                // With controller input and the managing owner's pad disconnected,
                // ControllerUnplugged is pushed and no menu input is read this frame. The repeat
                // timer still advances below.
                if (InputSettings.InputType == InputType.Controller &&
                    !GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]).IsConnected)
                {
                    DisplayManager.AddScreen(new ControllerUnplugged());
                }
                else
                {
                    InputSettings.CheckInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]), Keyboard.GetState(), gameTime);

                    // All checks below test this single button value for the frame.
                    var button = InputSettings.FromInput(GamePad.GetState(Game1.ControllerMapping[DisplayManager.ManagingPause]), Keyboard.GetState());

                    // Each accepted repeat lowers music volume by one, and the > 0 bound stops it
                    // at 0. The new value goes to the audio system at once. For example, holding
                    // left from 3 gives 2, 1, 0 over about 450 ms, then nothing more.
                    if (highlight == 0 && subhighlight == 0)
                        if (InputSettings.IsMovingLeft(button))
                            if (timeCheck >= _timeDiffSize)
                                if (Settings.MusicVolume <= 10 && Settings.MusicVolume > 0)
                                {
                                    Settings.MusicVolume--;
                                    DisplayManager.AudioSystem.SetMusicVolume();
                                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                                }

                    // Raises music volume the same way; the < 10 bound stops it at 10.
                    if (highlight == 0 && subhighlight == 0)
                        if (InputSettings.IsMovingRight(button))
                            if (timeCheck >= _timeDiffSize)
                                if (Settings.MusicVolume < 10 && Settings.MusicVolume >= 0)
                                {
                                    Settings.MusicVolume++;
                                    DisplayManager.AudioSystem.SetMusicVolume();
                                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                                }

                    // Effect volume is only stored in Settings here. The jump sound played after
                    // each step is the only audio call, and no separate volume update is made as
                    // for music.
                    if (highlight == 0 && subhighlight == 1)
                        if (InputSettings.IsMovingLeft(button))
                            if (timeCheck >= _timeDiffSize)
                                if (Settings.EffectVolume <= 10 && Settings.EffectVolume > 0)
                                {
                                    Settings.EffectVolume--;
                                    DisplayManager.AudioSystem.PlaySound("jump");
                                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                                }

                    if (highlight == 0 && subhighlight == 1)
                        if (InputSettings.IsMovingRight(button))
                            if (timeCheck >= _timeDiffSize)
                                if (Settings.EffectVolume < 10 && Settings.EffectVolume >= 0)
                                {
                                    Settings.EffectVolume++;
                                    DisplayManager.AudioSystem.PlaySound("jump");
                                    DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                                }

                    // Left or right both flip the setting. Without the throttle, a held direction
                    // would flip it back and forth every frame.
                    if (highlight == 0 && subhighlight == 2)
                        if (InputSettings.IsMovingRight(button) || InputSettings.IsMovingLeft(button))
                            if (timeCheck >= _timeDiffSize)
                            {
                                Settings.IsControllerVibrate = !Settings.IsControllerVibrate;
                                DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                            }

                    // The A check on the clear row is not throttled. The box opens asynchronously
                    // with Cancel (index 1) focused, and MessageBoxEnd handles the answer later.
                    if (highlight == 0 && subhighlight == 3 && button == ButtonMap.A)
                    {
                        Guide.BeginShowMessageBox("Please Confirm",
                            "Are you sure you want to clear the save file? All Data Will Be Lost.", new[] { "OK", "Cancel" }, 1,
                            MessageBoxIcon.Warning, MessageBoxEnd, null);
                        DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                    }

                    // Back closes the screen from any row, and jump closes it only on the Go Back
                    // row. ManagingPause is set to "hero" before the timer reset, so the reset
                    // lands on the hero's entry, not the menu owner's.
                    if (InputSettings.IsGoBack(button) || (highlight == 0 && subhighlight == 4 && InputSettings.IsJumping(button)))
                    {
                        DisplayManager.ManagingPause = "hero";
                        DisplayManager.RemoveScreen(this);
                        DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                    }

                    // Up and down share the same throttle. MoveStateUp and MoveStateDown wrap
                    // around the rows.
                    if (InputSettings.IsMovingUp(button))
                        if (timeCheck >= _timeDiffSize)
                        {
                            MoveStateUp();
                            DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                        }

                    if (InputSettings.IsMovingDown(button))
                        if (timeCheck >= _timeDiffSize)
                        {
                            MoveStateDown();
                            DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
                        }
                }
            }

            // The timer only grows while it is at or below one second, so it stops just past 1 s
            // plus one frame. This runs even when the screen is inactive or the pad is unplugged,
            // so a repeat is ready as soon as input resumes.
            if (DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] <= TimeSpan.FromSeconds(1))
                DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] += gameTime.ElapsedGameTime;

            base.HandleInput(gameTime);
        }

        private void MessageBoxEnd(IAsyncResult result)
        {
            // A dismissed box returns null, which becomes -1. Otherwise 0 is OK and 1 is Cancel,
            // following the button order passed to BeginShowMessageBox.
            int? choice = Guide.EndShowMessageBox(result) ?? -1;

            switch (choice)
            {
                // OK clears both save files, sets the success text and also removes this screen.
                case 0:
                    ClearSave();
                    message = "Data Successfully Deleted...";
                    DisplayManager.RemoveScreen(this);
                    break;
                case 1:
                    message = "Action Canceled...";
                    break;
                case -1:
                    message = "No Changes Made...";
                    break;
            }
        }

        /// <summary>
        /// Overwrites the level data file and then the survival data file, each with a single empty
        /// line. Both saves are started one after the other without waiting on either.
        /// </summary>
        private void ClearSave()
        {
            Settings.SaveDevice.SaveAsync(Settings.containerName, Settings.fileName_leveldata,
                                          stream =>
                                              {
                                                  // Disposing the writer flushes the line into the
                                                  // stream before the save callback returns.
                                                  using (StreamWriter writer = new StreamWriter(stream))
                                                  {
                                                      writer.WriteLine("");
                                                  }
                                              }
                                          );
            Settings.SaveDevice.SaveAsync(Settings.containerName, Settings.fileName_survivaldata,
                              stream =>
                              {
                                  using (StreamWriter writer = new StreamWriter(stream))
                                  {
                                      writer.WriteLine("");
                                  }
                              }
                          );

        }

        public override void LoadContent()
        {
            // Zeroing the timer means input held while the screen opens must wait the full
            // throttle gap.
            DisplayManager.OldKeyPressMapping[DisplayManager.ManagingPause] = TimeSpan.Zero;
            safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;

            // A new ContentManager replaces DisplayManager.Content, and every asset below is
            // loaded through it.
            DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");

            _sfLrg = DisplayManager.Content.Load<SpriteFont>(@"Fonts\ArcadeClassicHuge");
            _sf = DisplayManager.Content.Load<SpriteFont>(@"Fonts\ArcadeClassic");

            _aButton = DisplayManager.Content.Load<Texture2D>(@"Textures\aButton");
            _bButton = DisplayManager.Content.Load<Texture2D>(@"Textures\bButton");
            _optionsBack = DisplayManager.Content.Load<Texture2D>(@"Menu\optionsBack");
            
            _singlePixelTexture = DisplayManager.Content.Load<Texture2D>(@"Textures\grey");

            _titleLogo = DisplayManager.Content.Load<Texture2D>(@"Menu\titleLogo");
            _movingBackground = DisplayManager.Content.Load<Texture2D>(@"Menu\loading_move_background");
            
            BackgroundDisplayPositions = new List<float[]>();
            // Twenty sprites start at random positions. x grows with the index: i = 3 with draws
            // 40 and 10 gives 130. y is i*35 plus up to 150, wrapped by the back buffer height.
            // [2] is a speed from 1 to 5, and [3] a random starting age up to 300.
            for (int i = 0; i < 20; i++)
                BackgroundDisplayPositions.Add(new[] {
                            i*Util.RandomBetween(1, 120)+Util.RandomBetween(1, 120),
                            (i*35 + Util.RandomBetween(1, 150)) % Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight,
                            Util.RandomBetween(1, 5),
                            Util.RandomBetween(1, 300)
                });

            // Game timing is reset after loading, so the load time does not arrive as one long
            // frame.
            DisplayManager.Game.ResetElapsedTime();
        }

        public void SetStart()
        {
            // Only the index list is reset; subhighlight keeps its row.
            highlight = 0;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // Lerp weight: the share of the 0.5 s fade time that this frame covers.
                delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / fadeIn.TotalMilliseconds);

                // The direction flips whenever scale is at or past a bound. Scale heads toward 1.4
                // until it reaches 1.3, then toward 0.9 until it reaches 1. Starting at 1, the
                // first frame already flips it toward 1.4.
                if (Math.Abs(scale) >= 1.3 || Math.Abs(scale) <= 1)
                    _toggleFont = !_toggleFont;

                if (_toggleFont)
                    scale = MathHelper.Lerp(scale, 1.4f, delta);
                else
                    scale = MathHelper.Lerp(scale, .9f, delta);
            }

            // Background sprites keep moving even when the screen is inactive.
            for (int i = 0; i < BackgroundDisplayPositions.Count(); i++)
            {
                BackgroundDisplayPositions[i][0] += BackgroundDisplayPositions[i][2];
                BackgroundDisplayPositions[i][3]++;

                // At age 1000 the sprite is respawned at a new random position with age 1. Its
                // speed is kept.
                if (BackgroundDisplayPositions[i][3] >= 1000)
                {
                    BackgroundDisplayPositions[i][0] = i*Util.RandomBetween(1, 120) + Util.RandomBetween(1, 120);
                    BackgroundDisplayPositions[i][1] = (i*35 + Util.RandomBetween(1, 150))%Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
                    BackgroundDisplayPositions[i][3] = 1;
                }

                // A sprite more than one sprite width past the right edge wraps to one width left
                // of the screen, keeping its age.
                if (BackgroundDisplayPositions[i][0] > Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth +
                                                       _movingBackground.Width)
                    BackgroundDisplayPositions[i][0] = -_movingBackground.Width;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            DisplayManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Gray, 0f, 0);

            DisplayManager.SpriteBatch.Begin();
                // Brightness and alpha are 1 - age/1000, and the draw scale is age/1000 around the
                // sprite's centre, so a sprite grows as it fades. At age 250 it draws at scale
                // 0.25 with each colour channel at 0.75.
                BackgroundDisplayPositions.ForEach(bg =>
                                                   DisplayManager.SpriteBatch.Draw(_movingBackground,
                                                                                   new Vector2(bg[0], bg[1]), null,
                                                                                   new Color(
                                                                                       1f*(1 - (bg[3]/1000)),
                                                                                       1f*(1 - (bg[3]/1000)),
                                                                                       1f*(1 - (bg[3]/1000)),
                                                                                       MathHelper.Clamp(
                                                                                           1*(1 - (bg[3]/1000)),
                                                                                           0, 1)),
                                                                                   0,
                                                                                   new Vector2(
                                                                                       _movingBackground.Width/2,
                                                                                       _movingBackground.Height/2),
                                                                                   bg[3]/1000, SpriteEffects.None, 0));
                // Translucent dark panel behind the rows, inset 20 px at each side and 100 px at
                // the top and bottom of the safe area.
                DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Rectangle(safeArea.Left + 20, safeArea.Top + 100, safeArea.Width - 40, safeArea.Height - 200), new Color(0, 0, 0, 120));

                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "OPTIONS",
                                    new Vector2(safeArea.Center.X - _sfLrg.MeasureString("OPTIONS").X*.5f,
                                                safeArea.Top + 75), Color.Black, Color.White, 2,
                                    new Vector2(_sfLrg.MeasureString("CREDITS").X*.5f,
                                                _sfLrg.MeasureString("CREDITS").Y*.5f));

                DisplayManager.SpriteBatch.Draw(_titleLogo, new Rectangle(safeArea.Left, safeArea.Top, 323, 139), Color.White);

                // Rows sit 30 px apart from y = 220, so row 2 is at 280. Placing x at 270 plus
                // half the label's width, with a centre origin, puts each label's left edge at 270
                // when drawn at scale 1.
                for (int i = 0; i < selectStates[highlight].Count(); i++)
                {
                    Vector2 origin = new Vector2(_sfLrg.MeasureString(states[selectStates[highlight][i]].StateText).X/2,
                                                 _sfLrg.MeasureString(states[selectStates[highlight][i]].StateText).Y/2);

                    // Only the selected row is yellow and uses the pulsing scale, so it grows and
                    // shrinks about its centre.
                    if (subhighlight == i)
                        Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg,
                                            states[selectStates[highlight][i]].StateText,
                                            new Vector2(270 + _sfLrg.MeasureString(states[selectStates[highlight][i]].StateText).X*.5f, 
                                                        220 + 30*i),
                                            Color.Black, Color.Yellow, scale, origin);
                    else
                        Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg,
                                            states[selectStates[highlight][i]].StateText,
                                            new Vector2(270 + _sfLrg.MeasureString(states[selectStates[highlight][i]].StateText).X * .5f, 
                                                        220 + 30*i),
                                            Color.Black, Color.White, 1, origin);

                    // Value texts reuse the row label's origin. Where they appear therefore
                    // depends on the label's size as well as on these x values. The clear and back
                    // rows have no value.
                    switch (states[selectStates[highlight][i]].State)
                    {
                        case MenuStates.MusicVolume:
                            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg,
                                                Settings.MusicVolume.ToString(),
                                                new Vector2(
                                                    765, 
                                                    220 + 30*i),
                                                Color.Black, Color.LightGreen, 1, origin);
                            break;
                        case MenuStates.EffectVolume:
                            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg,
                                                Settings.EffectVolume.ToString(),
                                                new Vector2(
                                                    785,
                                                    220 + 30*i),
                                                Color.Black, Color.LightGreen, 1, origin);
                            break;
                        case MenuStates.ControllerVibrate:
                            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg,
                                                Settings.IsControllerVibrate ? "Yes" : "No",
                                                new Vector2(
                                                    840, 
                                                    220 + 30*i),
                                                Color.Black, Color.LightGreen, 1, origin);
                            break;
                    }
                }

                // The message is centred at x 670 and y 400 plus 30 per row, which is 550 with
                // five rows.
                if (!String.IsNullOrEmpty(message))
                {
                    Vector2 origin = new Vector2(_sfLrg.MeasureString(message).X / 2,
                                                 _sfLrg.MeasureString(message).Y / 2);

                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, message,
                                        new Vector2(
                                            670,
                                            400 + 30*selectStates[highlight].Count()), Color.Black, Color.White, 1,
                                        origin);
                }

                // The B button is drawn at half its texture size near the bottom-left of the safe
                // area, with the BACK label beside it.
                DisplayManager.SpriteBatch.Draw(_bButton, new Rectangle(safeArea.Left + 20, safeArea.Bottom - 60, (_bButton.Width*.5).ToInt(),
                                                                        (_bButton.Height*.5).ToInt()),
                                                Color.White);

                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLrg, "BACK",
                                    new Vector2(safeArea.Left + 30 + _sfLrg.MeasureString("BACK").X*.5f, safeArea.Bottom - 60), Color.Black, Color.White,
                                    1, Vector2.Zero);

                // Drawn after the rows, over nearly the same rectangle as the dark panel but 5 px
                // lower, so it lies on top of the text.
                DisplayManager.SpriteBatch.Draw(_optionsBack, new Rectangle(safeArea.Left + 20, safeArea.Top + 105, safeArea.Width - 40, safeArea.Height - 200), Color.White);

                // Two footer lines, 80 px and 60 px above the viewport bottom, placed in from the
                // safe area's right edge by their measured widths.
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "AlmeVex Studios © 2012",
                                    new Vector2(
                                        safeArea.Right - _sf.MeasureString("AlmeVex Studios © 2012").X - 60,
                                        Game1.Graphics.GraphicsDevice.Viewport.Height - 80), Color.Black, Color.White, 1.2f,
                                    new Vector2(
                                        _sf.MeasureString("almevexstudios.example").X*.5f,
                                        _sf.MeasureString("almevexstudios.example").Y*.5f));

                Util.DrawShadowText(DisplayManager.SpriteBatch, _sf, "almevexstudios.example",
                                    new Vector2(
                                        safeArea.Right - _sf.MeasureString("almevexstudios.example").X - 60,
                                        Game1.Graphics.GraphicsDevice.Viewport.Height - 60), Color.Black, Color.White, 1.2f,
                                    new Vector2(
                                        _sf.MeasureString("almevexstudios.example").X*.5f,
                                        _sf.MeasureString("almevexstudios.example").Y*.5f));

            DisplayManager.SpriteBatch.End();
        }

        public void MoveStateUp()
        {
            // Up from row 0 wraps to the last row, index 4 with five rows. Each move plays a
            // click.
            subhighlight--;

            if (subhighlight < 0) subhighlight = selectStates[highlight].Count() - 1;

            DisplayManager.AudioSystem.PlaySound("click");
        }

        public void MoveStateDown()
        {
            // Down from the last row wraps to row 0.
            subhighlight++;

            if (subhighlight > selectStates[highlight].Count() - 1) subhighlight = 0;

            DisplayManager.AudioSystem.PlaySound("click");
        }

        /// <summary>
        /// Maps the selected row through the index list to its MenuStates; for example,
        /// subhighlight 2 gives ControllerVibrate.
        /// </summary>
        public MenuStates GetCurrentState()
        {
            return states[selectStates[highlight][subhighlight]].State;
        }

        public bool GetMusicState()
        {
            return _isMusicPlaying;
        }

        public void SetIsPopUp()
        {
            IsPopup = true;
        }

        /// <summary>
        /// Nothing is released here; the assets stay in the ContentManager created in LoadContent.
        /// </summary>
        public override void UnloadContent()
        {
        }
    }
}
