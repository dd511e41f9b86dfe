// Stand-in for XNA's Video and VideoPlayer (Microsoft.Xna.Framework.Media), which MonoGame's
// DesktopGL build leaves unimplemented. A placeholder video has a size and a length only; playing
// it shows a blank frame for that length. VideoReader reads the placeholder .xnb files.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class Video
    {
        public int Width;
        public int Height;
        public TimeSpan Duration;
        internal GraphicsDevice device;
    }

    /// <summary>
    /// Reads a placeholder video: its width, its height and its length in milliseconds.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            video.device = service.GraphicsDevice;
            return video;
        }
    }

    public class VideoPlayer
    {
        Video video;
        Texture2D frame;
        Stopwatch clock = new Stopwatch();
        bool stopped = true;

        public void Play(Video avideo)
        {
            video = avideo;
            frame = null;
            stopped = false;
            clock.Restart();
        }

        public void Stop()
        {
            stopped = true;
        }

        public MediaState State
        {
            get
            {
                if (!stopped && clock.Elapsed >= video.Duration)
                    stopped = true;
                return stopped ? MediaState.Stopped : MediaState.Playing;
            }
        }

        /// <summary>
        /// The current frame: blank (black) at the video's size.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (frame == null)
            {
                frame = new Texture2D(video.device, video.Width, video.Height);
                Color[] black = new Color[video.Width * video.Height];
                for (int i = 0; i < black.Length; i++)
                    black[i] = Color.Black;
                frame.SetData(black);
            }
            return frame;
        }
    }
}
