// Stand-in for XNA's video playback (Video, VideoPlayer), which MonoGame DesktopGL does not
// implement: its VideoPlayer and Video constructors throw. A video here is its length and size,
// and playing it shows a blank (black) frame until that length has passed. Declared in the game's
// own assembly, these types take the place of MonoGame's for the game's code.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class Video
    {
        public string FileName { get; internal set; }
        public TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public float FramesPerSecond { get; internal set; }
        internal GraphicsDevice GraphicsDevice { get; set; }
    }

    /// <summary>
    /// Reads a video .xnb: file name, duration (ms), width, height, frames per second and
    /// soundtrack type, each written as an object.
    /// </summary>
    public class BlankVideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.FileName = input.ReadObject<string>();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadObject<int>());
            video.Width = input.ReadObject<int>();
            video.Height = input.ReadObject<int>();
            video.FramesPerSecond = input.ReadObject<float>();
            input.ReadObject<int>();
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            video.GraphicsDevice = graphics.GraphicsDevice;
            return video;
        }
    }

    public class VideoPlayer
    {
        private readonly Stopwatch clock = new Stopwatch();
        private Video video;
        private Texture2D frame;

        public bool IsLooped { get; set; }

        public MediaState State
        {
            get
            {
                if (video != null && clock.IsRunning && clock.Elapsed >= video.Duration)
                {
                    if (IsLooped)
                        clock.Restart();
                    else
                        clock.Reset();
                }
                return clock.IsRunning ? MediaState.Playing : MediaState.Stopped;
            }
        }

        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
        }

        public void Stop()
        {
            clock.Reset();
        }

        /// <summary>
        /// The current frame: a black picture of the video's size.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (frame == null)
            {
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
                Color[] black = new Color[video.Width * video.Height];
                Array.Fill(black, Color.Black);
                frame.SetData(black);
            }
            return frame;
        }
    }
}
