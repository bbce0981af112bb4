/*
 * Draws one frame of an object's sprite sheet into a new off-screen texture of exactly that
 * frame's size. The frame size comes from ObjectTextureData.Dimensions, and the sheet row and
 * starting column come from its TextureInfo entry for the given state. Each call allocates a new
 * RenderTarget2D, which is returned and not disposed here.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem.RenderTargetAnimation
{
    public class RenderTargetAnimation
    {
        public Texture2D RenderAnimation(string title, AniState state, int frameNumber, SpriteEffects flipState, Color color, ObjectTextureData objectTextureData)
        {
            RenderTarget2D runAnimationRT = null;

            try
            {
                int frameWidth = Misc.Extension.ToInt(objectTextureData.Dimensions.X);
                int frameHeight = Misc.Extension.ToInt(objectTextureData.Dimensions.Y);

                // These are one hundredth of the frame size and are used only for the origin: a
                // 64-pixel frame gives an origin of (0.32, 0.32), so the frame lands almost at the
                // target's top-left corner.
                float width = objectTextureData.Dimensions.X * 0.01f;
                float height = objectTextureData.Dimensions.Y * 0.01f;

                int row = objectTextureData.TextureInfo[state][0];
                int column = objectTextureData.TextureInfo[state][2]; 
                
                // Only the width is tested: a power-of-two width selects wrapping anisotropic
                // sampling, and any other width selects linear clamping.
                bool is_power_of_two = Settings.IsPowerOfTwo((ulong)frameWidth);

                Rectangle sourceRectangle;

                // Columns start at the state's column offset: with offset 4, frame 2 and 64-pixel
                // frames, x is (4 + 2) * 64 = 384. An offset of 0 reduces to the same formula.
                if (column == 0)
                {
                    sourceRectangle =
                           new Rectangle(frameNumber * frameWidth, row * frameHeight,
                                         frameWidth, frameHeight);
                }
                else
                {
                    sourceRectangle =
                           new Rectangle((column + frameNumber) * frameWidth, row * frameHeight,
                                         frameWidth, frameHeight);
                }

                runAnimationRT = new RenderTarget2D(Game1.Graphics.GraphicsDevice, frameWidth, frameHeight, false, SurfaceFormat.Color, DepthFormat.None);

                Vector2 origin = new Vector2(width * 0.5f, height * 0.5f); 

                Game1.Graphics.GraphicsDevice.SetRenderTarget(runAnimationRT);

                // The transparent clear keeps pixels that the frame doesn't cover see-through in
                // the result.
                Game1.Graphics.GraphicsDevice.Clear(Color.Transparent);

                DisplayManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                                    is_power_of_two ? SamplerState.AnisotropicWrap : SamplerState.LinearClamp,
                                    DepthStencilState.DepthRead, RasterizerState.CullCounterClockwise);
                try
                {
                    DisplayManager.SpriteBatch.Draw(DisplayManager.TextureItems[objectTextureData.Texture], Vector2.Zero, sourceRectangle,
                                     color, 0.0f, origin, 1f, flipState, 0.0f);
                }catch(Exception ex){ }
                

                DisplayManager.SpriteBatch.End();
            }catch(Exception ex){ }
            finally
            {
                // Restores the back buffer as the target, also after a failure; skipping this
                // leaves later drawing going into the returned texture.
                Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
            }

            // This is null if anything failed before the target was created, and otherwise the
            // target, whether or not the draw succeeded.
            return runAnimationRT;
        }
    }
}
