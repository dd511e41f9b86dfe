// Stand-in for Microsoft.Xna.Framework.Storage (XNA's title storage), which MonoGame does not have.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer
    {
        /// <summary>
        /// The folder the program runs from, where its Content folder lies.
        /// </summary>
        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory; }
        }
    }
}
