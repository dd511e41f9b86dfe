/*
 * Declares two small enumerations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace rock_a_block
{
    public enum bringOnMode
    {
        /// <summary>
        /// Numbering: StandBy 0, ScrollIn 1, Accelerate 2, Wait 3, ScrollOff 4, Done 5, and Limbo
        /// 99.
        /// </summary>
        StandBy, Limbo = 99, ScrollIn = 1, Accelerate, Wait, ScrollOff, Done

    }

    public enum PopUpResult { Cancel, OK, Done, Wait }

}
