/*
 * Plays sprite-sheet animations where each animation is one row of equal-sized frames. Animation
 * holds the sheet data. AnimationPlayer keeps the current frame and accumulated time, advances
 * them by elapsed game time in Draw, and draws that frame's source rectangle. PlayAnimation must
 * be called before Draw shows anything.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem
{
    class Animation
    {
        Texture2D texture;
        float frameTime;
        bool isLooping;
        int frameCount;
        int frameWidth;
        int frameHeight;
        /// <summary>
        /// This is a row index in the sheet, not a pixel offset, because Draw multiplies it by
        /// FrameHeight.
        /// </summary>
        int yPosition;

        public Texture2D Texture
        {
            get { return texture; }
        }

        public float FrameTime
        {
            get { return frameTime; }
        }

        public bool IsLooping
        {
            get { return isLooping; }
        }

        public int FrameCount
        {
            get { return frameCount; }
        }

        public int FrameWidth
        {
            get { return frameWidth; }
        }

        public int FrameHeight
        {
            get { return frameHeight; }
        }

        public int YPosition
        {
            get { return yPosition; }
        }

        public Animation(Texture2D texture, float frameTime, bool isLooping, int frameWidth, int frameHeight, int yPosition, int frameCount)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            this.frameWidth = frameWidth;
            this.frameHeight = frameHeight;
            this.yPosition = yPosition;
            this.frameCount = frameCount;
        }
    }

    /// <summary>
    /// Because this is a struct, it must be stored in a field or variable, since calling Draw on a
    /// copy advances only the copy.
    /// </summary>
    struct AnimationPlayer
    {
        Animation animation;
        int frameIndex;
        float time;

        public Animation Animation
        {
            get { return animation; }
        }

        public int FrameIndex
        {
            get { return frameIndex; }
        }

        public Vector2 Origin
        {
            // This is the middle of the frame's bottom edge, so the position passed to Draw marks
            // that point of the sprite.
            get {return new Vector2(Animation.FrameWidth / 2f, Animation.FrameHeight); }
        }

        public void PlayAnimation(Animation animation)
        {
            // Calling this again with the current animation keeps its frame and time instead of
            // restarting at frame 0.
            if (Animation == animation)
                return;

            this.animation = animation;
            this.frameIndex = 0;
            this.time = 0.0f;
        }

        public void Draw(GameTime gameTime, SpriteBatch sb, Vector2 position, SpriteEffects spriteEffects, float rotaton, float scale)
        {
            try
            {
                if (Animation == null)
                    throw new NotSupportedException("No animation is currently playing.");

                time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // One update can cross several frames: with FrameTime 0.1 and 0.25 s accumulated,
                // two frames pass and 0.05 s remains. A looping animation wraps to frame 0, and
                // any other stays on its last frame.
                while (time > Animation.FrameTime)
                {
                    time -= Animation.FrameTime;

                    if (Animation.IsLooping)
                        frameIndex = (frameIndex + 1) % Animation.FrameCount;
                    else
                        frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }

                // For example, frame 3 of row 2 with 32x48 frames reads the 32x48 rectangle at
                // (96, 96).
                Rectangle source = new Rectangle(FrameIndex * Animation.FrameWidth, Animation.YPosition * Animation.FrameHeight, Animation.FrameWidth, Animation.FrameHeight);

                sb.Draw(Animation.Texture, position, source, Color.White, 0.0f, Origin, scale, spriteEffects, 0.0f);
            } catch(Exception ex){ }   
        }
    }
}
