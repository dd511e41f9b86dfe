/*
 * Declares shared enumerations for AI, level flow, instancing, menus and add-ons, plus two small
 * value structs that hold previous input flags and per-tile float values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace rock_a_block
{
    #region Enums

    public enum AIType { LANCE, ARCHIE, CRAZY, RICHARD, BOUNCER }
    /// <summary>
    /// Values are explicit and non-contiguous, so casting an int yields a named member only for 5,
    /// 6, 8, 10 or 12.
    /// </summary>
    public enum AIAddOn { ARCHIEADDON = 12, LANCEADDON = 8, CRAZYADDON = 6, RICHARDADDON = 10, ARNIEADDON = 5 }
    public enum LevelState { Menu, Demo, CountDown, Race, Winner, BestTimes, ShowLeague, Intro }
    public enum InstancingTechnique { VFetchInstancing, NoInstancing, NoInstancingOrStateBatching }
    public enum MenuType { NORMAL, SCROLLER, SCROLLER2, MAIN }
    public enum AddOns { SKIS, EARS, CAP, SUNGLASSES, DAISY, DEVIL, HOTROD, SHARK, XWING }

    #endregion Enums

    /// <summary>
    /// As a struct, a default instance has every flag false.
    /// </summary>
    internal struct PrevInput
    {
        public bool LastUp;
        public bool LastDown;
        public bool LastLeft;
        public bool LastRight;
        public bool LastEnter;
    }

    internal struct Tile
    {
        public float yaw;
        public float dyaw;
        public float DY;
    }


}
