using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace rock_a_block
{
    /// <summary>
    /// One entry of a Menu. str is the text added to the menu's pressed string when it is chosen,
    /// tex its picture, next the menu it opens (null ends the path), offset where a grid draws its
    /// large picture and info the text shown under it.
    /// </summary>
    public class MenuItem
    {
        public string str;
        public Texture2D tex;
        public Menu next;
        public Vector2 offset;
        public string info;
        public bool ExcludedFromTrial;

        public MenuItem(string astr, Texture2D atex, Menu anext)
            : this(astr, atex, anext, Vector2.Zero, null)
        {
        }

        public MenuItem(string astr, Texture2D atex, Menu anext, Vector2 aoffset)
            : this(astr, atex, anext, aoffset, null)
        {
        }

        public MenuItem(string astr, Texture2D atex, Menu anext, Vector2 aoffset, string ainfo)
        {
            str = astr;
            tex = atex;
            next = anext;
            offset = aoffset;
            info = ainfo;
            ExcludedFromTrial = false;
        }
    }
}
