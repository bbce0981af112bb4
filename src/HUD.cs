/*
 * Draws the game's heads-up display and its end-of-level and survival end screens with an XNA
 * SpriteBatch, and writes level and survival results through Settings.SaveDevice. HUDInit must run
 * first: it loads the fonts and textures, reads the title-safe area that nearly every position is
 * offset from, and resets the counters and flags the drawing methods advance. Display,
 * SurvivalDisplay, ShowEnd and ShowSurvivalEnd each open and close their own sprite batch, while
 * Flash, HurtFlash, DisplayMission and the map helpers only draw into a batch that is already
 * open. The end screens are timed by a counter the caller passes in, and by flags such as
 * ScoreAdded, DeathRemoved and bonusAdded that hand the score tally from one stage to the next
 * over later calls, each of which moves values by a fixed step per call rather than per second.
 * Because HUD is a struct, all of this state lives in whichever variable the methods are called
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using MysticMayhem.Misc;
using MysticMayhem.ObjectDataStorage;

namespace MysticMayhem
{
    /// <summary>
    /// A struct that can display basic information for an entity, or a group of entities.
    /// </summary>
    public struct HUD
    {


        #region Declarations

        /// <summary>
        /// Top-left of the player's view rectangle, read again by each map method and subtracted
        /// from every marker position so the radar stays centred on the player.
        /// </summary>
        private int posX, posY;
        /// <summary>
        /// World position of the marker being drawn in the current map loop, held as floats and
        /// converted with ToInt when the marker rectangle is built.
        /// </summary>
        private float locX, locY;
        /// <summary>
        /// _sf only draws the mission continue label; _sfLargeBold carries most in-game labels and
        /// _sfLarge most end-screen lines.
        /// </summary>
        private SpriteFont _sf;
        private SpriteFont _sfMotorLarge;
        private SpriteFont _sfLarge;
        private SpriteFont _sfLargeBold;
        private SpriteFont _sfExtraLarge;
        private SpriteFont _sfJumbo;
        /// <summary>
        /// A public property so it can be replaced from outside; DisplayMission uses it for every
        /// mission line whose index is not a multiple of four.
        /// </summary>
        public SpriteFont _sfItalicBold { get; set; }
        /// <summary>
        /// Private content manager rooted at "Content"; only the walk-of-shame sheet is loaded
        /// through it, so unloading it in Dispose releases that texture while the fonts and other
        /// textures stay with DisplayManager.Content.
        /// </summary>
        private ContentManager content;
        private Texture2D _heart;
        private Texture2D _face;
        private Texture2D _xButton;
        private Texture2D _keyIcon;
        private Texture2D _skullIcon;
        /// <summary>
        /// Tile texture for the end-screen burst, drawn at scale 25 on a 25-pixel grid.
        /// </summary>
        private Texture2D _pixel;
        private Texture2D _ring;
        /// <summary>
        /// Tinted at draw time: radar markers, the orange player marker and the full-screen white
        /// and red flashes all use this one texture.
        /// </summary>
        private Texture2D _flashIn;
        private Texture2D _hand;
        private Texture2D _skullLrg;
        private Texture2D _faceLrg;
        private Texture2D _spotlight;
        private Texture2D _flare;
        private Texture2D _trophy;
        private Texture2D _creditsBack;
        private Texture2D _aButton;
        private Texture2D _bButton;
        private Texture2D _camera;
        private Texture2D _arrowUp;
        private Texture2D _arrowDown;
        private Texture2D _flipMode;
        private Texture2D _compassBack;
        private Texture2D _compassFront;
        /// <summary>
        /// Stretched into rectangles for the boss bar and mission panel, and scaled about its
        /// centre for the end-screen score box.
        /// </summary>
        private Texture2D _singlePixelTexture;

        /// <summary>
        /// Label text chosen from DisplayManager.CameraType on each CameraInfo call.
        /// </summary>
        private string cameraType;
        /// <summary>
        /// _scale is the size of the grade and survival banner text, growing 0.2 per call from 1;
        /// _skullScale grows the survival intro icon; _rotate spins the end-screen rings; _rank is
        /// the level percentage that picks the grade.
        /// </summary>
        private float _scale, _skullScale, _rotate, _rank;
        /// <summary>
        /// _displayValueSet makes the grade calculation in ShowEnd run once; _isSaving marks that
        /// an end screen has already saved and also gates the continue prompt.
        /// </summary>
        private bool _displayValueSet, _isFlashing, _isHurtFlashing, _isSaving;
        /// <summary>
        /// Letter grade chosen in ShowEnd, drawn on the end screen and passed to OnSave.
        /// </summary>
        private string _gradeValue;
        private Color _displayColor;
        private TimeSpan fadeIn;

        //animation class for first person death animations
        Animation player1Fail;

        //animation player for playing the walk of shame anim
        AnimationPlayer animationPlayer1;

        //Boolean statement used to check if the class has been disposed.
        private bool disposed;

        //adjust the delay of the fade effect
        private float fadeCounter, flashCounter, mFadeDelay, mFlashDelay, hurtFlashCounter;

        //timer for hurt flash
        private TimeSpan mHurtFlashTimer;

        /// <summary>
        /// _tempLevelScore is the adjusted level score OnSave writes; the two survival values are
        /// snapshots taken on the first ShowSurvivalEnd call, so later changes to DisplayManager's
        /// scores do not change the outcome shown.
        /// </summary>
        private decimal _tempLevelScore, _tempSurvivalScore, _tempSurvivalHighScore;

        //Sets the rectangle that the HUD should be limited to on the XBOX360.  
        Rectangle safeArea;

        /// <summary>
        /// Keeps the end-screen music to a single start until HUDInit clears it.
        /// </summary>
        private bool _isPlayingSound;

        /// <summary>
        /// Screen position of the orange player marker on whichever radar was drawn last.
        /// </summary>
        private Vector2 safeFlash;

        //timer and scale for the selected display map item.
        private float scaleBox;
        /// <summary>
        /// Time spent growing the end-screen score box; it stops advancing once it passes one
        /// second.
        /// </summary>
        private TimeSpan BoxTimer;

        //bitmap of end score tiles
        private bool[][] endTiles;
        /// <summary>
        /// Stage flags for the ShowEnd tally: the score is counted up, then deaths are counted off,
        /// then the bonus (bonusAdded) is added, each stage starting only once the one before it
        /// has set its flag.
        /// </summary>
        public bool ScoreAdded, DeathRemoved;

        //Vectors used to align the game background behind certain items in the HUD.
        private Vector2 screenHeight;
        /// <summary>
        /// Limits the receive sound in DisplayMission to one play; HUDInit clears it and the setter
        /// is public.
        /// </summary>
        public bool isPlayingRecieveSound { get; set; }
        public bool bonusAdded { get; set; }

        /// <summary>
        /// Records which controller's player HurtFlash clears QueueFlash on when the red flash has
        /// faded.
        /// </summary>
        private bool _isLevelController;
        /// <summary>
        /// Running totals shown on the end screen; each climbs toward its target by a fixed step
        /// per ShowEnd call, and the same step is applied to DisplayManager.OverallScore["hero"].
        /// </summary>
        public int _displayLevelScore { get; set; }
        public decimal _displayDeathCount { get; set; }
        public int _displayBonusCount { get; set; }
        /// <summary>
        /// Set from OnSurvivalSave's result, so it is true only when the run beat the stored high
        /// score.
        /// </summary>
        public bool _isSavable { get; set; }

        /// <summary>
        /// Compass target position, and the unit vector pointing from that target to the player.
        /// </summary>
        private Vector3 ItemLocation, ItemDirection;

        /// <summary>
        /// Compass needle rotation in radians, computed in ShowKeyFinder and reused as it stands by
        /// the compass in DisplayMission.
        /// </summary>
        private float KeyAngle;

        /// <summary>
        /// Horizontal shift of the end-screen score box centre from the middle of the safe area's
        /// right edge.
        /// </summary>
        private int boxDisplayOffset;

        /// <summary>
        /// Fraction of the one-second box growth done, used both as the Lerp amount and as the
        /// fade-in shade of the credits background.
        /// </summary>
        private float lerpBoxAmount;

        #endregion



        #region Init, Dispose, Save

        /// <summary>
        /// A function to initialize the HUD class.
        /// <param name="service">A required variable to setup the ContentManager</param>
        /// </summary>
        public void HUDInit(IServiceProvider service)
        {
            //setup a new content manager
            content = new ContentManager(service, "Content");

            //set disposed to false
            disposed = false;

            if (!disposed)
            {
                // Every counter and flag the drawing methods advance starts from here, so calling
                // HUDInit again resets the HUD for a new level or run, including the tally flags
                // and the first-call saves in ShowEnd and ShowSurvivalEnd.
                _scale = 1;
                _skullScale = 0;
                _rotate = 0;
                _rank = 0;
                _displayValueSet = false;
                _isFlashing = false;
                _isHurtFlashing = false;
                _isSaving = false;
                _gradeValue = "F";
                _displayColor = Color.Gray;
                fadeIn = TimeSpan.FromSeconds(2);
                disposed = false;
                fadeCounter = 0;
                flashCounter = 0;
                // The first fade step on an end screen waits for this longer delay; after each
                // step the end screens reset the delay to 0.0015.
                mFadeDelay = 0.015f;
                mFlashDelay = 0.015f;
                hurtFlashCounter = 0;
                mHurtFlashTimer = TimeSpan.Zero;
                _tempLevelScore = 0;
                _tempSurvivalScore = 0;
                _tempSurvivalHighScore = 0;
                _isPlayingSound = false;

                ScoreAdded = false;
                DeathRemoved = false;
                bonusAdded = false;

                scaleBox = 0;
                BoxTimer = TimeSpan.Zero;
                // 128 columns of the end-screen burst grid; their rows are allocated in the loop
                // at the end of this method.
                endTiles = new bool[128][];
                isPlayingRecieveSound = false;
                _isLevelController = false;

                // Nearly every HUD position is an offset from this rectangle, read only here, so a
                // later viewport change shows only after HUDInit runs again.
                safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;

                //load fonts
                _sf = DisplayManager.Content.Load<SpriteFont>("Fonts\\Miramonte");
                // These loads go through DisplayManager.Content rather than the private manager,
                // so this HUD's Dispose does not unload them.
                _sfMotorLarge = DisplayManager.Content.Load<SpriteFont>("Fonts\\MotorwerkLarge");
                _sfLarge = DisplayManager.Content.Load<SpriteFont>("Fonts\\MiramonteLarge"); //load large font
                _sfExtraLarge = DisplayManager.Content.Load<SpriteFont>("Fonts\\MiramonteExtraLarge"); //load ExtraLarge font
                _sfJumbo = DisplayManager.Content.Load<SpriteFont>("Fonts\\MiramonteJumbo");
                _sfLargeBold = DisplayManager.Content.Load<SpriteFont>("Fonts\\MiramonteBold");
                _sfItalicBold = DisplayManager.Content.Load<SpriteFont>("Fonts\\MiramonteItalicBold");



                //load hud graphics
                _heart = DisplayManager.Content.Load<Texture2D>("Textures\\Heart");
                _face = DisplayManager.Content.Load<Texture2D>("Textures\\face");
                _keyIcon = DisplayManager.Content.Load<Texture2D>("Textures\\keyIcon");
                _skullIcon = DisplayManager.Content.Load<Texture2D>("Textures\\skull");
                _hand = DisplayManager.Content.Load<Texture2D>("Textures\\hand");
                _pixel = DisplayManager.Content.Load<Texture2D>("ScreenData\\black");
                _ring = DisplayManager.Content.Load<Texture2D>("Textures\\ring");
                _flashIn = DisplayManager.Content.Load<Texture2D>("ScreenData\\white");
                _skullLrg = DisplayManager.Content.Load<Texture2D>("Textures\\skullLrg");
                _faceLrg = DisplayManager.Content.Load<Texture2D>("Textures\\faceLrg");
                _spotlight = DisplayManager.Content.Load<Texture2D>("Textures\\spotlight");
                _flare = DisplayManager.Content.Load<Texture2D>("Textures\\flare");
                _trophy = DisplayManager.Content.Load<Texture2D>("Textures\\trophy");
                _aButton = DisplayManager.Content.Load<Texture2D>("Textures\\aButton");
                _bButton = DisplayManager.Content.Load<Texture2D>("Textures\\bButton");
                _arrowUp = DisplayManager.Content.Load<Texture2D>("Textures\\arrowUp");
                _arrowDown = DisplayManager.Content.Load<Texture2D>("Textures\\arrowDown");
                _flipMode = DisplayManager.Content.Load<Texture2D>("Textures\\flipmode");
                _camera = DisplayManager.Content.Load<Texture2D>("Textures\\camera");
                _xButton = DisplayManager.Content.Load<Texture2D>("Textures\\xButton");
                _compassBack = DisplayManager.Content.Load<Texture2D>("Textures\\keyfinderback");
                _compassFront = DisplayManager.Content.Load<Texture2D>("Textures\\compassTop");

                _singlePixelTexture = DisplayManager.Content.Load<Texture2D>("Textures\\grey");

                _creditsBack = DisplayManager.Content.Load<Texture2D>("Menu\\heroMain");

                //reset rotation
                _rotate = 0;

                scaleBox = 0;
                BoxTimer = TimeSpan.Zero;
                _scale = 1;
                _displayValueSet = false;
                _gradeValue = "F";
                _displayColor = Color.Gray;

                //setup some animations to use for the fail animation
                player1Fail = new Animation(content.Load<Texture2D>("CharacterAnimations\\heroWalkOfShame"), 0.24f, true, 40, 60, 0, 9);
                // The walk-of-shame animation is started here so ShowSurvivalEnd only has to draw
                // it on a run that did not beat the high score.
                animationPlayer1 = new AnimationPlayer();
                animationPlayer1.PlayAnimation(player1Fail);
                fadeCounter = 0;
                flashCounter = 0;
                hurtFlashCounter = 0;
                _isFlashing = false;
                _isHurtFlashing = false;
                _isSaving = false;
                _tempLevelScore = 0;
                _tempSurvivalScore = 0;
                _tempSurvivalHighScore = 0;
                _skullScale = 0;
                _isSavable = false;
                _isPlayingSound = false;
                endTiles = new bool[128][];
                mHurtFlashTimer = TimeSpan.Zero;

                //set the safe area
                safeArea = Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea;

                // Each column gets 48 row slots; ShowEnd reads endTiles[i][j] for i below 128 and
                // j below 48, so every row must exist before the first ShowEnd call.
                for (var i = 0; i < 128; i++)
                {
                    endTiles[i] = new bool[48];
                }
            }
        }

        /// <summary>
        /// Releases the resources used by the HUD.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) runs at most once per HUDInit; a second call finds disposed set and
            // returns.
            if (!disposed)
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Drops three fonts and releases the private content manager; content is null
                // until HUDInit has run, so disposing an uninitialised HUD throws a
                // NullReferenceException here.
                if (disposing)
                {
                    _sfLarge = null;
                    _sfExtraLarge = null;
                    _sfJumbo = null;
                    content.Unload();
                    content.Dispose();
                }
            }

            // Set even when disposing is false; afterwards Display, SurvivalDisplay and
            // ShowSurvivalEnd return without drawing.
            disposed = true;
        }


        #endregion

        #region HUDFUNCTIONS

        /// <summary>
        /// Draws the camera icon and mode name at the top right of the safe area, bright while
        /// DisplayManager.IsChangingView is set and half-transparent grey otherwise; it needs an
        /// open sprite batch.
        /// </summary>
        public void CameraInfo()
        {
            DisplayManager.SpriteBatch.Draw(_camera, new Vector2(safeArea.Right - 128, safeArea.Top + 20), null, DisplayManager.IsChangingView ? Color.White : new Color(.5f,.5f,.5f,.5f), 0,Vector2.Zero,1, SpriteEffects.None, 0f);
            // Any camera type other than FPS and Slow shows STANDARD.
            switch (DisplayManager.CameraType)
            {
                case CameraType.FPS:
                    cameraType = "FIRST PERSON";
                    break;
                case CameraType.Slow:
                    cameraType = "CATCH UP";
                    break;
                default:
                    cameraType = "STANDARD";
                    break;
            }
            // Subtracting the measured label width right-aligns the text 15 pixels in from the
            // safe-area edge.
            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, cameraType , new Vector2(safeArea.Right - _sfLargeBold.MeasureString(cameraType).X - 15, safeArea.Top + 70),
                Color.Black, DisplayManager.IsChangingView ? Color.White : new Color(.5f, .5f, .5f, .5f), 1, Vector2.Zero);
        }

        /// <summary>
        /// Displays all of the data related to the hero character.
        /// </summary>
        public void Display(GameTime gameTime)
        {
            //if the class has not been disposed
            if (!disposed)
            {
                // A hurt flash starts only outside side view and only when none is running; in
                // every other case the player's request is cleared, so a request made in side view
                // or during a running flash is dropped rather than kept for later.
                if (!DisplayManager.IsSideView && LevelController.Player.QueueFlash && !_isHurtFlashing)
                {
                    _isHurtFlashing = true;
                    // Passing true makes HurtFlash clear LevelController.Player.QueueFlash when
                    // the flash has faded.
                    QueueHurtFlash(true);
                }
                else
                {
                    LevelController.Player.QueueFlash = false;
                }

                //start the sprite batch
                DisplayManager.SpriteBatch.Begin();

                //Draw the camera type in the heads up display.
                CameraInfo();

                //Display the skull icon at the top left of the screen in the heads up display.
                DisplayManager.SpriteBatch.Draw(_skullIcon, new Vector2(safeArea.Left + 20, safeArea.Top + 20), null, Color.White, 0, Vector2.Zero,
                    2, SpriteEffects.None, 0f);

                //Display the number of times the player has died in the heads up display.
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, DisplayManager.DeathMapping["hero"] + "",
                    new Vector2(safeArea.Left + 35, safeArea.Top + 55), Color.Black, Color.White, 1f, Vector2.Zero);

                //draw in a heart
                for (var index = 0; index < Math.Floor(LevelController.Player.Data.Health / 10); index++)
                {
                    // One heart per full 10 health, 20 pixels apart: health 45 gives four hearts
                    // at 70, 90, 110 and 130 pixels from the safe-area left edge.
                    DisplayManager.SpriteBatch.Draw(_heart, new Vector2(safeArea.Left + index * 20 + 70, safeArea.Top + 20),
                        null, Color.White, 0, Vector2.Zero, 3, SpriteEffects.None, 0f);
                }

                //If the player has acquired a key, display a key icon in the heads up display.
                if (DisplayManager.Keys.Sum(x => 1) > 0)
                {
                    // Sum(x => 1) counts the held keys, so holding any key at all shows the icon.
                    DisplayManager.SpriteBatch.Draw(_keyIcon, new Vector2(safeArea.Left + 250, safeArea.Top + 55), null, Color.White, 0f,
                        Vector2.Zero, 2f, SpriteEffects.None, 0f);
                }

                //Display the player's current score on the heads up display.
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, DisplayManager.LevelScore.ToString().PadStringsWithZeros(6), new
                    Vector2(safeArea.Left + 152, safeArea.Top + 55), Color.Black, Color.White, 1, Vector2.Zero);

                // The boss bar is drawn whenever LevelController.Boss is set.
                if (LevelController.Boss != null)
                {
                    // Dark 512 by 25 frame at alpha 190; the red fill sits 2 pixels inside it.
                    DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Rectangle(safeArea.Left + 82, safeArea.Bottom - 42, 512, 25), new Color(0,0,0,190));
                    // Boss health is read as a percentage of the 508-pixel inner width: health 50
                    // gives 508 × 0.5 = 254 pixels and health 100 fills it.
                    DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Rectangle(safeArea.Left + 84, safeArea.Bottom - 40, (508 * (LevelController.Boss.Health * 0.01f)).ToInt(), 22), new Color(255, 0, 0, 190));
                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "BOSS", new
                        Vector2(safeArea.Left + 25, safeArea.Bottom - 45), Color.Red, Color.White, 1, Vector2.Zero);
                }

                //Display a warning message if the player is near death.
                if (!String.IsNullOrEmpty(LevelController.Player.WarningOutput))
                {
                    // Scale 2 with an origin at half the measured text size centres the warning on
                    // the safe-area centre.
                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfExtraLarge, LevelController.Player.WarningOutput, new Vector2(safeArea.Center.X, safeArea.Center.Y),
                    Color.Black, Color.White, 2f, new Vector2(_sfExtraLarge.MeasureString(LevelController.Player.WarningOutput).X * 0.5f, _sfExtraLarge.MeasureString(LevelController.Player.WarningOutput).Y * 0.5f));
                }


                //if the compass has been picked up, shows it.
                if (LevelController.Player.isCompassShown)
                {
                    // The top-centre compass is drawn only while the player's isCompassShown flag
                    // is set.
                    ShowKeyFinder();
                }

                // The radar is hidden in side view and while the camera is switching; the shooting
                // hand also needs first-person view.
                if (!DisplayManager.IsSideView && !DisplayManager.IsChangingView)
                {
                    ShowMap();

                    if (LevelController.Player.Data.IsShooting && DisplayManager.IsFirstPersonView)
                    {
                        // The origin at the texture centre with scale 10 places the enlarged hand
                        // at the bottom middle of the safe area.
                        DisplayManager.SpriteBatch.Draw(_hand, new Vector2(safeArea.Center.X, safeArea.Bottom - 35), null, Color.White, 0f,
                    new Vector2(_hand.Width / 2, _hand.Height / 2), 10f, SpriteEffects.None, 0f);
                    }
                }

                if (!DisplayManager.IsSideView)
                {
                    // HurtFlash is called only while its timer is positive; QueueHurtFlash sets
                    // that timer to three seconds.
                    if (mHurtFlashTimer.TotalMilliseconds > 0)
                    {
                        HurtFlash(gameTime);
                    }
                }

                //Checks to see if the player has acquired permission to read any mission text.
                if (LevelController.Player.MissionLoc != -1)
                {
                    // MissionLoc of -1 means no mission text is open; DisplayMission draws into
                    // this batch, so it must run before End.
                    DisplayMission(LevelController.Player.MissionDataItems, gameTime);
                }

                // Closes the batch opened above; every helper called in between relies on it being
                // open.
                DisplayManager.SpriteBatch.End();
            }//end if
        }

        /// <summary>
        /// Shows a radar map for the player to reference.
        /// </summary>
        private void ShowMap()
        {
            //flash image doesn't move
            try
            {
                // The orange player marker sits 245 pixels from the safe-area right edge when
                // SetFacingLocation is SpriteEffects.None and 155 otherwise, 147 above the bottom.
                safeFlash = new Vector2(safeArea.Right - (LevelController.Player.SetFacingLocation == SpriteEffects.None ? 245 : 155), safeArea.Bottom - 147);

                //take in the location of the player.
                posX = LevelController.Player.RectView.X;
                posY = LevelController.Player.RectView.Y;

                //item detection code
                for (var i = 0; i < LevelController.CurrentDisplayItems.Count(); i++)
                {
                    // Items titled "CP" are left off the radar.
                    if (LevelController.CurrentDisplayItems[i].Title != "CP")
                    {
                        //grab the item location
                        locX = LevelController.CurrentDisplayItems[i].Rect.X;
                        // Markers map world offsets one to one onto the screen from a point 320
                        // left of and 225 above the safe area's bottom right: an item at X 450
                        // with the player at X 400 lands at Right − 270, and each marker keeps the
                        // item's own width and height.
                        locY = LevelController.CurrentDisplayItems[i].Rect.Y;


                        //draw a flag representing the location of the item
                        DisplayManager.SpriteBatch.Draw(_flashIn, new Rectangle((safeArea.Right - 320 + locX - posX).ToInt(), (safeArea.Bottom - 225 + locY - posY).ToInt(),
                            LevelController.CurrentDisplayItems[i].Rect.Width, LevelController.CurrentDisplayItems[i].Rect.Height), ColorByType(LevelController.CurrentDisplayItems[i].Type));

                    }
                }



                // The player marker is drawn after the item markers so it sits on top; any
                // exception in this block is swallowed, so a failure part-way leaves the rest of
                // the radar undrawn for that frame.
                DisplayManager.SpriteBatch.Draw(_flashIn, safeFlash, null, Color.Orange, 0f,
                        Vector2.Zero, 6f, SpriteEffects.None, 0f);
            }
            catch (Exception) { }
            //end map code
        }

        /// <summary>
        /// Points a compass needle at the key while none is held and at the door once one is, drawn
        /// at the top centre of the safe area; on level 30 nothing is drawn.
        /// </summary>
        private void ShowKeyFinder()
        {
            if (LevelController.Level != 30)
            {

                if (DisplayManager.Keys.Count == 0)
                {
                    ItemLocation = DisplayManager.KeyLocation;

                }
                else
                {
                    ItemLocation = DisplayManager.DoorLocation;
                }

                // The vector runs from the target to the player and is then scaled to unit length.
                ItemDirection = LevelController.Player.Position - ItemLocation;
                ItemDirection.Normalize();

                // Asin of the Y component gives an angle between −90° and 90°, with the sign
                // flipped when the player is right of the target: player at (0,0) and target at
                // (10,10) give Y ≈ −0.707 and an angle of −45°.
                KeyAngle = (float)Math.Asin((LevelController.Player.Position.X <= ItemLocation.X) ? ItemDirection.Y : -ItemDirection.Y);

                // At or right of the target the needle turns half a circle more: player (20,0) and
                // target (10,10) give asin(0.707) = 45°, then 225° with no key or −135° with one,
                // which is the same rotation.
                if (LevelController.Player.Position.X >= ItemLocation.X)
                {
                    if (DisplayManager.Keys.Count == 0)
                    {
                        KeyAngle += MathHelper.ToRadians(180);
                    }
                    else
                    {
                        KeyAngle -= MathHelper.ToRadians(180);
                    }
                }

                // The back plate stays still and the needle drawn over it turns by KeyAngle; both
                // are centred on their textures and drawn at half size.
                DisplayManager.SpriteBatch.Draw(_compassBack, new Vector2(safeArea.Center.X, safeArea.Top + 50), null, Color.White, 0,
                    new Vector2(_compassBack.Width * 0.5f, _compassBack.Height * 0.5f), 0.5f, SpriteEffects.None,0);
                
                DisplayManager.SpriteBatch.Draw(_compassFront, new Vector2(safeArea.Center.X, safeArea.Top + 50), null, Color.White, KeyAngle,
                    new Vector2(_compassFront.Width * 0.5f, _compassFront.Height * 0.5f), 0.5f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Shows a radar map of the lights in the level.
        /// </summary>
        private void ShowLightMap()
        {
            //flash image doesn't move
            try
            {
                // Same layout as ShowMap with the player marker fixed 180 pixels from the right
                // and 101 above the bottom.
                safeFlash = new Vector2(safeArea.Right - 180, safeArea.Bottom - 101);

                //take in the location of the player.
                posX = LevelController.Player.RectView.X;
                posY = LevelController.Player.RectView.Y;


                //light detection code
                foreach (Light obj in LevelController.LightTree)
                {
                    // Sun lights are left off the map; every other light is drawn as a marker in
                    // its own colour.
                    if (obj.LightType != LightType.Sun)
                    {
                        //grab the item location
                        locX = obj.Rect.X;
                        locY = obj.Rect.Y;


                        //draw a flag representing the location of the light
                        DisplayManager.SpriteBatch.Draw(_flashIn, new Rectangle((safeArea.Right - 320 + locX - posX).ToInt(), (safeArea.Bottom - 225 + locY - posY).ToInt(),
                            obj.Rect.Width, obj.Rect.Height), new Color(obj.Color));
                    }
                }


                // Exceptions inside the block are swallowed, as in ShowMap.
                DisplayManager.SpriteBatch.Draw(_flashIn, safeFlash, null, Color.Orange, 0f,
                        Vector2.Zero, 6f, SpriteEffects.None, 0f);
            }
            catch (Exception) { }
            //end map code
        }

        /// <summary>
        /// Survival copy of ShowMap that reads SurvivalLevelController's player and items, with the
        /// player marker fixed 205 pixels from the right.
        /// </summary>
        private void ShowSurvivalMap()
        {
            //flash image doesn't move
            try
            {
                safeFlash = new Vector2(safeArea.Right - 205, safeArea.Bottom - 147);

                //take in the location of the player.
                posX = SurvivalLevelController.Player.RectView.X;
                posY = SurvivalLevelController.Player.RectView.Y;

                //item detection code
                for (var i = 0; i < SurvivalLevelController.CurrentDisplayItems.Count(); i++)
                {
                    if (SurvivalLevelController.CurrentDisplayItems[i].Title != "CP")
                    {
                        //grab the item location
                        locX = SurvivalLevelController.CurrentDisplayItems[i].Rect.X;
                        locY = SurvivalLevelController.CurrentDisplayItems[i].Rect.Y;


                        //draw a flag representing the location of the item
                        DisplayManager.SpriteBatch.Draw(_flashIn, new Rectangle((safeArea.Right - 320 + locX - posX).ToInt(), (safeArea.Bottom - 225 + locY - posY).ToInt(),
                            SurvivalLevelController.CurrentDisplayItems[i].Rect.Width, SurvivalLevelController.CurrentDisplayItems[i].Rect.Height), ColorByType(SurvivalLevelController.CurrentDisplayItems[i].Type));

                    }
                }



                DisplayManager.SpriteBatch.Draw(_flashIn, safeFlash, null, Color.Orange, 0f,
                        Vector2.Zero, 6f, SpriteEffects.None, 0f);
            }
            catch (Exception) { }
            //end map code
        }

        /// <summary>
        /// Radar marker colour: moving groups grey, power-ups green, every other group white.
        /// </summary>
        private Color ColorByType(GroupType objType)
        {
            switch (objType)
            {
                case GroupType.Moving:
                    return Color.Gray;
                case GroupType.PowerUps:
                    return Color.Green;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Draws the survival overlay in its own sprite batch: the gravity label, an arrow for
        /// DisplayManager.GravityMode, and the high and current scores.
        /// </summary>
        public void SurvivalDisplay(string title, string score)
        {
            if (!disposed)
            {
                DisplayManager.SpriteBatch.Begin();

                // Placed from the safe-area right edge minus a measured text width and 10 pixels.
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "GRAVITY MODE", new Vector2(safeArea.Right - _sfLargeBold.MeasureString("GRAVITYMODE").X - 10, safeArea.Bottom - 170),
                    Color.Black, Color.White, 1f, Vector2.Zero);

                // Any gravity mode other than Up shows the down arrow, 30 pixels higher; either
                // arrow turns red while SurvivalLevelController.IsChangingGravity is set.
                if (DisplayManager.GravityMode == GravityMode.Up)
                {
                    DisplayManager.SpriteBatch.Draw(_arrowUp, new Vector2(safeArea.Right - 80, safeArea.Bottom - 90), null, SurvivalLevelController.IsChangingGravity ? Color.Red : Color.White, 0, new Vector2(_arrowUp.Width * 0.50f, _arrowUp.Height * 0.50f), 3, SpriteEffects.None, 0);
                }
                else
                {
                    DisplayManager.SpriteBatch.Draw(_arrowDown, new Vector2(safeArea.Right - 80, safeArea.Bottom - 120), null, SurvivalLevelController.IsChangingGravity ? Color.Red : Color.White, 0, new Vector2(_arrowDown.Width * 0.50f, _arrowDown.Height * 0.50f), 3, SpriteEffects.None, 0);
                }

                // Both score lines are drawn at scale 2, the high score in orange above the
                // current score.
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "HIGH SCORE: " + DisplayManager.SurvivalScore, new
                    Vector2(safeArea.Left + 25, safeArea.Top + 100), Color.Black, Color.Orange, 2f, Vector2.Zero);
                //display the current survival score
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, "SCORE: " + DisplayManager.CurrentSurvivalScore, new
                    Vector2(safeArea.Left + 25, safeArea.Top + 125), Color.Black, Color.White, 2f, Vector2.Zero);
                DisplayManager.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Shows the ending score for level mode.
        /// </summary>
        public void ShowEnd(GameTime gameTime, TimeSpan counter)
        {
            // Clearing this stops Flash drawing a white flash over the end screen.
            _isFlashing = false;

            //start the sprite batch
            DisplayManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null);

            //burst effect on screen.
            for (var i = 0; i < 128; i++)
            {
                // Reveals the burst one tile per column per call: in each column the enabled tiles
                // are drawn, and the first disabled one is enabled and the row loop left, so it
                // shows on the next call. At 1280 by 720 the 52 visible columns have all 29 rows
                // enabled after 29 calls; cells beyond the back buffer are never touched.
                for (var j = 0; j < 48; j++)
                {
                    if (j * 25 < Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight && i * 25 < Game1.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth)
                    {
                        if (endTiles[i][j])//if the tile has been drew
                        {
                            DisplayManager.SpriteBatch.Draw(_pixel, new Vector2(i * 25, j * 25), null, Color.White, 0, Vector2.Zero, 25, SpriteEffects.None, 0f);

                        }//draw the tile that has been enabled

                        if (!endTiles[i][j])//if the tile hasn't been drew
                        {
                            endTiles[i][j] = true;//enable the tile
                            break;//required to do consecutive drawing
                        }
                    }
                }
            }

            // The music starts once the counter passes one millisecond, and _isPlayingSound stops
            // it restarting on later calls.
            if (counter.TotalMilliseconds > 1 && !_isPlayingSound)
            {
                _isPlayingSound = true;
                DisplayManager.AudioSystem.PlayBackgroundSound("Audio\\fast-track");
            }

            // Everything in this block waits until three seconds into the end screen.
            if (counter.TotalMilliseconds >= 3000) //start the animation after the initial intro period
            {
                // Fades the rings in: while fadeCounter is at most 0.5, mFadeDelay drains by a
                // tenth of the elapsed seconds and each time it runs out fadeCounter gains 0.01.
                // At 60 frames a second the drain is about 0.00167 per frame, more than the 0.0015
                // reset, so after the first longer wait fadeCounter rises once per frame and stops
                // just above 0.5 after about 51 steps.
                if (fadeCounter <= 0.5)
                {
                    //count down the timer
                    mFadeDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds * 0.1f;

                    if (mFadeDelay <= 0)
                    {
                        mFadeDelay = .0015f;

                        fadeCounter += 0.01f;

                        if (fadeCounter > 1) //if counter goes over 1 set to zero
                        {
                            fadeCounter = 0;
                        }
                    }
                }

                //grow the score box over one second
                if (BoxTimer <= TimeSpan.FromSeconds(1))
                {
                    // lerpBoxAmount is BoxTimer's share of one second: at 0.5 s scaleBox moves
                    // half its remaining distance toward 210 in that call, so the box grows
                    // quickly at first and ends near 210 once the timer passes one second.
                    BoxTimer += gameTime.ElapsedGameTime;
                    lerpBoxAmount = (float)BoxTimer.Ticks / (float)TimeSpan.FromSeconds(1).Ticks;
                    scaleBox = MathHelper.Lerp(scaleBox, 210, lerpBoxAmount);
                }

                // The rings are centred on the bottom-left corner of the viewport.
                screenHeight = new Vector2(0, Game1.Graphics.GraphicsDevice.Viewport.Height);

                // boxShade fades the credits background in with the box growth; the two ring
                // colours scale with fadeCounter, one grey-white and one green.
                Color boxShade = Color.FromNonPremultiplied((int)(lerpBoxAmount * 255), (int)(lerpBoxAmount * 255), (int)(lerpBoxAmount * 255), (int)(lerpBoxAmount * 255));
                Color awesomeFadeColorSubtle = new Color(1 * (fadeCounter / 1f), 1 * (fadeCounter / 1f), 1 * (fadeCounter / 1f), MathHelper.Clamp(fadeCounter, 0f, 1f));
                Color awesomeFadeColorSubtle10 = new Color(0, 1 * (fadeCounter / 1f), 0, MathHelper.Clamp(fadeCounter, 0f, 1f));
                Vector2 origin = new Vector2(_ring.Width * 0.5f, _ring.Height * 0.5f);

                //display the background ring animation.
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate + 0.1f, origin, 1, SpriteEffects.None, 0f);
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate + 0.05f, origin, 2, SpriteEffects.None, 0f);
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate, origin, 3, SpriteEffects.None, 0f);
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate - 0.1f, origin, 4, SpriteEffects.None, 0f);
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate - 0.2f, origin, 5, SpriteEffects.None, 0f);
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate - 0.4f, origin, 6, SpriteEffects.None, 0f);
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate - 0.6f, origin, 7, SpriteEffects.None, 0f);
                DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate - 0.8f, origin, 8, SpriteEffects.None, 0f);
                // Eight rings at scales 1 to 8 alternate the two tints with staggered angle
                // offsets; _rotate gains 0.1 radian per second and is kept below 36 by the modulo.
                _rotate += (float)gameTime.ElapsedGameTime.TotalSeconds * .1f;
                _rotate %= 36;

                boxDisplayOffset = 50;
                // Two centred squares form the score box: black at scale 220 + scaleBox behind
                // grey at 200 + scaleBox, leaving a black border 10 texture widths wide on each
                // side.
                DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right * 0.50f + boxDisplayOffset, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f + 25), null, Color.Black, 0, new Vector2(_singlePixelTexture.Width * 0.50f, _singlePixelTexture.Height * 0.50f), 220 + scaleBox, SpriteEffects.None, 0);
                DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right * 0.50f + boxDisplayOffset, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f + 25), null, Color.Gray, 0, new Vector2(_singlePixelTexture.Width * 0.50f, _singlePixelTexture.Height * 0.50f), 200 + scaleBox, SpriteEffects.None, 0);
                // The background fills the safe area less 40 pixels of width and 200 of height,
                // starting 105 below its top, tinted by boxShade.
                DisplayManager.SpriteBatch.Draw(_creditsBack, new Rectangle(safeArea.Left, safeArea.Top + 105, safeArea.Width - 40, safeArea.Height - 200), null, boxShade);
            }

            // Computed once per HUDInit, before OnSave below reads the grade and percentage in the
            // same call.
            if (!_displayValueSet)
            {
                // Each death costs 100 and each full 10 health earns 25: score 2000 with two
                // deaths and health 60 gives 2000 − 200 + 150 = 1950, and against 2500 possible
                // points the rank is 78, a C.
                float deathCount = (float)DisplayManager.DeathMapping["hero"] * 100;
                float healthCount = (float)Math.Floor(LevelController.Player.Data.Health / 10) * 25;
                _tempLevelScore = DisplayManager.LevelScore - (decimal)deathCount + (decimal)healthCount;
                _displayDeathCount = 0;
                // This is a float division: a zero DisplayManager.TotalPossiblePoints gives
                // infinity, or NaN when the numerator is also zero, and NaN matches no band below,
                // so the grade keeps the F and grey that HUDInit set.
                _rank = (((float)DisplayManager.LevelScore - deathCount + healthCount) / DisplayManager.TotalPossiblePoints) * 100;

                // Bands: below 60 is F, from 60 D, from 70 C, from 80 B, from 90 A and 100 or more
                // A+, each with its own colour.
                if (_rank < 60)
                {
                    _gradeValue = "F";
                    _displayColor = Color.White;
                }
                else if (_rank < 70)
                {
                    _gradeValue = "D";
                    _displayColor = Color.Teal;
                }
                else if (_rank < 80)
                {
                    _gradeValue = "C";
                    _displayColor = Color.Yellow;
                }
                else if (_rank < 90)
                {
                    _gradeValue = "B";
                    _displayColor = Color.Red;
                }
                else if (_rank < 100)
                {
                    _gradeValue = "A";
                    _displayColor = Color.LightGreen;
                }
                else if (_rank >= 100)
                {
                    _gradeValue = "A+";
                    _displayColor = Color.Green;
                }
                _displayValueSet = true;
            }

            //if time is limited display the statement
            if (counter.TotalSeconds >= 4)
            {
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfMotorLarge, "LEVEL COMPLETE!", new
                    Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width / 2, 125), Color.Red, Color.White, 2f, new Vector2(_sfMotorLarge.MeasureString("LEVEL COMPLETE!").X / 2, _sfExtraLarge.MeasureString("LEVEL COMPLETE!").Y / 2));
            }



            #region Score! Arrives

            // Result lines appear in steps keyed to counter: the score from four seconds, deaths
            // from five, and hearts, bonus and total from six.
            if (counter.TotalSeconds >= 4)
            {
                DisplayManager.SpriteBatch.DrawString(_sfLarge, "Level Score:", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("Level Score:").X - 20, 200), Color.White);
                DisplayManager.SpriteBatch.DrawString(_sfLarge, _displayLevelScore + "", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 75, 200), Color.White);
            }
            if (counter.TotalSeconds >= 5)
            {
                DisplayManager.SpriteBatch.DrawString(_sfLarge, "Deaths:", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("Deaths:").X - 20, 250), Color.White);
                DisplayManager.SpriteBatch.DrawString(_sfLarge, _displayDeathCount + "", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 75, 250), Color.White);
            }
            if (counter.TotalSeconds >= 6)
            {
                for (var i = 0; i < Math.Floor(LevelController.Player.Data.Health / 10); i++)
                {
                    DisplayManager.SpriteBatch.Draw(_heart, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + (20 * i) - 50, 300),
                        null, Color.White, 0, Vector2.Zero, 3, SpriteEffects.None, 0f);
                }
                DisplayManager.SpriteBatch.DrawString(_sfLarge, "Bonus:", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("Bonus:").X - 20, 340), Color.White);
                DisplayManager.SpriteBatch.DrawString(_sfLarge, _displayBonusCount + "", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 75, 340), Color.White);

                DisplayManager.SpriteBatch.DrawString(_sfLarge, "Total Score:", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("Total Score:").X - 20, 390), Color.White);
                DisplayManager.SpriteBatch.DrawString(_sfLarge, DisplayManager.OverallScore["hero"] + "", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 75, 390), Color.White);

                // Each call moves 100 into both the displayed score and OverallScore while
                // LevelScore is still above the display, so the count stops at the first multiple
                // of 100 not below LevelScore (2050 ends at 2100); a level score of zero or less
                // goes straight to ScoreAdded.
                if (DisplayManager.LevelScore > 0)
                {
                    if (DisplayManager.LevelScore > _displayLevelScore)
                    {
                        _displayLevelScore += 100;
                        DisplayManager.OverallScore["hero"] += 100;
                    }
                    else
                    {
                        ScoreAdded = true;
                    }
                }
                else
                {
                    ScoreAdded = true;
                }

                // _isSaving is set at the end of the first call, so this label appears only when
                // that first call already has counter at six seconds or more.
                if (!_isSaving)
                {
                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "saving...", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 240, Game1.Graphics.GraphicsDevice.Viewport.Height - 80),
                    Color.Black, Color.Gray, 1f, Vector2.Zero);
                }
            }

            //if the score has been added by the player, check the death mapping
            if (ScoreAdded)
            {
                // After the score stage, each call counts one more death and takes 100 from
                // OverallScore until the displayed count reaches DeathMapping; with no deaths it
                // moves straight on.
                if (DisplayManager.DeathMapping["hero"] > _displayDeathCount && DisplayManager.DeathMapping["hero"] != 0)
                {
                    _displayDeathCount++;
                    DisplayManager.OverallScore["hero"] -= 100;
                }
                else
                {
                    DeathRemoved = true;
                }
            }

            //if the death mapping has been reset, add the hero bonus counter
            if (DeathRemoved)
            {
                // Then the bonus climbs 25 per call up to 25 per full 10 health, so health 60
                // gives 150 after six calls.
                if (_displayBonusCount < (Math.Floor(LevelController.Player.Data.Health / 10) * 25))
                {
                    _displayBonusCount += 25;
                    DisplayManager.OverallScore["hero"] += 25;
                }
                else
                {
                    bonusAdded = true;
                }
            }

            // bonusAdded stays set, so the rating and grade keep drawing on every later call.
            if (bonusAdded)
            {
                //the rating only shows up when all of the scores have been transferred
                DisplayManager.SpriteBatch.DrawString(_sfLarge, "Rating:", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("Rating:").X - 20, 440), Color.White);
                DisplayManager.SpriteBatch.DrawString(_sfLarge, Math.Round(_rank, 0) + "%", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 50, 440), Color.White);

                // The grade is centred on its own width and grows 0.2 per call from 1, stopping at
                // about 3.2 once it first exceeds 3.
                Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLargeBold, _gradeValue, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f, 500),
                    Color.Black, _displayColor, _scale, new Vector2(_sfLarge.MeasureString(_gradeValue).X * 0.50f, 0));



                if (_scale <= 3)
                {
                    _scale += .2f;
                }

                // The continue prompt needs _isSaving, which the first call has already set.
                if (_isSaving)
                {
                    DisplayManager.SpriteBatch.Draw(_aButton, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 340, Game1.Graphics.GraphicsDevice.Viewport.Height - 80), null,
                        Color.White, 0, new Vector2(_aButton.Width * 0.50f, _aButton.Height * 0.50f), .50f, SpriteEffects.None, 0);

                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "CONTINUE", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 240, Game1.Graphics.GraphicsDevice.Viewport.Height - 80),
                        Color.Teal, Color.White, 1, _sfLarge.MeasureString("CONTINUE") * 0.50f);
                }
            }
            #endregion

            // The save runs on the first call only, using the grade and rounded percentage
            // computed earlier in that same call; HUDInit clearing _isSaving lets the next level
            // save again.
            if (!_isSaving)
            {
                //save data on the first time they complete a level
                OnSave(_gradeValue, (float)Math.Round(_rank, 0));
                _isSaving = true;
            }

            DisplayManager.SpriteBatch.End();
        }

        /// <summary>
        /// Survival end screen drawn in its own sprite batch from the caller's elapsed counter;
        /// scoreAdded is set through ref on the first call once the save is issued, and endDisplay
        /// once the high score line appears at 5.5 seconds.
        /// </summary>
        public void ShowSurvivalEnd(GameTime gameTime, TimeSpan counter, ref bool scoreAdded, ref bool endDisplay)
        {
            if (!disposed)
            {
                _isFlashing = false;

                //start the sprite batch
                DisplayManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null);

                // For the first three seconds a large icon grows 0.15 per call up to 30: the face
                // when the player's TempY is 1, the skull otherwise.
                if (counter.TotalSeconds < 3)
                {
                    if (_skullScale < 30)
                    {
                        _skullScale += 0.15f;
                    }

                    if (SurvivalLevelController.Player.TempY == 1)
                    {
                        DisplayManager.SpriteBatch.Draw(_faceLrg, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f),
                        null, Color.FromNonPremultiplied(255, 255, 255, 200), 0, new Vector2(_faceLrg.Width * 0.50f, _faceLrg.Height * 0.50f), _skullScale, SpriteEffects.None, 0);
                    }
                    else
                    {
                        DisplayManager.SpriteBatch.Draw(_skullLrg, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f),
                            null, Color.White, 0, new Vector2(_skullLrg.Width * 0.50f, _skullLrg.Height * 0.50f), _skullScale, SpriteEffects.None, 0);
                    }
                }

                // The music starts once after one second, and _isPlayingSound blocks repeats.
                if (counter.TotalMilliseconds > 1000 && !_isPlayingSound)
                {
                    _isPlayingSound = true;
                    DisplayManager.AudioSystem.PlayBackgroundSound("Audio\\fast-track");
                }

                if (counter.TotalSeconds >= 3) //start the animation after the initial intro period
                {
                    // Same fade-in as ShowEnd: fadeCounter climbs in 0.01 steps until it passes
                    // 0.5.
                    if (fadeCounter <= 0.5)
                    {
                        //count down the timer
                        mFadeDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds * 0.1f;

                        if (mFadeDelay <= 0)
                        {
                            mFadeDelay = .0015f;

                            fadeCounter += 0.01f;

                            if (fadeCounter > 1) //if counter goes over 1 set to zero
                            {
                                fadeCounter = 0;
                            }
                        }
                    }

                    // A full-viewport fill of _pixel tinted black lies under the rings and
                    // everything drawn after it in this call.
                    DisplayManager.SpriteBatch.Draw(_pixel, new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.Viewport.Width, Game1.Graphics.GraphicsDevice.Viewport.Height), Color.Black);

                    Vector2 screenHeight = new Vector2(0, Game1.Graphics.GraphicsDevice.Viewport.Height);

                    Color awesomeFadeColorSubtle = new Color(1 * fadeCounter, 1 * fadeCounter, 1 * fadeCounter, MathHelper.Clamp(fadeCounter, 0f, 1f));
                    Color awesomeFadeColorSubtle10 = new Color(0, 1 * fadeCounter, 0, MathHelper.Clamp(fadeCounter, 0f, 1f));

                    Vector2 origin = new Vector2(_ring.Width * 0.5f, _ring.Height * 0.5f);

                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate + 0.1f, origin, 1, SpriteEffects.None, 0f);
                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate + 0.05f, origin, 2, SpriteEffects.None, 0f);
                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate, origin, 3, SpriteEffects.None, 0f);
                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate - 0.1f, origin, 4, SpriteEffects.None, 0f);
                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate - 0.2f, origin, 5, SpriteEffects.None, 0f);
                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate - 0.4f, origin, 6, SpriteEffects.None, 0f);
                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle, _rotate - 0.6f, origin, 7, SpriteEffects.None, 0f);
                    DisplayManager.SpriteBatch.Draw(_ring, screenHeight, null, awesomeFadeColorSubtle10, _rotate - 0.8f, origin, 8, SpriteEffects.None, 0f);
                    _rotate += (float)gameTime.ElapsedGameTime.TotalSeconds * .1f;
                    _rotate %= 36;

                    // On the very first call these snapshots still hold HUDInit's zeros, as they
                    // are captured at the end of this method; after that a run that did not beat
                    // the old high score, a tie included, shows the spotlight and walk animation,
                    // and a better run shows the flare and trophy.
                    if (_tempSurvivalHighScore >= _tempSurvivalScore)
                    {
                        DisplayManager.SpriteBatch.Draw(_spotlight, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - 370, Game1.Graphics.GraphicsDevice.Viewport.Height - 430),
                            null, Color.White, 0, new Vector2(_spotlight.Width * 0.50f, _spotlight.Height * 0.50f), 2f, SpriteEffects.None, 0);

                        animationPlayer1.Draw(gameTime, DisplayManager.SpriteBatch, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - 370, Game1.Graphics.GraphicsDevice.Viewport.Height - 200),
                            SpriteEffects.None, 0, 3);
                    }
                    else
                    {
                        DisplayManager.SpriteBatch.Draw(_flare, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - 370, Game1.Graphics.GraphicsDevice.Viewport.Height - 430),
                            null, Color.White, 0, new Vector2(_flare.Width * 0.50f, _flare.Height * 0.50f), 2f, SpriteEffects.None, 0);

                        DisplayManager.SpriteBatch.Draw(_trophy, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - 370, Game1.Graphics.GraphicsDevice.Viewport.Height - 430),
                            null, Color.White, 0, new Vector2(_trophy.Width * 0.50f, _trophy.Height * 0.50f), 2f, SpriteEffects.None, 0);
                    }
                }

                //if time is limited display the statement
                if (counter.TotalSeconds >= 4)
                {
                    Util.DrawShadowText(DisplayManager.SpriteBatch, _sfMotorLarge, "STATUS", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 100, 125),
                        Color.Red, Color.White, 2f, new Vector2(_sfMotorLarge.MeasureString("LEVEL COMPLETE!").X * 0.50f, _sfExtraLarge.MeasureString("LEVEL COMPLETE!").Y * 0.50f));
                }

                #region Score! Arrives
                // Lines arrive at 4.5, 5 and 5.5 seconds; the finished line also needs TempY of 1,
                // and the high score line sets endDisplay.
                if (counter.TotalMilliseconds >= 4500)
                {
                    DisplayManager.SpriteBatch.DrawString(_sfLarge, "Current Score:", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("Current Score:").X, 200), Color.LightGreen);
                    DisplayManager.SpriteBatch.DrawString(_sfLarge, DisplayManager.CurrentSurvivalScore + "", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 140, 200), Color.LightGreen);
                }

                if (counter.TotalMilliseconds >= 5000 && SurvivalLevelController.Player.TempY == 1)
                {
                    DisplayManager.SpriteBatch.DrawString(_sfLarge, "You Finished!", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("Finish Bonus").X, 230), Color.Teal);
                }

                if (counter.TotalMilliseconds >= 5500)
                {
                    DisplayManager.SpriteBatch.DrawString(_sfLarge, "High Score:", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - _sfLarge.MeasureString("High Score:").X, 260), Color.Teal);
                    DisplayManager.SpriteBatch.DrawString(_sfLarge, DisplayManager.SurvivalScore + "", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 140, 260), Color.Teal);
                    endDisplay = true;
                }

                // Runs whenever the caller's endDisplay is true, so once the caller keeps it set
                // this block draws on every later call.
                if (endDisplay)
                {
                    if (_scale <= 3)
                    {
                        _scale += .2f;
                    }

                    // The buttons wait until SurvivalLevelController.FinishCounter reaches five
                    // seconds; the buy prompt appears only in trial mode.
                    if (SurvivalLevelController.FinishCounter >= TimeSpan.FromSeconds(5))
                    {
                        DisplayManager.SpriteBatch.Draw(_aButton, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f - 150, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f + 170), null,
                        Color.White, 0, new Vector2(_aButton.Width * 0.50f, _aButton.Height * 0.50f), 1f, SpriteEffects.None, 0);

                        Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "TRY AGAIN", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 50 - _sfLarge.MeasureString("TRY AGAIN").X * 0.50f, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f + 170),
                            Color.Teal, Color.White, 1, _sfLarge.MeasureString("TRY AGAIN") * 0.50f);

                        DisplayManager.SpriteBatch.Draw(_bButton, new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 200, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f + 170), null,
                        Color.White, 0, new Vector2(_bButton.Width * 0.50f, _bButton.Height * 0.50f), 1f, SpriteEffects.None, 0);

                        Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "EXIT", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 320 - _sfLarge.MeasureString("EXIT").X * 0.50f, Game1.Graphics.GraphicsDevice.Viewport.Height * 0.50f + 170),
                            Color.Teal, Color.White, 1, _sfLarge.MeasureString("EXIT") * 0.50f);

                        if (Guide.IsTrialMode)
                        {
                            DisplayManager.SpriteBatch.Draw(_xButton, new Rectangle(safeArea.Center.X + 60, safeArea.Bottom - 130, (_xButton.Width * 1f).ToInt(), (_xButton.Height * 1f).ToInt()), Color.White);
                            Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "BUY", new Vector2(safeArea.Center.X + 110 + _sfLarge.MeasureString("BUY").X * 0.5f, safeArea.Bottom - 115),
                                Color.Black, Color.White, 1f, Vector2.Zero);
                        }
                    }

                    // The fail or new-high-score choice uses the scores captured on the first
                    // frame, not the live ones. The else branch below overwrites SurvivalScore, so
                    // comparing live values would flip to "FAIL!!" on the next frame.
                    if (_tempSurvivalHighScore >= _tempSurvivalScore)
                    {
                        Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "FAIL!!", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 250 - _sfLarge.MeasureString("FAIL!!").X * 0.50f, 400), Color.Red, Color.White, _scale, _sfLarge.MeasureString("NEW HIGH SCORE!!") * 0.50f);
                    }
                    else
                    {
                        DisplayManager.SurvivalScore = DisplayManager.CurrentSurvivalScore;
                        
                        Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "NEW HIGH SCORE!!", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.Width * 0.50f + 230 - _sfLarge.MeasureString("NEW HIGH SCORE!!").X * 0.50f, 400), Color.Teal, Color.White, _scale, _sfLarge.MeasureString("NEW HIGH SCORE!!") * 0.50f);
                    }

                    // Shown only when the first call's save reported a beaten high score.
                    if (_isSaving && _isSavable)
                    {
                        Util.DrawShadowText(DisplayManager.SpriteBatch, _sfLarge, "New High Score Saved...", new Vector2(Game1.Graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 420, Game1.Graphics.GraphicsDevice.Viewport.Height - 80),
                            Color.Black, Color.Gray, 1f, Vector2.Zero);
                    }
                }
                #endregion

                // First call only: snapshot both scores, save, and report back through scoreAdded;
                // HUDInit clears _isSaving for the next run.
                if (!_isSaving)
                {

                    _tempSurvivalScore = DisplayManager.CurrentSurvivalScore;
                    _tempSurvivalHighScore = DisplayManager.SurvivalScore;
                    _isSavable = OnSurvivalSave();
                    scoreAdded = true;
                    _isSaving = true;
                }

                DisplayManager.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Handles saving the user data.
        /// </summary>
        public bool OnSurvivalSave()
        {
            // Copied to locals because a lambda inside a struct method cannot read the struct's
            // own fields; the callback writes whichever score is larger, formatted with
            // Settings.Culture.
            decimal currentScore = _tempSurvivalScore;
            decimal oldHighScore = _tempSurvivalHighScore;
            
            //data container for Survival data
            Settings.SaveDevice.SaveAsync(Settings.containerName, Settings.fileName_survivaldata, stream =>
            {
                // The file is opened and rewritten on every call, with the better of the two scores.
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    //save the level statistics.

                    writer.WriteLine(Math.Max(currentScore, oldHighScore).ToString(Settings.Culture.NumberFormat));
                }
            });

            // IsSaved is set straight after SaveAsync is called, without checking any outcome
            // here.
            Settings.IsSaved = true;
            // Strictly greater, so a score equal to the old high score returns false.
            return currentScore > oldHighScore;
        }

        /// <summary>
        /// Function that shows all of the available mission text to the player.
        /// </summary>
        public void DisplayMission(MissionData missionData, GameTime gameTime)
        {
            //This is the area where we build the rectangle that stores our mission data.
            DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Rectangle(safeArea.Left + 150, safeArea.Top + 90, safeArea.Width - 340, 230), new Color(0,0,0,255));
            // A white panel inset 10 pixels into a black one, 340 pixels narrower than the safe
            // area, drawn into the batch Display has open.
            DisplayManager.SpriteBatch.Draw(_singlePixelTexture, new Rectangle(safeArea.Left + 160, safeArea.Top + 100, safeArea.Width - 360, 190), new Color(255,255,255,255));

            //Draw in the text held inside of Mission Data and allow the player to scroll through it.
            int loopCounter = 0;
            for (var i = LevelController.Player.MissionDataItems.DisplayPosition; i < LevelController.Player.MissionDataItems.DisplayPosition + 4; i++)
            {
                if (i < LevelController.Player.MissionDataItems.DisplayText.Count() && !String.IsNullOrEmpty(missionData.DisplayText[i]))
                {
                    DisplayManager.SpriteBatch.DrawString(i % 4 == 0 ? _sfLarge : _sfItalicBold, missionData.DisplayText[i],
                        new Vector2(safeArea.Left + 185, safeArea.Top + 110 + (loopCounter * 35)), Color.Black);
                }
                loopCounter++;
            }

            #region Compass
            // From display position 8 on, a small compass is drawn above the player using the last
            // KeyAngle from ShowKeyFinder, the player is put in the receive state on every call,
            // and the receive sound plays once.
            if (LevelController.Player.MissionDataItems.DisplayPosition >= 8)
            {
                // Projecting the origin through a translation to the player's position gives the
                // player's screen point for the current camera.
                Vector3 heroLoc = Game1.Graphics.GraphicsDevice.Viewport.Project(Vector3.Zero, LevelController.Camera3d.ProjectionMatrix, LevelController.Camera3d.ViewMatrix, Matrix.CreateTranslation(LevelController.Player.Position));
                DisplayManager.SpriteBatch.Draw(_compassBack, new Vector2(heroLoc.X - 5, heroLoc.Y - 30), null, Color.White, 0,
                    new Vector2(_compassBack.Width * 0.5f, _compassBack.Height * 0.5f), 0.3f, SpriteEffects.None, 0);

                DisplayManager.SpriteBatch.Draw(_compassFront, new Vector2(heroLoc.X - 5, heroLoc.Y - 30), null, Color.White, KeyAngle,
                    new Vector2(_compassFront.Width * 0.5f, _compassFront.Height * 0.5f), 0.3f, SpriteEffects.None, 0);

                LevelController.Player.SetState(AniState.Recieve);
                if (!isPlayingRecieveSound)
                {
                    isPlayingRecieveSound = true;
                    DisplayManager.AudioSystem.PlaySound("recieve");
                }
            }
            #endregion
            #region Continue Arrows.
            // The continue prompt shows while MissionLoc is below the number of mission lines.
            if (LevelController.Player.MissionLoc < LevelController.Player.MissionDataItems.DisplayText.Count())
            {
                DisplayManager.SpriteBatch.Draw(_aButton, new Vector2(safeArea.Right - 225, safeArea.Top + 295), null,
                Color.White, 0, new Vector2(_aButton.Width * 0.50f, _aButton.Height * 0.50f), 0.4f, SpriteEffects.None, 0);
                DisplayManager.SpriteBatch.DrawString(_sf, "CONTINUE", new Vector2(safeArea.Right - 270 - _sfLarge.MeasureString("CONTINUE").X * 0.50f, safeArea.Top + 290), Color.Teal);
            }
            #endregion
        }
        #endregion

        #region Saving
        /// <summary>
        /// Writes level results as lines of date, level, rating, percentage and score joined by
        /// '|', merging the new record with every other level already in the file so earlier levels
        /// are kept.
        /// </summary>
        public void OnSave(String rating, float score)
        {
            try
            {
                //data container for hero
                if (!Guide.IsTrialMode || (Guide.IsTrialMode && LevelController.Level < 3))
                {
                    // Reached in the full game, or in trial mode below level 3; IsSaved is still
                    // set at the end when this is skipped.
                    List<LevelSelectData> data = new List<LevelSelectData>();
                    data.Add(new LevelSelectData() { scoreDate = DateTime.Now, isCompleted = true, levelScore = _tempLevelScore, scorePercent = score, levelNumber = LevelController.Level, rating = rating });
                    // Copied to a local so the load callback can use it, since a lambda in a
                    // struct method cannot reach the struct's fields.
                    decimal newLevelScore = _tempLevelScore;

                    // Without a ready save device nothing is read or written.
                    if (Settings.SaveDevice != null && Settings.SaveDevice.IsReady)
                    {
                        //merge the statistics of the other levels already saved
                        if (Settings.SaveDevice.FileExists(Settings.containerName, Settings.fileName_leveldata))
                        {
                            Settings.SaveDevice.Load(Settings.containerName, Settings.fileName_leveldata, stream =>
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    while (!reader.EndOfStream)
                                    {
                                        // Fields are read as date, level, rating, percentage and
                                        // score; blank lines are skipped because their first part
                                        // is empty.
                                        string[] parts = reader.ReadLine().Split('|');

                                        if (parts.Count() > 0 && !String.IsNullOrEmpty(parts[0]))
                                        {
                                            int level = int.Parse(parts[1]);
                                            string savedRating = parts[2];
                                            float savedPercent = float.Parse(parts[3], Settings.Culture.NumberFormat);
                                            int savedScore = int.Parse(parts[4], Settings.Culture.NumberFormat);
                                            // A saved line for the current level is overwritten
                                            // with this result and the current time, even when the
                                            // saved score was higher; a line for any other level
                                            // is carried over as saved.
                                            LevelSelectData existing = data.FirstOrDefault(x => x.levelNumber == level);
                                            DateTime savedDate = DateTime.Parse(parts[0], Settings.Culture.DateTimeFormat);

                                            if (existing != null)
                                            {
                                                existing.isCompleted = true;
                                                existing.rating = rating;
                                                existing.scorePercent = score;
                                                existing.levelScore = newLevelScore;
                                                existing.scoreDate = DateTime.Now;
                                            }
                                            else
                                            {
                                                data.Add(new LevelSelectData() { scoreDate = savedDate, isCompleted = true, levelScore = savedScore, scorePercent = savedPercent, levelNumber = level, rating = savedRating });
                                            }
                                        }
                                    }
                                }
                            });
                        }

                        // The whole list is rewritten, the current level first and then the other
                        // levels in file order.
                        Settings.SaveDevice.SaveAsync(Settings.containerName, Settings.fileName_leveldata, stream =>
                        {
                            // The date format string begins with a space, which is written into
                            // each line before the month.
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                //save the level statistics.
                                data.ForEach(d => writer.WriteLine(String.Format("{0: MM-dd-yyyy HH:mm:ss}", d.scoreDate) + "|" + d.levelNumber + "|" + d.rating + "|" + d.scorePercent.ToString(Settings.Culture.NumberFormat)
                                    + "|" + d.levelScore.ToString(Settings.Culture.NumberFormat)));
                            }
                        });
                    }
                }
            }catch (Exception) { }
            // Set whether or not anything was written, including when an exception was swallowed
            // above.
            Settings.IsSaved = true;
        }

        #endregion

        #region QueueFlash
        /// <summary>
        /// Starts a white full-screen flash unless one is already running; Flash then fades it over
        /// its next calls.
        /// </summary>
        public void QueueFlash()
        {
            if (!_isFlashing)
            {
                _isFlashing = true;
                flashCounter = 1;
                mFlashDelay = .0015f;
            }
        }
        #endregion

        #region Flash

        /// <summary>
        /// Draws and fades the white flash; it only draws, so the caller must have a sprite batch
        /// open.
        /// </summary>
        public void Flash(GameTime gameTime)
        {
            if (_isFlashing)
            {
                if (flashCounter > 0)
                {
                    // The delay is not reset, so once it runs out every later call drops the
                    // counter by 0.25; at 60 frames a second the first call already empties it,
                    // giving alphas of 0.75, 0.5, 0.25 and 0, and a fifth call clears _isFlashing.
                    mFlashDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds * 10;
                    if (mFlashDelay <= 0)
                    {
                        flashCounter -= 0.25f;
                    }
                    DisplayManager.SpriteBatch.Draw(_flashIn, new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.Viewport.Width, Game1.Graphics.GraphicsDevice.Viewport.Height), null, new Color(1 * (flashCounter / 1f), 1 * (flashCounter / 1f), 1 * (flashCounter / 1f), MathHelper.Clamp(flashCounter, 0f, 1f)));
                }
                else
                {
                    _isFlashing = false;
                }
            }
        }

        #endregion

        #region HurtFlash
        /// <summary>
        /// Starts the red hurt flash at full strength with a three-second timer; isLevelController
        /// picks which player's QueueFlash HurtFlash clears when it ends.
        /// </summary>
        public void QueueHurtFlash(bool isLevelController)
        {
            _isHurtFlashing = true;
            hurtFlashCounter = 1;
            mHurtFlashTimer = TimeSpan.FromSeconds(3);
            _isLevelController = isLevelController;
        }

        /// <summary>
        /// Display calls this while the timer is positive. The red overlay loses 0.05 alpha per
        /// call while the timer lasts, fading in about 20 calls; after that the else branch clears
        /// _isHurtFlashing and the player's QueueFlash, and since it leaves the timer as it is,
        /// Display keeps calling here until QueueHurtFlash starts a new flash.
        /// </summary>
        public void HurtFlash(GameTime gameTime)
        {
            if (hurtFlashCounter > 0)
            {
                mHurtFlashTimer -= gameTime.ElapsedGameTime;
                if (mHurtFlashTimer.Ticks > 0)
                {
                    hurtFlashCounter -= 0.05f;
                }

                DisplayManager.SpriteBatch.Draw(_flashIn, new Rectangle(0, 0, Game1.Graphics.GraphicsDevice.Viewport.Width, Game1.Graphics.GraphicsDevice.Viewport.Height), null, new Color(1, 0, 0, MathHelper.Clamp(hurtFlashCounter, 0f, 1f)));
            }
            else
            {
                _isHurtFlashing = false;
                if (_isLevelController)
                {
                    LevelController.Player.QueueFlash = false;
                }
                else
                {
                    SurvivalLevelController.Player.QueueFlash = false;
                }
            }
        }
        #endregion
    }
}
