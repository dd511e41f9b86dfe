#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace rock_a_block
{
    /// <summary>
    /// Defines the playback properties of any animated sprite or tile in the game
    /// </summary>
    class Animation
    {
        #region Properties

        // Width in pixels of a single frame of animation
        int frameWidth;
        /// <summary>
        /// A stored width of 0 means square frames, so the frame width falls back to the texture
        /// height.
        /// </summary>
        public int FrameWidth
        {
            get
            {
                if (frameWidth == 0)
                {
                    return Texture.Height;
                }
                return frameWidth;
            }
        }

        // Height in pixels of a single frame animation
        public int FrameHeight
        {
            get { return Texture.Height; }
        }


        // Number of frames in the animation
        public int FrameCount
        {
            // Integer division drops any leftover columns. For example, a 256x32 strip with width
            // 0 gives frames 32 wide and a count of 8.
            get { return Texture.Width / FrameWidth; }
        }


        // Texture which contains all frames for the animation
        Texture2D texture;
        public Texture2D Texture
        {
            get { return texture; }
        }

        // Amount of time between frames
        float frameTime;
        public float FrameTime
        {
            get { return frameTime; }
        }


        // Indicates if the animated sprite repeats when the animation stops
        bool isLooping;
        public bool IsLooping
        {
            get { return isLooping; }
        }

        #endregion

        /// <summary>
        /// This constructor creates a new animation using the source texture provided.
        /// </summary>
        /// <param name="texture">The animation source texture</param>
        /// <param name="frameTime">Amount of time between animation frames</param>
        /// <param name="isLooping">Sets if the animation repeats when it reaches the last frame</param>
        public Animation(Texture2D texture, float frameTime, bool isLooping, int frameWidth)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            // Pass 0 here for square frames whose width equals the texture height.
            this.frameWidth = frameWidth;
        }
    }

}
