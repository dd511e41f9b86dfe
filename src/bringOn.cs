/*
 * Slides a status texture across the screen horizontally. Start puts it at x 1200 with a given
 * speed. Update moves it each frame, eases it with a damped spring until it sits centred, and
 * holds it there. End parks it until the game clock passes a given time, after which it scrolls
 * off with growing leftward speed and is marked Done.
 */
#region using statements

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace rock_a_block {
public class champ {
	public
	string name;
	public
	int score;
	public
	int total;
	public
	Player player;

	public champ(string aname) {
		name = aname;
		score = 0;
		total = 0;
		player = null;
	}
}

public class bringOn {
	public
	float statusX = -1200;
	public
	float statusDX;
	public
	bringOnMode statusMode = bringOnMode.Done;

	public
	bringOnMode nextMode;
	public
	double whenNext;

	public
	void Start (float dx) {
		statusX = 1200;
		statusDX = dx;
		statusMode = bringOnMode.ScrollIn;
	}

	public
	void End (double when) {
		statusMode = bringOnMode.Limbo;
		nextMode = bringOnMode.ScrollOff;
		whenNext = when;
	}

	public
	void Update(GameTime gameTime, Texture2D tex) {
		// A queued mode takes effect once the game clock passes whenNext.
		if (nextMode > 0 && whenNext < PlatformerGame.TotalMilliseconds) {
			statusMode = nextMode;
			nextMode = bringOnMode.StandBy;
		}
		Vector2 Center = new Vector2(
			PlatformerGame.sizeX/2,
			PlatformerGame.sizeY/2
		);
		// A scroll-off finishes once x is left of -1300, and the method returns before moving it.
		if (statusMode == bringOnMode.ScrollOff && statusX < -1300) {
			statusMode = bringOnMode.Done;
			return;
		}
		if (
			statusMode == bringOnMode.ScrollIn ||
			statusMode == bringOnMode.Accelerate ||
			statusMode == bringOnMode.ScrollOff
		) {
			statusX += statusDX;
		}
		if (
			statusX < Center.X - tex.Width*0.5f &&
			statusMode == bringOnMode.ScrollIn
		) {
			statusMode = bringOnMode.Accelerate;
		}
		if (statusMode == bringOnMode.Accelerate) {
			// This is a spring toward the centred position: an offset of 40 px adds -2 to the
			// speed, then damping keeps 90%.
			statusDX += -(statusX - (Center.X - tex.Width*0.5f))/20;
			statusDX *= 0.9f;
			// It snaps when within 1 px and slower than 1 px per frame.
			if (
				Math.Abs(statusX - (Center.X - tex.Width*0.5f)) < 1 &&
				Math.Abs(statusDX) < 1
			) {
				statusX = Center.X - tex.Width*0.5f;
				statusMode = bringOnMode.Wait;
			}
		}
		if (statusMode == bringOnMode.ScrollOff) {
			// Subtracting 1 per frame makes the exit speed up leftward.
			statusDX--;
		}
	}
}
}
