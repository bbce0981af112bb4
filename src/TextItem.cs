/*
 * Shows a short-lived text label at a world position that rises, grows and fades over one second
 * and then marks itself finally dead. Setup first registers a text-effect entry in
 * DisplayManager.Models under the label text when none exists, so the type lookup that follows
 * always finds one. It then calls Initialize, which loads the font. Each Update advances a
 * one-second timer whose fraction, lerp, drives the rise in ApplyMovement and the scale and fade
 * in DrawQuad.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MysticMayhem.Misc;

namespace MysticMayhem
{
    public class TextItem : MysticMayhem.Objects.AGameObject
    {
        SpriteFont _sf;
        TimeSpan textTime;
        Vector3 screenSpace;
        Vector2 _textPosition;

        public void SetTextItem(Vector3 position, int id, string displayName, float tempX, float tempY, float speed)
        {
            data = new InternalData();
            data.InitializeData();
            // The label text doubles as the model key, so labels with the same text share one
            // registered entry.
            if (!MysticMayhem.DisplayManager.Models.ContainsKey(displayName))
            {
                MysticMayhem.ModelSettings modelSetting = new MysticMayhem.ModelSettings();
                modelSetting.DisplayName = displayName;
                modelSetting.Is3D = true;
                modelSetting.IsVisible = true;
                modelSetting.MapId = displayName;
                modelSetting.Type = MysticMayhem.ObjectType.TextEffect;
                MysticMayhem.DisplayManager.Models.Add(displayName, modelSetting);
            }


            data.Title = displayName;
            textTime = TimeSpan.Zero;
            data.Type = MysticMayhem.DisplayManager.Models[data.Title].Type;
            data.IsVisible = true;
            // StartPosition keeps the spawn point that ApplyMovement interpolates from.
            data.Position = data.StartPosition = position;
            data.ID = id;
            
            Initialize();
            
            data.TempX = tempX;
            data.TempY = tempY;
            data.Speed = speed;
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();
            if (!MysticMayhem.DisplayManager.Models.ContainsKey(displayName))
            {
                MysticMayhem.ModelSettings modelSetting = new MysticMayhem.ModelSettings();
                modelSetting.DisplayName = displayName;
                modelSetting.Is3D = true;
                modelSetting.IsVisible = true;
                modelSetting.MapId = displayName;
                modelSetting.Type = MysticMayhem.ObjectType.TextEffect;
                MysticMayhem.DisplayManager.Models.Add(displayName, modelSetting);
            }


            data.Title = displayName;
            textTime = TimeSpan.Zero;
            data.Type = MysticMayhem.DisplayManager.Models[data.Title].Type;
            data.IsVisible = true;
            data.Position = data.StartPosition = position;
            data.ID = id;
            Initialize();
        }

        public override void Initialize()
        {
            m_bUpdateMatrices = true;
            
            // A 10-unit square cell at ten times the map location, so a location of (3, 4) gives X
            // 30 and Y 40.
            _rect = new Rectangle(1, 1, 1, 1);
            _rect.X = MapLocation.X.ToInt() * 10;
            _rect.Y = MapLocation.Y.ToInt() * 10;
            _rect.Width = 10;
            _rect.Height = 10;

            _modelBounds = new BoundingBox();

            data.IsDead = false;
            data.QueueReset = false;
            _sf = DisplayManager.Content.Load<SpriteFont>(@"Fonts\MiramonteBold");
        }

        public override void SetState(AniState aniState) { }

        public void SetTextItem(string[] inputData)
        {
            data.InitializeData();
        }

        public override void ApplyMovement(GameTime gameTime)
        {
            textTime += gameTime.ElapsedGameTime;
            // lerp is the elapsed fraction of one second: after 0.5 s it is 0.5 and the label sits
            // half a unit above its start. It is computed before the timer resets, so on the last
            // frame it can slightly exceed 1, for example 1.016 after 1016 ms.
            lerp = (float)textTime.Ticks / (float)TimeSpan.FromSeconds(1.0d).Ticks;
            if (textTime >= TimeSpan.FromSeconds(1.0d))
            {
                textTime = TimeSpan.Zero;
                IsFinallyDead = true;              
            }
            
            data.Position.Y = MathHelper.Lerp(data.StartPosition.Y, data.StartPosition.Y + 1.0f, lerp);
        }

        int colorLerp;
        public void DrawQuad(GameTime gameTime, Camera camera)
        {
            try
            {
                // Translating the origin by data.Position and projecting it with the camera
                // matrices gives the label's point on screen in pixels.
                screenSpace = Game1.Graphics.GraphicsDevice.Viewport.Project(Vector3.Zero, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.CreateTranslation(data.Position));
                _textPosition.X = screenSpace.X;
                _textPosition.Y = screenSpace.Y;
                DisplayManager.SpriteBatch.Begin();
                try
                {
                    // Colour and alpha fall only to about 65 percent: at lerp 1, colorLerp is 255
                    // minus 0.35 times 255, truncated to 165. The origin is the text's centre, so
                    // the label grows from 1x to 2x scale around its projected point.
                    colorLerp = (int)MathHelper.Lerp(255f, 0, lerp * 0.35f);
                    DisplayManager.SpriteBatch.DrawString(_sf, data.Title, _textPosition, Color.FromNonPremultiplied(colorLerp, colorLerp, colorLerp, colorLerp),
                        0, new Vector2((_sf.MeasureString(data.Title).X) * 0.5f, (_sf.MeasureString(data.Title).Y) * 0.5f), MathHelper.Lerp(1.0f, 2.0f, lerp), SpriteEffects.None, 0f);
                }
                finally
                {
                    // The batch is closed even when the label fails to draw, so later batches
                    // can begin.
                    DisplayManager.SpriteBatch.End();
                }
                // SpriteBatch.Begin switches depth testing off, so it is turned back on for the 3D
                // drawing that follows.
                Game1.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Camera and withinPosition are unused, and each update only advances the timer and the
        /// rise.
        /// </summary>
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            ApplyMovement(gameTime);
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
            DrawQuad(gameTime, camera);
        }
    }
}
