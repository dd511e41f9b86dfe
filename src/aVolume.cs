using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace rock_a_block
{
    public class aVolume
    {
        public float vol;
        float fadeDelta;
        float holdMaxFor = -1;
        SoundEffectInstance sfx;
        public string because = "";

        public aVolume(SoundEffectInstance s)
        {
            sfx = s;
        }

        /// <summary>
        /// attempts to fade in the track
        /// </summary>
        /// <param name="holdFor">seconds to hold Track at max (1) before fading out, or 0 or less to fade in and stay at max</param>
        /// <param name="delta">the rate at which to fade in</param>
        public void fadeIn(float holdFor, float delta,string bec)
        {
            this.because = bec;
            this.holdMaxFor = holdFor;
            this.fadeDelta = delta;
        }

        public void Update(GameTime time)
        {
            
            // The volume changes by delta on every call, not scaled by elapsed time.
            if (this.fadeDelta > 0)
            {
                this.vol += fadeDelta;
                if (vol > 1)
                {

                    // The hold timer counts down in seconds only while the volume is capped at 1.
                    // When it goes below zero, the delta flips and the track fades out at the same
                    // rate. A holdFor of 0 or less leaves the track at full volume.
                    if (this.holdMaxFor > 0)
                    {
                        holdMaxFor -= time.ElapsedGameTime.Milliseconds / 1000f;
                        Console.WriteLine(" time {0} passed {1}",holdMaxFor,time.ElapsedGameTime.Milliseconds);
                        if (this.holdMaxFor < 0)
                        {
                            fadeDelta = -fadeDelta;
                        }
                    }
                    else
                    {   
                        fadeDelta = 0;
                    }
                    
                    vol = 1;
                }
            }
            else if (this.fadeDelta < 0)
            {
                this.vol += fadeDelta;
                // The fade-out clamps at 0 and stops changing.
                if (vol < 0)
                {
                    vol = 0;
                    fadeDelta = 0;
                }   
            }
            // The volume is written on every update, even when no fade is running.
            sfx.Volume = vol;
        }
    }
}
