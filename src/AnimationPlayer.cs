using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;



namespace rock_a_block
{
	/// <summary>
	/// Controls playback of an Animation.
	/// </summary>
	struct AnimationPlayer
	{
		// The animation that currently playing.
		Animation animation;

		// Gets the index of the current frame in the animation.
		int frameIndex;

		// The amount of time in seconds that the current frame has been show for.
		float time;

		/// <summary>
		/// Gets the animation which is currently playing.
		/// </summary>
		public Animation Animation
		{
			get { return animation; }
		}

		/// <summary>
		/// Gets the index of the current frame in the animation.
		/// </summary>
		public int FrameIndex
		{
			get { return frameIndex; }
		}

		/// <summary>
		/// Gets the texture origin at the bottom center of each frame.
		/// </summary>
		public Vector2 Origin
		{
			get { return new Vector2(Animation.FrameWidth / 2.0f, Animation.FrameHeight); }
		}

		/// <summary>
		/// Begins or continues playback of an animation.
		/// </summary>
		public void PlayAnimation(Animation animation)
		{
			// If this animation is already running, do not restart it.
			if (Animation == animation)
				return;

			// Start the new animation.
			this.animation = animation;
			// A different animation restarts at frame 0. Passing the same one each frame keeps its
			// progress.
			this.frameIndex = 0;
			this.time = 0.0f;
		}

		/// <summary>
		/// Advances the time position and draws the current frame of the animation.
		/// </summary>
		public void Draw(GameTime gameTime, SpriteBatch spriteBatch,
						 Vector2 position, SpriteEffects spriteEffects)
		{
			// PlayAnimation must be called before the first Draw.
			if (Animation == null)
				throw new NotSupportedException("No animation is currently playing.");

			// Process passing time.
			time += (float)gameTime.ElapsedGameTime.TotalSeconds;
			// A loop rather than a single step, so a long frame time can skip several frames.
			// Strict > keeps a frame until its FrameTime is exceeded.
			while (time > Animation.FrameTime)
			{
				time -= Animation.FrameTime;

				// Advance the frame index; looping or clamping as appropriate.
				if (Animation.IsLooping)
				{
					// With FrameCount 4, frame 3 wraps to 0.
					frameIndex = (frameIndex + 1) % Animation.FrameCount;
				}
				else
				{
					// A non-looping animation holds on its last frame.
					frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
				}
			}

			// Calculate the source rectangle of the current frame.
			Rectangle source = new Rectangle(FrameIndex * Animation.FrameWidth, 0, Animation.FrameWidth, Animation.Texture.Height);

			// Frames sit side by side in one strip, full texture height. The bottom-centre origin
			// makes position the point under the sprite's feet.
			spriteBatch.Draw(Animation.Texture, position, source,
			                 Color.White, 0.0f, Origin, 1.0f, spriteEffects, 0.0f);
		}
	}
}
